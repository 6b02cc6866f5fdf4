/*
 * Prints what a till sale produces at checkout: it opens the cash drawer, prints receipt copies,
 * vouchers and the till roll, and for qualifying sales creates an invoice and emails it as a PDF.
 * Each job is handed to SGBDM.Action with the sale window's form. Every printer or device call
 * runs inside the shared _MutexEdition lock, so work from both print methods and from
 * PrintBonInterne takes turns on the devices. The caller then blocks on AutoResetEvents for at
 * most 60 seconds. Pending mail is flushed through SGBDM.Mail at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RepGestionBase;
using RepGestionSQL;
using CronDesigner;
using Filters;
using PlugIns;
using LienSGBDM;
using AvSaisie.Lieur;
using TemplateRecord;
using AvForm;
using DesignProgress;
using piu_ClientApi.ExternalApi;
using ralrifen_Systeme.IMail;
using piu_Ventes;
using norteRo;
using norteRo.Metier.Mouvement;
using norteRo.Metier.Vente;
using ImpressionDirect;
using logger;
using LoadResources;
using TemplateObjet.API;
using CustomReports;
using VReport.Formaters;
using GestionVteBis.TicketService;
using RepCommon;
using Listes;
using Browse;

namespace Ventes
{
    public partial class OVentesNF525 : IOVentesNF525
    {
        /// <summary>
        /// Picks one of three receipt sources: an external site's ticket service, a management-edit
        /// service for a sale that was already integrated externally, or a local ticket service
        /// built from the store and till numbers. It prints the copies from that source, optionally
        /// creates an invoice, waits, then flushes mail.
        /// </summary>
        public void PrintTicketExterne(TSaisieVenteEtCaisse tsSaisie, bool modeecole)
        {
            // Gathers one event per queued job for the final WaitAll. Exactly one of the three
            // receipt branches always adds an event, so the list is never empty when the wait
            // runs.
            List<AutoResetEvent> events = new List<AutoResetEvent>();

            if (tsSaisie.metierdebit.IsOpenTiroir())
            {
                // Each job sets its event as soon as it holds _MutexEdition, before doing its
                // work. The final wait therefore covers each job acquiring the lock, not the end
                // of its printing.
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                events.Add(autoEvent);

                SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
                {
                    lock (_MutexEdition)
                    {
                        autoEvent.Set();
                        ParamIDirect.OptionIDirect.PortTiroir.OpenTiroir(c);
                    }
                });
            }

            // This is the external-domain path. It applies only while the sale is not being edited
            // from management.
            if (tsSaisie.metierdebit.IntegreConnecteAvecAutreDomaine && !tsSaisie.metierdebit.IsModifGestion())
            {
                // The copy count comes from the external site's ticket info, not from the
                // sales-day setting used by the local path.
                int nombredecopy = ((tsSaisie.tl._FenetreVente as Vente).ObjConnectSiteExterieur as ConnectSiteExterieur).GetInfoTicket().NumberOfCopy;
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                events.Add(autoEvent);

                SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
                {
                    lock (_MutexEdition)
                    {
                        autoEvent.Set();
                        MetierTicketService metierticketservice = ((tsSaisie.tl._FenetreVente as Vente).ObjConnectSiteExterieur as ConnectSiteExterieur).GetTicketService(c);
                        // Copy 1 is printed only when typedeImpressionTicket is 1 or 2; any other
                        // value skips it. The last argument is true only when the mail-ticket
                        // option is on and the type is exactly 1.
                        if (tsSaisie.typedeImpressionTicket < 3 && tsSaisie.typedeImpressionTicket > 0)
                        {
                            ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, null, null, 1, null, (tsSaisie.tl.parametreOnly.OptionsTicketMail && tsSaisie.typedeImpressionTicket == 1));
                        }

                        // Extra copies are numbered from 2 and always pass true. For example,
                        // nombredecopy = 3 prints copies 2 and 3, and a count of 1 or less prints
                        // none here.
                        for (int i = 2; i <= nombredecopy; ++i)
                        {
                            ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, null, null, i, null, true);
                        }
                    }
                });
            }
            else
            {
                // This path runs only for a management edit of a sale whose previous state was
                // integrated with the other domain, and only when at least one NotifyPesees entry
                // exists. With an empty list, the local path below is used instead.
                if (tsSaisie.metierdebitold.IntegreConnecteAvecAutreDomaine && tsSaisie.metierdebit.IsModifGestion() &&
                    ((tsSaisie.tl._FenetreVente as Vente).ObjConnectSiteExterieur as ConnectSiteExterieur).GetInfoService().NotifyPesees.Count > 0)
                {
                    // The service works on a clone of the window's InfoService, not on the live
                    // instance.
                    ModifGestionService impressionservice = new ModifGestionService()
                    {
                        InfoService = ((tsSaisie.tl._FenetreVente as Vente).ObjConnectSiteExterieur as ConnectSiteExterieur).GetInfoService().Clone()
                    };

                    // The service's Metier is cast directly, so it must be a MetierSuiviService;
                    // otherwise the cast throws before any job is queued.
                    MetierSuiviService metiersuiviservice = (MetierSuiviService)impressionservice.Metier;
                    int nombredecopy = impressionservice.InfoService.NombreDeCopy;
                    AutoResetEvent autoEvent = new AutoResetEvent(false);
                    events.Add(autoEvent);

                    SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
                    {
                        lock (_MutexEdition)
                        {
                            autoEvent.Set();
                            MetierTicketService metierticketservice = impressionservice.GetMetierTicketService(c);
                            if (tsSaisie.typedeImpressionTicket < 3 && tsSaisie.typedeImpressionTicket > 0)
                            {
                                // Unlike the external path, each ticket call also receives the
                                // follow-up client notes and follow-up numbers.
                                ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, metiersuiviservice.GetTSSuivieNoteClients(), null, 1, metiersuiviservice.GetTSSuivieNoTSSuivis(), tsSaisie.tl.parametreOnly.OptionsTicketMail && tsSaisie.typedeImpressionTicket == 1);
                            }

                            for (int i = 2; i <= nombredecopy; ++i)
                            {
                                ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, metiersuiviservice.GetTSSuivieNoteClients(), null, i, metiersuiviservice.GetTSSuivieNoTSSuivis(), true);
                            }
                        }
                    });
                }
                else
                {
                    // The local path takes its copy count from the sales-day header.
                    int nombredecopy = tsSaisie.metierdebit.MetierJourneeVente.GetEntVteNombreCopieTicketVente();
                    AutoResetEvent autoEvent = new AutoResetEvent(false);
                    events.Add(autoEvent);

                    // The ticket service is built here from the store number, the till number and
                    // modeecole, before the job is queued. The lambda then uses this one instance
                    // for every copy.
                    MetierTicketService metierticketservice = new MetierTicketService(true, tsSaisie.metierdebit.MetierJourneeVente.GetEntVteNoMagasin().ToString(), tsSaisie.metierdebit.MetierJourneeVente.GetEntVteNoCaisse().ToString(), modeecole);

                    SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
                    {
                        lock (_MutexEdition)
                        {
                            autoEvent.Set();

                            if (tsSaisie.typedeImpressionTicket < 3 && tsSaisie.typedeImpressionTicket > 0)
                            {
                                // ticket caisse
                                ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, null, null, 1, null, tsSaisie.tl.parametreOnly.OptionsTicketMail && tsSaisie.typedeImpressionTicket == 1);
                            }

                            for (int i = 2; i <= nombredecopy; ++i)
                            {
                                ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, null, null, i, null, true);
                            }

                            // When the session Duplicata option is on, copy number 2 is printed
                            // one more time after the loop. For example, nombredecopy = 2 with
                            // Duplicata prints copy 2 twice.
                            if (Parametrage.OptionsSession.Duplicata)
                            {
                                ParamIDirect.OptionIDirect.PortTicket.TicketService(c, metierticketservice, tsSaisie.email, tsSaisie.metierdebit, null, null, 2, null, true);
                            }
                        }
                    });
                }
            }

            // No invoice is created or emailed in mode école.
            if (!modeecole)
            {
                SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
                {
                    // thread de facturation
                    if (!tsSaisie.isFacture && tsSaisie.isFactureFortPlusLigne && c.UserParams.GetBool("FactDebit"))
                    {
                        // The invoice job's event goes into the same list as the receipt jobs, so
                        // the final wait can cover it too.
                        AutoResetEvent[] autoEvents2 = new AutoResetEvent[1];
                        autoEvents2[0] = new AutoResetEvent(false);
                        events.Add(autoEvents2[0]);

                        SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), context =>
                        {
                            lock (_MutexEdition)
                            {
                                // A due date is set only when the sale has no "ec" payment line.
                                // It is the current time plus FactDebitDelay days; with a delay of
                                // 30, the invoice falls due 30 days from now. Otherwise echeance
                                // stays null.
                                DateTime? echeance = null;
                                if (tsSaisie.metierdebit.RechercherReg("ec") == null)
                                    echeance = DateTime.Now.AddDays(Parametre.CurrentUser.Params.GetInt32("FactDebitDelay"));

                                // As in the receipt jobs, the event is set while the lock is held
                                // but before the invoice is created.
                                autoEvents2[0].Set();

                                // The invoice is created or retrieved from the sale line number. A
                                // null result skips the email entirely.
                                MetierFacture m = MetierFacture.CreateOrFacture(context, tsSaisie.metierdebit.GetLigVteNoLigVte().Value.ToString(), true, echeance);
                                if (m != null)
                                {
                                    // modeecole is passed by ref, so this call can change the flag
                                    // that decides the SPECIMEN rendering in the lines below.
                                    CustomReport[] cr = MetierFacture.GetFacturesReports(context, new string[] { m.GetFactureNoFacture().ToString() }, ref modeecole, "Demande automatique", null);
                                    if (cr != null && cr.Length > 0)
                                    {
                                        foreach (var report in cr)
                                        {
                                            CustomReportFormater formater = new CustomReportFormater(context.IsolatedMode || context.ModeEcoleCaisse || modeecole, "SPECIMEN");

                                            // One message is built and sent per report returned,
                                            // so several reports give several emails to the same
                                            // address.
                                            UMessage message = new UMessage();

                                            // Fills the message's PDF placeholders and HTML body
                                            // with the invoice amount, due date and number, using
                                            // the facture.html template and the configured invoice
                                            // message.
                                            Port.TOptionPort.BalisePDF(context, tsSaisie.metierdebit, message, m.MontantNet, false, m.GetFactureDateExigibilite(), m.GetFactureNumero(), "", "", "Facture", Port.TOptionPort.ParametreHTML("facture.html", context.UserParams.LocalComportement.OptionVente.ParamsMessageFacturePDF));

                                            // The subject template is filled with the sale date,
                                            // the store name and the company name, in that order.
                                            message.Subject = LoadPack.StringFormat(context.UserParams.GetString("ParamsMessageFacturePDFtitre"), tsSaisie.metierdebit.MetierJourneeVente.GetEntVteDateVte(), FormatString.StylePrenom(tsSaisie.metierdebit.MetierJourneeVente.GetNomMagasin()), FormatString.StylePrenom(tsSaisie.metierdebit.MetierJourneeVente.GetNomSociete()));

                                            message.AddRecipient(tsSaisie.email);
                                            // The PDF is rendered with the SPECIMEN marking when
                                            // the context is isolated, in till school mode, or
                                            // modeecole is set. The file is then attached under
                                            // the subject as its name.
                                            message.AddAttachment(UMessageAttachment.CreateFromFile(report.BuildAndRenderToPDF(context, null, null, null, "", true, context.IsolatedMode || context.ModeEcoleCaisse || modeecole, "SPECIMEN", new string[] { m.GetFactureNoFacture().ToString() }), message.Subject, null, true), ".pdf");
                                            message.Send(context, "{{mag}}");
                                        }
                                    }
                                }
                            }
                        });
                    }
                });
            }

            // Returns after all events are set or after 60000 ms, whichever comes first. The
            // boolean result is not checked, so a timeout does not stop the mail step.
            WaitHandle.WaitAll(events.ToArray(), 60 * 1000, true);

            //___________________________________
            // envoi mail

            if (GConfiguration.Logiciel.LogicielCourant == RepGestionBase.Configurations.GConfigurationLogiciel.ETypeLogiciel.ViaCaisse)
                SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c => { SGBDM.Mail(c); });
            else
                SGBDM.Action(GProtConcert.ContexteUtilisateur, c => { SGBDM.Mail(c); });
        }

        /// <summary>
        /// ticket selects what is printed. A value of 1, 3 or 4 prints the receipt block, and 2
        /// prints it only for non-members. A value of 0 only writes an audit entry. Types 3 and 4
        /// add a second ticket. The till roll is printed for every value.
        /// </summary>
        public void PrintTicket(TSaisieVenteEtCaisse tsSaisie, int ticket, bool modeecole)
        {
            List<AutoResetEvent> events = new List<AutoResetEvent>();

            // This event is set in the finally block after the whole print job. Unlike
            // PrintTicketExterne, the final wait therefore covers completion, or a throw.
            AutoResetEvent[] autoEvents3 = new AutoResetEvent[1];
            autoEvents3[0] = new AutoResetEvent(false);
            events.Add(autoEvents3[0]);

            SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
            {
                try
                {
                    // Each device call takes the lock separately, so another job can run between
                    // two steps of this one.
                    if (tsSaisie.metierdebit.IsOpenTiroir())
                    {
                        lock (_MutexEdition)
                        {
                            ParamIDirect.OptionIDirect.PortTiroir.OpenTiroir(c);
                        }
                    }

                    if (ticket == 1 || ticket == 3 || ticket == 4 || (ticket == 2 && !tsSaisie.metierdebit.IsMembre()))
                    {
                        lock (_MutexEdition)
                        {
                            // A configured ticket port, or an email with type 1 or 2, lets the
                            // ticket through. If the port is configured but the type is 0 or 3 or
                            // more, nothing prints and no audit entry is written.
                            if (ParamIDirect.OptionIDirect.PortTicket.IsParametrage || (tsSaisie.email != "" && tsSaisie.typedeImpressionTicket < 3 && tsSaisie.typedeImpressionTicket > 0))
                            {
                                if (tsSaisie.typedeImpressionTicket < 3 && tsSaisie.typedeImpressionTicket > 0)
                                {
                                    ParamIDirect.OptionIDirect.PortTicket.PrintTicket(c, tsSaisie.metierdebit, false, "Demande automatique", tsSaisie.email, tsSaisie.tl.parametreOnly.OptionsTicketMail && tsSaisie.typedeImpressionTicket == 1);
                                }
                            }
                            else
                            {
                                // With no ticket parameters and no usable email, an NF525
                                // printer-unavailable audit entry records the document number
                                // instead of printing.
                                ULog.AppLog.NF525.Audit150_ImprimanteIndisponible(string.Format("Impression ticket {0} aucun paramétre", Signature.FormatNF525DocumentNoInterne(tsSaisie.metierdebit.GetLigVteNoLigVte().Value)));
                            }
                        }

                        foreach (MetierBon bon in tsSaisie.metierdebit.GetBonDebit(c))
                        {
                            lock (_MutexEdition)
                            {
                                // Vouchers with bit value 4 set in their flag are skipped. The
                                // others print only for type 1 or 2.
                                if ((bon.GetBonFlag() & 4) == 0 && tsSaisie.typedeImpressionTicket < 3 && tsSaisie.typedeImpressionTicket > 0)
                                {
                                    GestionVte.Bons.ListeBon.PrintBon(c, bon, tsSaisie.metierdebit.MetierJourneeVente.GetEntVteNoMagasin().ToString(), tsSaisie.email, tsSaisie.metierdebit, tsSaisie.tl.parametreOnly.OptionsTicketMail && tsSaisie.typedeImpressionTicket == 1);
                                }
                            }
                        }

                        // Return voucher codes are sent to the Silicon Salad API using the server
                        // address and credentials from user parameters. The call is made even when
                        // the code list is empty.
                        if (c.UserParams.GetBool("ParamsSiliconSaladUse"))
                        {
                            List<string> _codes = new List<string>();

                            foreach (MetierBon bon in tsSaisie.metierdebit.GetBonRetour())
                            {
                                lock (_MutexEdition)
                                {
                                    _codes.Add(bon.GetBonCode());
                                }
                            }
                            // Any API failure is logged as a warning and does not stop the
                            // remaining print steps.
                            try
                            {
                                new SiliconSaladApi(c.UserParams.GetString("ParamsSiliconSaladAdresseServeur"), c.UserParams.GetString("ParamSiliconSaladLogin"), c.UserParams.GetString("ParamSiliconSaladPW")).Customers(_codes.ToArray());
                            }
                            catch (Exception ex)
                            {
                                c.Logs.Warning("erreur Silicon Salad " + ex.ToString());
                            }
                        }

                        // Defective-item messages are read from the previous sale state,
                        // metierdebitold, not from the current one.
                        foreach (MetierDebit.DetVte det in tsSaisie.metierdebitold.GetDetVtes())
                        {
                            if (det.Defectueux && det.IsMessageDefectueux)
                            {
                                lock (_MutexEdition)
                                {
                                    ParamIDirect.OptionIDirect.PortTicket.MessageDefectueur(c, det.Libelle, det.Code);
                                }
                            }
                        }

                        // One card label is printed per number in listCpCarte when the Eltron card
                        // option is on.
                        if (ParamIDirect.OptionIDirect.EltronCarte)
                        {
                            foreach (long cp in listCpCarte)
                            {
                                lock (_MutexEdition)
                                {
                                    ParamIDirect.OptionIDirect.PortEltronCarte.PrintEtiquetteCarteInterne(c, cp.ToString());
                                }
                            }
                        }
                    }

                    // ticket 0 prints no receipt and logs an NF525 audit entry saying printing is
                    // disabled.
                    if (ticket == 0)
                    {
                        ULog.AppLog.NF525.Audit150_ImprimanteIndisponible(string.Format("Impression ticket {0} désactivée", Signature.FormatNF525DocumentNoInterne(tsSaisie.metierdebit.GetLigVteNoLigVte().Value)));
                    }

                    if (ticket == 3 || ticket == 4)
                    {
                        // Types 3 and 4 print a second ticket. Type 3 passes true for the third
                        // argument. Type 4 always prints it on paper.
                        ParamIDirect.OptionIDirect.PortTicket.PrintTicket(c, tsSaisie.metierdebit, ticket == 3, "Demande automatique", tsSaisie.email, ticket == 4 || (tsSaisie.tl.parametreOnly.OptionsTicketMail && tsSaisie.typedeImpressionTicket == 1));
                    }

                    // The till roll is printed whatever the ticket value, as long as no earlier
                    // step threw.
                    lock (_MutexEdition)
                    {
                        ParamIDirect.OptionIDirect.PortBand.PrintBandeCaisse(c, tsSaisie.metierdebit);
                    }
                }
                finally
                {
                    // Setting the event in finally keeps the caller from waiting the full 60
                    // seconds when a print step throws.
                    autoEvents3[0].Set();
                }
            });

            // This invoice job matches PrintTicketExterne's, but it is not limited by modeecole
            // here.
            SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c =>
            {
                // thread de facturation
                if (!tsSaisie.isFacture && tsSaisie.isFactureFortPlusLigne && c.UserParams.GetBool("FactDebit"))
                {
                    AutoResetEvent[] autoEvents2 = new AutoResetEvent[1];
                    autoEvents2[0] = new AutoResetEvent(false);
                    events.Add(autoEvents2[0]);

                    SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), context =>
                    {
                        lock (_MutexEdition)
                        {
                            DateTime? echeance = null;
                            if (tsSaisie.metierdebit.RechercherReg("ec") == null)
                                echeance = DateTime.Now.AddDays(Parametre.CurrentUser.Params.GetInt32("FactDebitDelay"));

                            // The event is set before the invoice is created, so the wait covers
                            // only the lock being acquired.
                            autoEvents2[0].Set();

                            MetierFacture m = MetierFacture.CreateOrFacture(context, tsSaisie.metierdebit.GetLigVteNoLigVte().Value.ToString(), true, echeance);
                            if (m != null)
                            {
                                CustomReport[] cr = MetierFacture.GetFacturesReports(context, new string[] { m.GetFactureNoFacture().ToString() }, ref modeecole, "Demande automatique", null);
                                if (cr != null && cr.Length > 0)
                                {
                                    foreach (var report in cr)
                                    {
                                        CustomReportFormater formater = new CustomReportFormater(context.IsolatedMode || context.ModeEcoleCaisse || modeecole, "SPECIMEN");

                                        UMessage message = new UMessage();

                                        Port.TOptionPort.BalisePDF(context, tsSaisie.metierdebit, message, m.MontantNet, false, m.GetFactureDateExigibilite(), m.GetFactureNumero(), "", "", "Facture", Port.TOptionPort.ParametreHTML("facture.html", context.UserParams.LocalComportement.OptionVente.ParamsMessageFacturePDF));

                                        message.Subject = LoadPack.StringFormat(context.UserParams.GetString("ParamsMessageFacturePDFtitre"), tsSaisie.metierdebit.MetierJourneeVente.GetEntVteDateVte(), FormatString.StylePrenom(tsSaisie.metierdebit.MetierJourneeVente.GetNomMagasin()), FormatString.StylePrenom(tsSaisie.metierdebit.MetierJourneeVente.GetNomSociete()));

                                        message.AddRecipient(tsSaisie.email);
                                        message.AddAttachment(UMessageAttachment.CreateFromFile(report.BuildAndRenderToPDF(context, null, null, null, "", true, context.IsolatedMode || context.ModeEcoleCaisse || modeecole, "SPECIMEN", new string[] { m.GetFactureNoFacture().ToString() }), message.Subject, null, true), ".pdf");
                                        message.Send(context, "{{mag}}");
                                    }
                                }
                            }
                        }
                    });
                }
            });

            // Here pending mail is flushed before the wait, whereas PrintTicketExterne flushes it
            // afterwards.
            if (GConfiguration.Logiciel.LogicielCourant == RepGestionBase.Configurations.GConfigurationLogiciel.ETypeLogiciel.ViaCaisse)
                SGBDM.Action(tsSaisie.tl._FenetreVente.GetForm(), c => { SGBDM.Mail(c); });
            else
                SGBDM.Action(GProtConcert.ContexteUtilisateur, c => { SGBDM.Mail(c); });

            // Wait vor completion
            WaitHandle.WaitAll(events.ToArray(), 60 * 1000, true);
        }

        /// <summary>
        /// Runs the given action under _MutexEdition so that it cannot overlap the locked device
        /// calls made by the print methods.
        /// </summary>
        public void PrintBonInterne(Action<ContexteFrontEnd> action, ContexteFrontEnd c)
        {
            lock (_MutexEdition)
                action(c);
        }
    }
}
