using System.Collections.Generic;
using System.ComponentModel;
using TemplateObjet;
using TemplateObjet.API;

namespace Ventes.HtmlFormat
{
    /// <summary>
    /// Html des règlements du débit: one row per payment (its label, its deferred date, its
    /// amount in the day's currency), discounts included. Nothing when the debit has no payment.
    /// Missing from the first commit; written from its caller (OVentesNF525.InformationHtml).
    /// </summary>
    internal class HTMLReglement
    {
        private enum eReglement
        {
            [Description("Règlements")]
            Titre,
            rLibelle,
            rMontant,
        }

        public void AddCSS(List<string> CSS)
        {
            CSS.Add("#rmontant {text-align: right;}");
        }

        public List<string> Generation(piu_Ventes.MetierDebit MetierDebit)
        {
            if (MetierDebit == null) return new List<string>();
            var regs = MetierDebit.GetModRegs(true);
            if (regs.Count == 0) return new List<string>();
            var nfi = MetierDebit.MetierJourneeVente.GetNumberFormatInfo();
            var html = new MiniHtmlWriter();
            html.Table();
            html.Tr();
            html.Th("th_" + eReglement.Titre, 2);
            html.AddBody(EnumDescription.ReturnDescription(eReglement.Titre));
            html.ThFin();
            html.TrFin();
            foreach (var r in regs)
            {
                html.Tr();
                html.Td(eReglement.rLibelle.ToString());
                html.AddBody(System.Net.WebUtility.HtmlEncode(r.LibelleCourtReg));
                if (r.Date_Dif != null)
                    html.AddBody(string.Format(" ({0:d})", r.Date_Dif.Value));
                html.TdFin();
                html.Td(eReglement.rMontant.ToString());
                html.AddBody(string.Format(nfi, "{0:c}", r.Rg));
                html.TdFin();
                html.TrFin();
            }
            html.TableFin();
            return html.GenerationBody();
        }
    }
}
