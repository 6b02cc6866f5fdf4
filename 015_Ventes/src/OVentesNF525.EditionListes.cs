/*
 * Handles the edit events of the sale screen's two grids: the sale detail lines and the payment
 * lines. ListDetvte_ValideEdit checks a validated detail cell, writes it to the row's
 * MetierDebit.DetVte, and hands redisplay, total recalculation and focus moves to AfficheDetail.
 * The payment handlers gate which cells may be entered (CanEditLine, SelectEdit) and, on
 * validation, write amounts and extra data to the row's MetierDebit.ModReg. They may also start a
 * card terminal exchange or look up a card through SGBDM.Action. Both paths share the window
 * (_FenetreVente), the debit (_MetierDebit) and flags such as _ModifDetail and _VerrouFT.
 */
namespace Ventes
{
	#region Using Directives

	using System;
	using AvSaisie.Lieur;
	using Ventes;
	using LienSGBDM;
	using ProtConcert;
	using logger;
	using System.Windows.Forms;
	using Listes;
	using AvSaisie;
	using AvForm;
	using TemplateObjet.API;
	using piu_Ventes;
	using LoadResources;
	using RepCommon;
	using Filters;
	using CSTRights = IOLicence.CSTRights;
	using UMsgLog = RepMetier.MsgLog.UMsgLogCSTRights;
	using RepGestionBase;

	#endregion

	public partial class OVentesNF525 : IOVentesNF525
	{
		/// <summary>
		/// Bit mask that isolates one group of behaviour flags, so a payment's kind can be compared
		/// for equality with Libre or Carte even when other flags are also set.
		/// </summary>
		private const ComportementReglement MasqueTypeComport=(ComportementReglement)0x7F80000;

		/// <summary>
		/// Runs only when the grid reports a valid selection. The quantity edit box is first given
		/// the line's metric system and size so that later quantity input is read with them.
		/// </summary>
		private void ListDetvte_ValideEdit(object sender,EventArgsEdit e)
		{
			BDetailVente BListeDetVte = _FenetreVente.ListDetvte;
			BColumnHeader column=BListeDetVte.Columns[e.Colonne];

			if (BListeDetVte.SelectValide())
			{
				MetierDebit.DetVte MetierDetVte = BListeDetVte.GetChampDeReference(e.Ligne) as MetierDebit.DetVte;

				_EditBoxQte.SystemeMetrique = MetierDetVte.SystemeMetrique;
				_EditBoxQte.Taille = MetierDetVte.TailleEnVente;

				if (column==_FenetreVente.ListDetvte.Vendeur)
				{
					// For the seller column, element 3 of the input control's data array holds the
					// identifier passed to SetVendeur, which runs inside SGBDM.Action.
					long I=Convert.ToInt64(((object[])((BControlSaisieUnite)BListeDetVte.ControlSaisies[column.TypeSaisie]).Donnee)[3]);
					SGBDM.Action(_FenetreVente.GetForm(),
						c=>{MetierDetVte.SetVendeur(c,I);},null,null);
				}
				else if (column==_FenetreVente.ListDetvte.Qte
					||column==_FenetreVente.ListDetvte.RemSolde
					||column==_FenetreVente.ListDetvte.PVU
					||column==_FenetreVente.ListDetvte.Remfixe
					||column==_FenetreVente.ListDetvte.PVT
					||column==_FenetreVente.ListDetvte.Statut
					||column==_FenetreVente.ListDetvte.Defectueux
					||column==_FenetreVente.ListDetvte.RFS)
				{
					// If the control rejects its own input, the edit is refused at the else branch
					// below and the line is left unchanged.
					if(((BControlSaisieUnite)BListeDetVte.ControlSaisies[column.TypeSaisie]).OnValidating())
					{
						object obj=((BControlSaisieUnite)BListeDetVte.ControlSaisies[column.TypeSaisie]).Donnee;

						// Abandon is matched on the whole value or, for array input with at least
						// two elements, on element 1, in either letter case. The control is reset,
						// the detail line is removed, and the edit is refused.
						if (obj.ToString().ToUpper()==Abandon||obj is object[]&&((object[])obj).Length>1&&((object[])obj)[1].ToString().ToUpper()==Abandon)
						{
							(BListeDetVte.ControlSaisies[column.TypeSaisie] as iDefaut).Defaut();
							SuppressionDetVte();
							e.Valide=false;
						}
						else if (obj.ToString().IsNumeric()||(column==_FenetreVente.ListDetvte.Statut)
							||(column==_FenetreVente.ListDetvte.Defectueux)
							||(column==_FenetreVente.ListDetvte.Qte)
							||(column==_FenetreVente.ListDetvte.RFS))
						{
							// RemSolde, PVU, Remfixe and PVT need numeric input. Statut,
							// Defectueux, Qte and RFS carry array data and pass without that test.
							decimal p100solde=MetierDetVte.P100Solde;
							if (column==_FenetreVente.ListDetvte.Qte)
							{
								// Quantity comes from element 0. The early return skips the shared
								// AfficheDetail call at the end, so the line is redisplayed once.
								int Qte=Convert.ToInt32(((object[])obj)[0]);
								MetierDetVte.QT_Vte=Qte;
								AfficheDetail(_FenetreVente.ListDetvte,e.Ligne,_FenetreVente.ListDetvte.Qte,e);
								return;
							}
							else if (column==_FenetreVente.ListDetvte.RemSolde)
							{
								p100solde=Convert.ToDecimal(obj);
								MetierDetVte.SetSolde(p100solde);
								AppelDefectueux(MetierDetVte,_FenetreVente.GetForm());
							}
							else if (column==_FenetreVente.ListDetvte.PVU)
							{
								// The sign is dropped. A changed unit price is accepted only if
								// none was entered before, the line is an RFS sale, or the store
								// for the day's store code is marked Exterieur. Otherwise the
								// control is put back to the old price, and the final
								// AfficheDetail redisplays the line.
								decimal pu=Math.Abs(Convert.ToDecimal(obj));
								if (pu!=MetierDetVte.PVUSaisie)
								{
									ContexteFrontEnd c=new ContexteFrontEnd(new DesignProgress.Traitment());
									if (MetierDetVte.PVUSaisie==0||MetierDetVte.IsVteRFS||c.UserParams.SystemCache.Magasins.GetByCode(_MetierJourneeVente.GetCodeMagasin().GetValueOrDefault(),true).Exterieur)
									{
										MetierDetVte.PVUSaisie=pu;
										AfficheDetail(_FenetreVente.ListDetvte,e.Ligne,_FenetreVente.ListDetvte.PVU,e);
										return;
									}
									else
									{
										((BControlSaisieUnite)BListeDetVte.ControlSaisies[column.TypeSaisie]).Donnee=MetierDetVte.PVUSaisie;
										_FenetreVente.ListDetvte.Invalidate();
									}
								}
							}
							else if (column==_FenetreVente.ListDetvte.Remfixe)
							{
								// The sign is dropped. An unchanged value skips the update and
								// reaches the shared AfficheDetail below.
								decimal rem=Math.Abs(Convert.ToDecimal(obj));
								if (rem!=MetierDetVte.PVRemise)
								{
									MetierDetVte.PVRemise=rem;
									AfficheDetail(_FenetreVente.ListDetvte,e.Ligne,_FenetreVente.ListDetvte.Remfixe,e);
									return;
								}
							}
							else if (column==_FenetreVente.ListDetvte.PVT)
							{
								decimal pt=Convert.ToDecimal(obj);
								// The total may not exceed unit price × quantity in absolute
								// value. Example: unit price 10, quantity 3: entering 25 or -30 is
								// kept, entering 40 puts 30 back in the control.
								if (MetierDetVte.PVUSaisie==0||MetierDetVte.IsVteRFS||Math.Abs(pt)<=Math.Abs(MetierDetVte.PVUSaisie*MetierDetVte.QT_Vte))
								{
									MetierDetVte.PVTSaisie=pt;
									AfficheDetail(_FenetreVente.ListDetvte,e.Ligne,_FenetreVente.ListDetvte.PVT,e);
									return;
								}
								else
								{
									((BControlSaisieUnite)BListeDetVte.ControlSaisies[column.TypeSaisie]).Donnee=MetierDetVte.PVUSaisie*MetierDetVte.QT_Vte;
									_FenetreVente.ListDetvte.Invalidate();
								}
							}
							else if (column==_FenetreVente.ListDetvte.Statut)
							{
								// Element 0 of the control's array is cast straight to StatutVte.
								MetierDetVte.Statut=(StatutVte)((object[])obj)[0];
								AppelDefectueux(MetierDetVte,_FenetreVente.GetForm());
							}
							else if (column==_FenetreVente.ListDetvte.Defectueux)
							{
								// The defect flag is true only for CarteOBSELEC. Any other card
								// value clears it.
								MetierDetVte.Defectueux=((CarteDefaut)((object[])obj)[0]==CarteDefaut.CarteOBSELEC);
								AppelDefectueux(MetierDetVte,_FenetreVente.GetForm());
							}
							else if (column==_FenetreVente.ListDetvte.RFS)
							{
								// Element 1 holds the number text. It is parsed to a long inside
								// the SGBDM.Action work step, and the list is rebuilt in the
								// completion step.
								string numerorfs=(string)((object[])obj)[1];

								if (numerorfs!=null&&numerorfs!="")
								{
									SGBDM.Action(_FenetreVente.GetForm(),
										c=>MetierDetVte.SetClassification(c,Convert.ToInt64(numerorfs)),
										t=>BListeDetVte.GeneListeNonThread(),null);
								}
							}

							AfficheDetail(BListeDetVte,e.Ligne,column,e);
						}
					}
					else
					{
						e.Valide=false;
					}
				}
			}
		}

		/// <summary>
		/// Shared after-edit step. The row is rebuilt from its business object, and the control is
		/// reloaded with the value the row now shows, so rounding or refusals done by the business
		/// layer show up in the editor. The line is then marked modified and totals are recomputed.
		/// </summary>
		private void AfficheDetail(BDetailVente BListeDetVte,int Ligne,BColumnHeader colonne,EventArgsEdit e)
		{
			cptTest++;
			//Ligne et colonne
			BListeDetVte.OnAppelLigneParLigne(BListeDetVte.Liste,BListeDetVte.GetChampDeReference(Ligne) as MetierDebit.DetVte,BListeDetVte.Items[Ligne]);
			((BControlSaisieUnite)BListeDetVte.ControlSaisies[colonne.TypeSaisie]).Donnee=BListeDetVte.Items[Ligne].data[colonne.Index].donnee;
			_ModifDetail=true;
			_ReCalculTotalDetvte();
			MetierDebit.DetVte Vte=BListeDetVte.GetChampDeReference(Ligne) as MetierDebit.DetVte;
			// An unclassified, uncoded line with a code, under the ParamsRFSInconnue user setting,
			// has a price total edit move the cursor relative to the RFS column instead of ending
			// the line. The return skips the display updates below.
			if (!Vte.IsCritMod&&Vte.Code!=null&&Vte.Code!=""&&Parametre.CurrentUser.Params.GetBool("ParamsRFSInconnue")&&colonne==_FenetreVente.ListDetvte.PVT)
			{
				e.Positionrelative=_FenetreVente.ListDetvte.RFS.PosIndex-1;
				return;
			}
			else if (Ligne==BListeDetVte.Items.Count-1&&BListeDetVte.TabPress)
			{
				if (colonne==_FenetreVente.ListDetvte.PVT
					||colonne==_FenetreVente.ListDetvte.Defectueux
					||colonne==_FenetreVente.ListDetvte.RFS)
				{
					_FocusGeneDetail=true;
					BListeDetVte.AutoFocus=false;
					BListeDetVte.ActiveFocus=false;
					BListeDetVte.GeneListeNonThread();
					_FenetreVente.ControlRecherche.Focus();
				}
			}

			if (BListeDetVte.TabPress)
			{
				if (colonne==_FenetreVente.ListDetvte.PVT
					||colonne==_FenetreVente.ListDetvte.Defectueux
					||colonne==_FenetreVente.ListDetvte.RFS)
				{
					// The counter incremented on entry is reset here. The edited line and the
					// total are pushed through _AddAfficheur and _AddAfficheurTotal only when Tab
					// left one of the closing columns.
					cptTest=0;
					_AddAfficheur(BListeDetVte.GetChampDeReference(Ligne) as MetierDebit.DetVte);
					_AddAfficheurTotal();
				}
			}
		}

		/// <summary>
		/// With no debit the total is zero. The window text is refreshed only when Affiche is true,
		/// which lets callers recompute silently.
		/// </summary>
		private void _ReCalculTotalReg(bool Affiche=true)
		{
			if (_MetierDebit==null)
				TotalReg=0;
			else
				TotalReg=_MetierDebit.GetTotalReg((MetierDebit.ModReg)null);

			if (Affiche)
				_FenetreVente.TotalDebit=StringTotal();
		}

		private void ListReglement_ValideEdit(object sender,EventArgsEdit e)
		{
			BReglementVente BListeReglement=_FenetreVente.ListReglement;
			BColumnHeader column=BListeReglement.Columns[e.Colonne];
			MetierDebit.ModReg MetierModreg=BListeReglement.GetChampDeReference(e.Ligne) as MetierDebit.ModReg;

			if (column==_FenetreVente.ListReglement.Montant)
			{
				if(((BControlSaisieUnite)BListeReglement.ControlSaisies[_FenetreVente.ListReglement.Montant.TypeSaisie]).OnValidating())
				{
					// The amount control's data is an array. Element 0 is the typed value, checked
					// as numeric before use.
					object obj=((object[])((BControlSaisieUnite)BListeReglement.ControlSaisies[_FenetreVente.ListReglement.Montant.TypeSaisie]).Donnee)[0];

					if (obj.ToString().IsNumeric())
					{
						decimal montant=Convert.ToDecimal(obj);
						// After the amount is set, change due is recomputed. The entered and
						// effective amounts are written as a two-element array to both the row
						// cell and the control, to keep them in step, and the payment's extra data
						// is copied into its own column.
						MetierModreg.SetMontant(montant);
						_RenduMonnaies=_MetierDebit.GetRenduMonnaies();
						BListeReglement.Items[e.Ligne].data[_FenetreVente.ListReglement.Montant.Index].donnee=new object[2]{MetierModreg.RgSaisie,MetierModreg.Rg};
						((BControlSaisieUnite)BListeReglement.ControlSaisies[_FenetreVente.ListReglement.Montant.TypeSaisie]).Donnee=new object[2]{MetierModreg.RgSaisie,MetierModreg.Rg};
						BListeReglement.Items[e.Ligne].data[_FenetreVente.ListReglement.DonneeReg.Index].donnee=(object[])MetierModreg.DataReg;
						BListeReglement.Invalidate();
						_ReCalculTotalReg();
						// A card payment with a non-negative amount starts the terminal only when
						// the terminal option is active, no sale line is external, and the user
						// pressed Tab. The terminal receives the amount, the cash register number,
						// the configured currency code and a new port.
						if (MetierModreg.TypeReglement==TypeReglement.CB
							&&(MetierModreg.Rg>=0)
							&&ProtConcert.OptionTPE.OptionTpe.Actif
							&&!_MetierDebit.GetLigVteExterieur())
						{
							if (BListeReglement.TabPress)
							{
								ContexteFrontEnd c=new ContexteFrontEnd(new DesignProgress.Traitment());
								// Log object built from the current user and profile with the
								// tracetpe right. It is passed to the terminal so the exchange can
								// be traced.
								UMsgLog MsgLog=new UMsgLog(ULog.AppLog,c.UserParams.Username,CSTRights.tracetpe,c.UserParams.No_Profil);
								Tpe _TPE=new Tpe(MetierModreg.Rg,(int)_MetierJourneeVente.GetEntVteCaisse(),ProtConcert.OptionTPE.OptionTpe.CodeMonnaie,ProtConcert.OptionTPE.OptionTpe.TpePort.CreatePort(),_FenetreVente.GetForm(),
									delegate(object s1,EventArgsTPE eTPE)
									{
										// OK and OtherCode lock the line, and CanEditLine then
										// refuses it. Any other result takes the unpaid line off
										// and sends focus back to the payment list.
										if (eTPE.CodeTpe==StatTpe.OK
											||eTPE.CodeTpe==StatTpe.OtherCode)
										{
											((CommunicationTpe)s1).CloseFrom();
											MetierModreg.ActiveVerrouTPE();
											_ReCalculTotalReg();
											_FenetreVente.ControlRecherche.Focus();
											_ControleFT(true);
										}
										else
										{
											MetierModreg.Remove();
											AfficheDebit();
											_FenetreVente.ListReglement.Focus();
										}
									},MsgLog);
								// The callback above decides the line's fate. On OK or OtherCode
								// the line is locked and totals and lock state are refreshed. On
								// any other result the line is removed and the debit redisplayed.
								_TPE.Run();
							}
						}
						else	if (MetierModreg.TypeReglement==TypeReglement.Avoir
							&&(MetierModreg.Rg>=0)||
							MetierModreg.TypeReglement==TypeReglement.Acompte
							&&(MetierModreg.Rg>=0))
						{
							AfficheDebit();
							_ReCalculTotalReg();
							// When the debit total is not negative, the lock is released, entry is
							// cancelled, focus goes to search, and SendKeys "%a" sends Alt+A to
							// the form.
							if (_TotalDebit>=0)
							{
								_VerrouFT=false;
								BListeReglement.AnnuleSaisie();
								_FenetreVente.ControlRecherche.Focus();
								SendKeys.Send("%a");
							}
						}
						else
						{
							// Other payment types finish the same way, but only on Tab from the
							// last line.
							if (e.Ligne==BListeReglement.Items.Count-1&&BListeReglement.TabPress)
							{
								BListeReglement.AnnuleSaisie();
								_VerrouFT=false;
								_FenetreVente.ControlRecherche.Focus();
								SendKeys.Send("%a");
							}
						}
					}
					else if (obj.ToString().ToUpper()==Abandon)
					{
						(BListeReglement.ControlSaisies[_FenetreVente.ListReglement.Montant.TypeSaisie] as iDefaut).Defaut();
						// The return skips _AddAfficheurTotal. Non-numeric input that is not
						// Abandon changes nothing but still reaches it.
						SuppressionReglement();
						e.Valide=false;
						return;
					}
					_AddAfficheurTotal();
				}
				else
				{
					e.Valide=false;
				}
			}
			else
				if (column==_FenetreVente.ListReglement.DonneeReg)
				{
					if (((BControlSaisieUnite)BListeReglement.ControlSaisies[_FenetreVente.ListReglement.DonneeReg.TypeSaisie]).OnValidating())
					{
						// Element 0 is the entered value and element 1 the payment's
						// ComportementReglement flags, which pick how element 0 is read: date,
						// currency amount, percentage or text.
						object[] tmp=(object[])((BControlSaisieUnite)BListeReglement.ControlSaisies[_FenetreVente.ListReglement.DonneeReg.TypeSaisie]).Donnee;

						if (tmp[0].ToString().ToUpper()==Abandon)
						{
							(BListeReglement.ControlSaisies[_FenetreVente.ListReglement.DonneeReg.TypeSaisie] as iDefaut).Defaut();
							SuppressionReglement();
						}
						else
						{
							ComportementReglement Comport=(ComportementReglement)tmp[1];
							if ((Comport&ComportementReglement.Echeance)==ComportementReglement.Echeance)
							{
								MetierModreg.Date_Dif=(DateTime)tmp[0];
							}
							if ((Comport&ComportementReglement.Devise)==ComportementReglement.Devise)
								MetierModreg.SetDevise(Convert.ToDecimal(tmp[0]));
							// Devise and DevisePleinBillet both call SetDevise with the same
							// value. If both flags are set, it is called twice.
							if ((Comport&ComportementReglement.DevisePleinBillet)==ComportementReglement.DevisePleinBillet)
								MetierModreg.SetDevise(Convert.ToDecimal(tmp[0]));

							// Only a manual discount takes the typed percentage, and the list is
							// rebuilt to show its effect.
							if (MetierModreg.IsRemise&&!MetierModreg.IsRemiseAuto)
							{
								MetierModreg.SetP100Remise(Convert.ToDecimal(tmp[0]));
								BListeReglement.GeneListeNonThread();
							}

							if ((Comport&MasqueTypeComport)==ComportementReglement.Libre)
							{
								_MetierDebit.SetLigVteLibelle((string)tmp[0]);
								_FenetreVente.Note=(string)tmp[0];
							}

							if ((Comport&MasqueTypeComport)==ComportementReglement.Carte)
							{
								// Spaces and leading zeros are removed, e.g. "00123 " gives "123".
								// An empty result does nothing. The return below is outside that
								// test, so every Carte entry leaves before the last-line handling.
								string Str=((string)tmp[0]).Trim().TrimStart('0');
								if (Str!="")
								{
									if (Ean13.Numeric(Str)&&Ean13.VerificationKey(Str))
									{
										SGBDM.Action(_FenetreVente.GetForm(),
											 c=>{MetierModreg.RechercheCPCarte(c,Str,null);},
											 t=>
											 {
												 // After the lookup, an existing card sends the
												 // cursor to the amount cell. A card with a member
												 // number changes the sale's customer unless the
												 // debit already has a card.
												 if (!MetierModreg.IsCreationCPCarte)
												{
													BListeReglement.EditCase(e.Ligne,_FenetreVente.ListReglement.Montant.PosIndex);
												}
												 if (MetierModreg.MetierCPCarte.GetCPCarteNoMembre().HasValue&&!_MetierDebit.IsCarte())
												{
													ChangeClient(MetierModreg.MetierCPCarte.GetCPCarteNoMembre());
												}
										 },null);
									}
									else
										MessageBox.Show(_FenetreVente.GetForm(),
											LoadResources.LoadPack.Translate("Le code de la carte est incorrecte.\nPour sortie de ce champ de saisie taper \"ab\"."),
											LoadResources.LoadPack.Translate("Erreur de saisie"),
											MessageBoxButtons.OK,MessageBoxIcon.Stop);
								}
									return;
							}

							if (e.Ligne==BListeReglement.Items.Count-1&&BListeReglement.TabPress)
							{
								// Tab on the last line: currency at a fixed rate, detax when not
								// floating, or a Generation flag send Alt+A and rebuild the list.
								// Other payments only recompute the total.
								if ((MetierModreg.ComportementReglement&ComportementReglement.Devise)==ComportementReglement.Devise)
								{
									if (!quaveZa.ParamVente.OptionVente.TauxFlottant)
									{
										SendKeys.Send("%a");
										BListeReglement.GeneListeNonThread();
									}
								}
								else if (MetierModreg.TypeReglement==TypeReglement.Detaxe)
								{
									if (!quaveZa.ParamVente.OptionVente.DetaxeFlottant)
									{
										SendKeys.Send("%a");
										BListeReglement.GeneListeNonThread();
									}
								}
								else if ((MetierModreg.ComportementReglement&ComportementReglement.Generation)==ComportementReglement.Generation)
								{
									SendKeys.Send("%a");
									BListeReglement.GeneListeNonThread();
								}
								else
								{
									_ReCalculTotalReg();
								}
								_AddAfficheurTotal();
							}
						}
					}
					else
					{
						e.Valide=false;
					}
				}
		}

		/// <summary>
		/// Steers the cursor when a payment cell is entered. EditCase opens the other cell on the
		/// same row.
		/// </summary>
		private void ListReglement_SelectEdit(object sender,EventArgsEdit e)
		{	
			BReglementVente BListeReglement=_FenetreVente.ListReglement;
			BColumnHeader column=BListeReglement.Columns[e.Colonne];
			MetierDebit.ModReg MetierModreg=BListeReglement.GetChampDeReference(e.Ligne) as MetierDebit.ModReg;
			if (column==_FenetreVente.ListReglement.DonneeReg)
			{
				// Only lines with the SaisieDonnee or Devise flag, or of Carte type, may edit the
				// data cell. Others are sent to the amount.
				if ((MetierModreg.ComportementReglement&ComportementReglement.SaisieDonnee)!=ComportementReglement.SaisieDonnee
					&&(MetierModreg.ComportementReglement&ComportementReglement.Devise)!=ComportementReglement.Devise
					&&MetierModreg.TypeReglement!=TypeReglement.Carte)
					BListeReglement.EditCase(e.Ligne,_FenetreVente.ListReglement.Montant.PosIndex);
			}

			if (column==_FenetreVente.ListReglement.Montant)
			{
				ComportementReglement ComportReg=MetierModreg.ComportementReglement;
				// Cheque types, VirSolde, Verif and locked lines keep the cursor on the amount.
				// Otherwise a Generation line goes to the data cell, unless it is currency or
				// detax with the matching floating option on.
				if (MetierModreg.TypeReglement!=TypeReglement.CheqIMP
					&&MetierModreg.TypeReglement!=TypeReglement.ChqDif
					&&MetierModreg.TypeReglement!=TypeReglement.Chq
					&&MetierModreg.TypeReglement!=TypeReglement.VirSolde
					&&MetierModreg.TypeReglement!=TypeReglement.Verif
					&&(ComportReg&ComportementReglement.Verrou)!=ComportementReglement.Verrou)
				{
					if (((ComportReg&ComportementReglement.Devise)==0
						|| !quaveZa.ParamVente.OptionVente.TauxFlottant)
						&&((ComportReg&ComportementReglement.Detaxe)==0
						|| !quaveZa.ParamVente.OptionVente.DetaxeFlottant)
						&&(ComportReg&ComportementReglement.Generation)==ComportementReglement.Generation)
					{
						BListeReglement.EditCase(e.Ligne,_FenetreVente.ListReglement.DonneeReg.PosIndex);
					}
				}
			}
		}

		/// <summary>
		/// Decides whether a payment line may be edited at all. Without a valid selection it is
		/// refused.
		/// </summary>
		private void ListReglement_CanEditLine(object sender,EventArgsEdit e)
		{
			BReglementVente l=_FenetreVente.ListReglement;
			if (l.SelectValide())
			{
				MetierDebit.ModReg metiermodreg=l.GetChampDeReference(e.Ligne) as MetierDebit.ModReg;
				ComportementReglement ComportReg=metiermodreg.ComportementReglement;
				// A locked line, by flag or by terminal lock, stays editable only when it has the
				// Detaxe flag and detax is floating.
				if ((ComportReg&ComportementReglement.Verrou)==ComportementReglement.Verrou
					||metiermodreg.IsVerrouTPE
					)
				{
					if ((ComportReg&ComportementReglement.Detaxe)==0
						|| !quaveZa.ParamVente.OptionVente.DetaxeFlottant)
					{
						e.Valide=false;
					}
				}
				else	if (metiermodreg.TypeReglement==TypeReglement.CheqIMP
					||metiermodreg.TypeReglement==TypeReglement.ChqDif
					||metiermodreg.TypeReglement==TypeReglement.Chq
					||metiermodreg.TypeReglement==TypeReglement.VirSolde
					||metiermodreg.TypeReglement==TypeReglement.Verif)
				{
					// These payment types are refused only when the line is a return voucher.
					if (metiermodreg.IsBonRetour)
						e.Valide=false;
				}
				else if (metiermodreg.TypeReglement==TypeReglement.Carte
					&&metiermodreg.IsCreationCPCarte
					&&metiermodreg.MetierCPCarte!=null)
				{
					e.Valide=false;// on peut plus modifier une carte
				}
			}
			else
			{
				e.Valide=false;
			}
		}
	}
}
