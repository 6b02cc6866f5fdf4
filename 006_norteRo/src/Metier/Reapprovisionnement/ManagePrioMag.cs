using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using norteRo.StockMini;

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
