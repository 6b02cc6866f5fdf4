/*
 * Finishes a sale at the till once it is paid, and keeps the sale window and the customer pole
 * display in step with the current debit. The end-of-sale path runs in a fixed order. It first
 * handles service lines, then prints the receipt (or the external-sale receipt). It then covers
 * cheques, deferred-service vouchers, the receipt image, prepaid-card tickets, the member email or
 * print, and the change due, and always resets the debit at the end. Database and printer work is
 * passed to SGBDM.Action, and the UI thread blocks on an AutoResetEvent for up to 60 s for each
 * step. Totals live in fields guarded by _Mutex, the pole display is fed through a shared queue,
 * and the touch keyboards are loaded from stored XML and laid out in split panels.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Windows.Forms;
using AvForm;
using Listes;
using AvTextBox;
using RepGestionBase;
using AvSaisie;
using RepGestionSQL;
using LienSGBDM;
using System.Data;
using TemplateObjet;
using TemplateObjet.API;
using Port;
using System.Threading;
using logger;
using ImpressionDirect;
using DesignProgress;
using LoadResources;
using RepClient;
using VReport.Impression;
using Mailer;
using AvSaisie.Lieur;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using GestionVte.Tactile;
using RepMetier.Util;
using RepCommon;
using Parametre;
using Ventes.HtmlFormat;
using ExtractionWindow;
using System.Globalization;
using System.Web;
using piu_Ventes;
using quaveZa;
using Clients;
using norteRo.Metier.Vente;

namespace Ventes
{
	/// <summary>
	/// Description of OVentesNF525.
	/// </summary>
	public partial class OVentesNF525 : IOVentesNF525
	{
		/// <summary>
		/// Runs every post-sale step for metierdebit; metierdebitold supplies the prepaid-card
		/// lines, and url is copied into adresseTicket so every image address below derives from
		/// the value at entry. typedeImpressionTicket 3 means a dematerialised receipt, and 1
		/// blocks the member email.
		/// </summary>
		private void FinImpressionTicket(MetierDebit metierdebit, MetierDebit metierdebitold, bool isclone, ref string url, string email, int typedeImpressionTicket)
		{
			string adresseTicket = url;
			try
			{
				#region Service

				object Mutex = new object();
				// This local is set to 0 for an external sale; the receipt (PrintTicket) is printed
				// with it, while the member check further down reads _FenetreVente.Ticket directly.
				int ticket = _FenetreVente.Ticket;
				// Bundles the sale for PrintTicket and PrintTicketExterne; a null email becomes an
				// empty string here, although later steps use the raw email argument.
				TSaisieVenteEtCaisse tsSaisie = new TSaisieVenteEtCaisse { tl = this, metierdebit = metierdebit, metierdebitold = metierdebitold, email = email ?? "", typedeImpressionTicket = typedeImpressionTicket };
				List<long> listCpCarte = new List<long>();
				foreach (MetierDebit.DetVte detvte in metierdebit.GetDetVtes())
				{
					if (detvte.IsService())
					{
						MetierTicketService metierticketservice = detvte.GetMetierTicketService();
						// Service handling runs once per unit sold, so a line of quantity 3 opens
						// its dialog or window three times.
						for (int iQte = 0; iQte < detvte.QT_Vte; iQte++)
						{
							// Untracked services can only produce a printed message; tracked
							// services open the service-management window instead.
							if (!metierticketservice.InfoService.Suivi)
							{
								// Clones and external sales skip the message dialog entirely.
								if (!isclone && !metierdebit.GetLigVteExterieur())
								{
									GestionVteBis.TicketService.ImpressionService impressionservice = new GestionVteBis.TicketService.ImpressionService();
									impressionservice.Init(metierticketservice);
									impressionservice.ShowDialog(_FenetreVente.GetForm());
									if (impressionservice.DialogResult == DialogResult.OK)
									{
										string message = impressionservice.Message;
										DateTime dateprevisionnel = impressionservice.DatePrevisionnel;
										byte nombredecopy = impressionservice.NombreDeCopy;

										// The delegate signals this event when it finishes, and
										// the UI thread waits on it below for at most 60000 ms;
										// after that timeout the method carries on whether or not
										// the work completed.
										AutoResetEvent[] autoEvents = new AutoResetEvent[1];
										autoEvents[0] = new AutoResetEvent(false);

										SGBDM.Action(_FenetreVente.GetForm(), delegate(ContexteFrontEnd c)
										             {
										             	// Creates one message record per requested copy,
										             	// each linked to the service's parameters before its
										             	// fields are filled and saved with UpdateAll.
										             	for (int i = 0; i < nombredecopy; i++)
										             	{
										             		ReferenceMetier refmetier = c.CreerGenerateurMetier("TTMessage");
										             		TTMessageMetier ttmessageMetier = (TTMessageMetier)refmetier.GetMetierSynchro();
										             		ttmessageMetier.NewValue();

										             		// Synchronises the service object with this context
										             		// before recording the new message reference on its
										             		// parameters.
										             		c.ForceSynchro(metierticketservice.GetReferenceMetier());
										             		metierticketservice.GetTicketServiceParams().UpdateCreationTTMessage(ttmessageMetier.GetReference());

										             		c.ForceSynchro(ttmessageMetier.GetReferenceMetier());
										             		ttmessageMetier.SetTypeMessage(2621440);
										             		ttmessageMetier.SetMessage(message);
										             		// The subject is the current user's code in upper
										             		// case, a dash, then the formatted line designation.
										             		ttmessageMetier.SetSujet(Parametre.CurrentUser.GetRep().ToUpper() + " - " + ToucheTactiles.RepSpeFormat(detvte.Designation));
										             		ttmessageMetier.SetMessagePrioritaire(false);
										             		ttmessageMetier.SetDatePrevisionnel(dateprevisionnel);
										             		ttmessageMetier.SetEtat(0);
										             		metierticketservice.GetTicketServiceParams().GetMetierParams().InitGenerationMessage(ttmessageMetier);
										             		ttmessageMetier.UpdateAll();
										             	}
										             	autoEvents[0].Set();
										             },
										             null, null, true);

										WaitHandle.WaitAll(autoEvents, 60000, true);

									}
								}
							}
							else
							{
								var metiermodifgestionservice = new GestionVteBis.TicketService.ModifGestionService();
								var Window = metiermodifgestionservice.CreateRecordWindow(this._FenetreVente.GetForm());
								Window.Owner = this._FenetreVente.GetForm();
								long? NoCarteClient = null;
								if (metierdebit.IsMembre())
								{
									NoCarteClient = metierdebit.MetierCarteClient.GetCarteClientNoMembre();
								}
								// The browse context carries the service parameters, the shop, the
								// member card (null for non-members), the unit price in
								// thousandths and the line number. For example, a PVTSaisie of
								// 25.50 over 3 units gives 8.5 × 1000 = 8500; QT_Vte is at least 1
								// here because the loop ran.
								metiermodifgestionservice.SetBrowseContext(new long?[] { (long?)metierticketservice.GetTicketServiceNoTSParams(), (long?)this._MetierJourneeVente.GetEntVteNoMagasin(), NoCarteClient, (long?) Convert.ToInt64(Math.Truncate((detvte.PVTSaisie / (decimal)detvte.QT_Vte) * 1000)), (long?)detvte.GetNoDetVte() });
								metiermodifgestionservice.Init(metierticketservice);
								metiermodifgestionservice.SetAgainFlag(false);
								Window.ApresParentReactive += delegate(object sender, EventArgs e)
									{
									};
								// The window opens with an empty filter; its ApresParentReactive
								// handler is empty, so nothing runs when the window closes.
								metiermodifgestionservice.LoadData("");
							}
						}
					}
				}
				#endregion

				// External sales print no normal receipt; the NF525 audit log records why, using
				// the formatted internal document number.
				if (metierdebit.GetLigVteExterieur())
				{
					ticket = 0;
					ULog.AppLog.NF525.Audit150_ImprimanteIndisponible(
						string.Format("Impression ticket {0} désactivée, car la vente est extérieure", RepGestionBase.Signature.FormatNF525DocumentNoInterne(metierdebit.GetLigVteNoLigVte().Value)));
					PrintTicketExterne(tsSaisie, metierdebit.GetModeEcole() == true);
				}
				else
				{
					// The receipt is printed with the local ticket value; the school mode flag is
					// true only when GetModeEcole returns true, not when it returns null.
					PrintTicket(tsSaisie, ticket, metierdebit.GetModeEcole() == true);
					// A dematerialised receipt: the till shows the PIN the web API gives the sale
					// and waits until the customer has fetched it.
					if (typedeImpressionTicket == 3)
						new TicketClientData { typedeImpressionTicket = typedeImpressionTicket, email = email, metierdebit = metierdebit, metierdebitold = metierdebitold, vente = this }.AttenteTicketClient(null);
					// Each payment of the sale may trigger its own printout: a cheque, a
					// deferred-service voucher, or both.
					foreach (MetierDebit.ModReg modreg in metierdebit.GetModRegs(true, null))
					{
						#region Gestion impression cheque
						// Cheque printing needs both a cheque payment and a configured cheque
						// port, and the cashier must confirm with OK.
						if (modreg.TypeReglement == TypeReglement.TRCheque &&
						    ParamIDirect.OptionIDirect.PortCheque.IsParametrage)
						{
							if (MessageBox.Show(_FenetreVente.GetForm(),
							                    LoadPack.StringFormat(_MetierJourneeVente.GetNumberFormatInfo(),
							                                          "Le chèque d'un montant de {0:c} va être imprimé.\nCliquer sur Ok pour continuer.",
							                                          modreg.Rg),
							                    LoadPack.Translate("Demande d'impression"),
							                    MessageBoxButtons.OKCancel,
							                    MessageBoxIcon.Question,
							                    MessageBoxDefaultButton.Button1) == DialogResult.OK)
							{
								AutoResetEvent[] autoEvents = new AutoResetEvent[1];
								autoEvents[0] = new AutoResetEvent(false);

								// The cheque takes the sale day's date, the payee order and the
								// shop town from the current sales day, and the amount from this
								// payment.
								OptionCheque optionCheque = new OptionCheque();
								optionCheque.Date = _MetierJourneeVente.GetEntVteDateVte();
								optionCheque.Montant = modreg.Rg;
								optionCheque.OrdreCheque = _MetierJourneeVente.GetOrdreCheque();
								optionCheque.Ville = _MetierJourneeVente.GetVilleMagasin();
								SGBDM.Action(_FenetreVente.GetForm(),
								             delegate(ContexteFrontEnd c)
								             {
								             	ImpressionCheque.ImprimerCheque(ImpressionCheque.ParamCheque.Parametres.GetPortCheque(c), optionCheque);
								             	autoEvents[0].Set();
								             },
								             null, null, true);
								WaitHandle.WaitAll(autoEvents, 60000, true);
							}
						}
						#endregion

						#region impression bon de prestation de service de type impression
						// Tests the PresationService bit of the payment behaviour flags, so other
						// bits set alongside it do not block the voucher.
						if ((modreg.ComportementReglement & ComportementReglement.PresationService) == ComportementReglement.PresationService &&
						    ParamIDirect.OptionIDirect.PortTicket.IsParametrage)
						{
							if (MessageBox.Show(_FenetreVente.GetForm(),
							                    LoadPack.StringFormat(_MetierJourneeVente.GetNumberFormatInfo(),
							                                          "Voulez-vous imprimer un bon pour le règlement différé de {0:c}?", modreg.Rg),
							                    LoadPack.Translate("Demande d'impression"),
							                    MessageBoxButtons.YesNo,
							                    MessageBoxIcon.Question,
							                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
							{
								AutoResetEvent[] autoEvents2 = new AutoResetEvent[1];
								autoEvents2[0] = new AutoResetEvent(false);
								SGBDM.Action(_FenetreVente.GetForm(),
								             delegate(ContexteFrontEnd c)
								             {
								             	// numimage is passed by reference to AddPictureEcon,
								             	// which may advance it.
								             	double numimage = 0;
								             	Impression imp = new Impression();
								             	imp.AjoutLigne(ParamVente.OptionVente.TicketBonPresationService);
								             	imp.AjoutLigne("Désignation: " + modreg.Designation);
								             	imp.AjoutLigne("Montant: " + modreg.Rg.ToString("C", _MetierJourneeVente.GetNumberFormatInfo()));
								             	// The voucher image address is built from the
								             	// receipt address with the "bonpresationservice"
								             	// suffix.
								             	AdresseWebClient addrbonpresationservice = new AdresseWebClient(FormatString.GetAdresse(adresseTicket, "bonpresationservice"));
								             	imp.AjoutLigne("");
								             	imp.AjoutLigne("");

								             	imp.AjoutLigne("Client : _________________________");
								             	imp.AjoutLigne("");
								             	imp.AjoutLigne("Vendeur:");
								             	imp.AjoutLigne("");
								             	imp.AjoutLigne(CurrentUser.GetRep() + "");
								             	imp.AjoutLigne("");

								             	imp.AjoutLigne("");
								             	imp.AjoutLigne("Service réalisé par:");
								             	imp.AjoutLigne("");
								             	imp.AjoutLigne(CurrentUser.GetRep() + "");

								             	ImpressionDirect.Entier.GestionImpressionEntier currentGestionImpressionEntier = ImpressionDirect.Entier.GestionImpressionEntier.InitGestionImpressionEntier();
								             	FRTSActived frts = c.GetFRTSActived();
								             	// When either the whole-print manager or the active
								             	// FRTS is missing, no voucher is printed and a
								             	// specific-edition message is shown instead.
								             	if (currentGestionImpressionEntier != null && frts != null)
								             	{
								             		currentGestionImpressionEntier.AddPictureEcon(frts, ref numimage, addrbonpresationservice.ToURL(), false);
								             		FinImpressionAndPreview(c, _FenetreVente.GetForm(), imp,
								                                            1, CurrentUser.GetRep(), "Ticket bon de prestation de service",
								                                            adresseTicket, null, null, "");
								             	}
								             	else
								             	{
								             		AffichageMessageEditionSpecifique(_FenetreVente.GetForm());
								             	}
								             	autoEvents2[0].Set();
								             },
								             null, null, true);
								WaitHandle.WaitAll(autoEvents2, 60000, true);
							}
						}
						#endregion
					}

					// Collects the prepaid-card numbers from the old debit's internal card lines;
					// these drive the card tickets printed further down.
					foreach (MetierDebit.DetVte detvte in metierdebitold.GetDetVtes())
					{
						if (detvte.IsDonneeCarteInterne)
						{
							lock (Mutex)
							{
								listCpCarte.Add(detvte.DonneeCartePrePayer.ModReg.MetierCPCarte.GetCPCarteNoCPCarte().Value);
							}
						}
					}
					// Generates the receipt image at the "ven" address derived from adresseTicket;
					// this step shows a progress title while it runs.
					AutoResetEvent[] autoEvents3 = new AutoResetEvent[1];
					autoEvents3[0] = new AutoResetEvent(false);

					SGBDM.Action(_FenetreVente.GetForm(), c =>
					             {
					             	ImageGen(c, _FenetreVente.GetForm(), new AdresseWebClient(FormatString.GetAdresse(adresseTicket, "ven")));
					             	autoEvents3[0].Set();
					             }, delegate(Traitment t)
					             {
					             	t.Titre = "Génération de l'impression";
					             	t.Texte = "";
					             }, null, true);

					WaitHandle.WaitAll(autoEvents3, 60000, true);

					// Card tickets are printed only when at least one card was collected and the
					// card-ticket option is on; every card shares the same "car" image address.
					if (listCpCarte.Count > 0 && ParamIDirect.OptionIDirect.EditeTicketCP_Carte)
					{
						AutoResetEvent[] autoEvents2 = new AutoResetEvent[1];
						autoEvents2[0] = new AutoResetEvent(false);

						SGBDM.Action(_FenetreVente.GetForm(), delegate(ContexteFrontEnd c)
						             {
						             	AdresseWebClient AddressWebClientTCP_Carte = new AdresseWebClient(FormatString.GetAdresse(adresseTicket, "car"));
						             	string urlCarte = AddressWebClientTCP_Carte.ToURL();
						             	double numimaget = 0;
						             	NumberFormatInfo cicu = _MetierJourneeVente.GetNumberFormatInfo();
						             	foreach (long NoCPCarte in listCpCarte)
						             	{
						             		CpCarte cpCarte = new CpCarte();
						             		MetierCPCarQueryDispatcher metierCPCarQuery = CartePrePayeeBis.MetierCarteHelper.GetMetierCPCarQueryDispatcher(c, NoCPCarte);
						             		MetierDebit.CartePrepayeZ cartePrepaye = new MetierDebit.CartePrepayeZ();

						             		cartePrepaye.CA_Ticket = cpCarte.CA_Ticket;
						             		cartePrepaye.Designation = cpCarte.Designation;
						             		cartePrepaye.NumeroFin = cpCarte.NumeroFin;
						             		cartePrepaye.NumeroDebut = cpCarte.NumeroDebut;
						             		cartePrepaye.DateFinValidite = cpCarte.DateFinValidite;
						             		cartePrepaye.CA_Rayon = cpCarte.CA_Rayon;

						             		LigneImpression Ligne = null;

						             		Ligne = new LigneImpression("TICKET CARTE PRE-PAYEE", ParamVente.PoliceCarte, 5, TypeAlignement.Centre);

						             		Ligne.ValeurNum = numimaget;
						             		Ligne.Url = urlCarte;

						             		Impression impCarte = new Impression();
						             		impCarte.AjoutLigne(Ligne);

						             		impCarte.AjoutLigne(metierCPCarQuery.GetNom(cartePrepaye), ParamVente.PoliceCarte, 6, TypeAlignement.Centre);
						             		impCarte.AjoutLigne("");

						             		// Loads the card's base record by primary key so that
						             		// its sale amount and information reference can be
						             		// read.
						             		MetierCPCarte cpCarteMetier = metierdebit.MetierCarteClient.GetMetierCPCarteBaseSynchro();
						             		cpCarteMetier.InitPk(NoCPCarte);

						             		decimal? prixrembourse = cpCarteMetier.GetVteMontant();

						             		// A missing amount counts as zero, and zero prints
						             		// neither an amount line nor a sign.
						             		if (!prixrembourse.HasValue)
						             		{
						             			prixrembourse = 0;
						             		}

						             		// A negative amount is shown as a credit with its sign
						             		// flipped (for example, −20 prints "Montant crédité"
						             		// with 20), and a positive amount is shown as a debit.
						             		if (prixrembourse < 0)
						             		{
						             			impCarte.AjoutLigne(string.Format(cicu, LoadPack.Translate("Montant crédité = {0:c}"), -prixrembourse), ParamVente.PoliceCarte, 8);
						             		}
						             		else if (prixrembourse > 0)
						             		{
						             			impCarte.AjoutLigne(string.Format(cicu, LoadPack.Translate("Montant débité = {0:c}"), prixrembourse), ParamVente.PoliceCarte, 8);
						             		}

						             		// A CA_Ticket of 0 prints the club's prepaid website
						             		// and the terminal address from the card information
						             		// reference; any other value prints the keep-this-card
						             		// notice and a signature line.
						             		if (cartePrepaye.CA_Ticket == 0)
						             		{

						             			cpCarte.Url = metierdebit.MetierCarteClient.GetClub().GetWebSitePrepaye();
						             			impCarte.AjoutLigne(cpCarte.Url, ParamVente.PoliceCarte, 4);
						             			MetierCPCarInfoRefQueryDispatcher metierCPCarInfoRefQuery = CartePrePayeeBis.MetierCarteHelper.GetMetierCPCarInfoRefQueryDispatcher(c, cpCarteMetier.GetVteRefCPCarInfoRef().Value);
						             			impCarte.AjoutLigne(metierCPCarInfoRefQuery.TerminalUrl, ParamVente.PoliceCarte, 4);
						             		}
						             		else
						             		{
						             			impCarte.AjoutLigne("<CENTRE>Carte à conserver");
						             			impCarte.AjoutLigne("<CENTRE>Conditions d'utilisations au verso");
						             			impCarte.AjoutLigne("");

						             			impCarte.AjoutLigne("");
						             			impCarte.AjoutLigne("_____________________________________________________________");
						             			impCarte.AjoutLigne("");
						             		}

						             		// The conditions text is printed on every card ticket,
						             		// whichever branch ran above.
						             		Ligne = new LigneImpression("La règlementation du bien-être animal", ParamVente.PoliceCarte, 3, TypeAlignement.Centre);

						             		impCarte.AjoutLigne(Ligne);
						             		impCarte.AjoutLigne("<CENTRE>Bien qu'il n'interdise pas de jouer avec des animaux,");
						             		impCarte.AjoutLigne("<CENTRE> il prône le respect dû aux Aviaria.<ENGRAS>");
						             		impCarte.AjoutLigne("");
						             		impCarte.AjoutLigne("<CENTRE><BOLD>\"Un contact bienveillant et régulier");
						             		impCarte.AjoutLigne("<CENTRE> facilite l'intégration.\"</BOLD>");
						             		impCarte.AjoutLigne("");
						             		impCarte.AjoutLigne("<CENTRE>Il pose les bases des responsabilités civiles :");
						             		impCarte.AjoutLigne("<CENTRE> \"Toute faute ou inattention ayant entraîné");
						             		impCarte.AjoutLigne("<CENTRE> un accident chez l'animal peut engager votre");
						             		impCarte.AjoutLigne("<CENTRE> responsabilité civile. L'animal doit être parfaitement");
						             		impCarte.AjoutLigne("<CENTRE> contrôlé. Il ne doit pas représenter un danger");
						             		impCarte.AjoutLigne("<CENTRE> potentiel pour les enfants.\"");

						             		FinImpressionAndPreview(c, this._FenetreVente.GetForm(), impCarte, cartePrepaye.CA_Ticket, 1, CurrentUser.GetRep(), cartePrepaye.Designation,
						             		                        adresseTicket, cpCarte, null, "");
						             	}
						             	autoEvents2[0].Set();
						             },
						             null, null, true);
						WaitHandle.WaitAll(autoEvents2, 60000, true);
					}

					// This reads the window's Ticket directly, not the local ticket, and applies
					// only to member sales.
					if (this._FenetreVente.Ticket == 2 && metierdebit.IsMembre())
					{
						// A well-formed address sends the receipt by email unless
						// typedeImpressionTicket is 1; otherwise the receipt stream goes to the
						// report printer.
						if (!String.IsNullOrEmpty(email) && FormatString.IsMail(email) && typedeImpressionTicket != 1)
						{
							bool modeecole = false;
							AutoResetEvent[] autoEvents2 = new AutoResetEvent[1];
							autoEvents2[0] = new AutoResetEvent(false);

							SGBDM.Action(_FenetreVente.GetForm(), delegate(ContexteFrontEnd c)
							             {
							             	Stream stream = GetStreamTicket(c, metierdebit, modeecole);
							             	Mail mail = new Mail(CurrentUser.GetParamsUser());
							             	// Redirection is switched off so the message goes to
							             	// the given recipient.
							             	mail.RedirectionMail.Activation = false;
							             	const string address = "boutique@aviaria.example";
							             	mail.SendAttach(email, "Aviaria - Conditions d'utilisation et Ticket de caisse", @"
<p>Bonjour, <br/>

Voici vos conditions d'utilisation ainsi que votre ticket de caisse. <br />

Document conservant: Les conditions d'utilisation y sont consultables

</p>

<p><br />
L'équipe Aviaria
</p>", stream);
							             	mail.SendAttach(address, "Aviaria - Conditions d'utilisation et Ticket de caisse", @"
<p>Bonjour, <br/>

Voici vos conditions d'utilisation ainsi que votre ticket de caisse. <br />

Document conservant: Les conditions d'utilisation y sont consultables

</p>

<p><br />
L'équipe Aviaria
</p>", stream);
							             	autoEvents2[0].Set();
							             },
							             null, null, true);
							WaitHandle.WaitAll(autoEvents2, 60000, true);
						}
						else
						{
							// Print errors are passed to IgnoreAndTryNext, which lets the report
							// launcher move on to the next printer.
							VReporter.LoadPrintEnvAndLaunch(_FenetreVente.GetForm(),c => GetStreamTicket(c, metierdebit, false), null, ex => ExtractionWindow.Impression.IgnoreAndTryNext(ex, _FenetreVente.GetForm()));
						}
					}

					// Shows the change due on the pole display as a negated total, so change of 5
					// appears as −5.
					if (RenduMonnaies != 0 && _IsAfficheur())
					{
						ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.ModeVente = true;
						Afficheur.DonneeVente donnee = new Afficheur.DonneeVente();
						donnee.Total = true;
						donnee.Symbole = _MetierJourneeVente.GetSymboleMonnaire();
						donnee.PrixTotal = -RenduMonnaies;
						donnee.Text = LoadPack.Translate("Rendu monnaie");
						ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Enqueue(donnee);
					}
				}
			}
			finally
			{
				// Runs even when a step throws, so the till always starts a fresh debit after this
				// method.
				InitNewDebit(null, null);
			}
		}
		
		
		/// <summary>
		/// Sends one sale line (quantity, unit price, line total and descriptive text) to the pole
		/// display, followed by the debit total.
		/// </summary>
		void _AddAfficheur(MetierDebit.DetVte DetVte)
		{
			if (_IsAfficheur())
			{
				ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.ModeVente = true;
				Afficheur.DonneeVente donnee = new Afficheur.DonneeVente();
				donnee.Qte = DetVte.QT_Vte;
				donnee.Symbole = _MetierJourneeVente.GetSymboleMonnaire();
				donnee.Prix = DetVte.PVS;
				donnee.PrixTotal = DetVte.PVTSaisie;
				donnee.Text = DetVte.FormatDescriptifAfficheur();
				ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Enqueue(donnee);
				// Clearing the stored total forces _AddAfficheurTotal to enqueue the total again
				// after this line, even if the amounts have not changed.
				_MetierDebit.SetVariableLocal("DonneeVente", null);

				_AddAfficheurTotal();
			}
		}
		
		/// <summary>
		/// Sends the debit total and the amount still due, skipping the enqueue when both equal the
		/// last values sent. For example, a total of 30 with 10 paid gives a RestTotal of 20.
		/// </summary>
		void _AddAfficheurTotal()
		{
			if (_IsAfficheur())
			{
				Afficheur.DonneeVente DonneeVenteOld = (Afficheur.DonneeVente) _MetierDebit.GetVariableLocal("DonneeVente");
				ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.ModeVente = true;
				Afficheur.DonneeVente donnee = new Afficheur.DonneeVente();
				donnee.Total = true;
				donnee.Symbole = _MetierJourneeVente.GetSymboleMonnaire();
				decimal PrixTotalDebit = _MetierDebit.GetTotalDetail();
				donnee.PrixTotal = PrixTotalDebit;
				donnee.RestTotal = PrixTotalDebit - _MetierDebit.GetTotalReg(null);
				donnee.Text = LoadPack.Translate("Total du debit");
				if (DonneeVenteOld == null || DonneeVenteOld.PrixTotal != donnee.PrixTotal || DonneeVenteOld.RestTotal != donnee.RestTotal)
				{
					ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Enqueue(donnee);
				}
				// The stored value is replaced even when nothing was enqueued, so the next
				// comparison is made against the latest state.
				_MetierDebit.SetVariableLocal("DonneeVente", donnee);
			}
		}
		
		/// <summary>
		/// Returns true only when a current, non-external, non-correction debit exists and a
		/// display port is configured with a real port type.
		/// </summary>
		bool _IsAfficheur()
		{
			if (_MetierDebit == null ||
			    _MetierDebit.GetLigVteExterieur() ||
			    _MetierDebit.IsCorrection())
			{
				return false;
			}
			// When more than 10 items are waiting, the whole queue is dropped so the display does
			// not fall behind; this happens as a side effect of every check.
			if (ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Count > 10)
			{
				ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
			}
			
			return ParamIDirect.OptionIDirect.PortAfficheur != null && ParamIDirect.OptionIDirect.PortAfficheur.TypeDePort != TypeDePort.DP_PasDeProt;
		}
		
		/// <summary>
		/// After the debit changes state, the grids are redrawn and the pole display total is
		/// refreshed, which is enqueued only if it changed.
		/// </summary>
		public void RFDesactive()
		{
			if (_MetierDebit == null)
			{
				return;
			}
			
			_MetierDebit.RFDesactive();
			
			AfficheDebit();
			_AddAfficheurTotal();
		}
		
		/// <summary>
		/// Mirrors RFDesactive: changes the debit, redraws the grids and refreshes the display
		/// total.
		/// </summary>
		public void RFActive()
		{
			if (_MetierDebit == null)
			{
				return;
			}
			
			_MetierDebit.RFActive();
			
			AfficheDebit();
			_AddAfficheurTotal();
		}

		/// <summary>
		/// Only members can be edited. The client form opens on the member number, or on null when
		/// there is none, and when it closes the sale switches to the client that is active in the
		/// form.
		/// </summary>
		public void ModificationEMail()
		{
			if (_MetierDebit.IsMembre())
			{
				ClientsModif clientsModif = new ClientsModif();
				VForm record = clientsModif.CreateRecordWindow(_FenetreVente.GetForm());
				record.Owner = _FenetreVente.GetForm();
				record.ApresParentReactive += delegate(object sender, EventArgs e)
					{
						IBrowseRecordFormTemplate range = ((IBrowseRecordFormTemplateContainer)sender).GetContain();


						ChangeClient(Convert.ToInt64(range.GetActiveReference()));
					};
				long? NoCarteClientmembre = _MetierDebit.MetierCarteClient.GetCarteClientNoMembre();
				clientsModif.LoadData(NoCarteClientmembre.HasValue ? NoCarteClientmembre.GetValueOrDefault().ToString() : null);
			}
		}

		/// <summary>
		/// Builds the information panel HTML in this order: debit code and cashier, or the seller;
		/// alerts; vouchers; client; card; payments. Each block's CSS is registered before its
		/// generation. With no window or no debit, the panel is emptied.
		/// </summary>
		internal void InformationHtml()
		{
			if (this._FenetreVente != null && _MetierDebit != null)
			{
				var miniHtml = new MiniHtmlWriter();
				miniHtml.Titre = "Information";

				// A saved debit shows its number and cashier; a new debit shows the seller only
				// when the seller differs from the cashier.
				if (!_MetierDebit.IsCreation())
				{
					miniHtml.Body.AddRange(_HTMLCodeDebit.Generation(_MetierDebit.GetLigVteNDebit().Value, _MetierDebit.GetLigVteDebitEnAttente()));
					miniHtml.Body.AddRange(_HTMLVendeur.Generation(_MetierDebit.GetCaissier()));
				}
				else if (_MetierDebit.GetVendeur().Code_Vendeur != _MetierDebit.GetCaissier().Code_Vendeur)
				{
					miniHtml.Body.AddRange(_HTMLVendeur.Generation(_MetierDebit.GetVendeur()));
				}

				_HTMLAlerte.AddCSS(miniHtml.CSS);
				miniHtml.Body.AddRange(_HTMLAlerte.Generation(_MetierDebit));

				_HTMLBons.AddCSS(miniHtml.CSS);
				miniHtml.Body.AddRange(_HTMLBons.Generation(_MetierDebit));

				if (_MetierDebit.IsMembre())
				{
					miniHtml.Body.AddRange(_HTMLClient.Generation(_MetierDebit.MetierCarteClient));
				}

				if (_MetierDebit.IsCarte())
				{
					_HTMLCarte.AddCSS(miniHtml.CSS);
					_HTMLClient.AddCSS(miniHtml.CSS);

					miniHtml.Body.AddRange(_HTMLCarte.Generation(_MetierDebit));
				}

				_HTMLReglement.AddCSS(miniHtml.CSS);
				miniHtml.Body.AddRange(_HTMLReglement.Generation(_MetierDebit));

				string textHtml = miniHtml.GenerationHtml();

				this._FenetreVente.InfoHtml = textHtml;
			}
			else
			{
				this._FenetreVente.InfoHtml = "";
			}
		}
		
		/// <summary>
		/// Outside the Vente phase, when change is still owed, shows the previous change negated;
		/// otherwise shows the remaining total. Both use TailleDecimal decimals, so with 2 decimals
		/// a TotalDebit of 12.5 shows as 12.50 followed by the currency symbol.
		/// </summary>
		public string StringTotal()
		{
			if (_PhaseDeVente != PhaseDeVente.Vente && RenduMonnaies != 0)
			{
				return string.Format("Précédent rendu\n{0:n" + Parametre.CurrentUser.Params.LocalComportement.TailleDecimal + "} {1}",
				                     -RenduMonnaies, _MetierJourneeVente.GetSymboleMonnaire()).Trim();
			}
			else
			{
				return string.Format("{0:n" + Parametre.CurrentUser.Params.LocalComportement.TailleDecimal + "} {1}",
				                     TotalDebit, _MetierJourneeVente.GetSymboleMonnaire());
			}
		}
		
		/// <summary>
		/// After the detail grid is rebuilt, the totals are recalculated and the modified flag is
		/// reset; focus returns to the search control only once per request, because the flag is
		/// cleared afterwards.
		/// </summary>
		void ListDetvte_ApresConstructionListe(object sender, Listes.EventBrowseArgs e)
		{
			CalculTotalDetail();
			_ModifDetail = false;
			if (_FocusGeneDetail)
			{
				this._FenetreVente.ControlRecherche.Focus();
			}
			
			_FocusGeneDetail = false;
		}
		
		/// <summary>
		/// Rebuilding the payment grid refreshes the total text shown on the window.
		/// </summary>
		void ListReglement_ApresConstructionListe(object sender, Listes.EventBrowseArgs e)
		{
			_FenetreVente.TotalDebit = StringTotal();
		}
		
		/// <summary>
		/// Locks this instance while the grids, note, cashier field, totals and HTML panel are
		/// reloaded. With no debit, the grids and the three totals are cleared.
		/// </summary>
		public void AfficheDebit()
		{
			lock (this)
			{
				if (_MetierDebit == null)
				{
					this._FenetreVente.ListDetvte.Liste.Clear();
					this._FenetreVente.ListReglement.Liste.Clear();
					this._FenetreVente.Note = "";

					TotalDetVte = 0;
					TotalReg = 0;
					TotalQte = 0;
				}
				else
				{
					// Payment totals are recalculated before the grids are bound, so the displayed
					// totals match the lists.
					_ReCalculTotalReg(true);
					
					MetierDebit.Vendeur Vendeur = _MetierDebit.GetCaissier();
					
					this._FenetreVente.ListDetvte.Liste = _MetierDebit.GetDetVtes();
					
					this._FenetreVente.ListReglement.Liste = _MetierDebit.GetModRegs(false, null);
					this._FenetreVente.Note = _MetierDebit.GetLigVteLibelle();
					
					(this._FenetreVente.ControlCaissier as AvRechFile).FixeValeur(Vendeur.No_Vendeur.ToString(),
					                                              ProcedureFormatage.NomVendeur(Parametre.CurrentUser.Params, null, new string[] { Vendeur.Code_Vendeur.ToString(), Vendeur.Nom, Vendeur.Prenom }));
				}
				// Both grids are regenerated synchronously in every case, followed by the HTML
				// panel.
				this._FenetreVente.ListDetvte.GeneListeNonThread();
				
				this._FenetreVente.ListReglement.GeneListeNonThread();
				
				InformationHtml();
			}
		}
		
		/// <summary>
		/// Lecture Photo
		/// </summary>
		public void LecturePhoto()
		{
			if (this._FenetreVente.Photo)
			{
				if (this._FenetreVente.ListDetvte.SelectValide())
				{
					MetierDebit.DetVte detvt = (MetierDebit.DetVte)this._FenetreVente.ListDetvte.ChampDeReference;
					
					if (detvt.GetNoSequencePhoto().HasValue)
					{
						try
						{
							long nophoto = detvt.GetNoSequencePhoto().Value;
							if (this._FenetreVente.Diaporama != null)
							{
								if (nophoto != this._FenetreVente.Diaporama.NoDiaporama)
								{
									this._FenetreVente.Diaporama.NoDiaporama = nophoto;
								}
							}
						}
						catch
						{
							if (this._FenetreVente.Diaporama != null)
							{
								this._FenetreVente.Diaporama.NoDiaporama = 0;
							}
						}
					}
					else
					{
						if (this._FenetreVente.Diaporama != null)
						{
							this._FenetreVente.Diaporama.NoDiaporama = 0;
						}
					}
				}
				else if (this._FenetreVente.Diaporama != null)
				{
					this._FenetreVente.Diaporama.NoDiaporama = 0;
				}
			}
		}
		
		public void MessageCPDoublons()
		{
			MessageBox.Show(_FenetreVente.GetForm(), LoadPack.Translate("La carte pré-payée est déjà utilisée dans ce débit"),
			                LoadPack.Translate("Carte pré-payée ignorée"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		
		/// <summary>
		/// Starts the on-screen keyboard the first time and restarts the same process if it has
		/// exited; a failure to start is logged as a warning and is not thrown.
		/// </summary>
		public void OpenClavierTactile()
		{
			try
			{
				if (_ProcessClaviers == null)
				{
					_ProcessClaviers = new System.Diagnostics.Process();
					System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
					info.FileName = @"osk.exe";
					info.WorkingDirectory = @"%HOMEDRIVE%%HOMEPATH%";

					_ProcessClaviers.StartInfo = info;
					_ProcessClaviers.Start();
				}
				else
				{
					if (_ProcessClaviers.HasExited)
					{
						_ProcessClaviers.Start();
					}
				}
				
			}
			catch (Exception ex)
			{
				ULog.AppLog.Warning(new UEG_Exception(ex, 16777264));
			}
		}
		
		/// <summary>
		/// Collapses the panel of each disabled keyboard, then reads the enabled layouts from the
		/// database as XML. A layout that cannot be read leaves its keyboard null, so Tactile skips
		/// that side.
		/// </summary>
		void ParamVente_ChangementDeClavier(object sender, EventArgs e)
		{
			if (!ParamVente.OptionVente.TactileBas && _FenetreVente.SplitContainerBas != null)
			{
				_FenetreVente.SplitContainerBas.Panel2Collapsed = true;
			}
			
			if (!ParamVente.OptionVente.TactileDroite && _FenetreVente.SplitContainerDroite != null)
			{
				_FenetreVente.SplitContainerDroite.Panel2Collapsed = true;
			}
			
			ToucheTactilesXML ToucheTactilesXMLBas = null;
			ToucheTactilesXML ToucheTactilesXMLDroit = null;
			
			SGBDM.Action(_FenetreVente.GetForm(),
			             delegate(ContexteFrontEnd c)
			             {
			             	if (ParamVente.OptionVente.TactileBas)
			             	{
			             		// Quotes are doubled so that the configured number fits inside the
			             		// SQL string literal.
			             		c.SQLReader("SELECT donnees FROM clavierstactile WHERE no_clavierstactile = '" + ("" + ParamVente.OptionVente.No_TactileBas).Replace("'", "''") + "'",
			             		            delegate(SQLReaderResult data)
			             		            {
			             		            	ToucheTactilesXMLBas = TemplateObjet.SerializableXml<ToucheTactilesXML>.LoadFromXML(data.DataReader.GetString(0));
			             		            });
			             	}
			             	if (ParamVente.OptionVente.TactileDroite)
			             	{
			             		c.SQLReader("SELECT donnees FROM clavierstactile WHERE no_clavierstactile = '" + ("" + ParamVente.OptionVente.No_TactileDroite).Replace("'", "''") + "'",
			             		            delegate(SQLReaderResult data)
			             		            {
			             		            	ToucheTactilesXMLDroit = TemplateObjet.SerializableXml<ToucheTactilesXML>.LoadFromXML(data.DataReader.GetString(0));
			             		            });
			             	}
			             },
			             delegate(Traitment t)
			             {
			             	if (ToucheTactilesXMLBas != null)
			             	{
			             		_TactileDeBas = ToucheTactilesXMLBas.GetToucheTactiles();
			             		_TailleTactileDeBas = ToucheTactilesXMLBas.Taille;
			             	}
			             	else
			             	{
			             		_TactileDeBas = null;
			             	}
			             	
			             	if (ToucheTactilesXMLDroit != null)
			             	{
			             		_TactileDeDroite = ToucheTactilesXMLDroit.GetToucheTactiles();
			             		_TailleTactileDeDroite = ToucheTactilesXMLDroit.Taille;
			             	}
			             	else
			             	{
			             		_TactileDeDroite = null;
			             	}
			             	
			             	Tactile();
			             });

		}
		
		/// <summary>
		/// niveau 0 lays out both keyboards, 1 only the right one and 2 only the bottom one. A side
		/// is skipped when its container, its control or its layout is missing.
		/// </summary>
		void Tactile(int niveau = 0)
		{
			if (_FenetreVente.SplitContainerDroite != null &&
			    _FenetreVente.TactileDroite != null &&
			    _TactileDeDroite != null)
			{
				if (niveau == 0 || niveau == 1)
				{
					this._FenetreVente.TactileDroite.Build(_TactileDeDroite, _TailleTactileDeDroite, true);
					
					// The splitter leaves exactly the keyboard's width at the right. For example,
					// 1024 − 300 − 4 − 2 gives 718; any result of 0 or less is clamped to 10.
					int taillebasD = this._FenetreVente.SplitContainerDroite.Width - this._FenetreVente.TactileDroite.Width -
						this._FenetreVente.SplitContainerDroite.SplitterWidth - 2;

					if (taillebasD <= 0)
					{
						taillebasD = 10;
					}
					
					this._FenetreVente.SplitContainerDroite.SplitterDistance = taillebasD;
					if (this._FenetreVente.SplitContainerDroite.Panel2Collapsed)
					{
						this._FenetreVente.SplitContainerDroite.Panel2Collapsed = false;
					}
				}
			}

			if (_FenetreVente.SplitContainerBas != null &&
			    _FenetreVente.TactileBas != null &&
			    _TactileDeBas != null)
			{
				if (niveau == 0 || niveau == 2)
				{
					_FenetreVente.TactileBas.Build(_TactileDeBas, _TailleTactileDeBas, false);

					// Same rule vertically: container height minus keyboard height, splitter width
					// and 2, with a minimum of 10.
					int taillebasD = _FenetreVente.SplitContainerBas.Height - _FenetreVente.TactileBas.Height - _FenetreVente.SplitContainerBas.SplitterWidth -
						2;

					if (taillebasD <= 0)
					{
						taillebasD = 10;
					}
					
					_FenetreVente.SplitContainerBas.SplitterDistance = taillebasD;
					
					if (_FenetreVente.SplitContainerBas.Panel2Collapsed)
					{
						_FenetreVente.SplitContainerBas.Panel2Collapsed = false;
					}
				}
			}
		}
		
		public bool Validation
		{
			get { return _Validation; }
			set { _Validation = value; }
		}
		#region TotalReg
		/// <summary>
		/// Setting either TotalReg or TotalDetVte recomputes TotalDebit as TotalDetVte − TotalReg
		/// under _Mutex. For example, 50 − 20 gives 30.
		/// </summary>
		public decimal TotalReg
		{
			get { return _TotalReg; }
			set
			{
				lock (_Mutex)
				{
					_TotalReg = value;
					_TotalDebit = _TotalDetVte - _TotalReg;
				}
			}
		}
		#endregion
		#region TotalDetVte
		public decimal TotalDetVte
		{
			get { return _TotalDetVte; }
			set
			{
				lock (_Mutex)
				{
					_TotalDetVte = value;
					_TotalDebit = _TotalDetVte - _TotalReg;
				}
			}
		}
		#endregion
		#region TotalDebit
		/// <summary>
		/// Read-only; it changes only through the two setters above.
		/// </summary>
		public decimal TotalDebit
		{
			get { return _TotalDebit; }
		}
		#endregion
		#region RenduMonnaies
		/// <summary>
		/// Read-only here; the change-due display and StringTotal both show its negation.
		/// </summary>
		public decimal RenduMonnaies
		{
			get { return _RenduMonnaies; }
		}
		#endregion
	}
}
