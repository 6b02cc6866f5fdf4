using System;
using System.Globalization;
using System.IO;
using LoadResources;
using piu_Ventes;
using ralrifen_Systeme.IMail;
using RepGestionBase;

namespace Port
{
    public partial class TOptionPort
    {
        /// <summary>
        /// The HTML model of a message sent with a document: the parameter's text when
        /// set (Parametre), else the file Fichier of the program's folder ("" when there is none).
        /// </summary>
        public static string ParametreHTML(string Fichier, string Parametre)
        {
            if (!string.IsNullOrWhiteSpace(Parametre))
                return Parametre;
            string chemin = Path.Combine(LoadPack.ProgramFolder, Fichier ?? "");
            return File.Exists(chemin) ? File.ReadAllText(chemin) : "";
        }

        /// <summary>
        /// Fills the body of a message sending a document of a sale (invoice...) from
        /// the HTML model: its tags {{type}}, {{numero}}, {{montant}} (Avoir: a credit note, shown
        /// as a refund), {{echeance}}, {{date}} (of the sale) and {{ref1}}, {{ref2}} (Reference1/2)
        /// become the document's values. An empty model gives a short text.
        /// </summary>
        public static void BalisePDF(ContexteMetier Contexte, MetierDebit Debit, UMessage Message, decimal Montant, bool Avoir,
            DateTime? Echeance, string Numero, string Reference1, string Reference2, string TypeDocument, string Modele)
        {
            NumberFormatInfo nfi = Debit?.MetierJourneeVente?.GetNumberFormatInfo() ?? LoadPack.CurrentCulture.NumberFormat;
            string montant = string.Format(nfi, "{0:c}", Avoir ? -Math.Abs(Montant) : Montant);
            string echeance = Echeance.HasValue ? Echeance.Value.ToString("d", LoadPack.CurrentCulture) : "";
            string html = Modele;
            if (string.IsNullOrWhiteSpace(html))
            {
                html = "<p>{{type}} {{numero}} : {{montant}}</p>" + (Echeance.HasValue ? "<p>Échéance : {{echeance}}</p>" : "");
            }
            html = html.Replace("{{type}}", TypeDocument ?? "")
                .Replace("{{numero}}", Numero ?? "")
                .Replace("{{montant}}", montant)
                .Replace("{{echeance}}", echeance)
                .Replace("{{date}}", (Debit?.MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today).ToString("d", LoadPack.CurrentCulture))
                .Replace("{{ref1}}", Reference1 ?? "")
                .Replace("{{ref2}}", Reference2 ?? "");
            Message.BigBodyIsHTML = true;
            Message.BigBody = html;
        }
    }
}
