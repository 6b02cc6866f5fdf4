using System;
using TemplateObjet.API;

namespace Ventes.HtmlFormat 
{
	internal class HTMLAlerte 
	{
		private enum eAlerte
		{
			[System.ComponentModel.Description("Alerte")]
			Titre,
			DateEventMois,
			DateEventSemaine,
			DateEventJour,
			Credit,
			Avoir,
			ChDiff,
			Acompte,
			Arrhes,
			InvalideA,
			PerimeA,
			FidelisationActive,
			[System.ComponentModel.Description("Cadeaux")]
			bCadeaux,
			bMailOK,
			bMailErr,
		}

		/// <summary>
		/// Selector ids are the lower-cased names used in the anchor ids below. Renaming an eAlerte
		/// member without updating the matching selector loses its colour.
		/// </summary>
		public void AddCSS(System.Collections.Generic.List<string> CSS)
		{
			CSS.Add(string.Format("#dateeventmois {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
			CSS.Add(string.Format("#dateeventsemaine {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert2Html)));
			CSS.Add(string.Format("#dateeventjour {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert1Html)));
			CSS.Add("#tha_titre {background-color: #ff0000;}");
			CSS.Add(string.Format("#credit {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert1Html)));
			CSS.Add(string.Format("#avoir {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
			CSS.Add(string.Format("#chdiff {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
			CSS.Add(string.Format("#acompte {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
			CSS.Add(string.Format("#arrhes {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
			CSS.Add(string.Format("#perimea {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert1Html)));
			CSS.Add(string.Format("#invalidea {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert1Html)));
			CSS.Add(string.Format("#fidelisation {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
			CSS.Add(string.Format("#bMailErr {{color: {0};}}", TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
		}

		public System.Collections.Generic.List<string> Generation(piu_Ventes.MetierDebit MetierDebit)
		{
			// Alerts apply only to a sale being created. Null or any other state yields an empty
			// panel.
			if (MetierDebit == null || !MetierDebit.IsCreation())
			{
				return new System.Collections.Generic.List<string>();
			}
			piu_Ventes.MetierJourneeVente Journee = MetierDebit.MetierJourneeVente;
			torbeZo.MetierCarteClient MetierCarteClient = MetierDebit.MetierCarteClient;
			int ip0 = 0, iLigne = 0;
			MiniHtmlWriter html = new MiniHtmlWriter();
			html.Table();
			html.Tr();
			// Records the body index before Th writes its opening tag, so that tag can be
			// rewritten with the final rowspan once the rows are counted.
			ip0 = html.Body.Count;
			html.Th("tha_" + eAlerte.Titre.ToString());
			html.AddBody("<blink>" + TemplateObjet.EnumDescription.ReturnDescription(eAlerte.Titre) + "</blink>");
			html.ThFin();
			html.TrFin();

			// One row per payment mode that reports an error. An empty text means no error.
			foreach (piu_Ventes.MetierDebit.ModReg iModReg in MetierDebit.GetModRegs(false))
			{
				if (iModReg.TextErreurReglement() != "")
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a id=\"perimea\">");
					html.AddBody(iModReg.TextErreurReglement());
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}
			}

			if (MetierDebit.MetierJourneeVente.ModeEcole.Value)
			{
				iLigne++;
				html.Tr();
				html.Td();
				html.AddBody("<a id=\"perimea\">");
				html.AddBody(LoadResources.LoadPack.Translate("Mode Ecole activé"));
				html.AddBody("</a>");
				html.TdFin();
				html.TrFin();
			}

			if (MetierDebit.GetLigVteExterieur())
			{
				iLigne++;
				html.Tr();
				html.Td();
				html.AddBody("<a id=\"perimea\">");
				html.AddBody(LoadResources.LoadPack.Translate("Magasin défini comme magasin extérieur ou date de vente différée. L'encaissement d'un client présent physiquement n'est pas autorisé. \r\nLes fonctions suivantes sont désactivées: ticket de caisse, facture, afficheur, tiroir ... "));
				html.AddBody("</a>");
				html.TdFin();
				html.TrFin();
			}

			// Warns when the customer still holds an active card of a different type as of the
			// sale date.
			if(MetierDebit.IsMembre() && MetierCarteClient.GetIsIndexChange(Journee.GetEntVteDateVte()))
			{
				iLigne++;
				html.Tr();
				html.Td(eAlerte.PerimeA.ToString());
				html.AddBody("<blink>" + LoadResources.LoadPack.Translate("Attention : le client a toujours une carte active d'un type différent.") + "</blink>");
				html.TdFin();
				html.TrFin();
			}
			decimal iMt = MetierDebit.remiseRetour();
			// Shown only when a return discount exists and the matching parameter is enabled.
			if (iMt != 0 && Parametre.CurrentUser.Params.GetBool("AutoRBsurRemise"))
			{
				iLigne++;
				html.Tr();
				html.Td();
				html.AddBody("<a href=\"#fidelisation\" id=\"" + eAlerte.FidelisationActive.ToString().ToLower() + "\">");
				html.AddBody(LoadResources.LoadPack.Translate("Remise accordée suite au retour"));
				html.AddBody("</a><a>");
				html.AddBody(LoadResources.LoadPack.StringFormat(Journee.GetNumberFormatInfo(), "{0:c}", iMt));
				html.AddBody("</a>");
				html.TdFin();
				html.TrFin();
			}

			if (MetierDebit.IsMembre())
			{
				LienSGBDM.ContexteFrontEnd Base = new LienSGBDM.ContexteFrontEnd();
				if (Parametre.CurrentUser.Params.GetBool("alertecaissetel"))
				{
					if (MetierCarteClient.GetMembreTel1() == "")
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#th_identifiant\" id=\"istel\">");
						html.AddBody(LoadResources.LoadPack.Translate("Le numéro de téléphone portable est manquant"));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
				}
				if (Parametre.CurrentUser.Params.GetBool("alertecaisseemail"))
				{
					// An address that is present but fails the mail format check raises the same
					// "missing" alert.
					if (MetierCarteClient.GetMembreMail1() == "" || !TemplateObjet.API.FormatString.IsMail(MetierCarteClient.GetMembreMail1()))
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#th_identifiant\" id=\"ismail\">");
						html.AddBody(LoadResources.LoadPack.Translate("L'e-mail est manquant"));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
				}
				if (Parametre.CurrentUser.Params.GetBool("alertecaisseanniverseaire"))
				{
					// A birth date with any of day, month or year left at zero counts as missing.
					if (MetierCarteClient.GetMembreJJ1() == 0 || MetierCarteClient.GetMembreMM1() == 0 || MetierCarteClient.GetMembreAA1() == 0)
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#th_identifiant\" id=\"anni\">");
						html.AddBody(LoadResources.LoadPack.Translate("La date d'anniversaire est manquante."));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
				}
				if (Parametre.CurrentUser.Params.GetBool("alertecaisseoptin"))
				{
					// Warns only when the customer is neither on the erased list nor on the mail
					// or SMS lists.
					if ((!MetierCarteClient.IsListeDiffusion((Int64)torbeZo.MetierCarteClient.eOptin.erased, false)) && (!MetierCarteClient.IsListeDiffusion((Int64)(torbeZo.MetierCarteClient.eOptin.Mail | torbeZo.MetierCarteClient.eOptin.Sms), false)))
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#th_identifiant\" id=\"anni\">");
						html.AddBody(LoadResources.LoadPack.Translate("Les listes de diffusion d'e-mail ou de SMS sont désactivées"));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
				}
				if (MetierDebit.IsErreurFid())
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#fidelisation\" id=\"" + eAlerte.FidelisationActive.ToString().ToLower() + "\">");
					html.AddBody("<blink>" + LoadResources.LoadPack.Translate("Erreur sur la fidélisation") + "</blink>");
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}
				// "?!" inside either phone number marks it as erroneous.
				if (MetierCarteClient.GetMembreTel1().IndexOf("?!") >= 0 || MetierCarteClient.GetMembreTel2().IndexOf("?!") >= 0)
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#carte\" id=\"perimea\">");
					html.AddBody(LoadResources.LoadPack.Translate("Erreur sur le numéro de téléphone portable"));
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}

				// Expiry is compared with the sale date, not the current clock, so deferred sales
				// are judged on their own day.
				if (MetierCarteClient.GetMetaCarteDateValidite() != null && (DateTime)MetierCarteClient.GetMetaCarteDateValidite() < Journee.GetEntVteDateVte())
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#carte\" id=\"perimea\">");
					html.AddBody(LoadResources.LoadPack.Translate("La carte fidélisation est périmée"));
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}
				if (!MetierCarteClient.MetierTypeCarteClient.IsMagasin(Journee.GetEntVteNoMagasin()))
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#carte\" id=\"invalidea\">");
					html.AddBody(LoadResources.LoadPack.Translate("La carte de fidélisation n'est pas valide dans ce magasin"));
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}

				if (EventDate(MetierCarteClient.GetMembreJJ1(), MetierCarteClient.GetMembreMM1(), Journee.GetEntVteDateVte(), LoadResources.LoadPack.Translate("Anniversaire"), html, "date0"))
				{
					iLigne++;
				}
				if (EventDate(MetierCarteClient.GetMembreJJ2(), MetierCarteClient.GetMembreMM2(), Journee.GetEntVteDateVte(),
					Parametre.CurrentUser.Params.LocalComportement.EvtClient1, html, "date1"))
				{
					iLigne++;
				}
				if (EventDate(MetierCarteClient.GetMembreJJ3(), MetierCarteClient.GetMembreMM3(), Journee.GetEntVteDateVte(),
					Parametre.CurrentUser.Params.LocalComportement.EvtClient2, html, "date2"))
				{
					iLigne++;
				}


				{
					int Point = MetierDebit.GetTotalPoint();
					decimal iPoint = 0;

					// The branches form an else-if chain, so at most one loyalty status message
					// appears. Active or deactivated loyalty takes precedence over the advantage
					// and gift hints.
					if (MetierDebit.IsFidActive(out iPoint))
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#fidelisation\" id=\"" + eAlerte.FidelisationActive.ToString().ToLower() + "\">");
						html.AddBody(LoadResources.LoadPack.StringFormat(Journee.GetNumberFormatInfo(), "La fidélisation est activée : {0:c}", iPoint));
						html.AddBody("</a>");
						html.AddBody(string.Format("<a href=\"rfdesactive:\" id=\"codebarre\">", 0));
						html.AddBody(LoadResources.LoadPack.Translate("(Désactiver la fidélisation)"));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
					else if (MetierDebit.IsFidDesActive(out iPoint))
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#fidelisation\" id=\"" + eAlerte.FidelisationActive.ToString().ToLower() + "\">");
						html.AddBody(LoadResources.LoadPack.Translate("La fidélisation est désactivée "));
						html.AddBody("</a>");
						html.AddBody(string.Format("<a href=\"rfactive:\" id=\"codebarre\">", 0));
						html.AddBody(LoadResources.LoadPack.StringFormat(Journee.GetNumberFormatInfo(), "(Activer la fidélisation de {0:c})", iPoint));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
					else if ((MetierCarteClient.MetierTypeCarteClient.GetOptionPoint() != null) && Point >= MetierDebit.MinPoint)
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#fidelisation\" id=\"" + eAlerte.FidelisationActive.ToString().ToLower() + "\">");
						html.AddBody("<blink>" + LoadResources.LoadPack.Translate("Le client peut disposer d'avantages") + "</blink>");
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
					else if ((MetierCarteClient.MetierTypeCarteClient.GetOptionFidelite() != null)
						&& (Point >= MetierDebit.MinPoint) && ((torbeZo.TDeclancheur)MetierCarteClient.MetierTypeCarteClient.GetOptionFidelite()).Cadeau)
					{
						iLigne++;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#fidelisation\" id=\"" + eAlerte.FidelisationActive.ToString().ToLower() + "\">");
						html.AddBody("<blink>" + LoadResources.LoadPack.Translate("Le client peut choisir un cadeaux") + "</blink>");
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}

					if (MetierDebit.IsCarteValide())
					{
						System.Collections.Generic.List<torbeZo.MetierCarteClient.InfoCadeaux> Liste = MetierDebit.GetCadeaux();
						if (Liste.Count > 0)
						{
							int iNbActive = 0;
							foreach (torbeZo.MetierCarteClient.InfoCadeaux ii in Liste)
							{
								// Only gifts whose point cost is within the customer's total are
								// counted and listed. The same test is repeated in the listing
								// loop below, so both must stay in step.
								if (ii.Point <= Point)
								{
									iNbActive++;
								}
							}
							// The table appears if a voucher is already applied, even when no gift
							// is affordable, so the cancel link below stays reachable.
							if (MetierDebit.IsBonCadeaux() || iNbActive > 0)
							{
								// The whole gift sub-table counts as a single alert row in the
								// rowspan, however many gift lines it holds.
								iLigne++;
								html.Table();
								html.Tr();
								html.ThClass("tr_" + eAlerte.bCadeaux.ToString());
								html.AddBody(LoadResources.LoadPack.Translate("Cadeau(x)"));
								html.ThFin();
								html.ThClass("tr_" + eAlerte.bCadeaux.ToString());
								html.AddBody(LoadResources.LoadPack.Translate("Point(s)"));
								html.ThFin();
								html.TrFin();

								// Links an empty InfoCadeaux, so choosing it clears the applied
								// voucher. It is not offered when the card type itself is a
								// voucher card.
								if (MetierDebit.IsBonCadeaux() && MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte != torbeZo.TypeCarte.BonCadeaux)
								{
									html.Tr();
									html.TdClass(eAlerte.bCadeaux.ToString());
									html.AddBody(string.Format("<a href=\"codecadeaux:{0}\" id=\"codebarre\">",
										System.Web.HttpUtility.UrlEncode(new torbeZo.MetierCarteClient.InfoCadeaux().ToJSON())));
									html.AddBody("Annuler le bon de remise");
									html.TdFin();
									html.TrFin();
								}

								foreach (torbeZo.MetierCarteClient.InfoCadeaux ii in Liste)
								{
									if (ii.Point <= Point)
									{
										html.Tr();
										html.TdClass(eAlerte.bCadeaux.ToString());
										html.AddBody(string.Format("<a href=\"codecadeaux:{0}\" id=\"codebarre\">",
													System.Web.HttpUtility.UrlEncode(ii.ToJSON())));
										// Amount is checked first, then percentage, then the label
										// text. The cheque flag chooses between an immediate
										// discount and creating a voucher.
										if (ii.Montant != null)
										{
											if (!ii.cheque)
											{
												html.AddBody(string.Format(Journee.GetNumberFormatInfo(), "{0:c} de remise immédiate", ii.Montant));
											}
											else
											{
												html.AddBody(string.Format(Journee.GetNumberFormatInfo(), "Créer un bon de remise de {0:c}", ii.Montant));
											}
										}
										else if (ii.Pourcentage != null)
										{
											if (!ii.cheque)
											{
												html.AddBody(string.Format("{0:p} de remise immédiate", ii.Pourcentage));
											}
											else
											{
												html.AddBody(string.Format("Créer un bon de remise de {0:p}", ii.Pourcentage));
											}
										}
										else
										{
											html.AddBody(ii.Libelle);
										}
										html.AddBody("</a>");
										html.TdFin();
										html.TdClass(eAlerte.bCadeaux.ToString());
										// A negative point cost is shown as "Auto" instead of a
										// number.
										if (ii.Point >= 0)
										{
											html.AddBody(ii.Point.ToString());
										}
										else
										{
											html.AddBody(LoadResources.LoadPack.Translate("Auto"));
										}
										html.TdFin();
										html.TrFin();
									}
								}
								html.TableFin();
							}
						}
					}
				}
			}
			// Credit and deferred cheque alerts are shown for any customer with accounts, not only
			// members.
			if (MetierDebit.Comptes != null && MetierDebit.Comptes.Count > 0)
			{
				System.Globalization.NumberFormatInfo NbFormat = Journee.GetNumberFormatInfo();
				if (MetierDebit.Comptes.TotalCredit > 0)
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#idcredit\" id=\"" + eAlerte.Credit.ToString().ToLower() + "\">");
					html.AddBody(string.Format(NbFormat, LoadResources.LoadPack.Translate("Le client a un crédit de {0:c}"),
						MetierDebit.Comptes.TotalCredit));
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}
				if (MetierDebit.Comptes.TotalCheDifRestant > 0)
				{
					iLigne++;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#idchdif\" id=\"" + eAlerte.ChDiff.ToString().ToLower() + "\">");
					// Chooses the plural or singular wording. The amount shown is the outstanding
					// total in both cases.
					if (MetierDebit.Comptes.NBChequeDif > 1)
					{
						html.AddBody(string.Format(NbFormat,
								LoadResources.LoadPack.Translate("Des chèques différés sont en cours pour un montant de {0:c}"),
								MetierDebit.Comptes.TotalCheDifRestant));
					}
					else
					{
						html.AddBody(string.Format(NbFormat,
								LoadResources.LoadPack.Translate("Un chèque différé est en cours pour un montant de {0:c}"),
								MetierDebit.Comptes.TotalCheDifRestant));
					}
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}
			}
			html.TableFin();
			if (iLigne > 0)
			{
				// Replaces the header cell's opening tag, stored at index ip0, with one that spans
				// every alert row plus the title row. For example, 3 alerts give rowspan="4". This
				// assumes Th added exactly one body entry at that index.
				html.Body[ip0] = string.Format("<th rowspan=\"{1}\" id =\"{0}\">", "tha_" + eAlerte.Titre.ToString().ToLower(), iLigne + 1);
			}

			// With no alert rows the title alone is never returned. The caller gets an empty list
			// and shows no panel.
			if (iLigne > 0)
			{
				return html.GenerationBody();
			}
			return new System.Collections.Generic.List<string>();
		}

		/// <summary>
		/// Partie relatif aux date spéciaux
		/// </summary>
		private bool EventDate(int Jour, int Mois, DateTime date_vte, string Nom, MiniHtmlWriter html, string lien)
		{
			bool IsMess = false;
			// le client est il affecté de date
			if (Jour != 0 && Mois != 0)
			{
				if (Mois == date_vte.Month && Jour == date_vte.Day)
				{
					IsMess = true;
					html.Tr();
					html.Td();
					html.AddBody("<a href=\"#" + lien + "\" id=\"" + eAlerte.DateEventJour.ToString().ToLower() + "\">");
					html.AddBody(TemplateObjet.API.FormatString.Style(Nom));
					html.AddBody("</a>");
					html.TdFin();
					html.TrFin();
				}
				else
				{
					// le 29 fev n'existe pas toutes les années
					if (Mois == 2 && Jour == 29)
					{
						Jour = 28;
					}
					TimeSpan DiffSpan;
					try
					{
						// Both dates use the sale's year. Near a year boundary the distance is not
						// wrapped: an event on 2 January seen on 30 December gives -362 days, and
						// no alert appears.
						DiffSpan = new DateTime(date_vte.Year, Mois, Jour, 0, 0, 0) - new DateTime(date_vte.Year, date_vte.Month, date_vte.Day, 0, 0, 0);
					}
					catch
					{
						// le 31 n'existe pas tous les mois
						if (Jour == 31)
						{
							Jour = 30;
						}
						try
						{
							DiffSpan = new DateTime(date_vte.Year, Mois, Jour, 0, 0, 0) - new DateTime(date_vte.Year, date_vte.Month, date_vte.Day, 0, 0, 0);
						}
						catch
						{
							// MinValue gives a huge negative Days value, so no range below matches
							// and no row is written.
							DiffSpan = TimeSpan.MinValue;
						}
					}
					// The week ranges are tested before the month ranges, so 8 to 30 days away
					// lands in the month style. Days 0 can still reach here after the 29 February
					// to 28 shift, which reads "in 0 day(s)".
					if (DiffSpan.Days <= 7 && DiffSpan.Days >= 0)
					{
						IsMess = true;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#" + lien + "\" id=\"" + eAlerte.DateEventSemaine.ToString().ToLower() + "\">");
						html.AddBody(LoadResources.LoadPack.StringFormat("{0} dans {1} jour(s)", TemplateObjet.API.FormatString.Style(Nom), DiffSpan.Days));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
					else if (DiffSpan.Days >= -7 && DiffSpan.Days <= 0)
					{
						IsMess = true;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#" + lien + "\" id=\"" + eAlerte.DateEventSemaine.ToString().ToLower() + "\">");
						html.AddBody(LoadResources.LoadPack.StringFormat("{0} est passé, il y a {1} jour(s)", TemplateObjet.API.FormatString.Style(Nom), Math.Abs(DiffSpan.Days)));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
					else if (DiffSpan.Days <= 30 && DiffSpan.Days >= 0)
					{
						IsMess = true;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#" + lien + "\" id=\"" + eAlerte.DateEventMois.ToString().ToLower() + "\">");
						html.AddBody(LoadResources.LoadPack.StringFormat("{0} dans {1} jour(s)", TemplateObjet.API.FormatString.Style(Nom), DiffSpan.Days));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
					else if (DiffSpan.Days >= -30 && DiffSpan.Days <= 0)
					{
						IsMess = true;
						html.Tr();
						html.Td();
						html.AddBody("<a href=\"#" + lien + "\" id=\"" + eAlerte.DateEventMois.ToString().ToLower() + "\">");
						html.AddBody(LoadResources.LoadPack.StringFormat("{0} est passé, il y a {1} jour(s)", TemplateObjet.API.FormatString.Style(Nom), Math.Abs(DiffSpan.Days)));
						html.AddBody("</a>");
						html.TdFin();
						html.TrFin();
					}
				}
			}
			else if (Mois != 0 && Mois == date_vte.Month)
			{
				IsMess = true;
				html.Tr();
				html.Td();
				html.AddBody("<a href=\"#" + lien + "\" id=\"" + eAlerte.DateEventMois.ToString().ToLower() + "\">");
				html.AddBody(LoadResources.LoadPack.StringFormat("{0} proche", TemplateObjet.API.FormatString.Style(Nom)));
				html.AddBody("</a>");
				html.TdFin();
				html.TrFin();
			}
			return IsMess;
		}
	}
}
