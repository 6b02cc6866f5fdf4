/*
 * Maps keyboard shortcuts on the sales window to sale actions, and implements the line removal,
 * cancellation, hold, resume and end-of-transaction helpers that those shortcuts use. ActionKey
 * checks the current _PhaseDeVente before each shortcut and reports whether it handled the key.
 * Many shortcuts open an owned dialog and attach an ApresParentReactive callback that later reads
 * the dialog result and acts on the shared state: _MetierDebit (the sale being entered),
 * _FenetreVente (its window and lists) and _MetierJourneeVente (the day's context). Cancelling a
 * sale, putting it on hold and closing the day with a non-empty sale all go through
 * VBVerrouNext.Autorisation. The work runs in its success delegate, so those methods return before
 * the outcome is known.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AvControl;
using AvForm;
using AvSaisie;
using AvSaisie.Lieur;
using AvTextBox;
using DesignProgress;
using System.IO;
using System.Windows.Forms;
using Listes;
using LoadResources;
using piu_Ventes;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using RepGestionSQL;
using System.Xml.XPath;
using TemplateRecord;
using IOLicence;
using System.Linq;
using Ventes.GestionVente;
using logger;
using LienSGBDM;
using GestionVteBis;
using Ventes.Statistiques;
using norteRo;
using torbeZo;

namespace Ventes
{
    public partial class OVentesNF525 : IOVentesNF525
    {
        /// <summary>
        /// Keeps only the first two characters of the translated text, so the translation must be
        /// at least two characters long or Substring throws.
        /// </summary>
        public static readonly string Abandon = LoadPack.Translate("AB Abandon de la saisie en cours").Substring(0, 2);

        #region ActionKey
        /// <summary>
        /// Returns true only when a case consumed the key; a key with no case, or a case whose
        /// phase or selection test fails, reaches the final return false. Shift variants are listed
        /// as separate cases because a Keys value with modifiers only matches the exact combination
        /// of flags.
        /// </summary>
        public bool ActionKey(Keys Key)
        {

            switch (Key)
            {
                // Alt+A, with or without Shift, moves focus to the search control during a sale.
                case Keys.A | Keys.Alt:
                case Keys.A | Keys.Shift | Keys.Alt:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        _FenetreVente.ControlRecherche.Focus();
                        return true;
                    }
                    break;

                case Keys.C | Keys.Control:
                case Keys.C | Keys.Shift | Keys.Control:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        // Passes null to _NouvelleCarte, whereas the three card event handlers at
                        // the end pass the event's Parametre.
                        _NouvelleCarte(null);

                        InformationHtml();
                        return true;
                    }
                    break;
                case Keys.D | Keys.Control:
                case Keys.D | Keys.Shift | Keys.Control:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        // The key counts as handled during a sale even when no line is selected;
                        // the defective-item call happens only for a valid selection.
                        if (_FenetreVente.ListDetvte.SelectValide())
                        {
                            // The selected row's reference object is cast to a sale line and
                            // passed, with the sale form, to AppelDefectueux.
                            MetierDebit.DetVte c = (MetierDebit.DetVte)_FenetreVente.ListDetvte.GetChampDeReference(_FenetreVente.ListDetvte.Selected);

                            AppelDefectueux(c, _FenetreVente.GetForm());
                        }

                        return true;
                    }
                    break;
                case Keys.M | Keys.Alt:
                case Keys.M | Keys.Shift | Keys.Alt:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        _FenetreVente.ListDetvte.Focus();
                        return true;
                    }
                    break;
                case Keys.N | Keys.Control:
                case Keys.N | Keys.Shift | Keys.Control:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        SuppressionReglement();
                        return true;
                    }
                    break;
                case Keys.P | Keys.Control:
                case Keys.P | Keys.Shift | Keys.Control:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        if (_FenetreVente.ListDetvte.SelectValide())
                        {
                            var detvte = (MetierDebit.DetVte)_FenetreVente.ListDetvte.GetChampDeReference(_FenetreVente.ListDetvte.Selected);

                            // Only lines that carry prepaid-card data open the card dialog; for
                            // other lines the key is consumed and nothing else happens.
                            if (detvte.DonneeCartePrePayer != null)
                            {
                                // SendKeys.Flush processes the messages already queued, so keys
                                // typed before the dialog opens are not delivered to it.
                                SendKeys.Flush();
                                AddInfoCarteNF525 ACC = new AddInfoCarteNF525(detvte.DonneeCartePrePayer.MetierCPCarte, detvte.MetierDebit, _MetierJourneeVente.GetEntVteDateVte());
                                // The prepaid line is validated again only when the dialog ends
                                // with OK; any other result leaves the line unchanged.
                                ACC.ApresParentReactive += delegate
                                {
                                    if (ACC.DialogResult == DialogResult.OK)
                                    {
                                        _CartePrePayee.OnEvValidation(detvte);
                                    }
                                };
                                ACC.ShowOwned(_FenetreVente.GetForm());
                            }
                        }
                        return true;
                    }
                    break;
                case Keys.R | Keys.Alt:
                case Keys.R | Keys.Shift | Keys.Alt:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        _FenetreVente.ListReglement.Focus();
                        return true;
                    }
                    break;
                case Keys.S | Keys.Control:
                case Keys.S | Keys.Shift | Keys.Control:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        SuppressionDetVte();
                        return true;
                    }
                    break;
                case Keys.V | Keys.Alt:
                case Keys.V | Keys.Shift | Keys.Alt:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        // Alt+V opens the seller cell of the selected line. If nothing is selected
                        // but the list has rows, row 0 is selected first. With an empty list the
                        // case breaks and the key is reported as not handled.
                        if (_FenetreVente.ListDetvte.SelectValide())
                        {
                            _SelectVendeur();
                            return true;
                        }
                        else if (_FenetreVente.ListDetvte.Items.Count > 0)
                        {
                            _FenetreVente.ListDetvte.Selected = 0;
                            _SelectVendeur();
                            return true;
                        }
                    }
                    break;
                #region F2
                case Keys.F2:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        SendKeys.Flush();
                        // The payment help dialog returns a code that replaces the search text and
                        // is then fully selected.
                        AideReglement AR = new AideReglement();
                        AR.ApresParentReactive += delegate (object sender, EventArgs e)
                        {
                            AideReglement A = (AideReglement)sender;
                            // The phase is tested again when the callback runs, not only when the
                            // key is pressed, so the result is applied only while a sale is still
                            // in progress.
                            if (A.DialogResult == DialogResult.OK && _PhaseDeVente == PhaseDeVente.Vente)
                            {
                                _FenetreVente.ValeurRecherche = A.Ret.Trim();
                                _FenetreVente.SelectAllRecherche();
                            }
                        };
                        AR.ShowOwned(_FenetreVente.GetForm());
                        return true;
                    }
                    break;
                #endregion
                #region F3

                case Keys.F3:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        // Chooses which record form to open. For a sale whose client is a member,
                        // the user picks between a new member in the same family (Yes) and a new
                        // client (No); otherwise a new client form is used.
                        IBrowseRecordFormTemplate toForm = null;

                        if (_MetierDebit.IsMembre())
                        {
                            if (MessageBox.Show(_FenetreVente.GetForm(), LoadPack.Translate("Voulez-vous créer un nouveau membre au client déjà sélectionné [Oui] ou créer un nouveau client [Non]?"), LoadPack.Translate("Que voulez-vous créer?"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                toForm = new Clients.MembreModif();
                                IBrowseRecordFormTemplate t = toForm;
                                // The family number is passed as text, or null when it has no
                                // value, so the member form opens within that family.
                                long? nullable = _MetierDebit.MetierCarteClient.GetCarteClientFamilleClient();
                                t.SetBrowseContext(nullable.HasValue ? nullable.GetValueOrDefault().ToString() : null);
                            }
                            else
                            {
                                toForm = new Clients.ClientsModif();
                            }
                        }
                        else
                        {
                            toForm = new Clients.ClientsModif();
                        }

                        SendKeys.Flush();
                        // The record window is owned by the sale form. Its callback changes the
                        // sale's client only when a record was validated, converting the active
                        // reference with Convert.ToInt64, which throws on non-numeric text.
                        VForm VF = toForm.CreateRecordWindow(_FenetreVente.GetForm());
                        VF.Owner = _FenetreVente.GetForm();
                        VF.ApresParentReactive += delegate (object sender, EventArgs e)
                        {
                            IBrowseRecordFormTemplate t = ((IBrowseRecordFormTemplateContainer)sender).GetContain();
                            if (t.GetIfRecordValidated())
                            {
                                ChangeClient(Convert.ToInt64(t.GetActiveReference()));
                            }
                        };

                        // The data is loaded with an empty reference only after the callback is
                        // attached.
                        toForm.LoadData("");
                        return true;
                    }
                    break;
                #endregion
                #region F4
                case Keys.F4:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        // F4 applies only to member sales. It opens the client form on the member
                        // number and is otherwise reported as not handled.
                        if (_MetierDebit.IsMembre())
                        {
                            Clients.ClientsModif FM = new Clients.ClientsModif();
                            VForm VF = FM.CreateRecordWindow(_FenetreVente.GetForm());
                            VF.Owner = _FenetreVente.GetForm();
                            // Unlike F3, this callback changes the client without checking whether
                            // a record was validated.
                            VF.ApresParentReactive += delegate (object sender, EventArgs e)
                            {
                                IBrowseRecordFormTemplate t = ((IBrowseRecordFormTemplateContainer)sender).GetContain();
                                ChangeClient(Convert.ToInt64(t.GetActiveReference()));
                            };
                            long? nullable = _MetierDebit.MetierCarteClient.GetCarteClientNoMembre();
                            FM.LoadData(nullable.HasValue ? nullable.GetValueOrDefault().ToString() : null);
                            return true;
                        }
                    }
                    break;
                #endregion
                #region F5
                // F5 has no phase test and is handled in every phase; only the result callback
                // checks for a sale in progress.
                case Keys.F5:
                    {
                        SendKeys.Flush();
                        string NoMembre = "";

                        if (_MetierDebit.IsMembre())
                        {
                            long? nullable = _MetierDebit.MetierCarteClient.GetCarteClientNoMembre();
                            // ToString on a long? without a value yields an empty string, so the
                            // member filter is the same as for a non-member.
                            NoMembre = nullable.ToString();
                        }

                        var lr = new GestionVteBis.Reservation.ListeReservation(_MetierJourneeVente.GetEntVteNoMagasin().ToString(), NoMembre, _MetierJourneeVente.GetEntVteDateVte());

                        lr.ApresParentReactive += delegate
                        {
                            // A blank Ret is ignored. Ret "-1" means the client is changed to
                            // lr.NoClient with the second argument true; any other value is read
                            // as a sale number that is loaded and resumed through _RepriseDebit.
                            if (lr.DialogResult == DialogResult.OK && _PhaseDeVente == PhaseDeVente.Vente && lr.Ret.Trim() != "")
                            {
                                if (Convert.ToInt32(lr.Ret) == -1)
                                {
                                    ChangeClient(Convert.ToInt64(lr.NoClient), true);
                                }
                                else
                                {
                                    _RepriseDebit(_MetierJourneeVente.LoadDebit(_MetierJourneeVente.GetFormatContext(), Convert.ToInt64(lr.Ret)));
                                }
                            }
                        };

                        // On selection, the report for the reservation is prepared in a Traitment.
                        // The work delegate builds the report object and a dictionary of column
                        // values. The completion delegate writes those values into the report's
                        // master rows and hands the report, if any, to the list.
                        lr.OnSelect += delegate (object source, BrowseEventDataArgs e)
                        {
                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            CustomReportClass ccs = null;
                            Traitment t = new Traitment();
                            t.TraitmentProc += delegate
                            {
                                var GrilleID = lr.CR_GrilleReservationID;

                                ccs = new CustomReportClass(GrilleID);
                                // Default pair: an empty field list and a function that reads the
                                // NOMONNAIE column of row r from a table.
                                Tuple<List<string>, Func<DataTable, int, string>> otra = Tuple.Create(new List<string>(), (Func<DataTable, int, string>)((DataTable c, int r) =>
                                {
                                    return c.Rows[r]["NOMONNAIE"].ToString();
                                }));

                                // When the report defines a formatter for the MONNAIE format, the
                                // default pair is replaced by that formatter with the MTRES field
                                // plus MTRESTTC when lr.HT_BA is set, or MTRESHT otherwise.
                                if (ccs.TableauChampForm.ContainsKey(t.CurrentContexte.Formatage.GetFormat("MONNAIE")))
                                {
                                    var toADD = new List<string> { t.CurrentContexte.Formatage.GetSQLField("MTRES") };

                                    if (lr.HT_BA)
                                    {
                                        toADD.Add(t.CurrentContexte.Formatage.GetSQLField("MTRESTTC"));
                                    }
                                    else
                                    {
                                        toADD.Add(t.CurrentContexte.Formatage.GetSQLField("MTRESHT"));
                                    }
                                    var tada = ccs.TableauChampForm[t.CurrentContexte.Formatage.GetFormat("MONNAIE")];

                                    otra = Tuple.Create(toADD, tada);

                                }

                                // The grid id and the field/formatter pair are stored in the
                                // context under "RESERVATION".
                                t.CurrentContexte.AddParamCopy("RESERVATION", (GrilleID, otra));


                                var gr = lr.DetailReservation();

                                bool ReservationAcompte = quaveZa.ParamVente.OptionVente.ReservationAcompte;
                                string DescriptionReservationAcompte = quaveZa.ParamVente.OptionVente.DescriptionReservationAcompte;

                                // The dictionary keys become column names in the completion
                                // delegate; setting a DataRow column that does not exist throws
                                // ArgumentException.
                                dic.Add("Ent_No", lr.Ret);
                                dic.Add("NoClient", lr.NoClient);
                                dic.Add("ReservationMag", DescriptionReservationAcompte);

                                // ENT_NO is added to the numeric columns only if absent, so
                                // repeated selections do not add it twice.
                                if (ccs.EntTableauNumeric != null && !ccs.EntTableauNumeric.Contains("ENT_NO"))
                                {
                                    ccs.EntTableauNumeric.Add("ENT_NO");
                                }

                                // The reservation-entry placeholder in the WHERE clause is
                                // replaced by the nomenclature SQL code for EntreeReservation
                                // before the report runs.
                                ccs.SQLWHERE = ccs.SQLWHERE.Replace("<%SQL.CODE:ENT_TYPEENTREE:EntreeReservation%>", _MetierJourneeVente.HelperMetier.MetierNomenclature.GetSqlCode((int)CSTEnt_TypeEntree.EntreeReservation));

                                if (ccs.EntTableauVarChar != null)
                                {
                                    // Applies only when the text columns include
                                    // Ent_AssociationInterneFormulaire. The existing key is
                                    // removed first because Dictionary.Add throws on a duplicate
                                    // key. Values come from the first row of the reservation
                                    // detail, with literals '' and 0.00 when it has no rows.
                                    if (ccs.EntTableauVarChar.IndexOf("Ent_AssociationInterneFormulaire") != -1)
                                    {
                                        dic.Remove(t.CurrentContexte.Formatage.GetFormat("ENT_ASSOCIATIONINTERNEFORMULAIRE"));
                                        // Both branches write the same association value; they
                                        // differ only in using MTRESTTC when lr.HT_BA is set and
                                        // MTRESHT otherwise for the franchise total.
                                        if (lr.HT_BA)
                                        {
                                            dic.Add(t.CurrentContexte.Formatage.GetFormat("ENT_ASSOCIATIONINTERNEFORMULAIRE"), gr.Rows.Count > 0 ? t.CurrentContexte.Formatage.OutToSql(gr.Rows[0][t.CurrentContexte.Formatage.GetSQLField("ENT_ASSOCIATIONINTERNEFORMULAIRE")]) : "''");
                                            dic.Add(t.CurrentContexte.Formatage.GetFormat("TOTALHTMONNAIEFRANCHISE"), gr.Rows.Count > 0 ? t.CurrentContexte.Formatage.OutToSql(gr.Rows[0][t.CurrentContexte.Formatage.GetSQLField("MTRESTTC")]) : "0.00");
                                        }
                                        else
                                        {
                                            dic.Add(t.CurrentContexte.Formatage.GetFormat("ENT_ASSOCIATIONINTERNEFORMULAIRE"), gr.Rows.Count > 0 ? t.CurrentContexte.Formatage.OutToSql(gr.Rows[0][t.CurrentContexte.Formatage.GetSQLField("ENT_ASSOCIATIONINTERNEFORMULAIRE")]) : "''");
                                            dic.Add(t.CurrentContexte.Formatage.GetFormat("TOTALHTMONNAIEFRANCHISE"), gr.Rows.Count > 0 ? t.CurrentContexte.Formatage.OutToSql(gr.Rows[0][t.CurrentContexte.Formatage.GetSQLField("MTRESHT")]) : "0.00");
                                        }
                                    }
                                }
                            };
                            t.TraitmentComplete += delegate
                            {
                                // With a report and master row, every row of the master table
                                // receives every dictionary value before the report is passed on;
                                // otherwise the selection goes ahead without a report.
                                if (ccs != null && ccs.MasterRow != null)
                                {
                                    foreach (DataRow dr in ccs.MasterRow.Table.Rows)
                                    {
                                        foreach (var dq in dic)
                                        {
                                            dr[dq.Key] = dq.Value;
                                        }
                                    }
                                    lr.SelectedCustomReportClass(source, ccs);
                                }
                                else
                                {
                                    lr.SelectedCustomReportClass(source);
                                }
                            };
                            // Starts the Traitment owned by the sale form; the completion delegate
                            // is attached before this call.
                            t.BeginExecute(_FenetreVente.GetForm());
                        };
                        lr.ShowOwned(_FenetreVente.GetForm());
                        return true;
                    }


                #endregion
                #region F6
                case Keys.F6:
                    // The client help opens outside a sale as well as during one. The chosen
                    // client is applied only if a sale is in progress when the dialog returns a
                    // non-empty value.
                    if (_PhaseDeVente == PhaseDeVente.Aucune || (_PhaseDeVente == PhaseDeVente.Vente))
                    {

                        SendKeys.Flush();
                        AideClientNF525 AC = new AideClientNF525(_MetierDebit, _MetierJourneeVente, _PhaseDeVente);
                        AC.ApresParentReactive += delegate (object sender, EventArgs e)
                        {
                            AideClientNF525 A = (AideClientNF525)sender;
                            if (A.DialogResult == DialogResult.OK && A.Ret != "" && (_PhaseDeVente == PhaseDeVente.Vente))
                            {
                                _FenetreVente.ControlRecherche.Focus();
                                ChangeClient(Convert.ToInt64(A.Ret));
                            }
                        };
                        AC.ShowOwned(_FenetreVente.GetForm());
                        return true;
                    }
                    break;
                #endregion
                #region F7
                case Keys.F7:
                    if (_PhaseDeVente == PhaseDeVente.Aucune || (_PhaseDeVente == PhaseDeVente.Vente))
                    {
                        SendKeys.Flush();
                        // The user parameter ParamsRechercheArticlePhoto selects the photo article
                        // help instead of the plain one. Both receive the same options, date,
                        // currency and store, and the photo version also receives
                        // ParamsArticlePhotoVide.
                        if (!Parametre.CurrentUser.Params.GetBool("ParamsRechercheArticlePhoto"))
                        {

                            bool ParamListeDesMagasin = quaveZa.ParamVente.OptionVente.ListeDesMagasin;
                            bool ParamLigneCommande = quaveZa.ParamVente.OptionVente.LigneCommande;
                            bool ParamLigneDateCommande = quaveZa.ParamVente.OptionVente.LigneDateCommande;
                            bool ParamLigneVente = quaveZa.ParamVente.OptionVente.LigneVente;
                            DateTime ParamDateMvt = _MetierJourneeVente.GetEntVteDateVte();
                            long? nullable = _MetierJourneeVente.GetNoMonnaies();
                            // The currency number is passed as text, or null when the day has
                            // none.
                            string ParamMonnaieVente = nullable.HasValue ? nullable.GetValueOrDefault().ToString() : null;
                            string NoMagasin = _MetierJourneeVente.GetEntVteNoMagasin().ToString();

                            VForm AA = new AideArticle(ParamListeDesMagasin, ParamLigneCommande, ParamLigneDateCommande, ParamLigneVente, ParamDateMvt, ParamMonnaieVente, NoMagasin);
                            AA.ApresParentReactive += delegate (object sender, EventArgs e)
                            {
                                AideArticle A = (AideArticle)sender;
                                if (A.DialogResult == DialogResult.OK && (_PhaseDeVente == PhaseDeVente.Vente))
                                {
                                    // The article code is appended to the current search text
                                    // rather than replacing it, unlike the payment help on F2.
                                    _FenetreVente.ValeurRecherche += A.Ret.Trim();
                                    _FenetreVente.SelectAllRecherche();
                                }
                            };
                            AA.ShowOwned(_FenetreVente.GetForm());
                        }
                        else
                        {
                            //AideArticlePhoto
                            bool ParamListeDesMagasin = quaveZa.ParamVente.OptionVente.ListeDesMagasin;
                            bool ParamLigneCommande = quaveZa.ParamVente.OptionVente.LigneCommande;
                            bool ParamLigneDateCommande = quaveZa.ParamVente.OptionVente.LigneDateCommande;
                            bool ParamLigneVente = quaveZa.ParamVente.OptionVente.LigneVente;
                            bool ParamPhotoArticleVide = Parametre.CurrentUser.Params.GetBool("ParamsArticlePhotoVide");
                            DateTime ParamDateMvt = _MetierJourneeVente.GetEntVteDateVte();
                            long? nullable = _MetierJourneeVente.GetNoMonnaies();
                            string ParamMonnaieVente = nullable.HasValue ? nullable.GetValueOrDefault().ToString() : null;
                            string NoMagasin = _MetierJourneeVente.GetEntVteNoMagasin().ToString();


                            VForm AA = new AideArticlePhoto(ParamListeDesMagasin, ParamLigneCommande, ParamLigneDateCommande, ParamLigneVente, ParamPhotoArticleVide, ParamDateMvt, ParamMonnaieVente, NoMagasin);
                            AA.ApresParentReactive += delegate (object sender, EventArgs e)
                            {
                                AideArticlePhoto A = (AideArticlePhoto)sender;
                                if (A.DialogResult == DialogResult.OK && (_PhaseDeVente == PhaseDeVente.Vente))
                                {
                                    _FenetreVente.ValeurRecherche += A.Ret.Trim();
                                    _FenetreVente.SelectAllRecherche();
                                }
                            };

                            AA.ShowOwned(_FenetreVente.GetForm());
                        }
                        return true;
                    }
                    break;
                #endregion
                #region F8
                case Keys.F8:
                    // The cash-register utility opens only when no sale is in progress.
                    if (_PhaseDeVente == PhaseDeVente.Aucune)
                    {
                        new UtilitaireCaisseNF525(_MetierJourneeVente, _MetierDebit).ShowOwned(_FenetreVente.GetForm());
                        return true;
                    }
                    break;
                #endregion
                #region F8 + Control
                // Ctrl+F8 has no phase test and always reports the key as handled. It sets the
                // utilities' date, store and register from the current day before showing them.
                case Keys.F8 | Keys.Control:
                    {
                        UtilitairesNF525 utilitaires = new UtilitairesNF525();
                        utilitaires.DataContextChange(_MetierJourneeVente.GetEntVteDateVte() , _MetierJourneeVente.GetEntVteNoMagasin().ToString(), _MetierJourneeVente.GetEntVteCaisse());
                        utilitaires.ShowOwned(_FenetreVente.GetForm());
                        return true;
                    }
                #endregion
                #region F9
                case Keys.F9:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        DebitEnAttente();
                        return true;
                    }
                    break;
                #endregion
                #region F9 + control
                case Keys.F9 | Keys.Control:
                    // Ctrl+F9 asks the current sale for a group edit; it assumes _MetierDebit is
                    // set while a sale is in progress.
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        _MetierDebit.AddGroupeEdit();
                        return true;
                    }
                    break;
                #endregion
                #region F11
                case Keys.F11:
                    if (_PhaseDeVente == PhaseDeVente.Vente)
                    {
                        // Passes false so that after a cancellation a new sale is started instead
                        // of the window being closed.
                        AnnulationDebit(false);
                        return true;
                    }
                    break;
                #endregion
                #region F12
                case Keys.F12:
                    if (_PhaseDeVente == PhaseDeVente.Aucune)
                    {
                        // End of day runs directly when there is no sale or it is empty. Otherwise
                        // it first requires the encaissement rights through
                        // VBVerrouNext.Autorisation, and a refusal does nothing because no refusal
                        // delegate is given.
                        if (_MetierDebit == null || _MetierDebit.IsVide())
                        {
                            SendKeys.Flush();
                            FinJourneeNF525 fj = new FinJourneeNF525();
                            fj.Run(_FenetreVente.GetForm(), _MetierJourneeVente);
                        }
                        else
                        {
                            ContexteMetier C = new ContexteFrontEnd(new Traitment());

                            VBVerrouNext.Autorisation(C, CSTRights.Menu_MagasinEncaissement, CSTRights.VRF_MagasinEncaissement, _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), delegate { SendKeys.Flush(); FinJourneeNF525 fj = new FinJourneeNF525(); fj.Run(_FenetreVente.GetForm(), _MetierJourneeVente); }, null);
                        }
                        return true;
                    }
                    break;
                #endregion
                // Ctrl+F12 starts the bank remittance, only when no sale is in progress.
                case Keys.F12 | Keys.Control:
                    if (_PhaseDeVente == PhaseDeVente.Aucune)
                    {
                        SendKeys.Flush();
                        GestionVente.FinJourneeNF525 fj = new GestionVente.FinJourneeNF525();
                        fj.RemiseEnBanque(_FenetreVente.GetForm(), _MetierJourneeVente);
                        return true;
                    }
                    break;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Focuses the line list and opens the seller column of the currently selected row for
        /// editing.
        /// </summary>
        private void _SelectVendeur()
        {
            _FenetreVente.ListDetvte.Focus();
            _FenetreVente.ListDetvte.EditCase(_FenetreVente.ListDetvte.Selected, _FenetreVente.ListDetvte.Vendeur.PosIndex);
        }

        /// <summary>
        /// Returns true when there is nothing to cancel: no sale, or an empty sale, which is
        /// replaced by a new one unless Sortie is set. When a cancellation is attempted it returns
        /// false whatever the answer, since the outcome is decided later in the authorization
        /// delegates. Sortie true closes the sale window instead of starting a new sale.
        /// </summary>
        private bool AnnulationDebit(bool Sortie)
        {
            if (_MetierDebit == null)
            {
                return true;
            }

            if (_MetierDebit.IsVide())
            {
                if (!Sortie)
                {
                    InitNewDebit();
                }
                return true;
            }

            // The confirmation defaults to No, so pressing Enter does not cancel the sale.
            if (MessageBox.Show(_FenetreVente.GetForm(), LoadPack.Translate("Voulez-vous réellement annuler la saisie?"), LoadPack.Translate("Attention"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // Payments already accepted by a card terminal are not reversed by cancelling; the
                // user is only warned, and the cancellation continues.
                if (_MetierDebit.IsVerrouTPE())
                {
                    MessageBox.Show(_FenetreVente.GetForm(), LoadPack.Translate("Vous avez des modes de règlement qui ont été validé par un TPE. Vous devez les annuler manuellement sur l'appareil."), LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                const CSTRights cards = CSTRights.Menu_MagasinEncaissement;
                const CSTRights vrf = CSTRights.VRF_MagasinEncaissement;
                var contextMetier = new ContexteFrontEnd(new Traitment());

                VBVerrouNext.Autorisation(contextMetier, cards, vrf, _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), delegate
                {
                    // Both audit entries are written with the sale's information before the sale
                    // is cleared or replaced.
                    ULog.AppLog.NF525.AuditFonctionEditeur(FonctionEditeurAuditNF525.AnnulationVente, _MetierDebit.InfoVente().ToString());
                    ULog.AppLog.NF525.Audit320_Abandonvente(_MetierDebit.InfoVente().ToString());
                    if (Sortie)
                    {
                        // For an exit, the sale reference is dropped and any queued display lines
                        // are cleared before the form closes.
                        _MetierDebit = null;
                        if (ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Count > 0)
                        {
                            ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
                        }

                        _FenetreVente.GetForm().Close();
                    }
                    else
                    {
                        InitNewDebit();
                    }
                }, delegate
                {
                    // When authorization is refused, the phase is set back to Vente.
                    _PhaseDeVente = PhaseDeVente.Vente;
                });
            }
            return false;
        }

        /// <summary>
        /// Removes the selected payment while holding a lock on the payment list. Editing is
        /// cancelled and disabled before the removal, and the display and totals are refreshed
        /// after it.
        /// </summary>
        public void SuppressionReglement()
        {
            lock (_FenetreVente.ListReglement)
            {
                if (_FenetreVente.ListReglement.SelectValide())
                {
                    _FenetreVente.ListReglement.AnnuleSaisie();
                    _FenetreVente.ListReglement.CaseEditActivate = false;
                    // The referenced object is cast with as; the next line assumes it is a
                    // payment.
                    MetierDebit.ModReg c = _FenetreVente.ListReglement.ChampDeReference as MetierDebit.ModReg;

                    c.Remove();

                    // The terminal warning is shown after the payment is already removed.
                    if (c.IsVerrouTPE)
                    {
                        MessageBox.Show(_FenetreVente.GetForm(), LoadPack.Translate("Ce mode de règlement à été validé par le TPE. Vous devez l'annuler manuellement sur l'appareil."), LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // If the selection index now equals the item count, it points past the end and
                    // moves back by one. For example, removing index 2 of three rows leaves two
                    // items, so 2 becomes 1; removing the only row gives -1, and the following
                    // test then skips the reference update.
                    if (_FenetreVente.ListReglement.Selected == _FenetreVente.ListReglement.Items.Count)
                    {
                        _FenetreVente.ListReglement.Selected = _FenetreVente.ListReglement.Selected - 1;
                    }

                    if (_FenetreVente.ListReglement.Selected >= 0)
                    {
                        _FenetreVente.ListReglement.SelectReference = _FenetreVente.ListReglement.ChampDeReference;
                    }

                    _FenetreVente.ControlRecherche.Focus();
                    _FenetreVente.ListReglement.ActiveFocus = false;
                    AfficheDebit();

                    _AddAfficheurTotal();
                }
            }
        }

        /// <summary>
        /// Removes sale lines under a lock on the line list. When rows are multi-selected, every
        /// selected row is removed; otherwise only the referenced row is. The list is regenerated
        /// first so the selection matches the current lines.
        /// </summary>
        public void SuppressionDetVte()
        {
            lock (_FenetreVente.ListDetvte)
            {
                if (_FenetreVente.ListDetvte.SelectValide())
                {
                    _FenetreVente.ListDetvte.AnnuleSaisie();
                    _FenetreVente.ListDetvte.CaseEditActivate = false;
                    _FenetreVente.ListDetvte.GeneListeNonThread();
                    if (_FenetreVente.ListDetvte.GetMultiSelect().Count > 0)
                    {
                        foreach (BListViewItem temp in _FenetreVente.ListDetvte.GetMultiSelect())
                            (_FenetreVente.ListDetvte.GetChampDeReference(temp) as MetierDebit.DetVte).Remove();
                    }
                    else
                        (_FenetreVente.ListDetvte.ChampDeReference as MetierDebit.DetVte).Remove();

                    // Same end-of-list correction as for payments: a selection equal to the item
                    // count is moved back by one, and a negative one skips the reference update.
                    if (_FenetreVente.ListDetvte.Selected == _FenetreVente.ListDetvte.Items.Count)
                    {
                        _FenetreVente.ListDetvte.Selected = _FenetreVente.ListDetvte.Selected - 1;
                    }

                    if (_FenetreVente.ListDetvte.Selected >= 0)
                    {
                        _FenetreVente.ListDetvte.SelectReference = _FenetreVente.ListDetvte.ChampDeReference;
                    }

                    _FenetreVente.ControlRecherche.Focus();
                    _FenetreVente.ListDetvte.ActiveFocus = false;
                    AfficheDebit();
                    // The line total is recalculated before the payment total, which is
                    // recalculated with true.
                    _ReCalculTotalDetvte();
                    _ReCalculTotalReg(true);
                    
                    _AddAfficheurTotal();
                }
            }
        }

        /// <summary>
        /// Puts the current sale on hold after checking the waiting-sale rights. A refusal runs an
        /// empty delegate, so the sale stays as it is.
        /// </summary>
        public void DebitEnAttente()
        {
            const CSTRights cards = CSTRights.Menu_MagasinEncaissementAttente;
            const CSTRights vrf = CSTRights.VRF_MagasinEncaissementAttente;
            ContexteMetier C = new ContexteFrontEnd(new Traitment()) ;
            VBVerrouNext.Autorisation(C, cards, vrf, _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), delegate
            {
                _DebitEnAttente();
            }, delegate
            {
            });
        }

        /// <summary>
        /// Pauses the current sale when there is one, then always starts a new sale.
        /// </summary>
        private void _DebitEnAttente()
        {
            if (_MetierDebit != null)
            {
                _MetierDebit.Pause();
            }

            InitNewDebit();
        }

        /// <summary>
        /// Lets the user pick a held sale and resumes it. Focus is set on the sale-number control
        /// before the list opens.
        /// </summary>
        public void RechercherDebit()
        {
            _FenetreVente.GetForm().FocusControl = _FenetreVente.ControlNDebit;
            SendKeys.Flush();
            ListeDebitAttenteNF525 ListeDebitAttente = new ListeDebitAttenteNF525(_MetierJourneeVente, true);
            ListeDebitAttente.ApresParentReactive += delegate (object sender, EventArgs e)
            {
                // Continues only when the list returned either a line number or a sale object.
                if (ListeDebitAttente.No_LigVte != null || ListeDebitAttente.MetierDebit != null)
                {
                    MetierDebit metierdebit = ListeDebitAttente.MetierDebit;

                    // The first delegate runs with a database context and, when a line number was
                    // returned, loads that sale and replaces the sale object taken from the list.
                    // The second delegate then installs the result.
                    SGBDM.Action(_FenetreVente.GetForm(), delegate (ContexteFrontEnd c)
                    {
                        if (ListeDebitAttente.No_LigVte != null)
                        {
                            metierdebit = _MetierJourneeVente.LoadDebit(c, (long)ListeDebitAttente.No_LigVte);
                        }
                    }, delegate
                    {
                        if (sender is Control)
                        {
                            (sender as Control).Focus();
                        }

                        // The loaded or returned sale becomes current before the branch below.
                        // When the list supplied a sale object, that object is the one passed to
                        // _RepriseDebit.
                        _MetierDebit = metierdebit;

                        if (ListeDebitAttente.MetierDebit != null)
                        {
                            _RepriseDebit(ListeDebitAttente.MetierDebit);
                        }
                        else
                        {
                            // Without a sale object from the list, queued display lines are
                            // cleared, the sale is shown, and the sale-number field is reset to
                            // _MaxNDebit with focus.
                            if (ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Count > 0)
                            {
                                ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
                            }
                            AfficheDebit();
                            _FenetreVente.ValeurNDebit = _MaxNDebit;
                            _FenetreVente.ControlNDebit.Focus();
                        }
                    });
                }
            };
            ListeDebitAttente.ShowOwned(_FenetreVente.GetForm());
        }

        /// <summary>
        /// Proposes the end-of-transaction code when there is a sale, _VerrouFT is false, the
        /// search text is blank after trimming, the sale is balanced, and either the search control
        /// has focus or Force is true.
        /// </summary>
        private void _ControleFT(bool Force)
        {
            if (_MetierDebit == null)
            {
                return;
            }

            // The bitwise | evaluates both operands, so Focused is read even when Force is true.
            if (_VerrouFT == false && _FenetreVente.ValeurRecherche.Trim().Length == 0 && _MetierDebit.IsEquilibrer() && (_FenetreVente.ControlRecherche.Focused | Force))
            {
                _FenetreVente.ValeurRecherche = FinTransaction;
                _FenetreVente.ControlRecherche.Focus();
                _FenetreVente.ControlRecherche.SelectAll();

                // With the AutoFT option, a non-zero payment total and a sale that is not a
                // correction, a Tab keystroke is sent and waited for, moving on from the proposed
                // code automatically.
                if ((quaveZa.ParamVente.OptionVente.AutoFT) && (_MetierDebit.GetTotalReg() != 0) && (_MetierDebit.IsCorrection() == false))
                {
                    SendKeys.SendWait("{Tab}");
                }
            }
        }

        /// <summary>
        /// Forwards the card chosen in the ambiguity dialog to _NouvelleCarte.
        /// </summary>
        private void OnOnChoixNouvelleCarte(object sender, GestionVente.AmbiguiteCarteNF525.EventArgsCarte e)
        {
            _NouvelleCarte(e.Parametre);
        }
        /// <summary>
        /// Same forwarding as the choice handler, for the add-card event.
        /// </summary>
        private void OnApresChoixAjoutCarte(object sender, GestionVente.AmbiguiteCarteNF525.EventArgsCarte e)
        {
            _NouvelleCarte(e.Parametre);
        }
        /// <summary>
        /// Same forwarding, raised when the parent window is reactivated after the card dialog.
        /// </summary>
        private void OnApresParentReactiveNouvelleCarte(object sender, GestionVente.AmbiguiteCarteNF525.EventArgsCarte e)
        {
            _NouvelleCarte(e.Parametre);
        }
    }
}
