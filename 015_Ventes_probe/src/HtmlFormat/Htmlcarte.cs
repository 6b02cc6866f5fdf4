using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI.WebControls;
using LoadResources;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;
using torbeZo;
using piu_Ventes;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Ventes.HtmlFormat
{
    /// <summary>
    /// Html d'une carte client 
    /// </summary>
    class HTMLCarte
    {
        /// <summary>
        /// les index de carte 
        /// </summary>
        private enum eCarte
        {
            /// <summary>
            /// Each member's Description is the label shown in its row header, and its name, read
            /// with ToString, becomes the cell id that the CSS in AddCSS targets, so renaming a
            /// member silently drops its style.
            /// </summary>
            [Description("Carte de fidélisation")]
            Carte,
            [Description("Nombre d'articles")]
            N_Article,
            [Description("Nombre de passages")]
            N_Passage,
            [Description("Ventes totales")]
            Vente,

            /// <summary>
            /// The Total_ members repeat the labels of N_Article, N_Passage and Vente because the
            /// same row shows both the cumulative and the total figure under one header.
            /// </summary>
            [Description("Nombre d'articles")]
            Total_Article,
            [Description("Ventes totales")]
            Total_Vente,
            [Description("Nombre de passages")]
            Total_Passage,

            [Description("Date de validité")]
            DateValide,
            [Description("Date de création de la carte")]
            DateEmit,
            [Description("Date du dernier passage")]
            DateDernier,
            [Description("Nombre de points")]
            Point,
            [Description("Pourcentage de remise")]
            P100Rem,
            [Description("Montant en cadeaux")]
            MontantCadeaux,
            /// <summary>
            /// Invalide and Perime have no Description because their rows are only a warning cell
            /// with no header.
            /// </summary>
            Invalide,
            Perime,
            [Description("Remise accordée")]
            Remise,
            [Description("Montant des bons de remise accordé")]
            BonCadeaux,
            [Description("Articles en cadeaux accordés")]
            Cadeaux,
            [Description("Message")]
            Message,
            [Description("Points cadeaux")]
            PointCadeaux,
            [Description("Status de la carte")]
            status,
            [Description("Type de carte")]
            TypeDeCarte
        }
        /// <summary>
        /// Adds the rules for the ids this class writes; the selectors are case-sensitive, so they
        /// must match the enum member names exactly.
        /// </summary>
        public void AddCSS(List<String> CSS)
        {
            CSS.Add("#n_article {text-align: right;}");
            CSS.Add("#n_passage {text-align: right;}");
            CSS.Add("#vente {text-align: right;}");
            CSS.Add("#total_article {text-align: right;}");
            CSS.Add("#total_passage {text-align: right;}");
            CSS.Add("#total_vente {text-align: right;}");
            CSS.Add("#point {text-align: right;}");
            CSS.Add("#p100rem {text-align: right;}");
            CSS.Add("#montantcadeaux {text-align: right;}");

            CSS.Add("#th_Titre1 {width: 30%;}");
            CSS.Add("#th_Titre2 {width: 30%;}");
            CSS.Add("#perime {width: 100%;background-color: #ff0000;color:White;font-weight: bold;text-align: center;}");
            CSS.Add("#invalide {width: 100%;background-color: #ff0000;color:White;font-weight: bold;text-align: center;}");
            // The alert colour comes from the current user's theme, so this must be called after
            // the user parameters are loaded.
            CSS.Add(String.Format("#remise {{color: {0};}}", HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
            CSS.Add(String.Format("#bonCadeaux {{color: {0};}}", HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
            CSS.Add(String.Format("#cadeaux {{color: {0};}}", HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
            CSS.Add(String.Format("#message {{color: {0};}}", HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert3Html)));
        }

        /// <summary>
        /// Uses the card attached to the debit; returns an empty list rather than throwing when
        /// there is no debit.
        /// </summary>
        public List<String> Generation(MetierDebit MetierDebit)
        {
            if (MetierDebit == null) return new List<string>();
            return Generation(MetierDebit, MetierDebit.MetierCarteClient);
        }
        /// <summary>
        /// The card is passed separately so another card than the debit's own can be shown; it is
        /// used without a null check, so it must not be null.
        /// </summary>
        public List<String> Generation(MetierDebit MetierDebit, MetierCarteClient MetierCarteClient)
        {
            if (MetierDebit == null) return new List<string>();
            var metierJourneeVente = MetierDebit.MetierJourneeVente;
            var metierCarteClient = MetierCarteClient;

            var miniHtmlBodyWriter = new MiniHtmlWriter();
            NumberFormatInfo nFI = metierJourneeVente.GetNumberFormatInfo();
            // Both totals are read once and reused by every points row below, so they stay
            // consistent within one rendering.
            int point = MetierDebit.GetTotalPoint();
            int pointUse = MetierDebit.GetTotalPointUse();

            miniHtmlBodyWriter.Table();
            miniHtmlBodyWriter.Tr();
            //Ligne Code carte
            miniHtmlBodyWriter.Th("th_" + eCarte.Carte);
            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.Carte));
            miniHtmlBodyWriter.ThFin();
            miniHtmlBodyWriter.Td(eCarte.Carte.ToString(), 2);

            // Only the first code is shown, formatted as a barcode; a card with no code shows a
            // translated "unknown".
            var l = metierCarteClient.GetCodes();
            if (l.Count > 0)
                miniHtmlBodyWriter.AddBody(FormatString.FormatageCodeBarre(l[0].Code));
            else
                miniHtmlBodyWriter.AddBody(LoadPack.Translate("Inconnue"));

            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
            miniHtmlBodyWriter.Tr();
            //Ligne type de carte
            miniHtmlBodyWriter.Th("th_" + eCarte.TypeDeCarte);
            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.TypeDeCarte));
            miniHtmlBodyWriter.ThFin();
            // Reuses the Carte cell id, so this cell takes the same styling as the card code cell.
            miniHtmlBodyWriter.Td(eCarte.Carte.ToString(), 2);

            miniHtmlBodyWriter.AddBody(metierCarteClient.MetierTypeCarteClient.GetTypeCarteLibelle());

            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
             // The extra "Carte active" row appears only for a member whose card index is not
             // zero.
             if (MetierDebit.IsMembre() && metierCarteClient.CarteIndex != 0)
              {
                  miniHtmlBodyWriter.Tr();
                  miniHtmlBodyWriter.Th("th_" + eCarte.Carte);
                  miniHtmlBodyWriter.AddBody("Carte active");
                  miniHtmlBodyWriter.ThFin();
                  miniHtmlBodyWriter.Td(eCarte.Carte.ToString(), 2);
                  miniHtmlBodyWriter.AddBody(metierCarteClient.MetierTypeCarteClient.GetTypeCarteLibelle());
                  miniHtmlBodyWriter.TdFin();
                  miniHtmlBodyWriter.TrFin();
              }

            // A card is expired when its validity date is strictly before the sale date; a card
            // valid on the sale day is not flagged, and no date means no expiry.
            if (metierCarteClient.GetMetaCarteDateValidite() != null && metierCarteClient.GetMetaCarteDateValidite() < metierJourneeVente.GetEntVteDateVte())
            {
                miniHtmlBodyWriter.Tr();
                // The warning spans all three columns, as the #perime rule sets width 100%.
                miniHtmlBodyWriter.Td(eCarte.Perime.ToString(), 3);
                miniHtmlBodyWriter.AddBody("<blink>" + LoadPack.Translate("Périmé") + "</blink>");
                miniHtmlBodyWriter.TrFin();
            }

            // This check uses the MetierCarteClient parameter directly, which is the same object
            // as metierCarteClient.
            if (MetierCarteClient.MetierTypeCarteClient.IsMagasin(metierJourneeVente.GetEntVteNoMagasin()) == false)
            {
                miniHtmlBodyWriter.Tr();
                miniHtmlBodyWriter.Td(eCarte.Invalide.ToString(), 3);
                miniHtmlBodyWriter.AddBody("<blink>" + LoadPack.Translate("Invalide dans ce magasin") + "</blink>");
                miniHtmlBodyWriter.TrFin();
            }

            // The validity date row is shown even when the card is expired, under the red warning.
            if (metierCarteClient.GetMetaCarteDateValidite() != null)
            {
                miniHtmlBodyWriter.Tr();
                miniHtmlBodyWriter.Th("th_" + eCarte.DateValide);
                miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.DateValide));
                miniHtmlBodyWriter.ThFin();
                miniHtmlBodyWriter.Td(eCarte.DateValide.ToString(), 2);
                miniHtmlBodyWriter.AddBody(metierCarteClient.GetMetaCarteDateValidite().Value.ToString("d"));
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.TrFin();
            }

            //Remise sur ticket
            var remise = MetierDebit.RechercherRemise(ComportementReglement.RemiseCarte);
            if (remise != null && remise.TagValide)
            {
                miniHtmlBodyWriter.Tr();
                miniHtmlBodyWriter.Th("th_" + eCarte.Remise);
                miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.Remise));
                miniHtmlBodyWriter.ThFin();
                miniHtmlBodyWriter.Td(eCarte.Remise.ToString(), 2);
                miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0:c}"), remise.Rg));
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.TrFin();
            }

            // Discount and gift loyalty cards both show their benefits granted on this sale; other
            // card types skip the whole block.
            if (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.CarteFideliteRemise || metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.CarteFideliteCadeaux)
            {
                var montantBonCadeaux = MetierDebit.GetTotalMontanBonCadeaux();
                var montantP100BonCadeaux = MetierDebit.GetTotalP100BonCadeaux();
                var nbLignesCadeaux = MetierDebit.GetTotalArticleCadeaux();

                switch (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte)
                {
                    case TypeCarte.CarteFideliteRemise:
                        miniHtmlBodyWriter.Tr();
                        miniHtmlBodyWriter.Th("th_" + eCarte.PointCadeaux);
                        miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.PointCadeaux));
                        miniHtmlBodyWriter.ThFin();
                        miniHtmlBodyWriter.Td(eCarte.PointCadeaux.ToString(), 2);
                        // When points have been used, this shows used over available, e.g. 30/120;
                        // otherwise only the available points.
                        if (pointUse != 0)
                            miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0}/{1}"), pointUse, point));
                        else
                            miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0}"), point));
                        miniHtmlBodyWriter.TdFin();
                        miniHtmlBodyWriter.TrFin();
                        break;
                    case TypeCarte.CarteFideliteCadeaux:
                        // For gift cards, the points row appears only when the loyalty options
                        // enable gifts.
                        if (metierCarteClient.MetierTypeCarteClient.GetOptionFidelite().Cadeau)
                        {
                            miniHtmlBodyWriter.Tr();
                            miniHtmlBodyWriter.Th("th_" + eCarte.PointCadeaux);
                            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.PointCadeaux));
                            miniHtmlBodyWriter.ThFin();
                            miniHtmlBodyWriter.Td(eCarte.PointCadeaux.ToString(), 2);
                            if (pointUse != 0)
                                miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0}/{1}"), pointUse, point));
                            else
                                miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0}"), point));
                            miniHtmlBodyWriter.TdFin();
                            miniHtmlBodyWriter.TrFin();
                        }
                        break;
                }
                if (montantBonCadeaux != decimal.Zero)
                {
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_" + eCarte.BonCadeaux);
                    miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.BonCadeaux));
                    miniHtmlBodyWriter.ThFin();
                    miniHtmlBodyWriter.Td(eCarte.BonCadeaux.ToString(), 2);
                    miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0:c}"), montantBonCadeaux));
                    miniHtmlBodyWriter.TdFin();
                    miniHtmlBodyWriter.TrFin();
                }
                // A percentage voucher reuses the BonCadeaux id and label, so both voucher rows
                // look alike and differ only by format; the "p" format multiplies by 100, so 0.1
                // shows as 10 %.
                if (montantP100BonCadeaux != decimal.Zero)
                {
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_" + eCarte.BonCadeaux);
                    miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.BonCadeaux));
                    miniHtmlBodyWriter.ThFin();
                    miniHtmlBodyWriter.Td(eCarte.BonCadeaux.ToString(), 2);
                    miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0:p}"), montantP100BonCadeaux));
                    miniHtmlBodyWriter.TdFin();
                    miniHtmlBodyWriter.TrFin();
                }
                if (nbLignesCadeaux != 0)
                {
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_" + eCarte.Cadeaux);
                    miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.Cadeaux));
                    miniHtmlBodyWriter.ThFin();
                    miniHtmlBodyWriter.Td(eCarte.Cadeaux.ToString(), 2);
                    miniHtmlBodyWriter.AddBody(string.Format(nFI, LoadPack.Translate("{0}"), nbLignesCadeaux));
                    miniHtmlBodyWriter.TdFin();
                    miniHtmlBodyWriter.TrFin();
                }

                // Only the presence of a line label is tested; the text itself is not shown, only
                // "Activé".
                if (MetierDebit.GetLigVteLibelle() != "")
                {
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_" + eCarte.Message);
                    miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.Message));
                    miniHtmlBodyWriter.ThFin();
                    miniHtmlBodyWriter.Td(eCarte.Message.ToString(), 2);
                    miniHtmlBodyWriter.AddBody(LoadPack.Translate("Activé"));
                    miniHtmlBodyWriter.TdFin();
                    miniHtmlBodyWriter.TrFin();
                }
            }

            if (metierCarteClient.GetCarteClientDatePassage() != null)
            {
                miniHtmlBodyWriter.Tr();
                miniHtmlBodyWriter.Th("th_" + eCarte.DateDernier);
                miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.DateDernier));
                miniHtmlBodyWriter.ThFin();
                miniHtmlBodyWriter.Td(eCarte.DateDernier.ToString(), 2);
                miniHtmlBodyWriter.AddBody(metierCarteClient.GetCarteClientDatePassage().Value.ToString("d"));
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.TrFin();
            }

            // Gift cards get a header row with two titled columns here, which the next three rows
            // rely on to split into cumulative and total cells.
            switch (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte)
            {
                case TypeCarte.CarteFideliteRemise:
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_" + eCarte.Point);
                    miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.Point));
                    miniHtmlBodyWriter.ThFin();
                    miniHtmlBodyWriter.Td(eCarte.Point.ToString(), 2);
                    miniHtmlBodyWriter.AddBody(point.ToString());
                    miniHtmlBodyWriter.TdFin();
                    miniHtmlBodyWriter.TrFin();
                    break;
                case TypeCarte.CarteRemise:
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_" + eCarte.P100Rem);
                    miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.P100Rem));
                    miniHtmlBodyWriter.ThFin();
                    miniHtmlBodyWriter.Td(eCarte.P100Rem.ToString(), 2);
                    // The stored rate is a percent figure and "P" multiplies by 100, so dividing
                    // first makes 15 show as 15,00 %.
                    miniHtmlBodyWriter.AddBody((metierCarteClient.GetCarteClientPRemise() / 100).ToString("P"));
                    miniHtmlBodyWriter.TdFin();
                    miniHtmlBodyWriter.TrFin();
                    break;
                case TypeCarte.CarteFideliteCadeaux:
                    miniHtmlBodyWriter.Tr();
                    miniHtmlBodyWriter.Th("th_Titre0");
                    miniHtmlBodyWriter.AddBody("");
                    miniHtmlBodyWriter.ThFin();

                    miniHtmlBodyWriter.Th("th_Titre1");
                    miniHtmlBodyWriter.AddBody(LoadPack.Translate("Cumule"));
                    miniHtmlBodyWriter.ThFin();

                    miniHtmlBodyWriter.Th("th_Titre2");
                    miniHtmlBodyWriter.AddBody(LoadPack.Translate("Total"));
                    miniHtmlBodyWriter.ThFin();

                    miniHtmlBodyWriter.TrFin();
                    break;
            }
            miniHtmlBodyWriter.Tr();
            miniHtmlBodyWriter.Th("th_" + eCarte.N_Article);
            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.N_Article));
            miniHtmlBodyWriter.ThFin();
            // For gift cards the row has two cells, cumulative then total; for the others the
            // total spans both columns, so each row always fills three columns.
            if (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte ==
                TypeCarte.CarteFideliteCadeaux)
            {
                miniHtmlBodyWriter.Td(eCarte.N_Article.ToString());
                miniHtmlBodyWriter.AddBody(metierCarteClient.GetMetaCarteNArticle().ToString());
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.Td(eCarte.Total_Article.ToString());
            }
            else
            {
                miniHtmlBodyWriter.Td(eCarte.Total_Article.ToString(), 2);
            }
            miniHtmlBodyWriter.AddBody(metierCarteClient.GetCarteClientTotalArticle().ToString());
            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
            miniHtmlBodyWriter.Tr();
            miniHtmlBodyWriter.Th("th_" + eCarte.N_Passage);
            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.N_Passage));
            miniHtmlBodyWriter.ThFin();
            if (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte ==
                TypeCarte.CarteFideliteCadeaux)
            {
                miniHtmlBodyWriter.Td(eCarte.N_Passage.ToString());
                miniHtmlBodyWriter.AddBody(metierCarteClient.GetMetaCarteNPassage().ToString());
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.Td(eCarte.Total_Passage.ToString());
            }
            else
            {
                miniHtmlBodyWriter.Td(eCarte.Total_Passage.ToString(), 2);
            }
            miniHtmlBodyWriter.AddBody(metierCarteClient.GetCarteClientTotalPassage().ToString());
            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
            miniHtmlBodyWriter.Tr();
            miniHtmlBodyWriter.Th("th_" + eCarte.Vente);
            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.Vente));
            miniHtmlBodyWriter.ThFin();
            if (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte ==
                TypeCarte.CarteFideliteCadeaux)
            {
                miniHtmlBodyWriter.Td(eCarte.Vente.ToString());
                miniHtmlBodyWriter.AddBody(String.Format(nFI, "{0:c}", metierCarteClient.GetMetaCarteVente()));
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.Td(eCarte.Total_Vente.ToString());
            }
            else
            {
                miniHtmlBodyWriter.Td(eCarte.Total_Vente.ToString(), 2);
            }
            miniHtmlBodyWriter.AddBody(String.Format(nFI, "{0:c}", metierCarteClient.GetCarteClientTotalVente()));
            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
            if (metierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte ==
                TypeCarte.CarteFideliteCadeaux)
            {
                miniHtmlBodyWriter.Tr();
                miniHtmlBodyWriter.Th("th_" + eCarte.MontantCadeaux);
                miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.MontantCadeaux));
                miniHtmlBodyWriter.ThFin();
                miniHtmlBodyWriter.Td(eCarte.MontantCadeaux.ToString(), 2);
                var cdx = metierCarteClient.GetCarteMetaCarteMontantCadeaux();

                var f = metierCarteClient.MetierTypeCarteClient.GetOptionFidelite();

                // With one configured percentage, the gift amount is recomputed rather than read:
                // a percentage of the cumulative sales plus the current sale, e.g. (200 + 50) × 10
                // / 100 = 25.
                if (f.Avantage == Avantage.APoucentage && f.ListPourcentage.Count == 1)
                {
                    // The current sale is added only when no sale line is set, so it is counted
                    // once.
                    cdx = (metierCarteClient.GetMetaCarteVente() + (MetierDebit.NoLigVte == null ? MetierDebit.Vente : 0))
                          * f.ListPourcentage[0] / 100;
                }
                else if (f.Avantage == Avantage.APoucentageFrequence && f.ListPourcentage.Count == 1)
                {
                    // The frequency variant applies the rate to the current sale alone, e.g. 50 ×
                    // 10 / 100 = 5, or 0 when a sale line is set.
                    cdx = (MetierDebit.NoLigVte == null ? MetierDebit.Vente : 0) * f.ListPourcentage[0] / 100;
                }
                // With no percentage, or several, the stored gift amount is shown unchanged.
                miniHtmlBodyWriter.AddBody(String.Format(nFI, "{0:c}", cdx));
                miniHtmlBodyWriter.TdFin();
                miniHtmlBodyWriter.TrFin();
            }
            miniHtmlBodyWriter.Tr();
            miniHtmlBodyWriter.Th("th_" + eCarte.DateEmit);
            miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCarte.DateEmit));
            miniHtmlBodyWriter.ThFin();
            miniHtmlBodyWriter.Td(eCarte.DateEmit.ToString(), 2);
            // The creation date is not nullable, so this row is always shown, last in the table.
            miniHtmlBodyWriter.AddBody(metierCarteClient.GetCarteClientDateEmit().ToString("d"));
            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
            miniHtmlBodyWriter.TableFin();
            return miniHtmlBodyWriter.GenerationBody();
        }
    }
}
