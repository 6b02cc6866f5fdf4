/*
 * Handles what the sale screen does with typed search text, the results of a search and the end of
 * a sale, all acting on the current debit held in _MetierDebit. Add(string) either ends the sale
 * or starts a QueVeuxTuTA search; results arrive as QueVeuxTu.RetourRecherche values, which the
 * private Add dispatches by TypeInformation to the article, voucher, client, payment, seller,
 * discount and touch keyboard handlers. A client number leads through ChangeClient and GestCarte
 * to _NouvelleCarte, which attaches one card to the debit. _DebitEnAttenteVendeur can swap in a
 * parked debit, and FinDeDebit validates, checks rights and saves. Database work runs through
 * SGBDM.Action, whose second callback uses what the first one stored in captured locals.
 */
using System;
using logger;
using AvForm;
using LienSGBDM;
using RepGestionBase;
using TemplateObjet;
using Listes;
using System.Web;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using GestionVte;
using GestionVte.Tactile;
using RepCommon;
using RepMetier;
using RepGestionSQL;
using VReport;
using AvControl;
using IOLicence;
using ImpressionDirect;
using Clients;
using CustomReports;
using Filters;
using ProtConcert;
using norteRo;
using RepMetier.MsgLog;
using piu_Ventes;
using torbeZo;
using LoadResources;
using GestionVteBis;
using AvSaisie.Lieur;
using AvTextBox;
using DesignProgress;
using Ventes.GestionVente;
using quaveZa;
using SqlPhotosCollection;
using piu_ClientApi;
using ManagedReports;
using TypeInformation = norteRo.QueVeuxTu.TypeInformation;

namespace Ventes
{
    public partial class OVentesNF525 : IOVentesNF525
    {
        #region Gestion Client
        /// <summary>
        /// Loads every card of the member and hands them to GestCarte. A null member number returns
        /// at once, leaving the debit unchanged.
        /// </summary>
        public void ChangeClient(long? No_Membre)
        {
            #region check params in
            if (No_Membre == null)
                return;
            #endregion

            // Filled by the first callback and read by the second, so it is declared outside both
            // lambdas.
            List<MetierCarteClient> Cartes = null;
            SGBDM.Action(_FenetreVente.GetForm(), (c) =>
            {
                Cartes = _MetierDebit.LoadFromCarteClient(c, null, No_Membre);
            }, (t) =>
            {
                GestCarte(Cartes);
            });
        }

        /// <summary>
        /// Picks the card to attach, in order of priority: open portable cards, then open local
        /// cards, then closed cards. In each group one card is attached directly and several open a
        /// choice dialog. An empty group passes to the next. With all three empty nothing happens.
        /// </summary>
        private void GestCarte(List<MetierCarteClient> Cartes)
        {
            List<MetierCarteClient> OuvertPortable = null;
            List<MetierCarteClient> OuvertLoacles = null;
            List<MetierCarteClient> Fermer = null;

            // TriDesCarte fills the three out lists; the Count checks below read them without a
            // null check.
            _MetierDebit.TriDesCarte(new ContexteFrontEnd(new ProgressTraitment()), Cartes, out OuvertPortable, out OuvertLoacles, out Fermer);
            if (OuvertPortable.Count == 1)
                _NouvelleCarte(OuvertPortable[0]);
            else if (OuvertPortable.Count > 1)
            {
                // The card picked in the dialog is attached through _NouvelleCarte, the same as a
                // single match.
                AmbiguiteCarteNF525 acs = new AmbiguiteCarteNF525(OuvertPortable, _MetierJourneeVente);
                acs.EventSelect += delegate (object sender, AmbiguiteCarteNF525.EventArgsCarte e)
                {
                    _NouvelleCarte(e.Parametre);
                };
                acs.ShowOwned(_FenetreVente.GetForm());
            }
            else if (OuvertLoacles.Count == 1)
                _NouvelleCarte(OuvertLoacles[0]);
            else if (OuvertLoacles.Count > 1)
            {
                // Same choice dialog as above, here over the open local cards.
                AmbiguiteCarteNF525 acs = new AmbiguiteCarteNF525(OuvertLoacles, _MetierJourneeVente);
                acs.EventSelect += delegate (object sender, AmbiguiteCarteNF525.EventArgsCarte e)
                {
                    _NouvelleCarte(e.Parametre);
                };
                acs.ShowOwned(_FenetreVente.GetForm());
            }
            else if (Fermer.Count == 1)
                _NouvelleCarte(Fermer[0]);
            else if (Fermer.Count > 1)
            {
                // Same choice dialog, here over the closed cards, reached only when no open card
                // exists.
                AmbiguiteCarteNF525 acs = new AmbiguiteCarteNF525(Fermer, _MetierJourneeVente);
                acs.EventSelect += delegate (object sender, AmbiguiteCarteNF525.EventArgsCarte e)
                {
                    _NouvelleCarte(e.Parametre);
                };
                acs.ShowOwned(_FenetreVente.GetForm());
            }
        }

        /// <summary>
        /// Adds the card to the debit in the database, then refreshes the debit display, switches
        /// the screen to the Vente phase and shows the total. Without a current debit it does
        /// nothing.
        /// </summary>
        private void _NouvelleCarte(MetierCarteClient MetierCarteClient)
        {
            #region check params in
            if (_MetierDebit == null)
                return;
            #endregion
            // The lock on this instance serialises concurrent card additions made through this
            // method.
            lock (this)
            {
                SGBDM.Action(_FenetreVente.GetForm(), (c) =>
                {
                    _MetierDebit.AddCarte(c, MetierCarteClient);
                }, (t) =>
                {
                    AfficheDebit();
                    _FenetreVente.ChangementDePhase(PhaseDeVente.Vente);
                    _AddAfficheurTotal();
                });
            }
        }
        #endregion

        #region Interface de recherche

        /// <summary>
        /// Entry point for text typed in the search field. The optional p100 is stored on the query
        /// as P100, and later decides the article action in the private Add.
        /// </summary>
        public void Add(string Recherche, Control control, decimal p100 = 0)
        {
            // FinTransaction ends the sale (FinDeDebit) instead of being searched.
            if (string.Equals(Recherche, FinTransaction, StringComparison.OrdinalIgnoreCase))
            {
                FinDeDebit();
                return;
            }
            // The comparison is case-insensitive, so "EB" and "eB" are also rewritten before the
            // search.
            if (Recherche.ToLower() == "eb")
                Recherche = "eh"; // NF525
            // The query is scoped to the store of the current sales entity.
            QueVeuxTuTA q_vte = new QueVeuxTuTA();
            q_vte.No_Magasin = _MetierJourneeVente.GetEntVteNoMagasin();
            // When a valid sale line is selected, its metric system and size go into the query so
            // that the search can use the size of that line.
            if (_FenetreVente.ListDetvte.SelectValide())
            {
                MetierDebit.DetVte ctda = _FenetreVente.ListDetvte.ChampDeReference as MetierDebit.DetVte;
                q_vte.SystemeMetrique = ctda.SystemeMetrique;
                q_vte.Taille = ctda.TailleEnVente;
            }
            // Plug-in parameters of the sales day are passed on with the query.
            q_vte.ParamsPlug.AddRange(_MetierJourneeVente.ReturnParamPlug());
            // Processes pending Windows messages, so keystrokes still queued are handled before
            // the search starts.
            SendKeys.Flush();
            q_vte.P100 = p100;
            // The search runs from the given control, and _FinRecherche is passed as its
            // completion callback.
            q_vte.Rechercher(control, _FinRecherche, Recherche);
        }

        /// <summary>
        /// Called when a scanned or typed code matches no article. With RefuserLesArticleInexistant
        /// set, an error is shown on the search field and nothing is added.
        /// </summary>
        private void _CodeBarresInexistant(QueVeuxTu queVeuxTu)
        {
            if (ParamVente.OptionVente.RefuserLesArticleInexistant)
            {
                new VCtrlHotSpot(_FenetreVente.ControlRecherche, 150994986);
            }
            else
            {
                // Otherwise the raw search text becomes the code of an article line, with no
                // criterion and no size, added with the action of the search.
                QueVeuxTu.RetourArticle ra = new QueVeuxTu.RetourArticle();
                ra.TypeInformation = TypeInformation.Article;
                ra.Action = queVeuxTu.Action;
                ra.No_CritMod = null;
                ra.No_LibTaille = null;
                ra.Code = queVeuxTu.ChampRecherche;
                Add(ra, 0);
            }
        }

        /// <summary>
        /// Dispatches a search result by its TypeInformation, casting Params to the matching Retour
        /// type. Marque, Taille, EntiteVente and Inconnue are accepted and do nothing.
        /// </summary>
        private void Add(QueVeuxTu.RetourRecherche Params, decimal p100 = 0)
        {
            switch (Params.TypeInformation)
            {
                case TypeInformation.Vente:
                    {
                        // A sale result needs a current debit; without one it is dropped.
                        if (_MetierDebit == null)
                            return;
                        QueVeuxTu.RetourVente rv = Params as QueVeuxTu.RetourVente;
                        // Opens the article list on the sale line found; when its parent form
                        // becomes active again, the debit display is refreshed.
                        ListArticle la = new ListArticle(_MetierDebit, rv.No_LigVte);
                        la.ApresParentReactive += delegate (object sender, EventArgs e)
                        {
                            AfficheDebit();
                        };
                        la.ShowOwned(_FenetreVente.GetForm());
                        break;
                    }
                case TypeInformation.Article:
                    {
                        QueVeuxTu.RetourArticle ra = Params as QueVeuxTu.RetourArticle;
                        // A non-zero p100 ignores the action of the result and forces
                        // AjouteSansTicketService combined with Ajouter; with p100 at 0 the action
                        // of the result is kept. Both add a quantity of 1.
                        if (p100 != 0)
                        {
                            AddArticle(ra.No_CritMod, ra.No_LibTaille, ra.Code, QueVeuxTu.TAction.AjouteSansTicketService | QueVeuxTu.TAction.Ajouter, 1, null, ra.Stock, ra.Quarantaine, null);
                        }
                        else
                            AddArticle(ra.No_CritMod, ra.No_LibTaille, ra.Code, ra.Action, 1, null, ra.Stock, ra.Quarantaine, null);
                        break;
                    }
                case TypeInformation.Marque:
                    break;
                case TypeInformation.SousFamille:
                    {
                        QueVeuxTu.RetourFreepry rs = Params as QueVeuxTu.RetourFreepry;
                        AddSousFamille(rs);
                        break;
                    }
                case TypeInformation.Bon:
                    {
                        QueVeuxTu.RetourBon rs = Params as QueVeuxTu.RetourBon;
                        // The voucher number is converted to long before AddBon. The gift cheque
                        // case below passes the whole result instead.
                        AddBon(Convert.ToInt64(rs.No_Bon));
                        break;
                    }
                case TypeInformation.ChequeCadeauxInterne:
                    {
                        QueVeuxTu.RetourChequeCadeaux rs = Params as QueVeuxTu.RetourChequeCadeaux;
                        AddBon(rs);
                        break;
                    }
                case TypeInformation.CarteInterne:
                    {
                        QueVeuxTu.RetourCarteInterne cinterne = Params as QueVeuxTu.RetourCarteInterne;
                        AddCarteInterne(cinterne);
                        break;
                    }
                case TypeInformation.Client:
                    {
                        QueVeuxTu.RetourClient rs = Params as QueVeuxTu.RetourClient;
                        // The member number wins when present. Only without it is the card number
                        // used, through ChangeCarte.
                        if (rs.No_Membre != null)
                            ChangeClient(Convert.ToInt64(rs.No_Membre));
                        else
                            ChangeCarte(Convert.ToInt64(rs.No_Carte));
                        break;
                    }
                case TypeInformation.Reglement:
                    {
                        QueVeuxTu.RetourReglement rs = Params as QueVeuxTu.RetourReglement;
                        AddReglement(Convert.ToInt64(rs.No_Reglement));
                        break;
                    }
                case TypeInformation.Taille:
                    break;
                case TypeInformation.Professionnel:
                    {
                        QueVeuxTu.RetourSousFamille rs = Params as QueVeuxTu.RetourSousFamille;
                        // A Professionnel result is read as a RetourSousFamille and added by its
                        // sub-family number, not as a RetourFreepry like the SousFamille case.
                        AddSousFamille(rs.No_Sous_Famille);
                        break;
                    }
                case TypeInformation.EntiteVente:
                    break;
                case TypeInformation.Vendeur:
                    {
                        QueVeuxTu.RetourVendeur rs = Params as QueVeuxTu.RetourVendeur;
                        ChangeVendeur(Convert.ToInt64(rs.No_Vendeur));
                        break;
                    }
                case TypeInformation.Action:
                    {
                        QueVeuxTu.RetourAction ra = Params as QueVeuxTu.RetourAction;
                        // Action results are further split by their TAction value.
                        switch (ra.Action)
                        {
                            // The switch matches exact values, so the combinations with the
                            // ErreurQuantite flag are listed as their own cases. All five pass the
                            // factor and the exact action on to ChangeSolde.
                            case QueVeuxTu.TAction.Pourcentage | QueVeuxTu.TAction.ErreurQuantite:
                            case QueVeuxTu.TAction.Pourcentage:
                            case QueVeuxTu.TAction.Euro | QueVeuxTu.TAction.ErreurQuantite:
                            case QueVeuxTu.TAction.Euro:
                            case QueVeuxTu.TAction.AnnuleProduit:
                                {
                                    QueVeuxTu.RetourMultiplicateur rm = Params as QueVeuxTu.RetourMultiplicateur;
                                    ChangeSolde(rm.Facteur, ra.Action);
                                    break;
                                }
                            case QueVeuxTu.TAction.Facto:
                                {
                                    QueVeuxTu.RetourMultiplicateur rm = Params as QueVeuxTu.RetourMultiplicateur;
                                    ChangeFactorisation(rm.Facteur);
                                    break;
                                }
                            case QueVeuxTu.TAction.NumeroRemboursement:
                            case QueVeuxTu.TAction.Remboursement:
                                {
                                    QueVeuxTu.RetourRegAuto rm = Params as QueVeuxTu.RetourRegAuto;
                                    string CodeReglement = rm.CodeReglement;
                                    // A zero amount or percentage is turned into null, so
                                    // AddReglement gets no value for it. For example Montant 0 and
                                    // Pourcentage 10 give (null, 10).
                                    decimal? Montant = (rm.Montant != 0) ? rm.Montant : (decimal?)null;
                                    decimal? Pourcentage = (rm.Pourcentage != 0) ? rm.Pourcentage : (decimal?)null;
                                    AddReglement(CodeReglement, Montant, Pourcentage);
                                    break;
                                }
                            case QueVeuxTu.TAction.CommandeCaisse:
                                {
                                    QueVeuxTu.RetourCommandeCaisse rc = Params as QueVeuxTu.RetourCommandeCaisse;
                                    // Keyboard commands: "v" loads the right-hand touch panel, "h"
                                    // the bottom one and "vh" both, reading the layout from
                                    // clavierstactile by name. Single quotes in names are doubled
                                    // inside the SQL text.
                                    SGBDM.Action(_FenetreVente.GetForm(), (c) =>
                                        {
                                            if (rc.Commande == "v" || rc.Commande == "h")
                                            {
                                                c.SQLReader(string.Format("SELECT donnees FROM clavierstactile WHERE libelle = '{0}'", (rc.Nom ?? "").Replace("'", "''")),
                                                    (data) =>
                                                    {
                                                        // The donnees column holds XML, deserialised into
                                                        // the keys and size of the panel.
                                                        ToucheTactilesXML tt = SerializableXml<ToucheTactilesXML>.LoadFromXML(data.DataReader.GetString(0));
                                                        if (rc.Commande == "v")
                                                        {
                                                            _TactileDeDroite = tt.GetToucheTactiles();
                                                            _TailleTactileDeDroite = tt.Taille;
                                                        }
                                                        else
                                                        {
                                                            _TactileDeBas = tt.GetToucheTactiles();
                                                            _TailleTactileDeBas = tt.Taille;
                                                        }
                                                    });
                                            }
                                            else if (rc.Commande == "vh")
                                            {
                                                // For "vh" the name holds two labels separated by a
                                                // comma, for example "A,B": A loads the right-hand
                                                // panel and B the bottom one. An empty part skips
                                                // its panel, and a name with no comma loads only the
                                                // right-hand panel.
                                                string[] splitnom = rc.Nom.Split(',');
                                                if (splitnom[0] != "")
                                                {
                                                    c.SQLReader(string.Format("SELECT donnees FROM clavierstactile WHERE libelle = '{0}'", splitnom[0].Replace("'", "''")),
                                                        (data) =>
                                                        {
                                                            ToucheTactilesXML tt = SerializableXml<ToucheTactilesXML>.LoadFromXML(data.DataReader.GetString(0));
                                                            _TactileDeDroite = tt.GetToucheTactiles();
                                                            _TailleTactileDeDroite = tt.Taille;
                                                        });
                                                }
                                                if (splitnom.Length > 1 && splitnom[1] != "")
                                                {
                                                    c.SQLReader(string.Format("SELECT donnees FROM clavierstactile WHERE libelle = '{0}'", splitnom[1].Replace("'", "''")),
                                                        (data) =>
                                                        {
                                                            ToucheTactilesXML tt = SerializableXml<ToucheTactilesXML>.LoadFromXML(data.DataReader.GetString(0));
                                                            _TactileDeBas = tt.GetToucheTactiles();
                                                            _TailleTactileDeBas = tt.Taille;
                                                        });
                                                }
                                            }
                                        }, (t) =>
                                        {
                                            // After loading, the panel is redrawn: 1 for the
                                            // right-hand panel, 2 for the bottom one and 0 for
                                            // both, matching the fields each command filled.
                                            if (rc.Commande == "v" || rc.Commande == "h")
                                            {
                                                Tactile((rc.Commande == "v") ? 1 : 2);
                                            }
                                            else if (rc.Commande == "vh")
                                            {
                                                Tactile(0);
                                            }
                                            else if (rc.Commande == "c")
                                            {
                                                if (_PhaseDeVente == PhaseDeVente.Vente)
                                                {
                                                    VBVerrouNext.Autorisation(new ContexteFrontEnd(new Traitment()), CSTRights.VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE, CSTRights.VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE_CHANGER_VENDEUR_POUR_ECRIRE,
                                                        _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), () =>
                                                        {
                                                            _DebitEnAttenteVendeur(rc.Nom);
                                                        });
                                                }
                                                else
                                                    _DebitEnAttenteVendeur(rc.Nom);
                                            }
                                        });
                                    break;
                                }
                            default:
                                break;
                        }
                        break;
                    }
                case TypeInformation.Inconnue:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Takes up the debit named nom and picks the seller from its sales entities that have no
        /// client email and no credit-note barcode. The query groups them by seller, in ascending
        /// count order.
        /// </summary>
        private void _DebitEnAttenteVendeur(string nom)
        {
            if (_MetierDebit != null)
            {
                int cpt = 0;
                long? no_vendeur = null;
                MetierDebit metierdebit = _MetierDebit;
                SGBDM.Action(_FenetreVente.GetForm(), (ContexteFrontEnd c) =>
                {
                    // The name is quoted with single quotes doubled before it goes into the SQL
                    // text.
                    c.SQLReader(string.Format("SELECT count(NO_ENT_VTE) as nb, NO_VENDEUR FROM ENT_VTE WHERE NO_DEBIT = '{0}' AND EMAIL_CLIENT IS NULL and CODEBARRES_AVOIR IS NULL GROUP BY NO_VENDEUR ORDER BY NB", (nom ?? "").Replace("'", "''")), 
                        delegate (SQLReaderResult data)
                    {
                        // A seller whose count is higher than the best so far becomes the
                        // candidate. A seller with an equal count sets no_vendeur to 0 to mark a
                        // tie. Example: rows (2, A), (3, B), (3, C) give cpt 2 with A, then 3 with
                        // B, then the tie, ending with cpt 3 and no_vendeur 0.
                        if (data.HasLine(0))
                        {
                            if (cpt < data.DataReader.GetInt32(0))
                            {
                                cpt = data.DataReader.GetInt32(0);
                                no_vendeur = data.DataReader.GetInt64(1);
                            }
                            else if (cpt == data.DataReader.GetInt32(0))
                                no_vendeur = 0;
                        }
                    });
                    // The debit is loaded only when at least one matching row exists, so with cpt
                    // 0 metierdebit stays the current debit.
                    if (cpt > 0)
                    {
                        metierdebit = MetierDebit.LoadMetierDebit(c,nom, false, false);
                    }
                },
                    (t) =>
                    {
                        // A single top seller: after the right is granted, the articles, client
                        // and payments of the current debit are removed, the loaded debit replaces
                        // it, the seller is changed and its name is shown before the sale is
                        // ended.
                        if (cpt > 0 && no_vendeur > 0)
                        {
                            VBVerrouNext.Autorisation(new ContexteFrontEnd(new Traitment()), CSTRights.VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE, CSTRights.VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE_CHANGER_VENDEUR_POUR_ECRIRE,
                                _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), () =>
                            {
                                        // These three removals act on the old debit before the
                                        // swap on the next lines, so they must stay first.
                                        _MetierDebit.RemoveArticleProduit(t);
                                        _MetierDebit.RemoveClient(t);
                                        _MetierDebit.RemoveReglement(t, metierdebit);
                                        _MetierDebit = metierdebit;
                                        // Taken up as "?" takes it up: the day's parked copy of the
                                        // debit leaves the parked debits and its lines are shown.
                                        SGBDM.Action(_FenetreVente.GetForm(), c => _MetierJourneeVente.RepriseDebit(c, _MetierJourneeVente.GetDebitsEnAttente().Find(d => d.GetLigVteNoLigVte() == metierdebit.GetLigVteNoLigVte()) ?? metierdebit));
                                        AfficheDebit();
                                        // no_vendeur is not null here, since the branch needs it
                                        // greater than 0.
                                        long vendeur = no_vendeur.Value;
                                        ChangeVendeur(vendeur);
                                        // The operation label shows the seller read from the
                                        // synthesis of the loaded debit.
                                        _FenetreVente.ModifierNomOperationEnCours(((Synthese)metierdebit.LoadSynthese(t)).MetierVendeur.NomPrenom);
                                        FinDeDebit();
                                });
                        }
                        else if ((cpt > 0 && no_vendeur == 0) || cpt == 0)
                        {
                            VBVerrouNext.Autorisation(new ContexteFrontEnd(new Traitment()), CSTRights.VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE, CSTRights.VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE_CHANGER_VENDEUR_POUR_ECRIRE,
                                _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), () =>
                            {
                                if (cpt == 0)
                                    _FenetreVente.Initialisation(0);
                                _MetierDebit.RemoveReglement(t, metierdebit);
                                _MetierDebit = metierdebit;
                                if (cpt == 0)
                                    _FenetreVente.Initialisation(2);
                                // The operation label takes the software name stored on the debit
                                // now current.
                                _FenetreVente.ModifierNomOperationEnCours(_MetierDebit.GetNomLogiciel());
                            }, () =>
                            {
                                // refus
                            });
                        }
                    }
                );
            }
        }
        #endregion

        #region Fin de debit
        /// <summary>
        /// Validates the end of the sale. A failed data check moves the user to the faulty spot.
        /// After that, a missing client is refused, then a ticket of type 2 for a member whose card
        /// is not an invoice card. Only then are the debit's rights checked; granted, the sale is
        /// saved and its receipt printed (FinVenteData).
        /// </summary>
        private void FinDeDebit()
        {
            // Without a current debit there is nothing to end.
            if (_MetierDebit == null)
                return;
            // The software name of the debit and the search text are cleared before validation,
            // whatever its outcome.
            _MetierDebit.SetNomLogiciel("");
            _FenetreVente.ControlRecherche.Text = "";
            SendKeys.Flush();
            // The callback handles a failed check. A fault on the receipt view puts focus back on
            // the search field; a fault on a sale line opens the article list on that line, when
            // the line number is known.
            if (_MetierDebit.CheckData(new ContexteFrontEnd(new ProgressTraitment()), (otd, ea) =>
            {
                if (ea.VueConcernee is VueTicketDeCaisse)
                {
                    _FenetreVente.ControlRecherche.Focus();
                }
                else if (ea.VueConcernee is VueVente)
                {
                    VueVente.ChampsVueVente cvv = ea.Champs as VueVente.ChampsVueVente;
                    if (cvv.No_Ligvte != null)
                    {
                        ListArticle la = new ListArticle(_MetierDebit, (ulong)cvv.No_Ligvte);
                        la.ShowOwned(_FenetreVente.GetForm());
                    }
                }

            }))
            {
                // Finds whether any service line has follow-up enabled; one such line is enough to
                // require a client.
                bool hassuivi = false;
                foreach (MetierDebit.DetVte vte in _MetierDebit.GetDetVtes())
                {
                    if (vte.IsService() && vte.GetMetierTicketService().InfoService.Suivi)
                    {
                        hassuivi = true;
                        break;
                    }
                }
                // A payment with the Facture behaviour exempts the sale from needing a client,
                // just as a client card does.
                MetierDebit.ModReg mdfac = _MetierDebit.RechercherReg(ComportementReglement.Facture, null);
                if ((ParamVente.OptionVente.ForceLaSaisieDUnClient || hassuivi) && !_MetierDebit.IsCarte() && mdfac == null)
                {
                    new AvForm.VCtrlHotSpot(_FenetreVente.ControlRecherche, new UEG_Error(150995057));
                }
                else if (_FenetreVente.Ticket == 2 && _MetierDebit.IsMembre() && !_MetierDebit.MetierCarteClient.IsFacture())
                {
                    new AvForm.VCtrlHotSpot(_FenetreVente.ControlRecherche, new UEG_Error(150995083));
                }
                else
                {
                    // Both locals hold the debit as it is before authorisation. metierdebitold
                    // restores _MetierDebit when the right is refused.
                    MetierDebit metierdebit = _MetierDebit;
                    MetierDebit metierdebitold = _MetierDebit;
                    List<QDroit> lqdroit = _MetierDebit.GetDroit();
                    bool isclone = _MetierDebit.IsClone;
                    string url = "";
                    // The rights list comes from the debit. The first callback gathers the service
                    // ticket link only when the debit has service tickets, then saves the sale and
                    // prints its receipt (FinVenteData).
                    VBVerrouNext.Autorisation(new ContexteFrontEnd(new Traitment()), lqdroit, _FenetreVente.GetForm(), _MetierJourneeVente.GetUMsgLogEntVte(), () =>
                    {
                        // The service ticket link is fetched only when the debit has service
                        // tickets; otherwise url stays empty.
                        if (metierdebit.GetTicketServices().Count != 0)
                        {
                            URLAPI.ListLinkTicketService(_MetierJourneeVente.GetRepGestionBase(), link =>
                            {
                                url = link;
                            });
                        }
                        // Saving and printing run through FinVenteData, which gets this screen,
                        // the debit, the old debit, the link and the clone flag read before
                        // authorisation.
                        new FinVenteData { vente = this, url = url, metierdebit = metierdebit, metierdebitold = metierdebitold, isclone = isclone }.LanceSauvegarde();
                    }, () =>
                    {
                        _MetierDebit = metierdebitold;
                    });
                }
            }
            return;
        }
        #endregion
    }
}
