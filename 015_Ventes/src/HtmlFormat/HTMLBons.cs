/*
 * Builds the HTML shown for a sale debit: a table of vouchers and prepaid cards, and a table of
 * recent tickets that can be used for returns. AddCSS supplies the style rules, and their
 * selectors pair with the class names Generation builds from eBon member names, so both must be
 * used together on one page. Generation writes every table through a single MiniHtmlWriter and
 * returns its body lines. Each clickable cell is an anchor whose href scheme (code:, rpp:,
 * ticket:) carries the scanned or chosen code back to the host.
 */
namespace Ventes.HtmlFormat
{
    using LoadResources;
    using piu_Ventes;
    using RepCommon;
    using RepGestionBase;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using TemplateObjet;
    using TemplateObjet.API;
    using TemplateObjet.ParamsControl;

    internal class HTMLBons
    {
        /// <summary>
        /// Appends the rules to the caller's list. Header widths (35 + 40 + 15 + 10) add up to
        /// 100%, and two bcode2 cells (20% each) fill the same 40% as one bcode cell.
        /// </summary>
        public void AddCSS(List<string> CSS)
        {
            CSS.Add(".btitre {text-align: center;}");
            CSS.Add(".tr_btype {width: 35%;}");
            CSS.Add(".tr_bcode {width: 40%;}");
            CSS.Add(".tr_bmontant {width: 15%;}");
            CSS.Add(".tr_bdatevalide {width: 10%;}");
            CSS.Add(".btype {width: 35%;}");
            CSS.Add(".bcode {width: 40%;}");
            CSS.Add(".bcode2 {width: 20%;}");
            CSS.Add(".bmontant {width: 15%;text-align: right;}");
            CSS.Add(".bdatevalide {width: 10%;}");
            // Generation picks this class by appending "red" to bDateValide when a validity date
            // is earlier than the sale date.
            CSS.Add(string.Format(".bdatevalidered {{width: 10%; color: {0};}}", HTML.CouleurToHtml(Color.Red)));
        }

        /// <summary>
        /// Returns an empty list when there is no debit or it is not in creation. Otherwise it
        /// returns whatever tables had rows, which may be none.
        /// </summary>
        public List<string> Generation(MetierDebit MetierDebit)
        {
            if ((MetierDebit == null) || !MetierDebit.IsCreation())
            {
                return new List<string>();
            }
            MetierJourneeVente metierJourneeVente = MetierDebit.MetierJourneeVente;
            var metierCarteClient = MetierDebit.MetierCarteClient;
            MiniHtmlWriter writer = new MiniHtmlWriter();
            // The sale day's number format drives the percentage and currency output of the
            // voucher and card amounts below.
            NumberFormatInfo numberFormatInfo = metierJourneeVente.GetNumberFormatInfo(null);
            // Both lists must be non-null before the table is considered. The table is then
            // written if either one has entries, so an empty voucher list still allows a card-only
            // table.
            if ((MetierDebit.LBons != null) && (MetierDebit.LCPCarte != null))
            {
                if ((((List<MetierDebit.OBon>)MetierDebit.LBons).Count > 0) || (MetierDebit.LCPCarte.Count > 0))
                {
                    writer.Table();
                    writer.Tr();
                    writer.ThClass("tr_" + eBon.bType);
                    writer.AddBody(LoadPack.Translate("Bons ou cartes"));
                    writer.ThFin();
                    // The code column spans two cells, so that rechargeable cards can split it
                    // into two links while keeping the same column count.
                    writer.ThClass("tr_" + eBon.bCode, 2);
                    writer.AddBody(EnumDescription.ReturnDescription(eBon.bCode));
                    writer.ThFin();
                    writer.ThClass("tr_" + eBon.bMontant);
                    writer.AddBody(EnumDescription.ReturnDescription(eBon.bMontant));
                    writer.ThFin();
                    writer.ThClass("tr_" + eBon.Libelle);
                    writer.AddBody(EnumDescription.ReturnDescription(eBon.Libelle));
                    writer.ThFin();
                    writer.ThClass("tr_" + eBon.bDateValide);
                    writer.AddBody(EnumDescription.ReturnDescription(eBon.bDateValide));
                    writer.TrFin();
                    // One row per voucher, in list order: type, code link, value, label, validity.
                    foreach (MetierDebit.OBon bon in (List<MetierDebit.OBon>)MetierDebit.LBons)
                    {
                        writer.Tr();
                        writer.TdClass(eBon.bType.ToString());
                        writer.AddBody(EnumDescription.ReturnDescription(bon.TypeBon));
                        writer.TdFin();
                        writer.TdClass(eBon.bCode.ToString(), 2);
                        // The href carries the raw code, while the visible text is its
                        // human-readable barcode formatting.
                        writer.AddBody("<a href=\"code:" + bon.Code + "\" id=\"codebarre\">");
                        writer.AddBody(ProcedureFormatage.PCodeBarreHumains(null, null, new object[] { bon.Code }));
                        writer.AddBody("</a>");
                        writer.TdFin();
                        writer.TdClass(eBon.bMontant.ToString());
                        // A voucher with a percentage is shown as a rate, and one without is shown
                        // as a fixed amount. For example, P100 = 0.1 with Seuil = 50 gives the
                        // rate followed by ", pour une vente >= à" and 50 as currency. The "sur le
                        // plus cher" suffix exists only on the percentage branch.
                        if (bon.P100.HasValue)
                        {
                            writer.AddBody(string.Format(numberFormatInfo, "{0:p}", bon.P100) + ((bon.Seuil > 0M) ? string.Format(", pour une vente >= à {0:c}", bon.Seuil) : "") + (bon.PlusCher ? " : sur le plus cher" : ""));
                        }
                        else
                        {
                            writer.AddBody((bon.Montant.ToString("c", numberFormatInfo)) + ((bon.Seuil > 0M) ? string.Format(", pour une vente >= à {0:c}", bon.Seuil) : ""));
                        }
                        writer.TdFin();
                        writer.TdClass(eBon.Libelle.ToString());
                        writer.AddBody(bon.Libelle);
                        writer.TdFin();
                        // DateTime.MaxValue marks a voucher with no expiry, which gets an empty
                        // date cell. A date before the sale date switches the class to
                        // bDateValidered.
                        if (bon.Date_Validite != DateTime.MaxValue)
                        {
                            writer.TdClass(eBon.bDateValide + ((bon.Date_Validite < metierJourneeVente.GetEntVteDateVte()) ? "red" : ""));
                            writer.AddBody(string.Format("{0:d}", bon.Date_Validite));
                            writer.TdFin();
                        }
                        else
                        {
                            writer.TdClass(eBon.bDateValide.ToString());
                            writer.AddBody("");
                            writer.TdFin();
                        }
                        writer.TrFin();
                    }
                    // Cards follow the vouchers in the same table, with the card code shown under
                    // the type text.
                    foreach (MetierCPCarte carte in MetierDebit.LCPCarte)
                    {
                        writer.Tr();
                        writer.TdClass(eBon.bType.ToString());
                        writer.AddBody(LoadPack.Translate("Carte prépayée</br>") + ProcedureFormatage.PCodeBarreHumains(null, null, new object[] { carte.GetCodeCode() }));
                        writer.TdFin();
                        // A rechargeable card gets two half-width cells, pay (code:) and recharge
                        // (rpp:). Any other card gets only the two-column pay link.
                        if (carte.MetierCPParam.OptionCP.Rechargeable)
                        {
                            writer.TdClass(eBon.bCode2.ToString());
                            writer.AddBody(string.Format("<a href=\"code:{0}\" id=\"codebarre\">", carte.GetCodeCode()));
                            writer.AddBody(LoadPack.Translate("Payer avec cette carte (CPP)"));
                            writer.AddBody("</a>");
                            writer.TdFin();
                            writer.TdClass(eBon.bCode2.ToString());
                            writer.AddBody(string.Format("<a href=\"rpp:{0}\" id=\"codebarre\">", carte.GetCodeCode()));
                            writer.AddBody(LoadPack.Translate("Recharger cette carte (RPP)"));
                            writer.AddBody("</a>");
                            writer.TdFin();
                        }
                        else
                        {
                            writer.TdClass(eBon.bCode.ToString(), 2);
                            writer.AddBody(string.Format("<a href=\"code:{0}\" id=\"codebarre\">", carte.GetCodeCode()));
                            writer.AddBody(LoadPack.Translate("Payer avec cette carte (CPP)"));
                            writer.AddBody("</a>");
                            writer.TdFin();
                        }
                        writer.TdClass(eBon.bMontant.ToString());
                        writer.AddBody(string.Format(numberFormatInfo, "{0:c}", carte.GetCPCarteValeur()));
                        // The ceiling is appended only for rechargeable cards with ValeurMax set
                        // and a non-zero MaxValue. For example, a balance of 30 with a maximum of
                        // 100 reads as 30, a line break, then "/ 100" in currency format.
                        if ((carte.MetierCPParam.OptionCP.ValeurMax && (carte.MetierCPParam.OptionCP.MaxValue != 0M)) && carte.MetierCPParam.OptionCP.Rechargeable)
                        {
                            writer.AddBody(string.Format(numberFormatInfo, "</br>/ {0:c}", carte.MetierCPParam.OptionCP.MaxValue));
                        }
                        writer.TdFin();
                        writer.TdClass(eBon.Libelle.ToString());
                        // The label cell is written empty so that card rows keep the same columns
                        // as voucher rows.
                        writer.AddBody("");
                        writer.TdFin();
                        // A null validity date means the card has no end, so only its start date
                        // is shown. Otherwise it shows the start-to-end range, in red once the end
                        // is before the sale date.
                        if (carte.GetCPCarteDateValidite() != null)
                        {
                            writer.TdClass(eBon.bDateValide + ((carte.GetCPCarteDateValidite() < metierJourneeVente.GetEntVteDateVte()) ? "red" : ""));
                            writer.AddBody(string.Format("du {0:d} au {1:d}", carte.GetCPCarteDateDepart(), carte.GetCPCarteDateValidite()));
                            writer.TdFin();
                        }
                        else
                        {
                            writer.TdClass(eBon.bDateValide.ToString());
                            writer.AddBody(string.Format("à partir du {0:d}", carte.GetCPCarteDateDepart()));
                            writer.TdFin();
                        }
                        writer.TrFin();
                    }
                    writer.TableFin();
                }
            }
            // Independent of the voucher table: written whenever recent tickets exist, and placed
            // after it in the same output.
            if ((MetierDebit.ListTicketRecent != null) && (MetierDebit.ListTicketRecent.Count > 0))
            {
                writer.Table();
                writer.Tr();
                writer.ThClass("tr_" + eBon.bType);
                writer.AddBody(LoadPack.Translate("Tickets recents pour les retours"));
                writer.ThFin();
                writer.ThClass("tr_" + eBon.bDateValide);
                writer.AddBody(LoadPack.Translate("Date du ticket"));
                writer.ThFin();
                writer.ThClass("tr_" + eBon.Magasin);
                writer.AddBody(LoadPack.Translate("Magasin"));
                writer.TrFin();
                foreach (MetierDebit.Recent recent in MetierDebit.ListTicketRecent)
                {
                    writer.Tr();
                    writer.TdClass(eBon.bCode.ToString());
                    // The formatted internal document number is used both as the ticket: link
                    // target and as the visible text.
                    writer.AddBody(string.Format("<a href=\"ticket:{0}\" id=\"codebarre\">", ProcedureFormatage.PFormatNF525DocumentNoInterne(null, null, new object[] { recent.no_ligvte })));
                    writer.AddBody(ProcedureFormatage.PFormatNF525DocumentNoInterne(null, null, new object[] { recent.no_ligvte }));
                    writer.AddBody("</a>");
                    writer.TdFin();
                    writer.TdClass(eBon.bDateValide.ToString());
                    writer.AddBody(string.Format("{0:d}", recent.DateVte));
                    writer.TdFin();
                    writer.TdClass(eBon.Magasin.ToString());
                    writer.AddBody(string.Format("{0:d}", recent.Magasin));
                    writer.TdFin();
                    writer.TrFin();
                }
                writer.TableFin();
            }
            // Returns everything accumulated in the writer; an empty list if neither table was
            // written.
            return writer.GenerationBody();
        }

        /// <summary>
        /// Member names double as CSS class names (cells) and, with a "tr_" prefix, as header
        /// classes. The Description texts are the header captions read through
        /// EnumDescription.ReturnDescription.
        /// </summary>
        private enum eBon
        {
            bTitre,
            [Description("Date de validité")]
            bDateValide,
            [Description("Type")]
            bType,
            [Description("Valeur")]
            bMontant,
            [Description("Date de création")]
            bDateEmis,
            [Description("Codes Barres")]
            bCode,
            [Description("Codes Barres")]
            bCode2,
            [Description("Libellé")]
            Libelle,
            [Description("Magasin")]
            Magasin
        }
    }
}
