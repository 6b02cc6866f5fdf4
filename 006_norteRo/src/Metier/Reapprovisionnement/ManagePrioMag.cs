using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using norteRo.StockMini;
using RepGestionSQL;
using TemplateObjet;

namespace norteRo.Metier.Reapprovisionnement
{
    /// <summary>
    /// Store priorities of the restock (ReapproArgs.PrioritesMagasin): the stores taking part, each
    /// with its flags and priorities as receiver (R) and as giver (E). The list is what the task's
    /// arguments keep (XML); the restock reads it by store code (MagasinsR, MagasinsE: the codes of
    /// the priority codes of the models, without leading zeros) and by store number (NoMagasinsR).
    /// </summary>
    [Serializable]
    public class ManagePrioMag
    {
        /// <summary>The stores taking part in the restock.</summary>
        public List<Magasin> Magasins = new List<Magasin>();

        /// <summary>
        /// Reads the stores in service (not in quarantine): those already listed take their current
        /// code and name and keep their flags and priorities, the others are added after them,
        /// receiving and giving, with the next priorities. The settings control of the task lists
        /// them so.
        /// </summary>
        public void LoadAllMags(ProgressTraitment Traitment, ISqlConnectionsPool SqlPool)
        {
            var parNo = new Dictionary<string, Magasin>();
            int prioR = 0, prioE = 0;
            foreach (Magasin m in Magasins)
            {
                if (m == null) continue;
                if (!parNo.ContainsKey(m.No_Magasin))
                    parNo.Add(m.No_Magasin, m);
                prioR = Math.Max(prioR, m.PrioriteR);
                prioE = Math.Max(prioE, m.PrioriteE);
            }

            var lus = new List<Magasin>();
            SQLDirectReader reader = new SQLDirectReader(SqlPool,
                "SELECT m.no_magasin, m.ordermagasin, m.code_magasin, m.nom, COALESCE(s.nom, ''), m.ville FROM magasin AS m " +
                "LEFT JOIN societe AS s ON (s.no_societe = m.no_societe) WHERE m.quarantaine = 0 ORDER BY m.ordermagasin, m.code_magasin");
            reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult Data)
            {
                while (Data.DataReader.Read())
                {
                    Reader.CancelCheck();
                    lus.Add(new Magasin(Data.DataReader.GetString(0), Data.DataReader.GetInt32(1), Data.DataReader.GetString(2),
                        Data.DataReader.GetString(3), Data.DataReader.GetString(4), Data.DataReader.GetString(5)));
                }
            };
            reader.Execute(Traitment);

            foreach (Magasin lu in lus)
            {
                if (parNo.TryGetValue(lu.No_Magasin, out Magasin connu))
                {
                    connu.Code_Magasin = lu.Code_Magasin;
                    connu.Libelle = lu.Libelle;
                    connu.Libelle_Societe = lu.Libelle_Societe;
                    connu.Ville = lu.Ville;
                    connu.OrderMagasin = lu.OrderMagasin;
                }
                else
                {
                    lu.PrioriteR = ++prioR;
                    lu.PrioriteE = ++prioE;
                    Magasins.Add(lu);
                    parNo.Add(lu.No_Magasin, lu);
                }
            }
        }

        /// <summary>A code as the priority codes give it ("003" and "3" are the same store).</summary>
        public static string CleCode(string Code)
        {
            string c = (Code ?? "").Trim().TrimStart('0');
            return c;
        }

        Dictionary<TKey, Magasin> Index<TKey>(Func<Magasin, TKey> Cle, Func<Magasin, bool> Garde)
        {
            var dic = new Dictionary<TKey, Magasin>();
            foreach (Magasin m in Magasins)
            {
                if (m == null || !Garde(m))
                    continue;
                TKey k = Cle(m);
                // The first line of a store wins when it is listed twice.
                if (!dic.ContainsKey(k))
                    dic.Add(k, m);
            }
            return dic;
        }

        /// <summary>Stores as receivers, by code.</summary>
        [XmlIgnore]
        public Dictionary<string, Magasin> MagasinsR
        {
            get { return Index(m => CleCode(m.Code_Magasin), m => true); }
        }

        /// <summary>Stores as givers, by code.</summary>
        [XmlIgnore]
        public Dictionary<string, Magasin> MagasinsE
        {
            get { return Index(m => CleCode(m.Code_Magasin), m => true); }
        }

        /// <summary>Stores as receivers, by store number (lines without a number are left out).</summary>
        [XmlIgnore]
        public Dictionary<long, Magasin> NoMagasinsR
        {
            get { return Index(m => long.Parse(m.No_Magasin), m => long.TryParse(m.No_Magasin, out long n)); }
        }
    }
}
