using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using norteRo.Metier.Vente;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// What the end of the day (FinJourneeNF525) reads and writes: the totals of the day
    /// by kind of payment, the debits still parked, and the bank deposit of the payments.
    /// </summary>
    public partial class MetierJourneeVente
    {
        /// <summary>The total of a kind of payment over the finished sales of the day.</summary>
        public class TotalReglement
        {
            public long No_Reglement;
            public string Type_Reg = "";
            public string Libelle = "";
            public int Nombre;
            public decimal Montant;
            /// <summary>Part of the total already on a bank deposit slip.</summary>
            public decimal Remis;
        }

        /// <summary>
        /// Totals by kind of payment of the finished sales of the day (parked and quarantined
        /// debits left out), with what is already banked of each.
        /// </summary>
        public List<TotalReglement> GetTotauxReglements(ContexteMetier ContexteMetier)
        {
            var l = new List<TotalReglement>();
            ContexteMetier.SQLReader("SELECT m.no_reglement, COALESCE(r.type_reg, max(m.type_reg), ''), COALESCE(NULLIF(r.libellecourt, ''), r.libelle, ''), count(*), COALESCE(sum(m.rg), 0), "
                + "COALESCE((SELECT sum(b.montant) FROM remisebanque AS b WHERE b.no_entvte = {0} AND b.no_reglement = m.no_reglement AND b.quarantaine = 0), 0) "
                + "FROM modreg AS m JOIN ligvte AS l ON (l.no_ligvte = m.no_ligvte) LEFT JOIN reglement AS r ON (r.no_reglement = m.no_reglement) "
                + "WHERE l.no_entvte = {0} AND l.quarantaine = 0 AND m.quarantaine = 0 AND NOT COALESCE(l.enattente, false) AND m.no_reglement IS NOT NULL "
                + "GROUP BY m.no_reglement, r.type_reg, r.libellecourt, r.libelle ORDER BY 2", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                        l.Add(new TotalReglement
                        {
                            No_Reglement = Convert.ToInt64(r.GetValue(0)),
                            Type_Reg = r.GetString(1),
                            Libelle = r.GetString(2),
                            Nombre = Convert.ToInt32(r.GetValue(3)),
                            Montant = Convert.ToDecimal(r.GetValue(4)),
                            Remis = Convert.ToDecimal(r.GetValue(5)),
                        });
                }, _No_EntVte);
            return l;
        }

        /// <summary>Debits of the day still parked: at this till, and saved parked.</summary>
        public int GetNombreDebitsEnAttente(ContexteMetier ContexteMetier)
        {
            var sauves = new HashSet<long>(ContexteMetier.SqlList<long>("SELECT no_ligvte FROM ligvte WHERE no_entvte = {0} AND COALESCE(enattente, false) AND quarantaine = 0", _No_EntVte));
            var locaux = GetDebitsEnAttente();
            return sauves.Count + locaux.Count(d => !sauves.Contains(d.GetLigVteNoLigVte() ?? 0));
        }

        /// <summary>
        /// Banks what is left to bank of the kinds of payment given: one deposit line
        /// (remisebanque) per kind, moved onto a new slip (MetierRemiseBanque) of the bank
        /// account, dated the sales day. Returns the slip number; refused when nothing is left
        /// to bank.
        /// </summary>
        public long RemiseEnBanque(ContexteMetier ContexteMetier, long No_CompteBanque, string CodeRemise, string Libelle, List<long> No_Reglements)
        {
            var aRemettre = GetTotauxReglements(ContexteMetier)
                .Where(t => No_Reglements != null && No_Reglements.Contains(t.No_Reglement) && t.Montant - t.Remis != 0).ToList();
            if (aRemettre.Count == 0)
                throw new InvalidOperationException(LoadPack.Translate("Rien à remettre en banque"));
            var lignes = new List<string>();
            foreach (var t in aRemettre)
                lignes.Add(ContexteMetier.SqlList<long>("INSERT INTO remisebanque (no_remisebanque, no_entvte, no_reglement, montant) VALUES (nextval('polaris_no'), {0}, {1}, {2}) RETURNING no_remisebanque",
                    _No_EntVte, t.No_Reglement, t.Montant - t.Remis).Single().ToString());
            var remise = new MetierRemiseBanque
            {
                NoCompteBanque = No_CompteBanque,
                Date = _DateVte,
                CodeRemise = CodeRemise ?? "",
                Libelle = Libelle ?? "",
                NoRemiseBanques = lignes,
            };
            try
            {
                remise.Sauvegarde(ContexteMetier);
            }
            catch
            {
                ContexteMetier.SqlList<long>("DELETE FROM remisebanque WHERE no_remisebanque = ANY({0}) RETURNING no_remisebanque", lignes.Select(long.Parse).ToArray());
                throw;
            }
            return remise.NoEntRemiseBanque.Value;
        }
    }
}
