using System;
using System.Globalization;
using System.IO;
using System.Text;
using LoadResources;
using ImpressionDirect.Ticket;
using piu_Ventes;
using ralrifen_Systeme.IMail;
using RepGestionBase;
using TemplateObjet.API;

namespace ImpressionDirect
{
    public partial class PortImprimante
    {
        /// <summary>
        /// Prints the receipt of a saved sale on this port (TicketEpson; SansPrix: a gift
        /// receipt without prices) when the port is set, or, unless Papier (the paper receipt
        /// chosen), sends it instead to the customer's address when it is a valid Email. Motif:
        /// why it is printed (written to the log).
        /// </summary>
        public void PrintTicket(ContexteMetier Contexte, MetierDebit Debit, bool SansPrix, string Motif, string Email, bool Papier)
        {
            bool mail = !Papier && FormatString.IsMail(Email);
            if (IsParametrage && !mail)
            {
                new TicketEpson { NomPort = Nom }.Print(Contexte, Debit, SansPrix);
                logger.ULog.AppLog.Info("Ticket {0} imprimé : {1}", Debit.GetLigVteNoLigVte(), Motif ?? "");
            }
            if (mail)
                EnvoiMail(Contexte, Email, LoadPack.Translate("Votre ticket de caisse"), TexteTicket(Contexte, Debit, SansPrix));
        }

        /// <summary>
        /// Prints the sale on the till journal roll of this port (the receipt without the
        /// cut being kept apart); nothing when the port is not set.
        /// </summary>
        public void PrintBandeCaisse(ContexteMetier Contexte, MetierDebit Debit)
        {
            if (!IsParametrage)
                return;
            new TicketEpson { NomPort = Nom }.Print(Contexte, Debit, false);
        }

        /// <summary>Prints the notice of an article sold as defective (its label and code).</summary>
        public void MessageDefectueur(ContexteMetier Contexte, string Libelle, string Code)
        {
            if (!IsParametrage)
                return;
            Imprime(p =>
            {
                p.Command(CodePos.Centrer);
                p.Command(CodePos.FontAGrasX);
                p.WriteLn(LoadPack.Translate("ARTICLE DEFECTUEUX"));
                p.Command(CodePos.FontANormal);
                p.Command(CodePos.Gauche);
                p.WriteLn(Libelle ?? "");
                p.WriteLn(Code ?? "");
                p.WriteLn(DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture));
            });
        }

        /// <summary>
        /// Prints the ticket of a prepaid card (its code, balance and validity) on this
        /// port when it is set, and unless Papier (the paper receipt chosen) also sends it to a valid Email.
        /// </summary>
        public void TicketCartePrePayer(ContexteMetier Contexte, MetierCPCarte Carte, string Email, MetierDebit Debit, bool Papier)
        {
            if (Carte == null)
                return;
            NumberFormatInfo nfi = Debit?.MetierJourneeVente?.GetNumberFormatInfo() ?? LoadPack.CurrentCulture.NumberFormat;
            string texte = Imprime(p =>
            {
                p.Command(CodePos.Centrer);
                p.Command(CodePos.FontAGras);
                p.WriteLn(LoadPack.Translate("CARTE PRE-PAYEE"));
                p.Command(CodePos.FontANormal);
                p.WriteLn(Carte.GetCodeCode());
                p.WriteLn(string.Format(nfi, LoadPack.Translate("Solde : {0:c}"), Carte.GetCPCarteValeur()));
                if (Carte.GetCPCarteDateValidite().HasValue)
                    p.WriteLn(string.Format(LoadPack.Translate("Valable jusqu'au {0:dd/MM/yyyy}"), Carte.GetCPCarteDateValidite().Value));
                if (!string.IsNullOrEmpty(Carte.GetCodeCode()))
                    p.PrintCodeBarreX(Carte.GetCodeCode());
            });
            if (!Papier && FormatString.IsMail(Email))
                EnvoiMail(Contexte, Email, LoadPack.Translate("Votre carte pré-payée"), texte);
        }

        /// <summary>
        /// Prints copy number Copie of the ticket of a service sold (its title, its
        /// texts, the lines of the customer's note, the sale it belongs to and, for a tracked service, its
        /// tracking number as a barcode) on this port when it is set; unless Papier (the paper receipt chosen) the first copy
        /// is also sent to a valid Email. Titre: the title printed (null: the service's).
        /// </summary>
        public void TicketService(ContexteMetier Contexte, norteRo.Metier.Vente.MetierTicketService Service, string Email, MetierDebit Debit,
            string[] NoteClients, string Titre, int Copie, long? NoTSSuivi, bool Papier)
        {
            if (Service == null)
                return;
            string titre = Titre ?? (!string.IsNullOrEmpty(Service.InfoService?.Titre) ? Service.InfoService.Titre : Service.GetTicketServiceLibelle());
            string texte = Imprime(p =>
            {
                p.Command(CodePos.Centrer);
                p.Command(CodePos.FontAGras);
                p.WriteLn((titre ?? "").ToUpper());
                p.Command(CodePos.FontANormal);
                if (Copie > 1)
                    p.WriteLn(LoadPack.StringFormat("Copie n° {0}", Copie));
                p.Command(CodePos.Gauche);
                foreach (string l in Service.InfoService?.TextTicket ?? new string[0])
                    p.WriteLn(l);
                foreach (string l in NoteClients ?? new string[0])
                    p.WriteLn(l);
                if (Debit?.GetLigVteNoLigVte() != null)
                    p.WriteLn(LoadPack.StringFormat("Vente {0} du {1:dd/MM/yyyy}", Signature.FormatNF525DocumentNoInterne(Debit.GetLigVteNoLigVte().Value), Debit.MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today));
                if (NoTSSuivi.HasValue)
                {
                    p.WriteLn(LoadPack.StringFormat("Suivi n° {0}", NoTSSuivi.Value));
                    p.PrintCodeBarreX(NoTSSuivi.Value.ToString(CultureInfo.InvariantCulture));
                }
            });
            if (!Papier && Copie <= 1 && FormatString.IsMail(Email))
                EnvoiMail(Contexte, Email, titre, texte);
        }

        /// <summary>
        /// Prints a ticket written by Contenu on this port, cut at its end, when the port
        /// is set; returns its text (also when it is not printed).
        /// </summary>
        public string Imprime(Action<TEpson> Contenu)
        {
            string fichier = IsParametrage ? null : Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var p = new TEpson { NomPort = fichier ?? Nom };
            p.Open();
            try
            {
                p.Command(CodePos.InitPrint);
                p.CommandCodePage();
                Contenu(p);
                p.Command(CodePos.Gauche);
                p.CutTicket();
                return p.Texte;
            }
            finally
            {
                if (fichier == null) p.Close();
                else p.Sortie.Clear();
            }
        }

        /// <summary>
        /// Prints the label of an internal card (its number as a barcode) on the Eltron
        /// card printer of this port (EPL2).
        /// </summary>
        public void PrintEtiquetteCarteInterne(ContexteMetier Contexte, string NoCarte)
        {
            var epl = new StringBuilder();
            epl.Append("\nN\nq640\nQ400,24\n");
            epl.Append("A40,40,0,4,1,1,N,\"" + LoadPack.Translate("Carte") + " " + NoCarte + "\"\n");
            epl.Append("B40,110,0,1,3,6,100,B,\"" + NoCarte + "\"\n");
            epl.Append("P1\n");
            ParamIDirect.EnvoiPort(Nom, Encoding.GetEncoding(850).GetBytes(epl.ToString()));
        }

        /// <summary>The receipt of a saved sale as text (what TicketEpson prints, without the printer's commands).</summary>
        public static string TexteTicket(ContexteMetier Contexte, MetierDebit Debit, bool SansPrix)
        {
            string fichier = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                var t = new TicketEpson { NomPort = fichier };
                t.Print(Contexte, Debit, SansPrix);
                return t.Texte;
            }
            finally
            {
                File.Delete(fichier);
            }
        }

        /// <summary>Sends a ticket as the text of an e-mail to one address.</summary>
        public static void EnvoiMail(ContexteMetier Contexte, string Email, string Sujet, string Texte)
        {
            var m = new UMessage { Subject = Sujet, BigBodyIsHTML = false, BigBody = Texte ?? "" };
            m.AddRecipient(Email.Trim());
            m.Send(Contexte);
        }
    }
}
