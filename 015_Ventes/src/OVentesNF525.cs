/*
 * Adds articles, sub-families, payments, vouchers, prepaid card recharges, internal cards and
 * gifts to the current sale held in _MetierDebit, and changes the sale's vendor, client card or
 * client family. Most operations go through SGBDM.Action with two delegates. The first receives a
 * ContexteFrontEnd, usually works on _MetierDebit under lock(this) and stores its result in a
 * captured local. The second reads that local, so it relies on running after the first; it then
 * updates _FenetreVente (row selection, focus, column), redraws through AfficheDebit and refreshes
 * the customer display through _AddAfficheur or _AddAfficheurTotal. _MetierJourneeVente supplies
 * payment types and the sale date, and _CartePrePayee handles prepaid-card identification.
 */
namespace Ventes
{
    using AvForm;
    using AvSaisie.Lieur;
    using AvTextBox;
    using DesignProgress;
    using GestionVte.Tactile;
    using LienSGBDM;
    using Listes;
    using LoadResources;
    using logger;
    using torbeZo;
    using piu_ClientApi;
    using piu_ClientApi.ExternalApi;
    using static piu_ClientApi.ExternalApi.SolPayApi;
    using norteRo;
    using norteRo.Metier.Vente;
    using piu_Ventes;
    using RepCommon;
    using RepGestionBase;
    using RepGestionSQL;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.XPath;
    using VegaControl;

    public partial class OVentesNF525 : IOVentesNF525
    {
        private int TotalQte;
        private bool _FocusGeneDetail;
        private Form _Owner;
        private IVentesNF525 _FenetreVente;
        /// <summary>
        /// Current sale; null until a sale is started, which is why most public methods do nothing
        /// or start a sale when it is null.
        /// </summary>
        internal MetierDebit _MetierDebit;
        private decimal _TotalReg;
        private decimal _TotalDetVte;
        private decimal _TotalDebit;
        private decimal _RenduMonnaies;
        private VMenuItem _SuppListReglement;
        private VMenuItem _SuppListDetvte;
        private VMenuItem _ModificationOptionCarte;
        private VMenuItem _ModificationDefectueux;
        private VMenuItem _SuppClient1;
        private VMenuItem _SuppClient2;
        /// <summary>
        /// Every instance starts in the Debut phase of the sale.
        /// </summary>
        internal PhaseDeVente _PhaseDeVente = PhaseDeVente.Debut;
        private Process _ProcessClaviers;
        /// <summary>
        /// Built from GestionVte.Parametres when the instance is created, so later changes to that
        /// parameter do not affect this instance.
        /// </summary>
        private ToucheTactiles _TactileDeBas = new ToucheTactiles(GestionVte.Parametres.TactileDeBas);
        private int _TailleTactileDeBas;
        private ToucheTactiles _TactileDeDroite = new ToucheTactiles(GestionVte.Parametres.TactileDeDroite);
        private int _TailleTactileDeDroite;
        private bool _ControlNouveauDebit = true;
        private bool _Validation;
        private bool _VerrouFT;
        private bool _ModifDetail;
        private bool _PullsRecherche;
        private CartePrePayeeFE _CartePrePayee;
        private MetierJourneeVente _MetierJourneeVente;
        private bool reentrancecreationdebit;
        private int cptTest;

        /// <summary>
        /// Adds an article line, then positions the detail grid according to the requested action.
        /// Pvt, when given, overrides the line's total price after AddDetail has built the line.
        /// </summary>
        private void AddArticle(long? No_Critmod, long? No_LibTaille, string Code, QueVeuxTu.TAction Action, int Qte, decimal? Pv, int Stock, TypeQuarantaine Quarantaine, decimal? Pvt = null)
        {
            if (this._MetierDebit != null)
            {
                // Captured so the UI delegate can read the line that the database delegate
                // created.
                MetierDebit.DetVte d_detvte = null;
                SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                    // Serialises changes to the sale with the other add methods that lock the same
                    // instance.
                    lock (this)
                    {
                        d_detvte = this._MetierDebit.AddDetail(c, No_Critmod, No_LibTaille, Code, Action, Qte, Pv);
                        // The override is applied after AddDetail, so whatever total AddDetail
                        // computed is replaced.
                        if (Pvt.HasValue)
                        {
                            d_detvte.PVT = Pvt.Value;
                        }
                    }
                }, delegate (Traitment t) {
                    // Records whether the action already chose a column to edit; when set, only
                    // the total is sent to the customer display instead of the new line.
                    bool flag = false;
                    this._FenetreVente.ListDetvte.SelectReference = d_detvte;
                    this._FenetreVente.ListDetvte.ActiveFocus = false;
                    // VenteLibre and ChangeFacteur leave the grid unfocused. ChangeQte opens the
                    // quantity column. The price-related actions open the discount/sale column.
                    // Any other action leaves flag false.
                    switch (Action)
                    {
                        case QueVeuxTu.TAction.VenteLibre:
                        case QueVeuxTu.TAction.ChangeFacteur:
                            this._FenetreVente.ListDetvte.ActiveFocus = false;
                            flag = true;
                            break;
                        case QueVeuxTu.TAction.ChangeQte:
                            this._FenetreVente.ListDetvte.ColSelect = this._FenetreVente.ListDetvte.Qte.PosIndex;
                            this._FenetreVente.ListDetvte.ActiveFocus = true;
                            flag = true;
                            break;
                        case QueVeuxTu.TAction.ChangeTarif:
                        case QueVeuxTu.TAction.ValeurToutesTailles:
                        case QueVeuxTu.TAction.LibelleDansVente:
                        case QueVeuxTu.TAction.ChequeKdo:
                        case QueVeuxTu.TAction.Avoir:
                        case QueVeuxTu.TAction.ForcageTauxRemiseGene:
                        case QueVeuxTu.TAction.ModificationPVT:
                        case QueVeuxTu.TAction.ForceSolde:
                        case QueVeuxTu.TAction.ForceRepriseMarchandise:
                            this._FenetreVente.ListDetvte.ColSelect = this._FenetreVente.ListDetvte.RemSolde.PosIndex;
                            this._FenetreVente.ListDetvte.ActiveFocus = true;
                            flag = true;
                            break;
                    }
                    // May open the defective/discount message for the new line before the rest of
                    // the refresh runs.
                    this.AppelDefectueux(d_detvte, this._FenetreVente.GetForm());
                    // A line with no entered unit price gets the PVU column opened so the price
                    // can be typed. This overrides the column chosen by the switch above.
                    if (d_detvte.PVUSaisie == 0M)
                    {
                        this._FenetreVente.ControlRecherche.Focus();
                        this._FenetreVente.ListDetvte.ActiveFocus = true;
                        this._FenetreVente.ListDetvte.SelectReference = d_detvte;
                        this._FenetreVente.ListDetvte.ColSelect = this._FenetreVente.ListDetvte.PVU.PosIndex;
                    }
                    this.AfficheDebit();
                    if (!flag)
                    {
                        this._AddAfficheur(d_detvte);
                    }
                    else
                    {
                        this._AddAfficheurTotal();
                    }
                    // When prepaid-card identification returns 0, Alt+A is sent to the form
                    // through SendKeys.
                    if (this._CartePrePayee.Identif(d_detvte, this._FenetreVente.GetForm(), "", d_detvte.PVTSaisie) == 0)
                    {
                        SendKeys.Send("%a");
                    }
                }, null, true);
            }
        }

        /// <summary>
        /// Shows a MessageDefectueux for a line that is defective, or that is on sale with a
        /// non-zero article discount while the user parameter ParamsNoteRemiseA is on. Example: a
        /// non-defective line with Statut Solde, 10 % article discount and the parameter true gets
        /// the message; with 0 % discount it does not.
        /// </summary>
        public void AppelDefectueux(MetierDebit.DetVte Detvte, Form Form)
        {
            if (Detvte.Defectueux || ((Detvte.Statut == StatutVte.Solde) && (Parametre.CurrentUser.Params.GetBool("ParamsNoteRemiseA") && (Detvte.PourcentageDeRemiseArticle != decimal.Zero))))
            {
                // Cancels any grid edit in progress and flushes pending keystrokes before the
                // owned dialog opens.
                this._FenetreVente.ListDetvte.AnnuleSaisie();
                SendKeys.Flush();
                Ventes.GestionVente.MessageDefectueux defectueux = new Ventes.GestionVente.MessageDefectueux(Detvte);
                // Alt+A is sent again once the parent form becomes active after the dialog closes.
                defectueux.ApresParentReactive += (EventHandler) ((sender, e) => SendKeys.Send("%a"));
                defectueux.ShowOwned(Form);
            }
        }

        /// <summary>
        /// Adds one unit of the given sub-family, then opens the quantity column with the grid
        /// focused.
        /// </summary>
        public void AddSousFamille(long? No_Sous_Famille)
        {
            if (this._MetierDebit != null)
            {
                MetierDebit.DetVte d_detvte = null;
                SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                    lock (this)
                    {
                        d_detvte = this._MetierDebit.AddDetail(c, No_Sous_Famille, 1, null, null, null, null);
                    }
                }, delegate (Traitment t) {
                    this._FenetreVente.ControlRecherche.Focus();
                    this._FenetreVente.ListDetvte.ActiveFocus = true;
                    this._FenetreVente.ListDetvte.SelectReference = d_detvte;
                    this._FenetreVente.ListDetvte.ColSelect = this._FenetreVente.ListDetvte.Qte.PosIndex;
                    this.AfficheDebit();
                }, null, true);
            }
        }

        /// <summary>
        /// Same as the other overload but builds the line from a RetourFreepry result and leaves
        /// the grid unfocused.
        /// </summary>
        public void AddSousFamille(QueVeuxTu.RetourFreepry rf)
        {
            if (this._MetierDebit != null)
            {
                MetierDebit.DetVte d_detvte = null;
                SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                    lock (this)
                    {
                        d_detvte = this._MetierDebit.AddDetail(c, rf);
                    }
                }, delegate (Traitment t) {
                    this._FenetreVente.ControlRecherche.Focus();
                    this._FenetreVente.ListDetvte.ActiveFocus = false;
                    this._FenetreVente.ListDetvte.SelectReference = d_detvte;
                    this._FenetreVente.ListDetvte.ColSelect = this._FenetreVente.ListDetvte.Qte.PosIndex;
                    this.AfficheDebit();
                }, null, true);
            }
        }

        /// <summary>
        /// Looks up the payment type by code and applies it. Type_Reg must not be null because
        /// ToLower is called on it. Only the code "eb", in any case, is rewritten to "eh". For
        /// example "EB" becomes "eh", while any other code is passed on as given. An unknown code
        /// does nothing.
        /// </summary>
        public void AddReglement(string Type_Reg, decimal? Montant = new decimal?(), decimal? Pourcentage = new decimal?())
        {
            if (this._MetierDebit != null)
            {
                if (Type_Reg.ToLower() == "eb")
                {
                    Type_Reg = "eh";
                }
                MetierJourneeVente.Reglement reglement = this._MetierJourneeVente.GetReglement(Type_Reg);
                if (reglement != null)
                {
                    this._TraitementReglement(reglement, Montant, Pourcentage);
                }
            }
        }

        /// <summary>
        /// Same as the code overload but looks the payment type up by its number; an unknown number
        /// does nothing.
        /// </summary>
        public void AddReglement(long No_Reglement, decimal? Montant = new decimal?(), decimal? Pourcentage = new decimal?())
        {
            if (this._MetierDebit != null)
            {
                MetierJourneeVente.Reglement reglement = this._MetierJourneeVente.GetReglement(No_Reglement);
                if (reglement != null)
                {
                    this._TraitementReglement(reglement, Montant, Pourcentage);
                }
            }
        }

        /// <summary>
        /// Pairs a condition and a mode and applies them as in the ConditionMode overload.
        /// </summary>
        private void ActionDetaxe(MetierDebit.ModReg modreg, POSSoftBeginRequestDetaxResult.Condition c, POSSoftBeginRequestDetaxResult.Mode m)
        {
            POSSoftBeginRequestDetaxResult.ConditionMode conditionMode = new POSSoftBeginRequestDetaxResult.ConditionMode(c, m);
            this.ActionDetaxe(modreg, conditionMode);
        }

        /// <summary>
        /// Sets the payment amount from a tax-refund choice. Only the mode id "shop"
        /// (case-insensitive) pays out: a RefundAmount of -12.50 gives Rg 12.50. Every other mode
        /// sets Rg to zero. In "shop" mode RefundAmount must have a value, since .Value is read.
        /// The chosen pair is always stored in TagDetaxe.
        /// </summary>
        private void ActionDetaxe(MetierDebit.ModReg modreg, POSSoftBeginRequestDetaxResult.ConditionMode conditionMode)
        {
            if (conditionMode.IdMode.ToLower() == "shop")
            {
                modreg.Rg = Math.Abs(conditionMode.RefundAmount.Value);
            }
            else
            {
                modreg.Rg = decimal.Zero;
            }
            modreg.TagDetaxe = conditionMode;
        }

        /// <summary>
        /// Finds the condition whose id, as text, equals idContion and the mode with id idMode,
        /// then applies them. The break leaves only the mode loop. If several conditions share the
        /// id, each match is applied in turn and the last one sets Rg and TagDetaxe. With no match,
        /// modreg is left unchanged.
        /// </summary>
        private void ActionDetaxe(MetierDebit.ModReg modreg, string idContion, string idMode, POSSoftBeginRequestDetaxResult possoftbeginrequestdetaxresult)
        {
            foreach (POSSoftBeginRequestDetaxResult.Condition condition in possoftbeginrequestdetaxresult.Conditions)
            {
                if (condition.Id.ToString() == idContion)
                {
                    foreach (POSSoftBeginRequestDetaxResult.Mode mode in condition.Modes)
                    {
                        if (mode.Id == idMode)
                        {
                            POSSoftBeginRequestDetaxResult.ConditionMode conditionMode = new POSSoftBeginRequestDetaxResult.ConditionMode(condition, mode);
                            this.ActionDetaxe(modreg, conditionMode);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no sale in progress this starts a sale for the vendor; otherwise it sets the vendor
        /// in the database and refreshes the HTML information.
        /// </summary>
        public void ChangeVendeur(long No_Vendeur)
        {
            if (this._MetierDebit == null)
            {
                this.DebutDeLaVente(No_Vendeur);
            }
            else
            {
                SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                    this._MetierDebit.SetVendeur(c, No_Vendeur);
                }, delegate (Traitment t) {
                    this.InformationHtml();
                }, null, true);
            }
        }

        /// <summary>
        /// Applies a factor to the selected detail line directly, without a database action;
        /// nothing happens when no valid row is selected.
        /// </summary>
        public void ChangeFactorisation(int facteur)
        {
            BDetailVente listDetvte = this._FenetreVente.ListDetvte;
            if (listDetvte.SelectValide())
            {
                MetierDebit.DetVte reference = (MetierDebit.DetVte) listDetvte.ChampDeReference;
                reference.SetFacteur(facteur);
                this.AfficheDebit();
                this._AddAfficheur(reference);
            }
        }

        /// <summary>
        /// Same selection rule as ChangeFactorisation, but SetSolde also receives the action that
        /// triggered it.
        /// </summary>
        public void ChangeSolde(int facteur, QueVeuxTu.TAction Action)
        {
            if (this._FenetreVente.ListDetvte.SelectValide())
            {
                MetierDebit.DetVte reference = (MetierDebit.DetVte) this._FenetreVente.ListDetvte.ChampDeReference;
                reference.SetSolde(facteur, Action);
                this.AfficheDebit();
                this._AddAfficheur(reference);
            }
        }

        /// <summary>
        /// Adds a voucher by number as a payment line. A null result means AddBonModReg refused it,
        /// and the user is told the voucher is incompatible. Otherwise _ControleValiditer may still
        /// remove the line after a prompt, and the refresh below runs either way.
        /// </summary>
        public void AddBon(long No_Bon)
        {
            MetierDebit.ModReg modreg = null;
            SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                lock (this)
                {
                    modreg = this._MetierDebit.AddBonModReg(c, No_Bon);
                }
            }, delegate (Traitment t) {
                if (modreg == null)
                {
                    MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.Translate("Le bon sélectionné est incompatible avec les paramètres de ventes (Une monnaie différente ...). Il est impossible de le sélectionner"), LoadPack.Translate("Bon erroné !"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    this._ControleValiditer(modreg);
                    this.AfficheDebit();
                    this._FenetreVente.ControlRecherche.Enabled = true;
                    this._AddAfficheurTotal();
                    SendKeys.Send("%a");
                    this._ControleFT(true);
                }
            }, null, true);
        }

        /// <summary>
        /// Adds a gift cheque from a lookup result. A non-null, non-empty Erreur (a null one also
        /// counts) shows a hotspot error on the search control and stops. A validity date earlier
        /// than the sale date is rejected the same way; if either date is missing, the cheque is
        /// accepted.
        /// </summary>
        public void AddBon(QueVeuxTu.RetourChequeCadeaux rb)
        {
            if (rb.Erreur != "")
            {
                this._FenetreVente.ControlRecherche.Enabled = true;
                this._FenetreVente.ControlRecherche.Text = "";
                new VCtrlHotSpot(this._FenetreVente.ControlRecherche, new UEG_Error(0x8f8f745, new object[] { rb.Erreur, rb.Erreur }));
                SendKeys.Send("%a");
            }
            else
            {
                DateTime? dateValidite = rb.DateValidite;
                DateTime? nullable2 = this._MetierJourneeVente.DateVte;
                // Example: a cheque valid until the day before the sale date is refused; one valid
                // until the sale date itself passes.
                if (((dateValidite.HasValue && nullable2.HasValue) && (dateValidite.GetValueOrDefault() < nullable2.GetValueOrDefault())) && this._MetierJourneeVente.DateVte.HasValue)
                {
                    this._FenetreVente.ControlRecherche.Enabled = true;
                    this._FenetreVente.ControlRecherche.Text = "";
                    new VCtrlHotSpot(this._FenetreVente.ControlRecherche, new UEG_Error(0x8f8f745, new object[] { "Le chèque cadeau n'est plus valide", "Le chèque cadeau n'est plus valide" }));
                    SendKeys.Send("%a");
                }
                else
                {
                    MetierDebit.ModReg modreg = null;
                    bool isexistedeja = false;
                    SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                        lock (this)
                        {
                            // This overload builds the payment line from the cheque data without
                            // the database context. The query that follows only checks for reuse.
                            modreg = this._MetierDebit.AddBonModReg(rb.Code, rb.DateValidite, rb.Montant);
                            // Counts non-cancelled payment lines with the same transaction id.
                            // When a cancellation line is set, that line is excluded, so a sale
                            // being cancelled does not count against itself. A null modreg skips
                            // the query.
                            long? retour = (modreg == null) ? null : (long?) c.SQLReader($"SELECT COUNT(*) FROM modreg LEFT JOIN ligvte USING(no_ligvte) WHERE annulation = false and transacid = '{StringSQL.AddSlash(modreg.TransacId)}'{(this._MetierDebit.NoLigVteAnnulation.HasValue ? (" and ligvte.no_ligvte != " + this._MetierDebit.NoLigVteAnnulation) : "")}");
                            if ((retour != null) && (retour > 0))
                            {
                                isexistedeja = true;
                            }
                        }
                    }, delegate (Traitment t) {
                        if (modreg == null)
                        {
                            MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.Translate("Le chèque cadeau est n'est pas compatible"), LoadPack.Translate("Chèque cadeau erroné !"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        else if (isexistedeja)
                        {
                            modreg.Remove();
                            MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.StringFormat("Le bon [{0}] a déjà été retourné. Il ne peut pas être utilisé !", new object[] { modreg.TransacId }), LoadPack.Translate("Bon invalide !"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        this.AfficheDebit();
                        this._FenetreVente.ControlRecherche.Enabled = true;
                        this._AddAfficheurTotal();
                        SendKeys.Send("%a");
                        this._ControleFT(true);
                    }, null, true);
                }
            }
        }

        /// <summary>
        /// Checks a voucher payment line in a fixed order: already returned, then expired or
        /// deleted, then reserved. Each problem asks a Yes/No question with No as default.
        /// Answering No removes the line and returns before the client is changed. The expiry check
        /// runs only for vouchers not returned, and the reserve check only for those neither
        /// returned nor expired.
        /// </summary>
        private void _ControleValiditer(MetierDebit.ModReg ModReg)
        {
            MetierBon bon = ModReg.GetMetierRetourBon();
            if (bon.GetBonNRetour() != 0)
            {
                if (MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.StringFormat("Le bon [{0}] a déjà été retourné à la date du : {1:d}.\nSouhaitez-vous l'accepter quand même ?", new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, new object[] { bon.GetBonCode() }), bon.GetBonDateRetour() }), LoadPack.Translate("Bon périmé ou invalide !"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    ModReg.Remove();
                    return;
                }
            }
            else
            {
                DateTime? bonDateValidite = bon.GetBonDateValidite();
                // Expired means the validity date is earlier than the sale date; quarantine
                // Supprimee is treated the same way.
                if ((bonDateValidite.HasValue && (bonDateValidite.GetValueOrDefault() < this._MetierJourneeVente.GetEntVteDateVte())) || (bon.GetBonQuarantaine() == TypeQuarantaine.Supprimee))
                {
                    if (MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.StringFormat("Le bon [{0}] était valable jusqu'au {1:d} ou a été supprimé.\nSouhaitez-vous l'accepter quand même ?", new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, new object[] { bon.GetBonCode() }), bon.GetBonDateValidite() }), LoadPack.Translate("Bon périmé ou invalide !"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        ModReg.Remove();
                        return;
                    }
                }
                else if (bon.GetBonReserve() != 0)
                {
                    string str = "";
                    // Reserve value 1 names the website as the user; any other non-zero value
                    // gives a generic message.
                    if (bon.GetBonReserve() == 1)
                    {
                        str = LoadPack.StringFormat("Le bon [{0}] est en cours d'utilisation sur le site Internet", new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, new object[] { bon.GetBonCode() }) });
                    }
                    else
                    {
                        str = LoadPack.StringFormat("Le bon [{0}] est en cours d'utilisation quelque part", new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, new object[] { bon.GetBonCode() }) });
                    }
                    if (MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.StringFormat("{0}.\nSouhaitez-vous l'accepter quand même ?", new object[] { str }), LoadPack.Translate("Bon périmé ou invalide !"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        ModReg.Remove();
                        return;
                    }
                }
            }
            // When the voucher is accepted and the sale is not tied to a card, the voucher's
            // member becomes the sale's client.
            if (!this._MetierDebit.IsCarte())
            {
                this.ChangeClient(ModReg.GetMetierRetourBon().GetBonNoMembre());
            }
        }

        /// <summary>
        /// Adds a recharge of a prepaid card. If the card code is already in the sale, only the
        /// duplicate message is shown. Otherwise the payment list is focused and the amount cell of
        /// its last row, assumed to be the new recharge, is opened for editing.
        /// </summary>
        public void AddReCharge(string Code)
        {
            if (this._MetierDebit != null)
            {
                if (this._MetierDebit.IsCPCarteExiste(Code))
                {
                    this.MessageCPDoublons();
                }
                else
                {
                    MetierDebit.ModReg modreg = null;
                    SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                        lock (this)
                        {
                            modreg = this._MetierDebit.AddRechargeCPCarte(c, Code, null);
                        }
                    }, delegate (Traitment t) {
                        this.AfficheDebit();
                        this._FenetreVente.ListReglement.Focus();
                        this._FenetreVente.ListReglement.EditCase(this._FenetreVente.ListReglement.Items.Count - 1, this._FenetreVente.ListReglement.Montant.PosIndex);
                        this._AddAfficheurTotal();
                    }, null, true);
                }
            }
        }

        /// <summary>
        /// An unsold internal card is added as a detail line and then identified; a sold one goes
        /// through the password check instead.
        /// </summary>
        public void AddCarteInterne(QueVeuxTu.RetourCarteInterne CarteInterne)
        {
            if (this._MetierDebit != null)
            {
                if (!CarteInterne.Vendue)
                {
                    MetierDebit.DetVte d_detvteCarteFromCarteInterne = null;
                    SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                        lock (this)
                        {
                            d_detvteCarteFromCarteInterne = this._MetierDebit.AddCPCarte(c, CarteInterne);
                        }
                    }, delegate (Traitment t) {
                        // Identification result 0 sends Alt+A; any other result shows the new line
                        // on the customer display.
                        if (this._CartePrePayee.Identif(d_detvteCarteFromCarteInterne, this._FenetreVente.GetForm(), CarteInterne.Code, d_detvteCarteFromCarteInterne.PVTSaisie) == 0)
                        {
                            SendKeys.Send("%a");
                        }
                        else
                        {
                            this._AddAfficheur(d_detvteCarteFromCarteInterne);
                        }
                    }, null, true);
                }
                else
                {
                    this._CartePrePayee.ControlDuMotDePasse(this._FenetreVente.GetForm(), CarteInterne, this._MetierJourneeVente);
                }
            }
        }

        /// <summary>
        /// Adds a gift line. This action does not take the lock used by the other add methods. When
        /// AddCadeaux returns null, only the total is sent to the customer display.
        /// </summary>
        public void AddCadeaux(MetierCarteClient.InfoCadeaux InfoCadeau)
        {
            if (this._MetierDebit != null)
            {
                MetierDebit.DetVte cadeau = null;
                SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                    cadeau = this._MetierDebit.AddCadeaux(c, InfoCadeau);
                }, delegate (Traitment t) {
                    this.AfficheDebit();
                    if (cadeau != null)
                    {
                        this._AddAfficheur(cadeau);
                    }
                    this._AddAfficheurTotal();
                }, null, true);
            }
        }

        /// <summary>
        /// Loads the client cards of a family and hands the list to GestCarte. The family number
        /// goes in the first filter position of LoadFromCarteClient, and _MetierDebit is not
        /// checked for null here.
        /// </summary>
        public void ChangeFamilleClient(long No_FamilleClient)
        {
            List<MetierCarteClient> listClt = null;
            SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                listClt = this._MetierDebit.LoadFromCarteClient(c, new long?(No_FamilleClient), null, null, null, null);
            }, delegate (Traitment t) {
                this.GestCarte(listClt);
            }, null, true);
        }

        /// <summary>
        /// Same as ChangeFamilleClient but filters on the card number, passed in the third filter
        /// position.
        /// </summary>
        public void ChangeCarte(long No_Carte)
        {
            List<MetierCarteClient> listClt = null;
            SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c) {
                listClt = this._MetierDebit.LoadFromCarteClient(c, null, null, new long?(No_Carte), null, null);
            }, delegate (Traitment t) {
                this.GestCarte(listClt);
            }, null, true);
        }
    }
}
