/*
 * Builds and wires the sale window for this sales object, then defines the handlers that decide
 * what can be edited in the sale-detail list and that compute its totals. _Run first attaches the
 * prepaid-card events. Inside the second delegate given to SGBDM.Action, it creates a
 * StandardVentesNF525 window and hooks its fields, lists, context menus, closing and key events to
 * this object's methods. It then shows the window owned by Form, and the first debit is opened
 * from the Shown event. Work on the data goes in SGBDM.Action delegates that receive c, while the
 * screen is refreshed in the following delegate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvTextBox;
using Listes;
using LoadResources;
using RepGestionBase;
using logger;
using VegaControl;
using piu_Ventes;
using DesignProgress;
using LienSGBDM;
using RepCommon;
using ImpressionDirect;
using ImpressionDirect.Afficheur;
using Port;
using quaveZa;
using Clients;
using AvSaisie;
using CronDesigner;
using VReport;
using System.Web;
using RepGestionSQL;

namespace Ventes
{
    public partial class OVentesNF525 : AvSaisie.Lieur.IOVentesNF525
    {
        /// <summary>
        /// Run de base
        /// </summary>
        /// <param name="Form">Form containing the vente</param>
        /// <param name="Liste">Liste with the vente</param>
        /// <param name="No_LigVte">Ligne vente number</param>
        /// <param name="Clone">Clone the no_ligvte?</param>
        /// <param name="Libelle">Vente libelle</param>
        private void _Run(Form Form, ListeAvecBouton Liste = null, long? No_LigVte = null, bool Clone = false, string Libelle = "")
        {
            // The prepaid-card handler is created from the day's sales object and its events are
            // attached before the window exists, so each handler first returns when no debit
            // (_MetierDebit) is loaded.
            _CartePrePayee = new CartePrePayeeFE(_MetierJourneeVente);
            _CartePrePayee.EvErreurDInsertion += (sender, e) =>
            {
                if (_MetierDebit == null) return;

                // On an insertion error the rejected line is removed from the detail. If the
                // selection now points one past the end, it steps back: with 3 lines left and
                // Selected at 3, it moves to 2. SendKeys then sends Alt+A to the active window.
                e.Detvte.Remove();

                if (_FenetreVente.ListDetvte.Selected == this._FenetreVente.ListDetvte.Items.Count)
                    _FenetreVente.ListDetvte.Selected--;
                if (_FenetreVente.ListDetvte.Selected >= 0)
                    _FenetreVente.ListDetvte.SelectReference = _FenetreVente.ListDetvte.ChampDeReference;
                _FenetreVente.ListDetvte.ActiveFocus = false;

                AfficheDebit();
                SendKeys.Send("%a");
            };

            _CartePrePayee.EvValidation += (sender, e) =>
            {
                if (_MetierDebit == null) return;

                if (e.Detvte != null && e.Detvte.IsDonneeCarteInterne)
                {
                    // When the card belongs to a member and the debit is not yet a card debit, the
                    // client is switched and the handler returns without calling AfficheDebit
                    // here.
                    if (e.Detvte.DonneeCartePrePayer.MetierCPCarte.GetCPCarteNoMembre() != null
                        && !_MetierDebit.IsCarte())
                    {
                        ChangeClient(e.Detvte.DonneeCartePrePayer.MetierCPCarte.GetCPCarteNoMembre());
                        return;
                    }

                    AfficheDebit();
                }
            };

            _CartePrePayee.EvValidationPassWord += (sender, e) =>
            {
                if (_MetierDebit == null) return;

                // A card already used as a payment on this debit is refused with a message, and no
                // payment line is added.
                if (_MetierDebit.IsCPCarteExiste(e.CarteInterne.No_CP_Carte.Value))
                {
                    MessageCPDoublons();
                    return;
                }

                // modreg is captured by both delegates: it is set when the card payment is added
                // and then read to select that new payment line in the list.
                MetierDebit.ModReg modreg = null;
                SGBDM.Action(this._FenetreVente.GetForm(), c => 
                {
                    modreg = _MetierDebit.AddRegCPCarte(c, e.CarteInterne);

                    // The client is switched only when the card carries a member number and the
                    // debit is not already a card debit.
                    if (e.CarteInterne.No_Membre != null && !_MetierDebit.IsCarte())
                        ChangeClient(e.CarteInterne.No_Membre);
                },
                t =>
                {
                    _FenetreVente.ControlRecherche.Focus();
                    _FenetreVente.ListReglement.SelectReference = modreg;
                    _FenetreVente.ListReglement.ActiveFocus = false;

                    AfficheDebit();
                });
            };

            // The first delegate does nothing, so the whole window is built in the second one.
            SGBDM.Action(Form, c =>
            {
                return;
            },
            p =>
            {
                // On créait la fenêtre de vente
                var vte = new StandardVentesNF525();
                _FenetreVente = vte;
                _FenetreVente.SetOVentes(this);
                _FenetreVente.Titre = _MetierJourneeVente.GetTitre();

                // Handler for detail lines queued on the day's sales object: a null sender is
                // ignored, and any other sender is cast to MetierDebit before the article is
                // added, after which the debit and the customer-display total are refreshed.
                _MetierJourneeVente.AddFiledeAddDetVte(delegate(Object o, AddVenteEventArgs data)
                {
                    if (o != null)
                    {
                        MetierDebit metierdebit = (MetierDebit)o;

                        SGBDM.Action(_FenetreVente.GetForm(), c =>
                        {
                            metierdebit.AddDetail(c, data.Code, data.TAction, data.Qte, data.Pv);
                        },
                        t =>
                        {
                            AfficheDebit();
                            _AddAfficheurTotal();
                        });
                    }
                });

                _FenetreVente.ControlRecherche.PressTabKey += new EventHandler<VTextBox.EventArgTab>(ControlRecherche_PressTabKey);
                // On entering the search field, if cptTest is positive and a line is selected, the
                // counter is reset and the selected line and the total are sent to the customer
                // display. The total text is then refreshed and the FT control and lock are
                // released.
                _FenetreVente.ControlRecherche.Enter += delegate(object sender, EventArgs e)
                {
                    if (this.cptTest > 0 && _FenetreVente.ListDetvte.SelectValide())
                    {
                        this.cptTest = 0;
                        _AddAfficheur((piu_Ventes.MetierDebit.DetVte)_FenetreVente.ListDetvte.GetChampDeReference(_FenetreVente.ListDetvte.Selected));
                        _AddAfficheurTotal();
                    }

                    _FenetreVente.TotalDebit = StringTotal();
                    _ControleFT(false);
                    _VerrouFT = false;
                };

                _FenetreVente.ControlNDebit.PressTabKey += new EventHandler<VTextBox.EventArgTab>(ControlNDebit_PressTabKey);
                // F3 in the debit-number field runs the same debit search as the list button.
                _FenetreVente.ControlNDebit.KeyDown += delegate(object sender, KeyEventArgs e)
                {
                    if (e.KeyCode == Keys.F3)
                        RechercherDebit();
                };
                _FenetreVente.RechercheParListeDebit.Click += delegate(object sender, EventArgs e)
                {
                    RechercherDebit();
                };
                // When _ControlNouveauDebit is set, a validated debit number locks both the field
                // and its search button.
                _FenetreVente.ControlNDebit.Validated += delegate(object sender, EventArgs e)
                {
                    if (_ControlNouveauDebit)
                    {
                        _FenetreVente.ControlNDebit.Enabled = false;
                        _FenetreVente.RechercheParListeDebit.Enabled = false;
                    }
                };

                _FenetreVente.ControlCaissier.AvNonValidated += new EventHandler(ControlCaissier_RecherchebKey);
                // A non-empty cashier value is stored as the seller number and name, and the sale
                // starts with that value converted to Int64 (Convert.ToInt64 throws on non-numeric
                // text). An empty value puts the focus back in the cashier field.
                _FenetreVente.ControlCaissier.Validated += delegate(object sender, EventArgs e)
                {
                    if (_FenetreVente.ValeurCaissier != "")
                    {
                        _No_Vendeur = _FenetreVente.ValeurCaissier;
                        _VendeurName = _FenetreVente.ControlCaissier.Text;

                        DebutDeLaVente(Convert.ToInt64(_FenetreVente.ValeurCaissier));
                    }
                    else
                    {
                        _FenetreVente.ControlCaissier.Enabled = true;
                        _FenetreVente.ControlCaissier.Focus();
                    }
                };
                _FenetreVente.ControlCaissier.EvFinRecherche += delegate(Object sender, EventArgs e)
                {
                    // The text is selected only when the auto-seller option and the
                    // _PullsRecherche flag are both set. The flag is cleared after every search,
                    // so the selection happens once per flagged search.
                    if (ParamVente.OptionVente.AutoVendeur && _PullsRecherche )
                    {
                        _FenetreVente.ControlCaissier.SelectAll();
                    }
                    _PullsRecherche = false;
                };

                _FenetreVente.ListDetvte.ApresGenerationList += new EventHandler(delegate(object sender, EventArgs e)
                {
                    // TotalQte is reset each time the detail list is regenerated.
                    TotalQte = 0;
                });
                _FenetreVente.ListDetvte.ApresConstructionListe +=new EventBrowse(ListDetvte_ApresConstructionListe);
                _FenetreVente.ListDetvte.SelectEdit += new BListView.PEdit(ListDetvte_SelectEdit);
                _FenetreVente.ListDetvte.CanEditLine += new BListView.PEdit(ListDetvte_CanEditLine);
                _FenetreVente.ListDetvte.ValideEdit += new BListView.PEdit(ListDetvte_ValideEdit);
                _FenetreVente.ListDetvte.LostFocus +=new EventHandler(ListDetvte_LostFocus);
                _FenetreVente.ListDetvte.EvColonneEdit += new BListView.PEdit(ListDetvte_EvColonneEdit);

                // On a selection change, the metric system and size of the selected line are
                // copied into the quantity editor. A line marked for deletion returns early, which
                // also skips LecturePhoto.
                _FenetreVente.ListDetvte.SelectedIndexChanged += delegate
                {
                    if (_FenetreVente.ListDetvte.SelectValide())
                    {
                        var detvte = _FenetreVente.ListDetvte.ChampDeReference as piu_Ventes.MetierDebit.DetVte;

                        if (detvte.A_Supprimer) return;
                        this._EditBoxQte.SystemeMetrique = detvte.SystemeMetrique;
                        this._EditBoxQte.Taille = detvte.TailleEnVente;
                        this._EditBoxQte.TailleConvert = detvte.TailleEnVente;
                    }

                    LecturePhoto();

                };

                // The context menu of the detail list gets a separator and four items. Three of
                // them call ActionKey with the same Ctrl combination shown in their text, so the
                // menu and the keyboard take one path.
                VMenuItem vbrk = new VMenuItem("-");

                _SuppListDetvte = new VMenuItem(LoadPack.Translate("Suppression du détail vente CTRL + S)"));
                _SuppClient1 = new VMenuItem(LoadPack.Translate("Suppression du client du débit (CTRL + C)"));
                _ModificationOptionCarte = new VMenuItem(LoadPack.Translate("Modification de la carte pré-payée (CTRL + P)"));
                _ModificationDefectueux = new VMenuItem(LoadPack.Translate("Motif de l'article défectueux (CTRL + D)"));

                _SuppListDetvte.Click += delegate(object sender, EventArgs e)
                {
                    SuppressionDetVte();
                };
                _SuppClient1.Click += delegate(object sender, System.EventArgs e)
                {
                    ActionKey(Keys.C | Keys.Control);
                };
                _ModificationOptionCarte.Click += delegate(object sender, System.EventArgs e)
                {
                    ActionKey(Keys.P | Keys.Control);
                };
                _ModificationDefectueux.Click += delegate(object sender, System.EventArgs e)
                {
                    ActionKey(Keys.D | Keys.Control);
                };

                _FenetreVente.ListDetvte.MBrowse.MenuItems.AddRange(new VMenuItem[] { vbrk, _SuppListDetvte, _SuppClient1, _ModificationOptionCarte, _ModificationDefectueux });
                _FenetreVente.ListDetvte.MBrowse.Popup += new EventHandler(MBrowse_PopupListDetvte);

                // Cell editors for the detail list. The loop below hooks every editor in the list,
                // including the motif search wrapped in AvRControlSaisie, to ListDetvte_LostFocus,
                // so that focus moving between editors is also checked there.
                _FenetreVente.ListDetvte.ControlSaisies.Add(_EditBoxQte);
                _FenetreVente.ListDetvte.ControlSaisies.Add(new EditBoxP100());
                _FenetreVente.ListDetvte.ControlSaisies.Add(new EditBoxPrix());

                _FenetreVente.ListDetvte.ControlSaisies.Add(new EditBoxVendeur());

                _FenetreVente.ListDetvte.ControlSaisies.Add(new AvRControlComboBoxEnum(typeof(RepCommon.StatutVte)));
                _FenetreVente.ListDetvte.ControlSaisies.Add(new AvRControlComboBoxEnum(typeof(RepCommon.CarteDefaut)));

                AvRechFile o = new AvRechFile();
                o.TableToUse = AvRechFile.table.RepSAVMotif;
                o.AvValidated += delegate(Object sendero, EventArgs eo)
                {
                };
                _FenetreVente.ListDetvte.ControlSaisies.Add(new AvRControlSaisie(o));
                for (int i = 0; i < _FenetreVente.ListDetvte.ControlSaisies.Count; i++)
                {
                    _FenetreVente.ListDetvte.ControlSaisies[i].LostFocus += new EventHandler(ListDetvte_LostFocus);
                }
                


                _FenetreVente.ListReglement.SelectEdit += new BListView.PEdit(ListReglement_SelectEdit);
                _FenetreVente.ListReglement.ValideEdit += new BListView.PEdit(ListReglement_ValideEdit);
                _FenetreVente.ListReglement.CanEditLine += new BListView.PEdit(ListReglement_CanEditLine);
                // The payment list gets its edit handlers, a check run line by line, and two cell
                // editors.
                _FenetreVente.ListReglement.ControleLigneParLigne += new BrowseMem<MetierDebit.ModReg>.TControleLigneParLigne(ControleLigneParLigneEvent);
                _FenetreVente.ListReglement.ApresConstructionListe += new EventBrowse(ListReglement_ApresConstructionListe);
                _FenetreVente.ListReglement.ControlSaisies.Add(new EditBoxReg());
                _FenetreVente.ListReglement.ControlSaisies.Add(new EditBoxDonneeReg());
                // A new separator instance is created for the payment menu instead of reusing the
                // one already placed in the detail menu.
                vbrk = new VMenuItem("-");
                _SuppListReglement = new VMenuItem(LoadPack.Translate("Suppression du mode de règlement sélectionné (CTRL + N)"));
                _SuppClient2 = new VMenuItem(LoadPack.Translate("Suppression du client du débit (CTRL + C)"));
                
                _SuppListReglement.Click += delegate(object sender, EventArgs e)
                {
                    SuppressionReglement();
                };
                _SuppClient2.Click += delegate(object sender, EventArgs e)
                {
                    ActionKey(Keys.C | Keys.Control);
                };

                _FenetreVente.ListReglement.MBrowse.MenuItems.AddRange(new VMenuItem[] { vbrk, _SuppListReglement, _SuppClient2 });
                _FenetreVente.ListReglement.MBrowse.Popup += delegate(Object sender, EventArgs e)
                {
                    // Deleting a payment is enabled only for a valid selection during the Vente
                    // phase. Removing the client is enabled only when a debit exists, is a card
                    // debit, and the phase is Vente.
                    if (_FenetreVente.ListReglement.SelectValide() && _PhaseDeVente == PhaseDeVente.Vente)
                    {
                        _SuppListReglement.Enabled = true;
                    }
                    else
                    {
                        _SuppListReglement.Enabled = false;
                    }

                    if (_MetierDebit == null || _MetierDebit.IsCarte() == false
                    || _PhaseDeVente != PhaseDeVente.Vente)
                    {
                        _SuppClient2.Enabled = false;
                    }
                    else
                    {
                        _SuppClient2.Enabled = true;
                    }
                };

                _FenetreVente.GetForm().ControlFermeture += delegate(object sender, FormClosingEventArgs e)
                {
                    // Unless the sale is waiting or the close is already cancelled, the debit is
                    // cancelled first. If AnnulationDebit returns false the close is blocked;
                    // otherwise the phase becomes EnAttente, so a later closing check lets the
                    // close through.
                    if (_PhaseDeVente != PhaseDeVente.EnAttente && !e.Cancel)
                    {
                        if (!AnnulationDebit(true))
                        {
                            e.Cancel = true;
                            return;
                        }
                        _PhaseDeVente = PhaseDeVente.EnAttente;
                    }
                };

                _FenetreVente.GetForm().FormClosed += delegate(object sender, FormClosedEventArgs e)
                {
                    // Cleanup after closing: the customer display leaves sale mode, a
                    // still-running touch-keyboard process is asked to close, and the
                    // keyboard-change handler attached below is removed. Exceptions are logged as
                    // warnings and not rethrown.
                    try
                    {
                        GestionAfficheur.AfficheurEnCours.ModeVente = false;
                        if (_ProcessClaviers != null && _ProcessClaviers.HasExited == false)
                        {
                            _ProcessClaviers.CloseMainWindow();
                        }

                        ParamVente.ChangementDeClavier -= ParamVente_ChangementDeClavier;
                    }
                    catch (Exception ex)
                    {
                        ULog.AppLog.Warning(new UEG_Exception(ex, 16777264, new object[] { }));
                    }
                };

                _FenetreVente.EventProcessCmdKey += delegate(object sender, EventArgProcessCmdKey e)
                {
                    // Every command key goes to ActionKey, and its boolean result tells the window
                    // whether the key was handled.
                    e.Traiter = ActionKey(e.Keys);
                };

                // Each change to the note is copied into the debit's label, but only while a debit
                // is loaded.
                _FenetreVente.ControlNote.DataChanged += delegate(object sender, EventArgs e)
                {
                    if (_MetierDebit != null)
                        _MetierDebit.SetLigVteLibelle( _FenetreVente.Note );
                };
                // Tab in the note field sends the focus back to the search field.
                _FenetreVente.ControlNote.PressTabKey += delegate(object sender,VTextBox.EventArgTab e) {
                    _FenetreVente.ControlRecherche.Focus();
                };

                // The touch keyboard opens at start only when the OpenClavier option is set.
                if (ParamVente.OptionVente.OpenClavier)
                    OpenClavierTactile();
                ParamVente.ChangementDeClavier += ParamVente_ChangementDeClavier;

                // Once the window is visible, the keyboard handler runs once to apply the current
                // setting, then the first debit is initialised with the caller's line number,
                // clone flag, label and list.
                vte.Shown += delegate(Object sender, EventArgs e)
                {
                    ParamVente_ChangementDeClavier(vte, EventArgs.Empty);
                    InitNewDebit(null, No_LigVte, Clone, Libelle, Liste);
                };

                // When the parent is reactivated, the caller's list is regenerated if one was
                // given; otherwise the owner window is closed.
                vte.ApresParentReactive += delegate(Object sender, EventArgs e)
                {
                    if (Liste != null)
                    {
                        Liste.GeneListe();
                    }
                    else if (vte.Owner != null)
                    {
                        vte.Owner.Close();
                    }
                };

                // The window is shown last, so every handler above is attached before Shown fires.
                vte.ShowOwned(Form);
            });
        }

        /// <summary>
        /// Acts only while a detail edit is in progress and the Promotion option is set. When the
        /// focus has left the list and all its editors (ContainsFocus is false), the edit is
        /// cancelled and the list is rebuilt synchronously under a lock on the list, then the edit
        /// flag is cleared.
        /// </summary>
        private void ListDetvte_LostFocus(object sender, EventArgs e)
        {
            if (_ModifDetail && ParamVente.OptionVente.Promotion)
            {
                if (!this._FenetreVente.ListDetvte.ContainsFocus)
                {
                    this._FenetreVente.ListDetvte.AnnuleSaisie();
                    lock (this._FenetreVente.ListDetvte)
                    {
                        _FenetreVente.ListDetvte.GeneListeNonThread();
                        _ModifDetail = false;
                    }
                }

            }
        }

        /// <summary>
        /// Decides whether a cell of the detail list can be edited. The Defectueux column is always
        /// allowed. Other columns are blocked when the line has an automatic article discount: for
        /// example, a RemiseAutoArticle of 5 blocks PVU. PVU and RFS are also blocked when
        /// RetourFreepry is set. Without a valid selection, no cell can be edited.
        /// </summary>
        private void ListDetvte_EvColonneEdit(object sender, EventArgsEdit e)
        {
            BDetailVente b = this._FenetreVente.ListDetvte;

            if (b.SelectValide())
            {
                var d = b.GetChampDeReference(e.Ligne) as piu_Ventes.MetierDebit.DetVte;

                if (d != null)
                {
                    BColumnHeader c = b.Columns[e.Colonne];

                    if (c == this._FenetreVente.ListDetvte.Defectueux)
                        e.Valide = true;
                    else if (d.RemiseAutoArticle != 0)
                        e.Valide = false;
                    else 
                        e.Valide = true;

                    if ((c == this._FenetreVente.ListDetvte.PVU || c == this._FenetreVente.ListDetvte.RFS) && d.RetourFreepry != null)
                        e.Valide = false;
                }
            }
            else
                e.Valide = false;

        }
        /// <summary>
        /// Does nothing without a debit. Otherwise it recomputes the detail totals, takes the
        /// payment total from the debit, rebuilds the payment list synchronously, and refreshes the
        /// HTML information.
        /// </summary>
        private void _ReCalculTotalDetvte()
        {
            if (_MetierDebit == null) return;

            CalculTotalDetail();
            TotalReg = _MetierDebit.GetTotalReg();

            this._FenetreVente.ListReglement.ActiveFocus = false;
            _FenetreVente.ListReglement.GeneListeNonThread();

            this.InformationHtml();
        }

        /// <summary>
        /// Sums every detail line into TotalDetVte (from PVT) and TotalQte (from QT_Vte). It also
        /// writes four price totals into the totals row at the index of each matching column; the
        /// quantity cell holds both the number and its text.
        /// </summary>
        public void CalculTotalDetail()
        {
            this.TotalDetVte = 0;
            this.TotalQte = 0;
            decimal t_pv = 0, t_pvhs = 0, t_pvttc = 0, t_sansmarge = 0;

            foreach (MetierDebit.DetVte iterDetVte in this._FenetreVente.ListDetvte.Liste)
            {
                this.TotalDetVte += iterDetVte.PVT;
                this.TotalQte += iterDetVte.QT_Vte;

                t_pv += iterDetVte.PVTSaisie;
                t_pvhs += iterDetVte.PVHS;
                t_pvttc += iterDetVte.PVTTTC_Reel;
                t_sansmarge += iterDetVte.PVSD;
            }

            _FenetreVente.ListDetvte.donneeTotal.data[_FenetreVente.ListDetvte.PVT.Index].Decimal = t_pv;
            _FenetreVente.ListDetvte.donneeTotal.data[_FenetreVente.ListDetvte.PVTHS.Index].Decimal = t_pvhs;
            _FenetreVente.ListDetvte.donneeTotal.data[_FenetreVente.ListDetvte.PVTT.Index].Decimal = t_pvttc;
            _FenetreVente.ListDetvte.donneeTotal.data[_FenetreVente.ListDetvte.PVTSM.Index].Decimal = t_sansmarge;
            _FenetreVente.ListDetvte.donneeTotal.data[_FenetreVente.ListDetvte.Qte.Index].donnee = new object[] { TotalQte, TotalQte.ToString() };

            this._FenetreVente.TotalDebit = this.StringTotal();

            // The overall discount is 1 minus the entered total over the pre-discount total: 80
            // against 100 gives 0.2. The zero check avoids the DivideByZeroException that decimal
            // division would throw, and 0 is shown instead.
            if (t_pvhs != 0)
            {
                _FenetreVente.ListDetvte.donneeTotal.data[_FenetreVente.ListDetvte.RemSolde.Index].donnee = 1 - ((t_pv) / t_pvhs);
            }
            else
            {
                this._FenetreVente.ListDetvte.donneeTotal.data[this._FenetreVente.ListDetvte.RemSolde.Index].donnee = 0m;
            }
        }

        /// <summary>
        /// Lines that hold internal prepaid-card data cannot be edited. Other lines keep whatever
        /// e.Valide already holds.
        /// </summary>
        private void ListDetvte_CanEditLine(object sender, EventArgsEdit e)
        {
            BDetailVente b = this._FenetreVente.ListDetvte;
            if (b.SelectValide() && (b.GetChampDeReference(e.Ligne) as MetierDebit.DetVte).IsDonneeCarteInterne)
            {
                e.Valide = false;
            }
        }



        /// <summary>
        /// Before a cell is edited, the quantity editor takes the line's metric system and size.
        /// For the RemSolde column, with the Promotion option on and an automatic discount on the
        /// line, the editor is filled with the article's discount percentage.
        /// </summary>
        private void ListDetvte_SelectEdit(object sender, EventArgsEdit e)
        {
            BDetailVente b = this._FenetreVente.ListDetvte;
            BColumnHeader c = b.Columns[e.Colonne];
            if (b.SelectValide())
            {
                MetierDebit.DetVte d = b.GetChampDeReference(e.Ligne) as MetierDebit.DetVte;
                this._EditBoxQte.SystemeMetrique = d.SystemeMetrique;
                this._EditBoxQte.Taille = d.TailleEnVente;

                if (c == this._FenetreVente.ListDetvte.RemSolde && quaveZa.ParamVente.OptionVente.Promotion)
                {
                    if (d.RemiseAutoArticle != 0)
                    {
                        e.ControlSaisie.Donnee = d.PourcentageDeRemiseArticle;
                    }
                }
            }
        }





    }
}
