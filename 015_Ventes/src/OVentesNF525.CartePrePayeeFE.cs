/*
 * Handles the prepaid-card steps of a sale and the result of a barcode search. CartePrePayeeFE
 * checks a sale line's card status, may open a window for holder details, and reports the outcome
 * through its events. ControlDuMotDePasse runs an internal card through a fixed chain of checks
 * before raising EvValidationPassWord. Outcomes that depend on a window arrive through the
 * window's ApresParentReactive handler rather than through return values, so subscribers must be
 * attached before the calls. _ApresRechercheCodeBarres consumes a finished search: several matches
 * open a selection window, one is added directly, and none leads to check-key tests on the cleaned
 * search text.
 */
using System;
using System.Windows.Forms;
using AvForm;
using AvSaisie;
using norteRo;
using piu_Ventes;
using TemplateObjet;
using DesignProgress;
using logger;
using LoadResources;
using Ventes.GestionVente;


namespace Ventes
{
    #region OVentesNF525
    public partial class OVentesNF525 : AvSaisie.Lieur.IOVentesNF525
    {

        #region Interface pour les cartes pré-payées
        /// <summary>
        /// Its only state is the day-of-sale object, whose sale date is handed to the
        /// holder-details window.
        /// </summary>
        public class CartePrePayeeFE
        {
            #region Evenements
            /// <summary>
            /// Raised when the holder-details window closes with any result other than OK;
            /// subscribers receive the sale line so they can undo it.
            /// </summary>
            public event EventHandler<EventArgsDetVte> EvErreurDInsertion;
            /// <summary>
            /// Raised once an internal card passes every check in ControlDuMotDePasse, either
            /// directly or after the password window returns OK.
            /// </summary>
            public event EventHandler<EventArgsCarte> EvValidationPassWord;
            /// <summary>
            /// Raised when a card sale line is accepted: at once when no details are required,
            /// after the details window returns OK, or on demand through OnEvValidation.
            /// </summary>
            public event EventHandler<EventArgsSaisie> EvValidation;
            #endregion

            private MetierJourneeVente _MetierJourneeVente;

            public CartePrePayeeFE(MetierJourneeVente MetierJourneeVente)
            {
                this._MetierJourneeVente = MetierJourneeVente;
            }

            /// <summary>
            /// Returns the IsCPCarte code unchanged so the caller can branch on it: 0 shows a stop
            /// message, 1 prepares the card, and -1 or any other value does nothing here.
            /// </summary>
            public int Identif(MetierDebit.DetVte Detvte, Form Form, string Code, decimal Montant)
            {
                int reponse = Detvte.IsCPCarte();
                switch (reponse)
                {
                    case 0:
                        MessageBox.Show(Form, LoadPack.Translate("Cette carte ne peut pas être vendue dans ce magasin!"), LoadPack.Translate("Erreur de saisie"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        break;
                    case 1:
                        // The amount and code are set on the card before the window is built, so
                        // the details window works on an already filled card.
                        MetierCPCarte MetierCPCarte = Detvte.GetCPCarte();
                        MetierCPCarte.SetCPCarteValeur(Montant);
                        MetierCPCarte.SetCodeCode(Code);
                        // When the card parameters ask for user details, acceptance is deferred to
                        // the window; otherwise EvValidation is raised straight away.
                        if (MetierCPCarte.MetierCPParam.IsDonnerUtilisateur)
                        {
                            // Pending keystrokes are processed before the window appears, so
                            // scanner input already queued is handled first.
                            SendKeys.Flush();
                            VForm fenetre = new AddInfoCarteNF525(MetierCPCarte, Detvte.MetierDebit, this._MetierJourneeVente.GetEntVteDateVte());
                            // Runs when the owner form becomes active again after the window
                            // closes; only DialogResult.OK validates, so a cancel or close raises
                            // EvErreurDInsertion.
                            fenetre.ApresParentReactive += delegate (object sender, EventArgs e)
                            {
                                if (((Form)sender).DialogResult == DialogResult.OK)
                                {
                                    if (EvValidation != null)
                                    {
                                        EvValidation(this, new EventArgsSaisie(Detvte));
                                    }
                                }
                                else
                                {
                                    if (EvErreurDInsertion != null)
                                    {
                                        EvErreurDInsertion(this, new EventArgsDetVte(Detvte));
                                    }
                                }
                            };
                            fenetre.ShowOwned(Form);
                        }
                        else
                        {
                            //Si en lecture directe, il ne demande pas les infos personnelles donc c'est validé
                            if(EvValidation != null)
                            {
                                EvValidation(this, new EventArgsSaisie(Detvte));
                            }
                        }
                        break;
                    case -1:
                        break;
                    default:
                        break;
                }
                // For code 1 with a details window, the return value says nothing about whether
                // the card was finally accepted; that arrives through the events.
                return reponse;
            }

            /// <summary>
            /// Checks run in a fixed order and the first failure shows one message and stops,
            /// raising no event; the store and date come from the MetierJourneeVente argument, not
            /// from the stored field.
            /// </summary>
            public void ControlDuMotDePasse(Form Form, QueVeuxTu.RetourCarteInterne CarteInterne, MetierJourneeVente MetierJourneeVente)
            {
                // The store number is compared as text, so store 12 matches only the entry "12";
                // an entry such as "012" would not match.
                string no_magasin = MetierJourneeVente.GetEntVteNoMagasin().ToString();
                DateTime date = MetierJourneeVente.GetEntVteDateVte();
                // The card stays rejected unless a listed store matches, so an empty No_Magasins
                // list always rejects it.
                bool cantBeUsed = true;
                foreach (string no_mag in CarteInterne.No_Magasins)
                {
                    if (no_magasin == no_mag)
                    {
                        cantBeUsed = false;
                        break;
                    }
                }
                if (cantBeUsed)
                {
                    MessageBox.Show(Form, LoadPack.StringFormat("La carte pré-payée n'est pas valable dans ce magasin"), LoadPack.Translate("Carte pré-payée ignorée"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else if (date < CarteInterne.Date_Depart)
                {
                    // Rejects a sale dated before the card's start date.
                    MessageBox.Show(Form, LoadPack.StringFormat("La carte pré-payée ne sera active qu'à partir du {0:d}", CarteInterne.Date_Depart), LoadPack.Translate("Carte pré-payée ignorée"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else if (date > CarteInterne.Date_Validite && CarteInterne.Date_Validite != DateTime.MinValue)
                {
                    // A Date_Validite equal to DateTime.MinValue is treated as no end date, so
                    // only a set end date earlier than the sale date rejects the card.
                    MessageBox.Show(Form, LoadPack.StringFormat("La carte pré-payée n'est plus active depuis le {0:d}", CarteInterne.Date_Validite), LoadPack.Translate("Carte pré-payée ignorée"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else if (CarteInterne.Valeur <= decimal.Zero)
                {
                    // A zero or negative balance counts as an empty card.
                    MessageBox.Show(Form, LoadPack.Translate("La carte pré-payée est vide"), LoadPack.Translate("Carte pré-payée ignorée"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else if (CarteInterne.Verrou)
                {
                    // A locked card is rejected even when every earlier check passed.
                    MessageBox.Show(Form, LoadPack.Translate("La carte ne peut plus être utilisée"), LoadPack.Translate("Carte pré-payée ignorée"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else if (CarteInterne.PW != "")
                {
                    SendKeys.Flush();
                    // A non-empty PW sends the expected password to the entry window; an empty
                    // string skips the prompt and goes to the last branch.
                    VForm fenetrePwd = new EntrePass(CarteInterne.PW);
                    // Only an OK result raises the event; any other result raises nothing, so the
                    // card is silently not applied.
                    fenetrePwd.ApresParentReactive += delegate (object sender, EventArgs e)
                    {
                        if (((Form)sender).DialogResult == DialogResult.OK && EvValidationPassWord != null)
                        {
                            EvValidationPassWord(this, new EventArgsCarte(CarteInterne));
                        }
                    };

                    fenetrePwd.ShowOwned(Form);
                }
                else
                {
                    // No password is set, so the card is accepted immediately.
                    if (EvValidationPassWord != null)
                    {
                        EvValidationPassWord(this, new EventArgsCarte(CarteInterne));
                    }
                }



            }

            /// <summary>
            /// Lets outside code raise EvValidation for a sale line without going through Identif.
            /// </summary>
            public void OnEvValidation(MetierDebit.DetVte Detvte)
            {
                if (EvValidation != null)
                {
                    EvValidation(this, new EventArgsSaisie(Detvte));
                }
            }

            #region EvenementsArgs
            /// <summary>
            /// Carries the rejected sale line for EvErreurDInsertion.
            /// </summary>
            public class EventArgsDetVte : EventArgs
            {
                public readonly MetierDebit.DetVte Detvte;
                public EventArgsDetVte(MetierDebit.DetVte DetVte)
                {
                    Detvte = DetVte;

                }
            }
            /// <summary>
            /// Same content as EventArgsDetVte, but used for EvValidation.
            /// </summary>
            public class EventArgsSaisie : EventArgs
            {
                public readonly MetierDebit.DetVte Detvte;
                public EventArgsSaisie(MetierDebit.DetVte Detvte)
                {
                    this.Detvte = Detvte;
                }
            }
            /// <summary>
            /// Carries the checked card record; the field is public and writable, unlike the
            /// readonly fields of the other two argument classes.
            /// </summary>
            public class EventArgsCarte : EventArgs
            {
                public QueVeuxTu.RetourCarteInterne CarteInterne;
                public EventArgsCarte(QueVeuxTu.RetourCarteInterne CarteInterne)
                {
                    this.CarteInterne = CarteInterne;
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Runs when the search treatment ends; nothing happens when Error is set, and
        /// ExceptionHandled is left untouched. The result is read from the progress treatment's
        /// ContextReturnData.
        /// </summary>
        private void _ApresRechercheCodeBarres(Traitment Source, Exception Error, ref bool ExceptionHandled) { // Selection du code barre
            if (Error == null)
            {
                QueVeuxTuTA cV = (QueVeuxTuTA)((ProgressTraitment)Source).ContextReturnData;
                // With several matches, the progress window is closed before the selection window
                // opens and the search text is cleared; the chosen entry is later added with the
                // same P100 value.
                if (cV.Informations.Count > 1) {
                    Ambiguite ambiguite = new Ambiguite(cV.Informations);
                    ambiguite.EventSelect += delegate (object sender, EventArgsSelect e) {
                        Add(e.Parametre, cV.P100);
                    };
                    Source.CloseProgressWindow();
                    ambiguite.ShowOwned(_FenetreVente.GetForm());
                    _FenetreVente.ValeurRecherche = "";
                } else if (cV.Informations.Count == 1) {
                    // A single match is added without asking.
                    Add(cV.Informations[0], cV.P100);
                } else {
                    // Spaces and dashes are removed before checking, so "123 456-7" is tested as
                    // "1234567".
                    string champRecherche = cV.ChampRecherche.Replace(" ", "").Replace("-", "");
                    // Entry, add or threshold actions, or no action at all, can send a well-formed
                    // unknown code to _CodeBarresInexistant; any other action only reports an
                    // error.
                    if (((cV.Action & (QueVeuxTu.TAction.Saisir | QueVeuxTu.TAction.Ajouter | QueVeuxTu.TAction.Seuil)) != 0) || cV.Action == 0)
                    {
                        // When VerifeAlpha is off, non-numeric text that passes the CRC test is
                        // reported as an error; when it is on, such text goes to
                        // _CodeBarresInexistant.
                        if (!Parametre.CurrentUser.Params.LocalComportement.ParamCodeBarres.VerifeAlpha)
                        {
                            if (TemplateObjet.API.FormatString.IsNumeric(champRecherche)) {
                                // A numeric code with a wrong check key is reported together with
                                // the key computed from every digit except the last.
                                if (!TemplateObjet.API.Ean13.VerificationKey(champRecherche))
                                {
                                    new VCtrlHotSpot(cV._Control, new UEG_Error(150994960, TemplateObjet.API.Ean13.CalCulKey(champRecherche.Substring(0, champRecherche.Length - 1)).ToString()));
                                }
                                else {
                                    _CodeBarresInexistant(cV);
                                }
                            } else {
                                //CRC
                                if (champRecherche.Length == 15 && !TemplateObjet.API.Crc64.CheckCode(champRecherche)) {
                                    // Only 15-character text is tested; the expected key is
                                    // computed from the first 14 characters, and the early return
                                    // re-enables the search field itself.
                                    new VCtrlHotSpot(cV._Control, new UEG_Error(150994960, TemplateObjet.API.Crc64.GetKey(champRecherche.Substring(0, champRecherche.Length - 1))));
                                    _FenetreVente.ControlRecherche.Enabled = true;
                                    _FenetreVente.ControlRecherche.Focus();
                                    return;
                                }
                                // This error shows the cleaned, uppercased text, while the
                                // other-action branch below shows the original search text
                                // uppercased.
                                new VCtrlHotSpot(cV._Control, new UEG_Error(150994963, champRecherche.ToUpper()));
                            }
                        } else {
                            if (TemplateObjet.API.FormatString.IsNumeric(champRecherche)) {
                                if (!TemplateObjet.API.Ean13.VerificationKey(champRecherche))
                                {
                                    new VCtrlHotSpot(cV._Control, new UEG_Error(150994960, TemplateObjet.API.Ean13.CalCulKey(champRecherche.Substring(0, champRecherche.Length - 1)).ToString()));

                                }
                                else
                                {
                                    _CodeBarresInexistant(cV);
                                }
                            } else {
                                //CRC
                                if (champRecherche.Length == 15 && !TemplateObjet.API.Crc64.CheckCode(champRecherche))
                                {
                                    new VCtrlHotSpot(cV._Control, new UEG_Error(150994960, TemplateObjet.API.Crc64.GetKey(champRecherche.Substring(0, champRecherche.Length - 1))));
                                    _FenetreVente.ControlRecherche.Enabled = true;
                                    _FenetreVente.ControlRecherche.Focus();
                                    return;

                                }
                                // With VerifeAlpha on, any non-numeric text that is not a failing
                                // 15-character code is treated as an unknown code.
                                _CodeBarresInexistant(cV);
                            }
                        }
                    } else {
                        // For other actions a valid code is never looked up further; both valid
                        // and invalid codes end in an error.
                        if (TemplateObjet.API.FormatString.IsNumeric(champRecherche))
                        {
                            if (!TemplateObjet.API.Ean13.VerificationKey(champRecherche))
                            {
                                new VCtrlHotSpot(cV._Control, new UEG_Error(150994960, TemplateObjet.API.Ean13.CalCulKey(champRecherche.Substring(0, champRecherche.Length - 1)).ToString()));
                            }
                            else {
                                new VCtrlHotSpot(cV._Control, new UEG_Error(150994963, cV.ChampRecherche.ToUpper()));
                            }
                        } else {
                            //CRC
                            if (champRecherche.Length == 15 && !TemplateObjet.API.Crc64.CheckCode(champRecherche)) {
                                new VCtrlHotSpot(cV._Control, new UEG_Error(150994960, TemplateObjet.API.Crc64.GetKey(champRecherche.Substring(0, champRecherche.Length - 1))));
                                _FenetreVente.ControlRecherche.Enabled = true;
                                _FenetreVente.ControlRecherche.Focus();
                                return;
                            }
                            new VCtrlHotSpot(cV._Control, new UEG_Error(150994963, cV.ChampRecherche.ToUpper()));
                        }
                    }
                    // Every no-match path that did not return early ends here, giving the search
                    // field back to the user.
                    _FenetreVente.ControlRecherche.Enabled = true;
                    _FenetreVente.ControlRecherche.Focus();
                }
            }
        }


    }
    #endregion OVentesNF525
}
