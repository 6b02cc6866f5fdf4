using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using VirtualObjects;

namespace norteRo.Metier.Reapprovisionnement
{
    /// <summary>
    /// Supplier priorities of the restock (ReapproArgs.PrioritesFournisseur): when a brand has
    /// several suppliers, its orders go to the one of highest priority (smallest Priorite, then
    /// its place in the list) if that one is active. The list is what the task's arguments keep;
    /// LoadAllFourns completes it with the suppliers of the table and their current franco.
    /// </summary>
    [Serializable]
    public class ManagePrioFourn
    {
        /// <summary>The suppliers, in the order of their priorities.</summary>
        public List<Fournisseur> Fournisseurs = new List<Fournisseur>();

        /// <summary>
        /// Reads the suppliers of the table (Condition: an SQL condition on fournisseur, "" for all):
        /// those already listed take their current name and franco, the others are added after them,
        /// active, with the next priorities.
        /// </summary>
        public void LoadAllFourns(ProgressTraitment Traitment, IParamsValues UserParams, string Condition, ISqlConnectionsPool SqlPool)
        {
            var parNo = new Dictionary<string, Fournisseur>();
            int prioMax = 0;
            foreach (Fournisseur f in Fournisseurs)
            {
                if (f == null) continue;
                if (!parNo.ContainsKey(f.No_Fournisseur))
                    parNo.Add(f.No_Fournisseur, f);
                prioMax = Math.Max(prioMax, f.Priorite);
            }

            string sql = "SELECT no_fournisseur, COALESCE(nom, ''), COALESCE(franco, 0) FROM fournisseur";
            if (!string.IsNullOrWhiteSpace(Condition))
                sql += " WHERE " + Condition;
            sql += " ORDER BY nom, no_fournisseur";

            var lus = new List<Fournisseur>();
            SQLDirectReader reader = new SQLDirectReader(SqlPool, sql);
            reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult Data)
            {
                while (Data.DataReader.Read())
                {
                    Reader.CancelCheck();
                    var f = new Fournisseur(Data.DataReader.GetString(0), Data.DataReader.GetDecimal(2));
                    f.Nom = Data.DataReader.GetString(1);
                    lus.Add(f);
                }
            };
            reader.Execute(Traitment);

            foreach (Fournisseur lu in lus)
            {
                if (parNo.TryGetValue(lu.No_Fournisseur, out Fournisseur connu))
                {
                    connu.Nom = lu.Nom;
                    connu.Franco = lu.Franco;
                }
                else
                {
                    lu.Priorite = ++prioMax;
                    Fournisseurs.Add(lu);
                    parNo.Add(lu.No_Fournisseur, lu);
                }
            }
        }

        /// <summary>
        /// The supplier of highest priority among NoFournisseurs (supplier numbers). A number that
        /// the priorities do not know yields an inactive supplier, so that the caller keeps its own
        /// choice.
        /// </summary>
        public Fournisseur GetHighestPrio(List<string> NoFournisseurs)
        {
            Fournisseur meilleur = null;
            int rangMeilleur = int.MaxValue;
            for (int rang = 0; rang < Fournisseurs.Count; rang++)
            {
                Fournisseur f = Fournisseurs[rang];
                if (f == null || NoFournisseurs == null || !NoFournisseurs.Contains(f.No_Fournisseur))
                    continue;
                if (meilleur == null || f.Priorite < meilleur.Priorite || (f.Priorite == meilleur.Priorite && rang < rangMeilleur))
                {
                    meilleur = f;
                    rangMeilleur = rang;
                }
            }
            if (meilleur == null)
            {
                meilleur = new Fournisseur(NoFournisseurs != null && NoFournisseurs.Count > 0 ? NoFournisseurs[0] : "", 0m);
                meilleur.Actif = false;
            }
            return meilleur;
        }
    }
}
