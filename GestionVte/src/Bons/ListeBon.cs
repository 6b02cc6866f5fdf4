using System;
using System.Globalization;
using ImpressionDirect;
using LoadResources;
using norteRo.Metier.Vente;
using piu_Ventes;
using RepGestionBase;
using TemplateObjet.API;

namespace GestionVte.Bons
{
    /// <summary>The vouchers (gift vouchers, credit notes...) issued by the sales.</summary>
    public static partial class ListeBon
    {
        /// <summary>
        /// Prints a voucher issued by a sale on the receipt printer: its label, amount (or
        /// percentage), validity, store and code as a barcode; unless Papier (the paper receipt
        /// chosen) it is also sent to a valid Email.
        /// </summary>
        public static void PrintBon(ContexteMetier Contexte, MetierBon Bon, string No_Magasin, string Email, MetierDebit Debit, bool Papier)
        {
            if (Bon == null)
                return;
            NumberFormatInfo nfi = Debit?.MetierJourneeVente?.GetNumberFormatInfo() ?? LoadPack.CurrentCulture.NumberFormat;
            string texte = ParamIDirect.OptionIDirect.PortTicket.Imprime(p =>
            {
                p.Command(CodePos.Centrer);
                p.Command(CodePos.FontAGrasX);
                p.WriteLn(string.IsNullOrEmpty(Bon.GetBonLibelle()) ? LoadPack.Translate("BON") : Bon.GetBonLibelle().ToUpper());
                p.Command(CodePos.FontAGras);
                if (Bon.IsPourcentage())
                    p.WriteLn(string.Format(nfi, "{0:0.##} %", Bon.GetBonP100() ?? 0));
                else
                    p.WriteLn(string.Format(nfi, "{0:c}", Bon.GetBonMontant()));
                p.Command(CodePos.FontANormal);
                p.WriteLn(LoadPack.StringFormat("Émis le {0:dd/MM/yyyy}", Bon.GetBonDateEmis()));
                if (Bon.GetBonDateValidite().HasValue)
                    p.WriteLn(LoadPack.StringFormat("Valable jusqu'au {0:dd/MM/yyyy}", Bon.GetBonDateValidite().Value));
                if (!string.IsNullOrEmpty(No_Magasin))
                    p.WriteLn(LoadPack.StringFormat("Magasin {0}", No_Magasin));
                if (!string.IsNullOrEmpty(Bon.GetBonCode()))
                {
                    p.WriteLn(FormatString.FormatageCodeBarre(Bon.GetBonCode()));
                    p.PrintCodeBarreX(Bon.GetBonCode());
                }
            });
            if (!Papier && FormatString.IsMail(Email))
                PortImprimante.EnvoiMail(Contexte, Email, Bon.GetBonLibelle(), texte);
        }
    }
}
