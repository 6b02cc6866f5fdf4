/*
 * Holds the helper objects that the sales screen uses for work that runs first against the
 * database and then on the form. That work covers loading customer orders into the sale, resuming
 * a seller's sale, saving a finished sale and printing or emailing its ticket, waiting for a
 * customer to claim a ticket, building an invoice and printing prepaid cards. Most of these
 * classes pair a method that takes a database context with a follow-up method that updates the
 * window afterwards. State passes between the two steps only through public fields, so callers
 * must fill those fields first. FinVenteData, ImpressionTicketData and AppelImpressionData point
 * at each other, so a print type set in one is the value the others later read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AvForm;
using AvSaisie.Lieur;
using CustomReports;
using DesignProgress;
using ImpressionDirect;
using LienSGBDM;
using LoadResources;
using logger;
using piu_ClientApi.ExternalApi;
using norteRo.Metier.Mouvement;
using static norteRo.QueVeuxTu;
using piu_Ventes;
using piu_Ventes.CdeClient;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using Ventes.GestionVente;
using VReport.Formaters;

namespace Ventes
{
	public partial class OVentesNF525 : IOVentesNF525
	{
		private sealed partial class bp
		{
			/// <summary>
			/// Reads the selected ids, loads those orders and keeps only quotes and orders. It
			/// collects the criterion ids of their lines and the size ids of details that still
			/// have quantity to deliver. It then queries one code per criterion/size pair into dic
			/// for ApresChargeCommandesClients to use. When nothing is usable it leaves ccs null,
			/// so the follow-up step does nothing.
			/// </summary>
			internal void ChargeCommandesClients(Traitment Source, ProgressStats Stats)
			{
				List<string> list = new List<string>();
				// The cast assumes ChargeDesSelection holds an object array; any other value
				// throws InvalidCastException.
				foreach (object value in (object[])this.e.ChampsDeSelection)
				{
					list.Add(Convert.ToString(value));
				}
				this.ccs = MetierCdeClient.LoadFromCdeClients(new ContexteFrontEnd(Source), list);
				List<MetierCdeClient> list2 = new List<MetierCdeClient>();
				List<string> list3 = new List<string>();
				List<string> list4 = new List<string>();
				foreach (MetierCdeClient metierCdeClient in this.ccs)
				{
					if (metierCdeClient.TypeCommande == MetierCdeClient.TypeCdeClient.Devis || metierCdeClient.TypeCommande == MetierCdeClient.TypeCdeClient.Commande)
					{
						list2.Add(metierCdeClient);
						foreach (MetierCdeClient.SiLigCdeCli siLigCdeCli in metierCdeClient.GetSiLigCdeClis())
						{
							list3.Add(siLigCdeCli.NoCritmod.ToString());
							foreach (MetierCdeClient.SiDetCdeCli siDetCdeCli in siLigCdeCli.GetSiDetCdeClis(false))
							{
								// This uses the same QteRestante > 0 filter as
								// ApresChargeCommandesClients, so every pair looked up there was
								// part of this query.
								if (siDetCdeCli.QteRestante > 0L)
								{
									list4.Add(siDetCdeCli.NoLibTaille.ToString());
								}
							}
						}
					}
				}
				this.ccs = list2;
				// Any empty list would produce an empty IN() clause, so the load stops here and
				// the follow-up sees null.
				if (this.ccs.Count == 0 || list3.Count == 0 || list4.Count == 0)
				{
					this.ccs = null;
					return;
				}
				StringBuilder stringBuilder = new StringBuilder();
				// GROUP BY gives one row per criterion/size pair, and MIN picks a single code when
				// several codes match that pair. The two IN filters are independent, so pairs that
				// are not in the orders can also return rows; they only add unused entries.
				stringBuilder.Append("SELECT DISTINCT MIN(c.code), cc.no_libtaille, cc.no_critmod ");
				stringBuilder.Append("FROM code AS c ");
				stringBuilder.Append("LEFT JOIN critcode AS cc ON(c.no_code = cc.no_code) ");
				stringBuilder.Append("WHERE ");
				stringBuilder.AppendFormat("cc.no_critmod IN({0}) AND ", StringSQL.GenerationIN(list3));
				stringBuilder.AppendFormat("cc.no_libtaille IN({0}) ", StringSQL.GenerationIN(list4));
				stringBuilder.Append("GROUP BY cc.no_critmod, cc.no_libtaille ");
				SQLDirectReader sqlDirectReader = new SQLDirectReader(SGBDM.ListeConnexions, stringBuilder.ToString());
				sqlDirectReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
				{
					while (SqlDataResult.DataReader.Read())
					{
						Reader.CancelCheck();
						// The key is criterion then size, for example "12-3". It must match the
						// key built in ApresChargeCommandesClients exactly. Column 2 is no_critmod
						// and column 1 is no_libtaille.
						string text = string.Format("{0}-{1}", SqlDataResult.DataReader.GetString(2), SqlDataResult.DataReader.GetString(1));
						// The first code stored for a key wins; entries already in dic from an
						// earlier load are kept unchanged.
						if (!this.dic.ContainsKey(text))
						{
							this.dic.Add(text, SqlDataResult.DataReader.GetString(0).Trim());
						}
					}
				};
				sqlDirectReader.Execute(new object[]
				{
					this.source
				});
			}

			/// <summary>
			/// Runs after the load. It does nothing if the load failed or left ccs null. Otherwise
			/// it attaches each accepted order to the current sale and adds every detail with
			/// remaining quantity as an item to sell, at its remaining quantity and remaining TTC
			/// price.
			/// </summary>
			internal void ApresChargeCommandesClients(Traitment Source, Exception Error, ref bool ExceptionHandled)
			{
				if (Error == null)
				{
					if (this.ccs == null)
					{
						return;
					}
					// Only the first order's member is used, and only when the sale has no member
					// yet.
					long? noMembre = this.ccs[0].NoMembre;
					if (!this.qo._MetierDebit.IsMembre() && noMembre != null)
					{
						this.qo.ChangeClient(new long?(Convert.ToInt64(noMembre)));
					}
					this.qo._FenetreVente.ControlRecherche.Focus();
					int num = 0;
					foreach (MetierCdeClient metierCdeClient in this.ccs)
					{
						if (metierCdeClient.DateValiditeAnnulation != null)
						{
							DateTime? dateValiditeAnnulation = metierCdeClient.DateValiditeAnnulation;
							// A DateTime.MinValue date counts as no date. An order expired before
							// the sale date needs a Yes from the user; the default button is No.
							if ((dateValiditeAnnulation == null || !(dateValiditeAnnulation.GetValueOrDefault() == DateTime.MinValue)) && metierCdeClient.DateValiditeAnnulation < this.qo._MetierJourneeVente.GetEntVteDateVte() && MessageBox.Show(this.qo._FenetreVente.GetForm(), LoadPack.StringFormat("La {0} : {1} n'est plus valide.\nVoulez-vous quand même l'accepter?", new object[]
							{
								EnumDescription.ReturnDescription(metierCdeClient.TypeCommande).ToLower(),
								metierCdeClient.CodeCdeFormated
							}), LoadPack.Translate("Attention"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
							{
								// A declined order is skipped completely: it is not attached and
								// none of its lines are added.
								continue;
							}
						}
						this.qo._MetierDebit.AddCdeClis(Convert.ToInt64(metierCdeClient.NoSiEntCdeCli));
						foreach (MetierCdeClient.SiLigCdeCli siLigCdeCli in metierCdeClient.GetSiLigCdeClis())
						{
							foreach (MetierCdeClient.SiDetCdeCli siDetCdeCli in siLigCdeCli.GetSiDetCdeClis(false))
							{
								if (siDetCdeCli.QteRestante > 0L)
								{
									num++;
									string text = string.Format("{0}-{1}", siLigCdeCli.NoCritmod, siDetCdeCli.NoLibTaille);
									// The dic indexer throws KeyNotFoundException when the query
									// returned no code for this criterion/size pair.
									this.qo.AddArticle(new long?(Convert.ToInt64(siLigCdeCli.NoCritmod)), new long?(Convert.ToInt64(siDetCdeCli.NoLibTaille)), this.dic[text], TAction.VENDRE, siDetCdeCli.QteRestante, null, 1, default(TypeQuarantaine), new decimal?(siDetCdeCli.PVTTTCRestante));
								}
							}
						}
					}
					// num counts added items. When every order was declined or had nothing
					// remaining, the sale is redisplayed here instead.
					if (num == 0)
					{
						this.qo.AfficheDebit();
					}
				}
			}
		}

		/// <summary>
		/// Resumes work for a seller typed in by code: ChargeDebitVendeur runs with a database
		/// context, then AfficheDebitVendeur decides what to show.
		/// </summary>
		private sealed class RepriseVendeurData
		{
			/// <summary>
			/// Pauses the sale being entered and resolves the seller code to no_vendeur through
			/// LitVendeur. It then asks the sales day for that seller's sale and the count cpt.
			/// </summary>
			internal void ChargeDebitVendeur(ContexteFrontEnd c)
			{
				if (this.vente._MetierDebit.IsSaisie())
				{
					this.vente._MetierDebit.Pause();
				}
				long codeVendeur;
				// Only an optional leading sign is allowed, so "-5" parses while " 5" or "5.0"
				// throw FormatException. This happens before nom is placed into the query text.
				if (!long.TryParse(this.nom, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out codeVendeur))
				{
					throw new FormatException(LoadPack.Translate("Code vendeur invalide"));
				}
				string text = string.Format(CultureInfo.InvariantCulture, "SELECT no_vendeur From vendeur WHERE code_vendeur = {0}", this.nom);
				// The callback delegate is created once and kept in lectureVendeur for repeated
				// calls.
				c.SQLReader(text, this.lectureVendeur ?? (this.lectureVendeur = new Action<SQLReaderResult>(this.LitVendeur)));
				// LitVendeur must already have set no_vendeur during SQLReader. If no row matched,
				// no_vendeur keeps its previous value, which is null on a new object.
				this.metierdebit = this.vente._MetierJourneeVente.GetMetierDebit(this.no_vendeur, out this.cpt);
			}

			internal void LitVendeur(SQLReaderResult data)
			{
				this.no_vendeur = new long?(data.DataReader.GetInt64(0));
			}

			/// <summary>
			/// With more than one sale for the seller, it opens the waiting list for that seller.
			/// With exactly one it resumes it, and with none it starts a new sale for the seller.
			/// </summary>
			internal void AfficheDebitVendeur(Traitment t)
			{
				if (this.cpt > 1)
				{
					// Pending keystrokes are processed before the owned window opens.
					SendKeys.Flush();
					ListeDebitAttenteNF525 listeDebitAttenteNF = new ListeDebitAttenteNF525(this.vente._MetierJourneeVente, true);
					listeDebitAttenteNF.SetVendeur(this.no_vendeur);
					listeDebitAttenteNF.ApresParentReactive += delegate(object sender, EventArgs e)
					{
						if (listeDebitAttenteNF.MetierDebit != null)
						{
							this.vente._RepriseDebit(listeDebitAttenteNF.MetierDebit);
						}
					};
					// The method returns right after showing the list; resuming happens later, in
					// the ApresParentReactive handler, and only if a sale was picked.
					listeDebitAttenteNF.ShowOwned(this.vente._FenetreVente.GetForm());
					return;
				}
				if (this.metierdebit != null)
				{
					this.vente._RepriseDebit(this.metierdebit);
					return;
				}
				this.vente.InitNewDebit(this.no_vendeur, null, false, "", null);
			}

			public OVentesNF525 vente;

			public string nom;

			public long? no_vendeur;

			public MetierDebit metierdebit;

			public int cpt;

			public Action<SQLReaderResult> lectureVendeur;
		}

		/// <summary>
		/// Handler for the waiting list closing; it reaches the sales screen through reprise, so
		/// reprise must be set before the list closes.
		/// </summary>
		private sealed class RepriseAttenteData
		{
			internal void ApresListeAttente(object sender, EventArgs e)
			{
				if (this.listeAttente.MetierDebit != null)
				{
					this.reprise.vente._RepriseDebit(this.listeAttente.MetierDebit);
				}
			}

			public ListeDebitAttenteNF525 listeAttente;

			public OVentesNF525.RepriseVendeurData reprise;
		}

		private sealed class FinVenteData
		{
			/// <summary>
			/// Turns a failed data check into a hotspot message on the search control. Codes 15 to
			/// 17 pass the sale's error description as an argument. Codes with no case, such as 11,
			/// 14, 19, 21 and above, or zero and below, use the default message with the
			/// description passed twice.
			/// </summary>
			internal void CheckDataErreur(object sender, CMetier.CheckDataEventArgs e)
			{
				switch (e.Erreur)
				{
				case 1:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150994968);
					return;
				case 2:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995067);
					return;
				case 3:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995068);
					return;
				case 4:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995069);
					return;
				case 5:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995070);
					return;
				case 6:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995071);
					return;
				case 7:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995072);
					return;
				case 8:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995073);
					return;
				case 9:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995074);
					return;
				case 10:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995075);
					return;
				case 12:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995082);
					return;
				case 13:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995085);
					return;
				case 15:
				case 16:
				case 17:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, new UEG_Error(16777399, new object[]
					{
						this.vente._MetierDebit.DescriptionError(e.Erreur)
					}));
					return;
				case 18:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995092);
					return;
				case 20:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, 150995108);
					return;
				default:
					new VCtrlHotSpot(this.vente._FenetreVente.ControlRecherche, new UEG_Error(150995109, new object[]
					{
						this.vente._MetierDebit.DescriptionError(e.Erreur),
						this.vente._MetierDebit.DescriptionError(e.Erreur)
					}));
					return;
				}
			}

			/// <summary>
			/// Runs Sauvegarde with a database context and then FinSauvegarde; both delegates are
			/// created once and reused.
			/// </summary>
			internal void LanceSauvegarde()
			{
				SGBDM.Action(this.vente._FenetreVente.GetForm(), this.sauvegardeAction ?? (this.sauvegardeAction = new Action<ContexteFrontEnd>(this.Sauvegarde)), this.finSauvegardeAction ?? (this.finSauvegardeAction = new Action<Traitment>(this.FinSauvegarde)), null, true);
			}

			/// <summary>
			/// Saves the sale while holding a lock on it, then runs the detaxe request and
			/// finalisation for each payment tagged with a detaxe condition. Finally it reloads the
			/// sale from the database by its line id. The reloaded object replaces
			/// vente._MetierDebit and is also kept in metierdebit for printing.
			/// </summary>
			internal void Sauvegarde(ContexteFrontEnd c)
			{
				lock (this.vente._MetierDebit)
				{
					this.vente._MetierDebit.Sauvegarde(c, true);
					foreach (MetierDebit.ModReg modReg in this.vente._MetierDebit.GetModRegs(false, null))
					{
						// The is-test already fails on null, so only payments carrying a
						// ConditionMode tag go further.
						if (modReg.TagDetaxe != null && modReg.TagDetaxe is SolPayApi.POSSoftBeginRequestDetaxResult.ConditionMode)
						{
							SolPayApi.POSSoftBeginRequestDetaxResult.ConditionMode conditionMode = modReg.TagDetaxe as SolPayApi.POSSoftBeginRequestDetaxResult.ConditionMode;
							SolPayApi.POSSoftBeginRequestDetaxResult posSoftBeginRequestDetaxResult;
							string text = SolPayApi.AddDetaxe(c, this.vente._MetierDebit, out posSoftBeginRequestDetaxResult);
							if (posSoftBeginRequestDetaxResult != null)
							{
								this.vente.ActionDetaxe(modReg, conditionMode.IdCondition.ToString(), conditionMode.IdMode, posSoftBeginRequestDetaxResult);
								// url is overwritten for each qualifying payment, so the last one
								// kept is the one opened later.
								this.url = SolPayApi.FinaliseDetaxe(c, this.vente._MetierDebit, text, modReg, conditionMode.IdCondition.ToString(), conditionMode.IdMode);
							}
						}
					}
					// Value throws InvalidOperationException if the saved sale still has no line
					// id.
					this.vente._MetierDebit = this.vente._MetierJourneeVente.LoadDebit(c, this.vente._MetierDebit.GetLigVteNoLigVte().Value);
					this.metierdebit = this.vente._MetierDebit;
				}
			}

			/// <summary>
			/// With the mail option on, a sale that is not marked exterior and a ticket setting
			/// other than 0, it shows the print dialog and leaves the choice to
			/// AppelImpressionData. Otherwise it uses type 1 (customer copy), finishes the ticket
			/// and opens url. In that branch the final check launches ImprimeTicket.
			/// </summary>
			internal void FinSauvegarde(Traitment t)
			{
				OVentesNF525.ImpressionTicketData impression = new OVentesNF525.ImpressionTicketData();
				impression.finVente = this;
				impression.typedeImpressionTicket = 0;
				if (this.vente.parametreOnly.OptionsTicketMail && !this.metierdebit.GetLigVteExterieur() && this.vente._FenetreVente.Ticket != 0)
				{
					OVentesNF525.AppelImpressionData appel = new OVentesNF525.AppelImpressionData();
					appel.impressionTicket = impression;
					appel.appelImpression = new AppelImpression(this.metierdebit);
					if (this.metierdebit.IsMembre())
					{
						if (this.metierdebit.MetierCarteClient.IsMail)
						{
							appel.appelImpression.Email = this.metierdebit.MetierCarteClient.GetMembreMail1();
						}
						appel.appelImpression.NoMembre = this.metierdebit.MetierCarteClient.GetCarteClientNoMembre();
					}
					appel.appelImpression.OnImpression = true;
					appel.appelImpression.Caisse = true;
					appel.appelImpression.ApresParentReactive += appel.ApresAppelImpression;
					appel.appelImpression.ShowOwned(this.vente._FenetreVente.GetForm());
				}
				else
				{
					impression.typedeImpressionTicket = 1;
					this.vente.FinImpressionTicket(this.metierdebit, this.metierdebitold, this.isclone, ref this.url, "", impression.typedeImpressionTicket);
					// The link is opened only when it is not empty and the user parameter
					// ParamsSolPayOpen is on.
					if (this.url != "" && Parametre.CurrentUser.Params.GetBool("ParamsSolPayOpen"))
					{
						Process.Start(this.url);
					}
				}
				if (impression.typedeImpressionTicket != 0)
				{
					SGBDM.Action(this.vente._FenetreVente.GetForm(), new Action<ContexteFrontEnd>(impression.ImprimeTicket), null, null, true);
				}
			}

			/// <summary>
			/// Starts a new sale only when the current one exists and has already been saved,
			/// meaning it has a line id.
			/// </summary>
			internal void NouveauDebit()
			{
				if (this.vente._MetierDebit != null)
				{
					if (this.vente._MetierDebit.GetLigVteNoLigVte() != null)
					{
						this.vente.InitNewDebit(null, null, false, "", null);
						this.vente.AfficheDebit();
					}
				}
			}

			public OVentesNF525 vente;

			public string url;

			public MetierDebit metierdebit;

			public MetierDebit metierdebitold;

			public bool isclone;

			public Action<ContexteFrontEnd> sauvegardeAction;

			public Action<Traitment> finSauvegardeAction;
		}

		/// <summary>
		/// Print types: 1 prints the customer copy, 2 or 3 send by email, and 0 or any other value
		/// prints nothing. ImprimeDocument and ImprimeTicket dispatch the same way.
		/// </summary>
		private sealed class ImpressionTicketData
		{
			internal void ImprimeDocument(ContexteFrontEnd c)
			{
				int num = this.typedeImpressionTicket;
				if (num == 1)
				{
					this.finVente.metierdebit.ImpressionDemandeClient(c, true);
					return;
				}
				if (num != 2 && num != 3)
				{
					return;
				}
				this.finVente.metierdebit.ImpressionEmail(c, true);
			}

			internal void ImprimeTicket(ContexteFrontEnd c)
			{
				int num = this.typedeImpressionTicket;
				if (num == 1)
				{
					this.finVente.metierdebit.ImpressionDemandeClient(c, true);
					return;
				}
				if (num != 2 && num != 3)
				{
					return;
				}
				this.finVente.metierdebit.ImpressionEmail(c, true);
			}

			public int typedeImpressionTicket;

			public OVentesNF525.FinVenteData finVente;

			/// <summary>
			/// Built lazily by ApresAppelImpression. It reads typedeImpressionTicket when it runs,
			/// not when it is created.
			/// </summary>
			public Action<ContexteFrontEnd> impressionAction;
		}

		private sealed class AppelImpressionData
		{
			/// <summary>
			/// Maps the dialog result to a print type: OK gives 2, Yes gives 1, Abort gives 3 and
			/// Cancel gives 0, and then the ticket is finished with the chosen email. Any other
			/// result opens the drawer if the sale needs it and starts a new sale. In that case the
			/// type keeps its earlier value, which is 0 when set by FinSauvegarde, so nothing is
			/// printed.
			/// </summary>
			internal void ApresAppelImpression(object sender2, EventArgs e2)
			{
				if (this.appelImpression.DialogResult == DialogResult.OK || this.appelImpression.DialogResult == DialogResult.Yes || this.appelImpression.DialogResult == DialogResult.Abort || this.appelImpression.DialogResult == DialogResult.Cancel)
				{
					this.impressionTicket.typedeImpressionTicket = 2;
					if (this.appelImpression.DialogResult == DialogResult.Yes)
					{
						this.impressionTicket.typedeImpressionTicket = 1;
					}
					if (this.appelImpression.DialogResult == DialogResult.Abort)
					{
						this.impressionTicket.typedeImpressionTicket = 3;
					}
					if (this.appelImpression.DialogResult == DialogResult.Cancel)
					{
						this.impressionTicket.typedeImpressionTicket = 0;
					}
					// url is passed by reference, so FinImpressionTicket can change the link that
					// is checked just below.
					this.impressionTicket.finVente.vente.FinImpressionTicket(this.impressionTicket.finVente.metierdebit, this.impressionTicket.finVente.metierdebitold, this.impressionTicket.finVente.isclone, ref this.impressionTicket.finVente.url, this.appelImpression.Email, this.impressionTicket.typedeImpressionTicket);
				}
				else
				{
					if (this.impressionTicket.finVente.metierdebit.IsOpenTiroir())
					{
						// Opening the drawer goes through a database action because OpenTiroir
						// takes a context.
						SGBDM.Action(this.impressionTicket.finVente.vente._FenetreVente.GetForm(), delegate(ContexteFrontEnd c)
						{
							ParamIDirect.OptionIDirect.PortTiroir.OpenTiroir(c);
						}, null, null, true);
					}
					if (this.impressionTicket.finVente.vente._MetierDebit != null && this.impressionTicket.finVente.vente._MetierDebit.GetLigVteNoLigVte() != null)
					{
						this.impressionTicket.finVente.vente.InitNewDebit(null, null, false, "", null);
						this.impressionTicket.finVente.vente.AfficheDebit();
					}
				}
				if (this.impressionTicket.finVente.url != "" && Parametre.CurrentUser.Params.GetBool("ParamsSolPayOpen"))
				{
					Process.Start(this.impressionTicket.finVente.url);
				}
				// Cancel sets 0, so no print action is launched.
				if (this.impressionTicket.typedeImpressionTicket != 0)
				{
					AvForm.VForm form = this.impressionTicket.finVente.vente._FenetreVente.GetForm();
					Action<ContexteFrontEnd> impressionAction;
					if ((impressionAction = this.impressionTicket.impressionAction) == null)
					{
						impressionAction = (this.impressionTicket.impressionAction = delegate(ContexteFrontEnd c)
						{
							if (this.impressionTicket.typedeImpressionTicket == 1)
							{
								this.impressionTicket.finVente.metierdebit.ImpressionDemandeClient(c, true);
								return;
							}
							if (this.impressionTicket.typedeImpressionTicket == 2 || this.impressionTicket.typedeImpressionTicket == 3)
							{
								this.impressionTicket.finVente.metierdebit.ImpressionEmail(c, true);
							}
						});
					}
					SGBDM.Action(form, impressionAction, null, null, true);
				}
			}

			public AppelImpression appelImpression;

			public OVentesNF525.ImpressionTicketData impressionTicket;
		}

		private sealed class TicketClientData
		{
			/// <summary>
			/// Runs only for type 3. It posts the ticket about every 250 ms until the server marks
			/// it active, shows the returned PIN after the first reply, and then sends the ticket
			/// by email. The user can stop the wait through the progress cancel check.
			/// </summary>
			internal void AttenteTicketClient(Traitment t)
			{
				if (this.typedeImpressionTicket == 3)
				{
					long noLigVte = this.metierdebit.GetLigVteNoLigVte().Value;
					AvForm.VForm form = this.vente._FenetreVente.GetForm();
					Action<ContexteFrontEnd, Traitment> action = delegate(ContexteFrontEnd c, Traitment tt)
					{
						// The signature column is split on tabs and field index 2 is sent. A value
						// with fewer than three fields throws IndexOutOfRangeException.
						string[] array = ((string)c.SQLReader(string.Format("SELECT signature FROM ligvte WHERE no_ligvte = {0}", noLigVte))).Split(new char[]
						{
							'\t'
						});
						piu_ClientApi.ClientApi.Ticket.ClientTicket clientTicket = new piu_ClientApi.ClientApi.Ticket.ClientTicket(SGBDM.Replicateur.WebAPI.WebServiceURI + "/api/Ticket");
						clientTicket.SetSessionToken(SGBDM.Replicateur.WebAPI.SessionID);
						int num = 0;
						ApiPolaris.Ticket.Ticket.TicketInfo ticketInfo;
						do
						{
							ticketInfo = clientTicket.TicketPostTicketActif(new ApiPolaris.Ticket.Ticket.TicketInfo
							{
								noTicket = noLigVte,
								Signature = array[2],
								Montant = this.metierdebit.GetLigVtePVTTTC().Value
							}, default(CancellationToken), null);
							c.ProgressTraitment.CancelCheck();
							// The PIN step is shown only once, after the first reply; later
							// replies only poll.
							if (num == 0)
							{
								tt.Stats.ClearSteps();
								// For a numeric PIN such as 1234 the format "00 00" shows "12 34".
								tt.Stats.AddStep(new ProgressStep(LoadPack.StringFormat("Le numéro du ticket est : {0:00 00}", new object[]
								{
									ticketInfo.CodePin
								}), LoadPack.Translate("Donner ce code au client pour qu'il puisse télécharger son ticket"), false));
								tt.Stats.Invalidate();
							}
							num++;
							// 0xFA is 250 milliseconds between polls.
							Thread.Sleep(0xFA);
						}
						while (!ticketInfo.Activer);
						this.metierdebit.ImpressionEmail(c, true);
					};
					Action<Traitment> t2 = delegate(Traitment tt)
					{
					};
					// Returns true only when the error is a CancelException, which separates a
					// user cancel from other failures.
					Func<Traitment, Exception, bool> cancelCheck = delegate(Traitment tt, Exception Error)
					{
						CancelException ex = Error as CancelException;
						return ex != null;
					};
					MetierJourneeVente metierJourneeVente = this.vente._MetierDebit.MetierJourneeVente;
					long? noMagCaisse = default(long?);
					SGBDM.ActionTraitement(form, action, t2, cancelCheck, string.Format(metierJourneeVente.GetNumberFormatInfo(noMagCaisse), "Scan du QR-Code par le client", this.vente._MetierDebit.GetLigVtePVTTTC().Value), LoadPack.Translate("En attente d'attribution de numéro de ticket"), "...", new int?(1));
				}
			}

			/// <summary>
			/// Creates an invoice for the saved sale and renders its reports into one formatter, or
			/// returns null when there is no invoice or no report. When RechercherReg("ec") finds a
			/// payment, the due date is today plus FactDebitDelay days; for example, a delay of 30
			/// gives today + 30.
			/// </summary>
			internal IPrintableFormater CreeFacture(ContexteMetier ctx)
			{
				DateTime? value = null;
				if (this.metierdebit.RechercherReg("ec") != null)
				{
					value = new DateTime?(DateTime.Now.AddDays((double)Parametre.CurrentUser.Params.GetInt32("FactDebitDelay")));
				}
				MetierFacture metierFacture = MetierFacture.CreateOrFacture(ctx, this.metierdebit.GetLigVteNoLigVte().Value.ToString(), true, value, null, null, null, null, null, null, null, null, null, null, null, null);
				if (metierFacture != null)
				{
					bool flag = false;
					CustomReport[] facturesReports = MetierFacture.GetFacturesReports(ctx, new string[]
					{
						metierFacture.GetFactureNoFacture().ToString()
					}, ref flag, "Demande automatique", null);
					if (facturesReports != null && facturesReports.Length != 0)
					{
						// The output is marked SPECIMEN in isolated mode, in ModeEcoleCaisse, or
						// when GetFacturesReports set flag.
						CustomReportFormater customReportFormater = new CustomReportFormater((ctx.IsolatedMode || ctx.ModeEcoleCaisse) | flag, "SPECIMEN");
						foreach (CustomReport customReport in facturesReports)
						{
							customReport.RenderInto(ctx, customReportFormater, null);
						}
						return customReportFormater;
					}
				}
				return null;
			}

			/// <summary>
			/// Returns true only for the one UEG error id handled here, after showing a message;
			/// any other error returns false.
			/// </summary>
			internal bool ErreurFacture(Exception e)
			{
				UEG_Exception ueg_Exception = e as UEG_Exception;
				if (ueg_Exception != null && ueg_Exception.UError.IdErr == 16777378L)
				{
					MessageBox.Show(this.vente._FenetreVente.GetForm(), LoadPack.Translate("Impossible de générer une facture pour une vente sans article !"), LoadPack.Translate("Erreur"));
					return true;
				}
				return false;
			}

			public int typedeImpressionTicket;

			public string email;

			public MetierDebit metierdebit;

			public OVentesNF525 vente;

			public MetierDebit metierdebitold;
		}

		private sealed class EditionCartesData
		{
			public object _MutexEdition;

			public int ticket;

			public List<long> listCpCarte;

			public OVentesNF525.TicketClientData ticketClient;
		}

		private sealed class ImpressionCartesData
		{
			/// <summary>
			/// Holds the shared _MutexEdition lock while printing each prepaid card of listCpCarte,
			/// and signals the first event once the lock is held. Types 0 to 2 print the card
			/// ticket, with the mail flag on only when the option is enabled and the type is at
			/// most 1. When the type is not 1 and ParamsEditeTicketforceCP is on, the card is
			/// printed again with the flag forced on. For example, type 2 prints twice, first with
			/// the flag off and then with it on.
			/// </summary>
			internal void ImprimeCartes(ContexteFrontEnd c)
			{
				lock (this.editionCartes.ue._MutexEdition)
				{
					// The event is set inside the lock, so whoever waits on it resumes only after
					// this thread holds _MutexEdition.
					this.autoEvents2[0].Set();
					foreach (long noCPCarte in this.editionCartes.ue.listCpCarte)
					{
						MetierCPCarte metierCPCarte = MetierCPCarte.LoadFromCPCarte(c, noCPCarte);
						if (this.editionCartes.ue.ticketClient.typedeImpressionTicket < 3 && this.editionCartes.ue.ticketClient.typedeImpressionTicket >= 0)
						{
							ParamIDirect.OptionIDirect.PortTicket.TicketCartePrePayer(c, metierCPCarte, this.editionCartes.ue.ticketClient.email, this.editionCartes.ue.ticketClient.metierdebit, this.editionCartes.ue.ticketClient.vente.parametreOnly.OptionsTicketMail && !(this.editionCartes.ue.ticketClient.typedeImpressionTicket > 1));
						}
						if (this.editionCartes.ue.ticketClient.typedeImpressionTicket != 1 && Parametre.CurrentUser.Params.GetBool("ParamsEditeTicketforceCP"))
						{
							ParamIDirect.OptionIDirect.PortTicket.TicketCartePrePayer(c, metierCPCarte, this.editionCartes.ue.ticketClient.email, this.editionCartes.ue.ticketClient.metierdebit, true);
						}
					}
				}
			}

			public AutoResetEvent[] autoEvents2;

			public OVentesNF525.cu editionCartes;
		}

		private sealed partial class cp
		{
			public AutoResetEvent[] autoEvents2;

			public bool modeecole;

			public OVentesNF525.cu editionCartes;
		}
	}
}
