/*
 * Reads a member's prepaid cards with one query that joins each card to its barcode and its kind,
 * and builds one object per row. Each object gets the card's code, value, first and last day, and
 * the reload options of its kind. The first-day and last-day fields declared here are the ones
 * SetInfoCarte sets and SauvegardeInfoCarte writes.
 */
using System;
using System.Collections.Generic;
using RepGestionBase;

namespace piu_Ventes
{
    public partial class MetierCPCarte
    {
        /// <summary>
        /// DateTime.MinValue when the row has no first day.
        /// </summary>
        DateTime _DateDepart;
        DateTime? _DateValidite;

        /// <summary>The kind of the card (its reload options).</summary>
        public MetierCPParam MetierCPParam { get; private set; } = new MetierCPParam();

        public DateTime GetCPCarteDateDepart() => _DateDepart;
        /// <summary>Last day of the card (null: no end).</summary>
        public DateTime? GetCPCarteDateValidite() => _DateValidite;

        /// <summary>The prepaid cards of a member that were sold and are not in quarantine, oldest first.</summary>
        public static List<MetierCPCarte> LoadFromMembre(ContexteMetier ContexteMetier, long No_Membre)
        {
            var l = new List<MetierCPCarte>();
            // A card whose vendue is null counts as sold. An empty card code falls back to its
            // barcode's code. A card without a kind gets an empty label, false options and a zero
            // cap.
            ContexteMetier.SQLReader("SELECT cp.no_cp_carte, COALESCE(NULLIF(cp.code, ''), co.code, ''), COALESCE(cp.valeur, 0), cp.date_depart, cp.date_validite, "
                + "p.no_cp_param, COALESCE(p.libelle, ''), COALESCE(p.rechargeable, false), COALESCE(p.valeurmax, false), COALESCE(p.maxvalue, 0) "
                + "FROM cp_carte AS cp LEFT JOIN code AS co ON(co.no_code = cp.no_code) LEFT JOIN cp_param AS p ON(p.no_cp_param = cp.no_cp_param) "
                + "WHERE cp.no_membre = {0} AND cp.quarantaine = 0 AND COALESCE(cp.vendue, true) ORDER BY cp.no_cp_carte", d =>
                {
                    var r = d.DataReader;
                    while (r.Read())
                    {
                        var c = new MetierCPCarte
                        {
                            No_CP_Carte = r.GetInt64(0),
                            _Code = r.GetString(1),
                            _Valeur = r.GetDecimal(2),
                            _DateDepart = r.IsDBNull(3) ? DateTime.MinValue : Convert.ToDateTime(r.GetValue(3)),
                            _DateValidite = r.IsDBNull(4) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(4)),
                        };
                        // Stays 0 when the left join finds no kind, unlike LoadFromCPCarte, which
                        // then builds an empty MetierCPParam.
                        c.MetierCPParam.No_CP_Param = r.IsDBNull(5) ? 0 : r.GetInt64(5);
                        c.MetierCPParam.Libelle = r.GetString(6);
                        c.MetierCPParam.OptionCP.Rechargeable = r.GetBoolean(7);
                        c.MetierCPParam.OptionCP.ValeurMax = r.GetBoolean(8);
                        c.MetierCPParam.OptionCP.MaxValue = r.GetDecimal(9);
                        l.Add(c);
                    }
                }, No_Membre);
            // Empty when the member has no matching card.
            return l;
        }
    }
}
