using System.Collections.Generic;
using System.ComponentModel;
using TemplateObjet;
using TemplateObjet.API;

namespace Ventes.HtmlFormat
{
    /// <summary>
    /// Html du vendeur (ou du caissier) du débit : one row, "code - Prénom Nom" as the till writes
    /// a salesperson. Missing from the first commit; written from its caller (OVentesNF525.InformationHtml).
    /// </summary>
    internal class HTMLVendeur
    {
        private enum eVendeur
        {
            [Description("Vendeur")]
            Vendeur
        }

        public List<string> Generation(piu_Ventes.MetierDebit.Vendeur Vendeur)
        {
            if (Vendeur == null) return new List<string>();
            var html = new MiniHtmlWriter();
            html.Table();
            html.Tr();
            html.Th("th_" + eVendeur.Vendeur);
            html.AddBody(EnumDescription.ReturnDescription(eVendeur.Vendeur));
            html.ThFin();
            html.Td(eVendeur.Vendeur.ToString());
            html.AddBody(System.Net.WebUtility.HtmlEncode(RepCommon.ProcedureFormatage.PVendeur(Parametre.CurrentUser.Params, null, Vendeur.Code_Vendeur, Vendeur.Nom, Vendeur.Prenom)));
            html.TdFin();
            html.TrFin();
            html.TableFin();
            return html.GenerationBody();
        }
    }
}
