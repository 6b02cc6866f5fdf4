/*
 * Prints one sale receipt on a receipt printer through the TEpson base and the IEditPort entry
 * point. Print unpacks the caller's arguments, and _Print refuses to run without a usable port or
 * sale. It then wraps _Print_Open so that the port is closed even when printing throws.
 * _Print_Open sends the header from DebutTicket first, which builds byte-line buffers from store
 * data read by SQL plus an optional logo. It then writes the identification lines, barcode, card
 * and order codes, sorted article lines with subtotals, discounts, totals, payments, duplicate
 * signature, VAT breakdown and footer, and ends with FinTicket and a cut. The static _InfoTicket
 * cache and the base fields _Symbole, _SSomme and _NumberFormatInfo are shared state that these
 * steps read and change along the way.
 */
using ImpressionDirect;
using ImpressionDirect.Ticket;
using LoadResources;
using logger;
using piu_Ventes;
using piu_Ventes.CdeClient;
using Port;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TemplateObjet.API;


namespace ImpressionDirect.Ticket
{
    /// <summary>
    /// Members used here but not declared here, such as Open, Close, WriteLn, Command, _Symbole,
    /// _SSomme and _NumberFormatInfo, come from the base types, since the class is not partial.
    /// </summary>
    public class TicketEpson : TEpson, IEditPort
    {

        #region Def Constructeur
        /// <summary>
        /// Does no setup; the port and format fields are prepared later by Open and by _Print_Open.
        /// </summary>
        public TicketEpson()
        {

        }

        /// <summary>
        /// Expects the sale as donnees[0] and the "no prices" flag as donnees[1]. Fewer than two
        /// items throws an index error, and a value of the wrong type throws a cast error. A null
        /// sale passes the cast and is rejected by _Print.
        /// </summary>
        public void Print(ContexteMetier ContexteMetier, params object[] donnees)
        {
            _Print(ContexteMetier, (MetierDebit)donnees[0], (bool)donnees[1]);
        }

        /// <summary>
        /// Holds the header data of one store or entity. The store-code header path compares
        /// Lecture and No_Magasin to decide whether the cached copy must be read again.
        /// </summary>
        internal class InfoTicket
        {
            public bool Lecture;
            /// <summary>
            /// Logo object built whenever the header data is refreshed; the logo bytes actually
            /// printed are read from the static PrintImage.LogoEpson.LogoTicket.
            /// </summary>
            public ImpressionDirect.PrintImage.LogoEpson LogoEpson;
            public string No_Magasin = "";
            public string Nom = "";
            public string Adresss1 = "";
            public string Adresss2 = "";
            public string Adresss3 = "";
            public string Code_Postal = "";
            public string Ville = "";
            public string Tel = "";
            public string Fax = "";
            public string Mail = "";
            public string Web = "";
            public string Pays = "";
            public string Province = "";
            public string SocieteNom = "";
            public string Siret = "";
            public string NAF = "";
            public string Intra_TVA = "";
        }
        /// <summary>
        /// A single static instance shared by every TicketEpson object; it serves as the cache for
        /// the store-code variant of CalculBufferEntete only.
        /// </summary>
        internal static InfoTicket _InfoTicket = new InfoTicket();
        #endregion





        #region Impression du ticket

        /// <summary>
        /// The guard runs before any port access, so a missing sale or port raises UEG_Exception
        /// without opening anything. The finally calls Close after _Print_Open returns or rethrows.
        /// </summary>
        private void _Print(ContexteMetier ContexteMetier, MetierDebit MetierDebit, bool SansPrix)
        {
            // The numeric code is passed through unchanged with a translated message.
            if (IsPort() == false || MetierDebit == null) { throw new UEG_Exception(150994989, LoadPack.Translate(": Erreur de paramétrage sur le port ou le port n'est pas disponible")); }
            try
            {

                _Print_Open(ContexteMetier, MetierDebit, SansPrix);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Sections are written strictly in ticket order, because every WriteLn goes straight to
        /// the open port. If Open leaves the port closed, an audit entry is logged and the method
        /// returns without printing and without throwing. Any exception during printing logs the
        /// same audit entry in the catch and is rethrown to _Print, whose finally then closes the
        /// port.
        /// </summary>
        private void _Print_Open(ContexteMetier ContexteMetier, MetierDebit MetierDebit, bool SansPrix)
        {
            try
            {
                this.Open();
                if (IsOpen() == false)
                {
                    // The audit message carries the sale line number in internal-document format
                    // and the port type, so a missing printer can be traced to a specific ticket.
                    ContexteMetier.Logs.NF525.Audit150_ImprimanteIndisponible(string.Format("Erreur impression ticket {0} : {1}", Signature.FormatNF525DocumentNoInterne(MetierDebit.GetLigVteNoLigVte().Value), TypeDePort()), null);
                    return;
                }
                // Must come first: DebutTicket sends the printer init, code page and ticket-select
                // commands before the header bytes, and any text written before it would precede
                // the reset.
                DebutTicket(ContexteMetier, this, MetierDebit.GetLigVteNoRevEntite(), MetierDebit.MetierJourneeVente.GetEntVteNoMagasin());
                // _SSomme is a base-class field that is emptied only in no-price mode; nothing in
                // this method sets it back.
                if (SansPrix) _SSomme = "";
                // The symbol and number format come from the sales day. Later lines change
                // CurrencyDecimalDigits on this same _NumberFormatInfo reference, so its digit
                // count varies while the article lines print.
                _Symbole = MetierDebit.MetierJourneeVente.GetSymboleMonnaire().Trim(); _NumberFormatInfo = MetierDebit.MetierJourneeVente.GetNumberFormatInfo();
                this.Command(CodePos.FontBNormal);

                SeparateurTiketB();

                string Type = "";
                // Chooses the short type code shown in the TICKET line: FC for cash-desk charges
                // (which also get a heading), ANN for cancellations, VTE for everything else.
                switch (MetierDebit.GetLigVteTypeDebit())
                {
                    case TypeDebit.FraisCaisse:
                        WriteLn(LoadPack.Translate("Frais de caisse"));
                        Type = "FC";
                        break;
                    case TypeDebit.Annulation:
                        Type = "ANN";
                        break;
                    default:
                        Type = "VTE";
                        break;
                }

                // The cancelled flag is read separately from the debit type, so a ticket of any
                // type can carry the "cancelled" line.
                if (MetierDebit.GetLigVteAnnulation())
                {
                    WriteLn(LoadPack.Translate("Ce ticket est annulé"));
                }

                // Placeholders map as {0} ticket number, {1} type code, {2} store code, {3} till,
                // {4} debit number, {5} sale day as yyyyMMdd, {6} ticket print count. A sale would
                // therefore read "TICKET<ticket> VTE J<day>M<store>C<till>D<debit> I<count>".
                WriteLn(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "TICKET{0} {1} J{5}M{2}C{3}D{4} I{6}",
                    Signature.FormatNF525DocumentTicket(MetierDebit.GetLigVteNoLigVte().Value),
                    Type,
                    MetierDebit.MetierJourneeVente.GetCodeMagasin(),
                    MetierDebit.MetierJourneeVente.GetEntVteCaisse(),
                    Signature.FormatNF525DocumentNoInterne(MetierDebit.GetLigVteNDebit().Value),
                    string.Format("{0:yyyyMMdd}", MetierDebit.MetierJourneeVente.GetEntVteDateVte()), MetierDebit.GetLigVteTicket()));

                // {0} is the cashier code, {1} the sale time shown as short date and short time,
                // and {2} is "E" for an outside sale or "N" otherwise.
                WriteLn(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "V{0}E{2} {1:d} {1:t}",
                    MetierDebit.GetCaissier().Code_Vendeur,
                    MetierDebit.GetLigVteHeure(),
                    ((MetierDebit.GetLigVteExterieur()) ? "E" : "N")));

                this.Command(CodePos.SautLigne);

                // The same formatted ticket number feeds both the readable return code and the
                // barcode printed just after it, so scanning the barcode gives back the printed
                // code.
                WriteLn(LoadPack.StringFormat("Code de retour : {0}", TemplateObjet.API.FormatString.FormatageCodeBarre(Signature.FormatNF525DocumentTicket(MetierDebit.GetLigVteNoLigVte().Value))));

                this.PrintCodeBarreX(Signature.FormatNF525DocumentTicket(MetierDebit.GetLigVteNoLigVte().Value));

                // The card block is written only when the sale has a card. The member line and the
                // card account are printed whenever present, while the loyalty text also needs
                // prices shown and a valid card.
                if (MetierDebit.IsCarte())
                {

                    if (MetierDebit.IsMembre())
                    {
                        // The member line is the upper-cased identifier followed by the name
                        // formatted by PMembre; Trim drops the trailing space when the formatted
                        // name is empty.
                        string Membre = MetierDebit.MetierCarteClient.GetMembreIdent().ToUpper() + " " +
                            RepCommon.ProcedureFormatage.PMembre(Parametre.CurrentUser.Params,
                            null, MetierDebit.MetierCarteClient.GetMembreNom(), MetierDebit.MetierCarteClient.GetMembrePrenom());
                        WriteLn(Membre.Trim());
                    }
                    if (MetierDebit.GetLigVteCompteCarte() != null)
                    {
                        // The card account is printed in internal-document format after the value
                        // is narrowed through int.
                        WriteLn(Signature.FormatNF525DocumentNoInterne((long)(int)MetierDebit.GetLigVteCompteCarte().Value));
                    }
                    if (!SansPrix && MetierDebit.IsCarteValide())
                    {
                        // The loyalty text may span several lines; it is split on '\n' and each
                        // piece is written with its own WriteLn.
                        foreach (string x in MetierDebit.GetTextTicketFidelite(_NumberFormatInfo).Split('\n'))
                        {
                            WriteLn(x);
                        }
                    }
                }
                // Gathers the customer-order ids attached to this sale's payment lines. The first
                // query returns them as a list, and the reader below runs a second query and
                // appends only ids not already in the list, so an id found by both queries is
                // printed once.
                var listno_si_entcdecli = ContexteMetier.SqlList<long>("SELECT l.no_si_entcdecli FROM modreg AS l LEFT JOIN bon USING(no_bon)  WHERE l.no_si_entcdecli is not null and l.no_ligvte IN (" + MetierDebit.GetLigVteNoLigVte().ToString() + ")");
                ContexteMetier.SQLReader("SELECT l.no_si_entcdecli FROM modreg AS l  WHERE l.no_si_entcdecli is not null and  l.no_ligvte IN (" + MetierDebit.GetLigVteNoLigVte().ToString() + ")", data =>
                {
                    if (data.DataReader.IsDBNull(0) == false && listno_si_entcdecli.Contains(data.DataReader.GetInt64(0)) == false)
                    {
                        listno_si_entcdecli.Add(data.DataReader.GetInt64(0));
                    }
                });

                foreach (long no_si_entcdecli in listno_si_entcdecli)
                {
                    MetierCdeClient vMetierCdeClient = MetierCdeClient.LoadFromCdeClient(ContexteMetier, no_si_entcdecli);
                    string Message = "";
                    // The label depends on the order type. Commande and CentraleAchat share one
                    // label, and any other type leaves Message empty, so string.Format yields an
                    // empty line for it.
                    switch (vMetierCdeClient.TypeCommande)
                    {
                        case MetierCdeClient.TypeCdeClient.Devis:
                            Message = LoadPack.Translate("Code de devis : {0}");
                            break;
                        case MetierCdeClient.TypeCdeClient.Prevente:
                            Message = LoadPack.Translate("Code de réservation : {0}");
                            break;
                        case MetierCdeClient.TypeCdeClient.Commande:
                        case MetierCdeClient.TypeCdeClient.CentraleAchat:
                            Message = LoadPack.Translate("Code de commande : {0}");
                            break;
                    }
                    WriteLn(string.Format(Message, vMetierCdeClient.CodeCdeFormated));
                }
                this.Command(CodePos.SautLigne);

                // A cancelling ticket names the ticket it cancels. If it has no such link, the
                // ledger is searched for a ticket that cancels this one. A non-cancelling ticket
                // can instead name the ticket it modifies.
                if (MetierDebit.IsAnnulation)
                {
                    if (MetierDebit.NoLigVteAnn.HasValue)
                    {
                        WriteLn(LoadPack.Translate("Ce ticket annule le ticket n° ") + Signature.FormatNF525DocumentTicket(MetierDebit.NoLigVteAnn.Value));
                    }
                    else
                    {
                        // Looks for a later sale line whose cancellation link points at this one;
                        // nothing is printed when the cast result is null.
                        long? LigVteModif = (long?)ContexteMetier.SQLReader("SELECT no_ligvte FROM ligvte WHERE no_ligvteann = " + MetierDebit.GetLigVteNoLigVte().ToString());
                        if (LigVteModif != null)
                            WriteLn(LoadPack.Translate("Ce ticket est annule par le ticket n° ") + Signature.FormatNF525DocumentTicket(LigVteModif.Value));
                    }
                }
                else
                {
                    if (MetierDebit.NoLigVteModif != null)
                    {
                        WriteLn(LoadPack.Translate("Ce ticket modifie le ticket n° ") + Signature.FormatNF525DocumentTicket(MetierDebit.NoLigVteModif.Value));
                    }
                }
                // VPV accumulates every article total and is later reduced by the discounts to
                // give the printed TOTAL. tmpsqt counts the articles for the closing "Nb Articles"
                // line.
                decimal VPV = 0;

                int tmpsqt = 0;

                // The sort below reorders this list in place. With grouping enabled it puts lines
                // with the same grouping label together, which the header test in the loop relies
                // on.
                List<MetierDebit.DetVte> DetVtes = MetierDebit.GetDetVtes();
                if (ParamIDirect.OptionIDirect.TypeRegroupement != TypeRegroupementTicket.Aucun)
                {
                    TDetVteComparerNF525 TMeComparer = new TDetVteComparerNF525(ParamIDirect.OptionIDirect.TypeRegroupement);
                    DetVtes.Sort(TMeComparer);
                }
                else
                {
                    DetVtes.Sort(new TDetVteEditNF525());
                }

                string CodeBon = "";
                // GroupEdit remembers the edit group of the previous line, and VPVBon sums the
                // amounts since the last printed subtotal; both start at zero.
                byte GroupEdit = 0;
                decimal VPVBon = 0m;

                // Runs with these three settlement behaviours before the article loop and before
                // GetRemises and GetNotRemises are read further down.
                MetierDebit.RechercherRemise(RepCommon.ComportementReglement.AchatPCarte |
                        RepCommon.ComportementReglement.Sortie |
                        RepCommon.ComportementReglement.AchatClient);

                foreach (MetierDebit.DetVte tLV in DetVtes)
                {
                    if (SansPrix == false)
                    {
                        // A subtotal block is printed whenever the edit group changes, and also on
                        // the first line if its group is not 0, because GroupEdit starts at 0. For
                        // groups 1, 1, 2 it prints a 0 subtotal before the first line and the sum
                        // of the first two before the third. The last group's subtotal is printed
                        // after the loop.
                        if (GroupEdit != tLV.GroupeEdit)
                        {
                            this.BarTotalisationTiketB();
                            this.Command(CodePos.FontAGras);
                            WriteSommeTiketA(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "sous TOTAL"), VPVBon);
                            this.Command(CodePos.FontBNormal);
                            this.BarTotalisationTiketB();
                            VPVBon = 0m;
                        }
                        GroupEdit = tLV.GroupeEdit;
                    }
                    // Only positive quantities are counted, so returns are left out. A
                    // metric-measured line with modification criteria counts as one article
                    // whatever its quantity: a line of quantity 250 in a metric unit adds 1, while
                    // 3 ordinary units add 3.
                    if (tLV.QT_Vte > 0)
                    {
                        if (tLV.IsCritMod == true)
                        {
                            if (tLV.SystemeMetrique != 0)
                            {
                                ++tmpsqt;
                            }
                            else
                            {
                                tmpsqt += tLV.QT_Vte;
                            }
                        }
                        else
                        {
                            tmpsqt += tLV.QT_Vte;
                        }

                    }
                    String Str = "";
                    // In brand mode a line shows its brand unless it is an RFS sale, in which case
                    // it shows the RFS label. RFS mode always shows the RFS label, and any other
                    // grouping mode leaves the label empty. A bold header is written only when the
                    // styled label differs from the previous line's.
                    if (ParamIDirect.OptionIDirect.TypeRegroupement != TypeRegroupementTicket.Aucun)
                    {
                        if (ParamIDirect.OptionIDirect.TypeRegroupement == TypeRegroupementTicket.Marque)
                        {
                            if (tLV.IsVteRFS == false)
                            {
                                Str = tLV.LibMarque;
                            }
                            else
                            {
                                Str = tLV.LibelleRFS;
                            }
                        }
                        else if (ParamIDirect.OptionIDirect.TypeRegroupement == TypeRegroupementTicket.RFS)
                        {
                            Str = tLV.LibelleRFS;
                        }
                        Str = FormatString.Style(Str);
                        if (CodeBon == "" || CodeBon != Str)
                        {
                            this.Command(CodePos.FontBGras);
                            WriteLn(Str);
                            this.Command(CodePos.FontBNormal);
                        }
                    }
                    // CodeBon is updated after every line, and stays empty when grouping is off,
                    // so the next line's header test compares against this one.
                    CodeBon = Str;
                    string str = "";
                    // Detail lines below an article are indented by tailleOrigine + 1, that is two
                    // spaces.
                    int tailleOrigine = 1;
                    // The description "(VAT code)quantity x description" is built unless prices
                    // are hidden and the line has sub-family 16384 with an empty code. In that
                    // case str stays empty but WriteSommeTiketB is still called with the line
                    // amount.
                    if (SansPrix == false || tLV.GetNoSousFamille() != 16384 || tLV.Code != "")
                    {
                        str = String.Format("({1}){2} x {0}", tLV.FormatDescriptif(), tLV.CodeTva, tLV.QT_Vte);
                    }
                    WriteSommeTiketB(str, tLV.PVT);

                    // Both totals take the line amount even in no-price mode; only their printing
                    // depends on SansPrix.
                    VPV += tLV.PVT;
                    VPVBon += tLV.PVT;

                    // The metric system and the sale size drive how ConvertionMetrique.AfficheQte
                    // displays the quantity on the detail lines.
                    SystemeMetrique SystemeMetrique = tLV.SystemeMetrique;
                    int Decimal = tLV.TailleEnVente;
                    if (SansPrix == false)
                    {
                        // Round-trips the unit price through the "n" format, which uses
                        // NumberDecimalDigits. If digits are lost, the currency amounts on this
                        // line use 4 decimals. With 2 number digits, a price of 1.2345 prints as
                        // 1.23, does not round-trip, and switches to 4 digits; a price of 1.20
                        // keeps the configured size.
                        if (Convert.ToDecimal(tLV.PV.ToString("n", _NumberFormatInfo), _NumberFormatInfo) != tLV.PV)
                        {
                            _NumberFormatInfo.CurrencyDecimalDigits = 4;
                        }
                        else
                        {
                            _NumberFormatInfo.CurrencyDecimalDigits = Parametre.CurrentUser.Params.LocalComportement.TailleDecimal;
                        }
                        // The discount rate is 1 minus the paid share of the full price. With PV
                        // 10, quantity 2 and PVT 15 it is 1 - 15/10/2 = 0.25, shown as 25 % by the
                        // {2:p} placeholder. A zero price or zero quantity leaves it at 1.
                        decimal remise = 1;
                        if (tLV.PV != 0 && tLV.QT_Vte != 0)
                        {
                            remise = 1 - Math.Abs(tLV.PVT / tLV.PV / tLV.QT_Vte);
                        }
                        // Appended to the promo, sale and discount formats; {2:p} prints the rate
                        // computed above.
                        string tmpStr = " de {2:p}";
                        if (tLV.Statut == StatutVte.Promo)
                        {
                            // The layout is the unit price, then the displayed quantity, the
                            // status word and the article discount negated so it reads as a
                            // deduction, then the rate.
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "{0:c} x {1} Promo {3:c}" + tmpStr, tLV.PV, ConvertionMetrique.AfficheQte(SystemeMetrique, tLV.QT_Vte, Decimal),
                                remise, (-tLV.RemiseArtTTC)));
                        }
                        else if (tLV.Statut == StatutVte.Solde)
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "{0:c} x {1} Solde {3:c}" + tmpStr, tLV.PV, ConvertionMetrique.AfficheQte(SystemeMetrique, tLV.QT_Vte, Decimal),
                                remise, (-tLV.RemiseArtTTC)));
                        }
                        else if (tLV.Statut == StatutVte.Remise)
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "{0:c} x {1} Remise {3:c}" + tmpStr, tLV.PV, ConvertionMetrique.AfficheQte(SystemeMetrique, tLV.QT_Vte, Decimal),
                                remise, (-tLV.RemiseArtTTC)));
                        }
                        else if (Math.Abs(tLV.QT_Vte) > 1)
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "{0:c} x {1}", tLV.PV, ConvertionMetrique.AfficheQte(SystemeMetrique, tLV.QT_Vte, Decimal)));
                        }
                        // Printed before the digit reset below, so the till discount uses the same
                        // decimals chosen for this line's price.
                        if (tLV.RemiseTTC != 0)
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "Remise caisse sur l'article {0:c}", -tLV.RemiseTTC));
                        }
                        // Restores the configured decimal size so the eco-participation and all
                        // later amounts use it, whatever the price check above chose.
                        _NumberFormatInfo.CurrencyDecimalDigits = Parametre.CurrentUser.Params.LocalComportement.TailleDecimal;
                        if (tLV.EcoTaxeTTC != 0)
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "Dont une Eco-participation de {0:c}", tLV.EcoTaxeTTC));
                        }
                        if (tLV.GarantieLegale != null && tLV.GarantieLegale != "")
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "{0}", tLV.GarantieLegale));
                        }
                        if (tLV.GarantieDure != null && tLV.GarantieDure != "")
                        {
                            WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tailleOrigine + 1) + "{0}", tLV.GarantieDure));
                        }
                    }
                    else if (tLV.IsCritMod && tLV.SystemeMetrique != 0)
                    {
                        WriteLn(String.Format(_NumberFormatInfo, "".PadRight(tLV.Code.Trim().Length + 1) + "x {0}", ConvertionMetrique.AfficheQte(SystemeMetrique, tLV.QT_Vte, Decimal)));
                    }
                }
                // The test banner is printed in isolated mode, in till-training mode, or when the
                // sale itself is flagged as training. The operands are tested left to right and
                // evaluation stops at the first true one.
                if (ContexteMetier.IsolatedMode || ContexteMetier.ModeEcoleCaisse || MetierDebit.GetModeEcole().Value)
                {
                    EtoileTiketB();
                    // Both banner lines are centred on the font B width, the same width used by
                    // _CoteACote.
                    this.WriteLn(FormatString.Centre(LoadPack.Translate("TEST DE TICKET"), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
                    this.WriteLn(FormatString.Centre(LoadPack.Translate("NON VALABLE POUR ENCAISSEMENT"), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
                    EtoileTiketB();
                }
                // Everything from the last subtotal to the prepaid-card balances is skipped in
                // no-price mode; the article and line counts below are printed in both modes.
                if (SansPrix == false)
                {
                    // Closes the last edit group opened in the loop; when every line was in group
                    // 0 no subtotal was ever started and none is printed.
                    if (GroupEdit != 0)
                    {
                        this.BarTotalisationTiketB();
                        this.Command(CodePos.FontAGras);
                        WriteSommeTiketA(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "sous TOTAL"), VPVBon);
                        this.Command(CodePos.FontBNormal);
                        VPVBon = 0m;
                    }
                    // Discount payments lower the printed TOTAL and are shown as negative amounts:
                    // article lines of 50 with a discount payment of 5 give a TOTAL of 45.
                    foreach (MetierDebit.ModReg ModReg in MetierDebit.GetRemises())
                    {
                        VPV -= ModReg.Rg;
                        WriteSommeTiketB(FormatString.Style(ModReg.LibelleCourtReg), -ModReg.Rg);
                    }
                    this.BarTotalisationTiketB();
                    this.Command(CodePos.FontBGrasX2);
                    WriteSommeTiketBX2(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "TOTAL"), VPV);
                    this.Command(CodePos.FontBNormal);

                    List<MetierCPCarte> TCPCarte = new List<MetierCPCarte>();

                    foreach (MetierDebit.ModReg ModReg in MetierDebit.GetNotRemises())
                    {
                        // The short label acts as a format string whose {0} receives the secondary
                        // currency name. Payments flagged as Remise use the secondary currency
                        // symbol, and the others use the symbol of their own currency.
                        WriteModReg(string.Format(FormatString.Style(ModReg.LibelleCourtReg), MetierDebit.MetierJourneeVente.GetSecondeNomMonnaire()), ModReg.Date_Dif, ModReg.ValeurDevise,
                            (((ModReg.ComportementReglement & RepCommon.ComportementReglement.Remise) != 0) ?
                                MetierDebit.MetierJourneeVente.GetSecondeSymboleMonnaire() :
                                MetierDebit.MetierJourneeVente.GetSymboleMonnaire(ModReg.No_Monnaies))
                            , ModReg.Rg, ModReg.Taux, ModReg.LibelleDevise);

                        // Masks the payment behaviour with TraceTypeValeurReg and writes the sale
                        // label indented only when the masked value equals
                        // ModeReglementTraceFactureDette.
                        if ((ModReg.ComportementReglement & RepCommon.ComportementReglement.TraceTypeValeurReg) == RepCommon.ComportementReglement.ModeReglementTraceFactureDette)
                            WriteDecaleTiketB(MetierDebit.GetLigVteLibelle());

                        // Prepaid cards are loaded while the payments are listed, but their
                        // balances are printed after the global-discount line.
                        if (ModReg.No_CP_Carte != null)
                        {
                            TCPCarte.Add(MetierCPCarte.LoadFromCPCarte(ContexteMetier, ModReg.No_CP_Carte.Value));
                        }
                    }

                    // The global discount percentage is shown with two decimals only when it is
                    // non-zero and the option to print it is on.
                    decimal PourcentageRemiseTotal = MetierDebit.PourcentageRemiseTotal();
                    if (PourcentageRemiseTotal != 0 && ParamIDirect.OptionIDirect.EditeRemiseTotal)
                    {
                        this.Command(CodePos.FontBGras);
                        _CoteACote(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Remise globale de"),
                            LoadPack.StringLangFormat(LoadPack.CurrentCulture, "{0:n2} %", PourcentageRemiseTotal));
                        this.Command(CodePos.FontBNormal);
                    }
                    foreach (MetierCPCarte d in TCPCarte)
                    {
                        _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "Le solde sur la carte pré-payée [{0}]", d.GetCodeCode()), LoadPack.StringFormat(_NumberFormatInfo, " est de {0:c} ", d.GetCPCarteValeur()));
                    }
                }

                _CoteACote(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Nb Articles : {0}", tmpsqt), LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Nb Lignes : {0}", MetierDebit.GetLigVteNLigne()));
                // A print count above 1 marks a reprint. The newest duplicate record supplies a
                // tab-separated signature, and its third field goes to CodeCleDebit. A signature
                // with fewer than three fields is replaced by three empty fields, so champs[2]
                // always exists.
                if (MetierDebit.GetLigVteTicket() > 1)
                {
                    string signature = "";
                    long version = 0;
                    ContexteMetier.SQLReader("select signature, version FROM duplicata WHERE no_ligvte = " + MetierDebit.GetLigVteNoLigVte().ToString() + " order by ticket desc LIMIT 1 ", data =>
                    {
                        signature = (data.DataReader.IsDBNull(0) ? "" : data.DataReader.GetString(0));
                        version = (data.DataReader.IsDBNull(1) ? 0 : data.DataReader.GetInt64(1));
                    });
                    string[] champs = (signature ?? "").Split('\t');
                    if (champs.Length < 3)
                    {
                        champs = new string[3] { "", "", "" };
                    }

                    // The duplicate number is the print count minus one, so a third print shows
                    // "Duplicata Nb : 2". The time printed is the current time, not the sale time.
                    WriteLn(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Duplicata Nb : {1} du {0:d} {0:t}", DateTime.Now, MetierDebit.GetLigVteTicket() - 1));
                    WriteLn(LoadPack.StringLangFormat(LoadPack.CurrentCulture, "{0} V {1}", logger.Crypte.CodeCleDebit(champs[2]), LoadPack.GetVersion(version).ToString()));
                }


                if (SansPrix == false)
                {
                    // The VAT block prints for each rate its code, amount and rate, then HT and
                    // TTC amounts with their discounts. Per-article and till discounts are added
                    // together both in each row and in the running totals.
                    SeparateurTiketB();
                    this.Command(CodePos.FontBGras);
                    decimal vremisesHT = 0;
                    decimal vremisesTTC = 0;
                    int NbTVA = 0;
                    foreach (MetierDebit.TVAVte TVAVte in MetierDebit.GetTVAVtes())
                    {
                        // Taxe holds the rate as a multiplier, so Taxe - 1 is the rate itself:
                        // 1.20 gives 0.20, which {0:p} shows as twenty percent.
                        _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "TVA  {1}     : {2:c} à {0:p}", TVAVte.Taxe - 1, TVAVte.CodeTVA, TVAVte.TVA), "");
                        _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "  HT       : {0:c}", TVAVte.PvtHT), LoadPack.StringFormat("Rem HT  : {0:c}", TVAVte.RemiseArtHT + TVAVte.RemiseHT));
                        vremisesHT += TVAVte.RemiseArtHT + TVAVte.RemiseHT;
                        if (TVAVte.EcotaxeHT != 0)
                        {
                            _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "  Eco-P HT : {0:c}", TVAVte.EcotaxeHT), "");
                        }
                        _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "  TTC      : {0:c}", TVAVte.PvtTTC), LoadPack.StringFormat("Rem TTC : {0:c}", TVAVte.RemiseArtTTC + TVAVte.RemiseTTC));
                        vremisesTTC += TVAVte.RemiseArtTTC + TVAVte.RemiseTTC;
                        NbTVA++;
                    }
                    // The combined discount line is printed only when more than one rate is listed
                    // and the HT discounts add up to more than zero.
                    if (NbTVA > 1 && vremisesHT > 0)
                    {
                        SeparateurTiketB();
                        _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "Total Rem HT  : {0:c}", vremisesHT), LoadPack.StringFormat("Total Rem TTC : {0:c}", vremisesTTC));
                    }

                    this.Command(CodePos.FontBNormal);

                    SeparateurTiketB();
                    this.Command(CodePos.FontBGras);
                    // Total HT and TTC come from the sale's stored totals, not from the sums of
                    // the VAT rows above.
                    _CoteACote(LoadPack.StringFormat(_NumberFormatInfo, "Total HT   : {0:c}", MetierDebit.GetLigVtePVTHT()), LoadPack.StringFormat(_NumberFormatInfo, "Total TTC : {0:c}", MetierDebit.GetLigVtePVTTTC()));
                    this.Command(CodePos.FontBNormal);
                }

                SeparateurTiketB();
                // The NF525 line joins the debit key code, the software name and the program
                // version.
                this.WriteLn(String.Format("(NF525) {0} <{1}> V {2}", MetierDebit.GetCodeCleDebit(), MetierDebit.GetNomLogiciel(), MetierDebit.GetVersionProgramme().ToString()));

                // The "served by" line pairs a fixed intro with the cashier name built by
                // PVendeur. _CoteACote keeps them on one line when they fit, otherwise it puts
                // them on two.
                string Vendu = RepCommon.ProcedureFormatage.PVendeur(Parametre.CurrentUser.Params,
                               null, MetierDebit.GetCaissier().Code_Vendeur, MetierDebit.GetCaissier().Nom, MetierDebit.GetCaissier().Prenom);
                string Intro = LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Vous avez été servi par  : ");
                _CoteACote(Intro, Vendu);

                // The sale's own message is printed as it is. The configured end-of-ticket message
                // goes through _printMessageB, which centres each of its lines.
                if (MetierDebit.GetLigVteMessage() != null)
                {
                    this.WriteLn(MetierDebit.GetLigVteMessage());
                }
                if (ParamIDirect.OptionIDirect.MessageDeFinDeTicket != "")
                {
                    _printMessageB(ParamIDirect.OptionIDirect.MessageDeFinDeTicket);
                }
                this.Command(CodePos.SautLigne);
                // The configured blank lines are fed before the cut, so the last printed text is
                // clear of the cutter.
                FinTicket(ContexteMetier, this);
                CutTicket();
            }
            catch
            {
                // Logs the same printer-unavailable audit entry as the failed-open case before
                // rethrowing. The port is then closed by the finally in _Print.
                ContexteMetier.Logs.NF525.Audit150_ImprimanteIndisponible(string.Format("Erreur impression ticket {0} : {1}", Signature.FormatNF525DocumentNoInterne(MetierDebit.GetLigVteNoLigVte().Value), TypeDePort()), null);
                throw;
            }
        }


        /// <summary>
        /// Left-aligns tmpt and right-aligns tmpv on one font B line when their combined length
        /// fits. With a width of 42, a 10-character label and an 8-character value, the label is
        /// padded to 34 and the value fills columns 35 to 42. If they do not fit, the label gets
        /// its own line and the value is right-aligned on the next.
        /// </summary>
        private void _CoteACote(string tmpt, string tmpv)
        {
            if (tmpv.Length + tmpt.Length <= ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB)
            {
                WriteLn(FormatString.PadRight(tmpt, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - tmpv.Length) + tmpv);
            }
            else
            {
                WriteLn(tmpt);
                WriteLn(FormatString.PadLeft(tmpv, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            }
        }

        /// <summary>
        /// Same layout rule as _CoteACote, but returns the one or two strings instead of writing
        /// them, so the static header builder can add them to a Ligne buffer.
        /// </summary>
        private static List<string> CoteACote(string tmpt, string tmpv)
        {
            List<string> datas = new List<string>();
            if (tmpv.Length + tmpt.Length <= ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB)
            {
                datas.Add(FormatString.PadRight(tmpt, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - tmpv.Length) + tmpv);
            }
            else
            {
                datas.Add(tmpt);
                datas.Add(FormatString.PadLeft(tmpv, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            }
            return datas;
        }

        /// <summary>
        /// Shortens the five labels by one character per call to tronque while the budget i stays
        /// above zero. Within a pass the length comparisons decide the order: the longer of cat1
        /// and cat2 is weighed against cat3, the winner of that against cat4, and the longest found
        /// is cut first. The loop's own step then also shortens libMarqueRFS. Each call subtracts
        /// from i the number of characters it actually removed.
        /// </summary>
        private void TronqueLibelles(int nb, ref string libMarqueRFS, ref string cat1, ref string cat2, ref string cat3, ref string cat4)
        {
            for (int i = nb; i > 0; i = i - tronque(ref libMarqueRFS, i))
            {
                if (cat1.Length > cat2.Length)
                {
                    if (cat1.Length > cat3.Length)
                    {
                        if (cat1.Length > cat4.Length)
                        {
                            i = i - tronque(ref cat1, i);
                            i = i - tronque(ref cat4, i);
                        }
                        else
                        {
                            i = i - tronque(ref cat4, i);
                            i = i - tronque(ref cat1, i);
                        }
                        i = i - tronque(ref cat2, i);
                        i = i - tronque(ref cat3, i);
                    }
                    else
                    {
                        if (cat3.Length > cat4.Length)
                        {
                            i = i - tronque(ref cat3, i);
                            i = i - tronque(ref cat4, i);
                        }
                        else
                        {
                            i = i - tronque(ref cat4, i);
                            i = i - tronque(ref cat3, i);
                        }
                        i = i - tronque(ref cat1, i);
                        i = i - tronque(ref cat2, i);
                    }
                }
                else
                {
                    if (cat2.Length > cat3.Length)
                    {
                        if (cat2.Length > cat4.Length)
                        {
                            i = i - tronque(ref cat2, i);
                            i = i - tronque(ref cat4, i);
                        }
                        else
                        {
                            i = i - tronque(ref cat4, i);
                            i = i - tronque(ref cat2, i);
                        }
                        i = i - tronque(ref cat1, i);
                        i = i - tronque(ref cat3, i);
                    }
                    else
                    {
                        if (cat3.Length > cat4.Length)
                        {
                            i = i - tronque(ref cat3, i);
                            i = i - tronque(ref cat4, i);
                        }
                        else
                        {
                            i = i - tronque(ref cat4, i);
                            i = i - tronque(ref cat3, i);
                        }
                        i = i - tronque(ref cat1, i);
                        i = i - tronque(ref cat2, i);
                    }
                }
            }
        }

        /// <summary>
        /// Removes at most one character, and only while the budget is positive; it returns what
        /// tronqueLib removed, or 0 once the budget is spent.
        /// </summary>
        private int tronque(ref string chaine, int restant)
        {
            if (restant > 0)
            {
                return tronqueLib(ref chaine, 1);
            }
            return 0;
        }
        /// <summary>
        /// A label longer than longueur + 2 loses longueur + 1 characters and gains a trailing ".",
        /// a net loss of longueur: "Chemise" with longueur 1 becomes "Chemi." and returns 1. A
        /// shorter label of two or more characters becomes its first two characters plus "." and
        /// returns its length minus 3: "abc" becomes "ab." and returns 0. Labels of one character
        /// or less are left unchanged.
        /// </summary>
        private int tronqueLib(ref string lib, int longueur)
        {
            if (longueur > 0)
            {
                if ((longueur + 2) < lib.Length)
                {
                    lib = lib.Substring(0, lib.Length - longueur - 1);
                    lib = lib + ".";
                    return longueur;
                }
                else
                {
                    if (lib.Length > 1)
                    {
                        int retour = lib.Length;
                        lib = lib.Substring(0, 2);
                        lib = lib + ".";
                        return (retour - 3);
                    }
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// The centring command is sent before every line, because each '\n'-separated piece is
        /// written as its own line.
        /// </summary>
        private void _printMessageB(string message)
        {
            foreach (string str in message.Split('\n'))
            {
                this.Command(CodePos.Centrer);

                this.WriteLn(str);


            }
        }
        #endregion

        #region Entête / Pied
        /// <summary>
        /// The whole header is built first, including its SQL reads and logo, and only then is the
        /// printer reset. The init, code page and ticket-select commands are sent next, followed by
        /// the raw bytes of each buffered line in order.
        /// </summary>
        public static void DebutTicket(ContexteMetier ContexteMetier, ImpressionDirect.CodePos CodePos, long No_Rev_Entite, long No_Magasin)
        {
            List<Ligne> BufferEntete = CalculBufferEntete(ContexteMetier, CodePos, No_Rev_Entite, No_Magasin);
            CodePos.Command(ImpressionDirect.CodePos.InitPrint);
            CodePos.CommandCodePage();
            CodePos.Command(ImpressionDirect.CodePos.SelectTicket);

            foreach (Ligne l in BufferEntete)
                CodePos.Write(l.Donnee);
        }
        /// <summary>
        /// Same send sequence as the entity overload, but the header comes from the store-code
        /// builder, which uses the static _InfoTicket cache.
        /// </summary>
        public static void DebutTicket(ContexteMetier ContexteMetier, ImpressionDirect.CodePos CodePos, string no_magasin)
        {
            List<Ligne> BufferEntete = CalculBufferEntete(ContexteMetier, CodePos, no_magasin);
            CodePos.Command(ImpressionDirect.CodePos.InitPrint);
            CodePos.CommandCodePage();
            CodePos.Command(ImpressionDirect.CodePos.SelectTicket);

            foreach (Ligne l in BufferEntete)
                CodePos.Write(l.Donnee);
        }
        /// <summary>
        /// Feeds SautFin empty lines; a value of zero or less feeds none.
        /// </summary>
        public static void FinTicket(ContexteMetier ContexteMetier, ImpressionDirect.CodePos CodePos)
        {
            for (int i = 0; i < ParamIDirect.OptionIDirect.InformationEpson.SautFin; i++)
            {
                CodePos.WriteLn("");
            }
        }
        /// <summary>
        /// Reads the store data and the logo only when the cache is marked unread or holds another
        /// store. The store code is embedded as a quoted literal with single quotes doubled. The
        /// Siret falls back to the company's when the store's is null or empty.
        /// </summary>
        private static List<Ligne> CalculBufferEntete(ContexteMetier ContexteMetier, ImpressionDirect.CodePos CodePos, string no_magasin)
        {
            if (_InfoTicket.Lecture == false || _InfoTicket.No_Magasin != no_magasin)
            {
                // Column 0 is selected, but the reader fills the fields from column 1 onward.
                ContexteMetier.SQLReader(string.Format("SELECT m.no_magasin, m.nom, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, m.tel1, m.fax, m.Mail1, m.web1, p.pays, p.province, so.nom, COALESCE(NULLIF(m.siret, ''), so.siret), so.code_naf "
                     + "FROM magasin AS m LEFT JOIN pays AS p ON(p.no_pays = m.no_pays) LEFT JOIN societe as so USING(no_societe) WHERE m.no_magasin = '{0}'", (no_magasin ?? "").Replace("'", "''")), data =>
                     {
                         _InfoTicket.Nom = (data.DataReader.GetString(1));
                         _InfoTicket.Adresss1 = (data.DataReader.GetString(2));
                         _InfoTicket.Adresss2 = (data.DataReader.GetString(3));
                         _InfoTicket.Adresss3 = (data.DataReader.GetString(4));
                         _InfoTicket.Code_Postal = (data.DataReader.GetString(5));
                         _InfoTicket.Ville = (data.DataReader.GetString(6));
                         _InfoTicket.Tel = (data.DataReader.GetString(7));
                         _InfoTicket.Fax = (data.DataReader.GetString(8));
                         _InfoTicket.Mail = (data.DataReader.GetString(9));
                         _InfoTicket.Web = (data.DataReader.GetString(10));
                         _InfoTicket.Pays = (data.DataReader.GetString(11));
                         _InfoTicket.Province = (data.DataReader.GetString(12));
                         _InfoTicket.SocieteNom = (data.DataReader.GetString(13));
                         _InfoTicket.Siret = (data.DataReader.GetString(14));
                         _InfoTicket.NAF = (data.DataReader.GetString(15));
                     });
            }
            List<Ligne> BufferEntete = null;


            // Uses the same refresh test as the query above, so the logo is rebuilt together with
            // the store data.
            if (_InfoTicket.Lecture == false || _InfoTicket.No_Magasin != no_magasin)
            {
                _InfoTicket.LogoEpson = new PrintImage.LogoEpson();
                _InfoTicket.LogoEpson.CalculBuffeur(ContexteMetier, no_magasin, CodePos);
            }
            // With the logo option off, the header starts with the store name and no logo lines.
            if (ParamIDirect.OptionIDirect.EditeLogo)
            {
                BufferEntete = BufferLogo(PrintImage.LogoEpson.LogoTicket);
            }
            else
            {
                BufferEntete = new List<Ligne>();
            }

            Ligne Buffer = null;
            // The name's size is chosen by comparing half its length with PoliceA/2, then
            // PoliceB/2, then PoliceA; past all three it falls back to plain bold font B. The
            // first two cases print it upper-cased in double height and width, centred on half the
            // column count. A 9-character name gives marge 4 and reaches the first case on any
            // ticket where PoliceA is 10 or more.
            int marge = _InfoTicket.Nom.Length / 2;
            // The name line is given the normal height plus the logo line height.
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal + ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneLogo);
            if (marge < ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA / 2)
            {
                Buffer.Add(ImpressionDirect.CodePos.FontAGrasX2Y2);
                Buffer.Add(FormatString.Centre(_InfoTicket.Nom.ToUpper(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA / 2));

            }
            else if (marge < ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB / 2)
            {
                Buffer.Add(ImpressionDirect.CodePos.FontBGrasX2Y2);
                Buffer.Add(FormatString.Centre(_InfoTicket.Nom.ToUpper(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB / 2));
            }
            else if (marge < ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA)
            {
                Buffer.Add(ImpressionDirect.CodePos.FontAGras);
                Buffer.Add(FormatString.Centre(_InfoTicket.Nom, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
            }
            else
            {
                Buffer.Add(ImpressionDirect.CodePos.FontBGras);
                Buffer.Add(FormatString.Centre(_InfoTicket.Nom, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            }
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);

            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
            Buffer.Add(FormatString.Centre(FormatString.Style(_InfoTicket.Adresss1), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);

            if (_InfoTicket.Adresss2 != "")
            {
                Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
                Buffer.Add(FormatString.Centre(FormatString.Style(_InfoTicket.Adresss2), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                BufferEntete.Add(Buffer);
            }
            if (_InfoTicket.Adresss3 != "")
            {
                Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
                Buffer.Add(FormatString.Centre(FormatString.Style(_InfoTicket.Adresss3), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                BufferEntete.Add(Buffer);
            }
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
            // The postal code is upper-cased, the city goes through FormatString.Style, and both
            // share one centred line.
            Buffer.Add(FormatString.Centre(_InfoTicket.Code_Postal.ToUpper() + " " + FormatString.Style(_InfoTicket.Ville), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);


            // The country is followed by ", province" when a province is set; the line is left out
            // when the result is empty.
            string tmpstr = "";
            if (_InfoTicket.Province != "")
            {
                tmpstr = FormatString.Style(_InfoTicket.Pays) + ", " + FormatString.Style(_InfoTicket.Province);
            }
            else
            {
                tmpstr = FormatString.Style(_InfoTicket.Pays);
            }

            if (tmpstr != "")
            {
                Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
                Buffer.Add(FormatString.Centre(tmpstr, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);
                BufferEntete.Add(Buffer);
            }
            // Telephone and fax share one line; Trim removes the leading space of " Fax:" when
            // there is no telephone.
            if (ParamIDirect.OptionIDirect.EditeTTelFaxMag)
            {
                tmpstr = "";
                if (_InfoTicket.Tel != "")
                    tmpstr += LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Tel: " + _InfoTicket.Tel);
                if (_InfoTicket.Fax != "")
                    tmpstr += LoadPack.StringLangFormat(LoadPack.CurrentCulture, " Fax: " + _InfoTicket.Fax);
                tmpstr = tmpstr.Trim();
                if (tmpstr != "")
                {
                    Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                    Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
                    Buffer.Add(FormatString.Centre(tmpstr, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
                    Buffer.Add(ImpressionDirect.CodePos.SautLigne);
                    BufferEntete.Add(Buffer);
                }

            }

            // E-mail and web lines use font A and are lower-cased. The web line depends on the
            // user parameter ParamsEditeWebMag, not on OptionIDirect.
            if (ParamIDirect.OptionIDirect.EditeTMailMag)
            {
                if (_InfoTicket.Mail != "")
                {
                    Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                    Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                    Buffer.Add(FormatString.Centre(_InfoTicket.Mail.ToLower(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                    Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                    BufferEntete.Add(Buffer);
                }
            }
            if (ContexteMetier.UserParams.GetBool("ParamsEditeWebMag"))
            {
                if (_InfoTicket.Web != "")
                {
                    Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                    Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                    Buffer.Add(FormatString.Centre(_InfoTicket.Web.ToLower(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                    Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                    BufferEntete.Add(Buffer);
                }
            }

            // Siret and NAF are always printed, even when both are empty.
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
            Buffer.Add(FormatString.Centre(string.Format("Siret : {0} Code NAF : {1}", _InfoTicket.Siret, _InfoTicket.NAF), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);

            BufferEntete.Add(Buffer);

            return BufferEntete;

        }
        /// <summary>
        /// Builds the header of a revenue entity without the static cache: each call reads into a
        /// fresh InfoTicket and rebuilds the logo from the store number. The web address is taken
        /// from the store, then from the company, then ''.
        /// </summary>
        private static List<Ligne> CalculBufferEntete(ContexteMetier ContexteMetier, ImpressionDirect.CodePos CodePos, long No_Rev_Entite, long no_magasin)
        {
            // A local object, so this path neither reads nor changes the static _InfoTicket.
            InfoTicket vInfoTicket = new InfoTicket();
            ContexteMetier.SQLReader(string.Format("SELECT m.nom, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, m.tel1, m.fax, m.Mail1, m.pays, m.raisonsociale, m.siret, m.code_naf, m.tva_intra, COALESCE(magasin.web1, COALESCE(societe.web1, '')) "
                        + "FROM rev_entite AS m LEFT JOIN societe USING(no_societe) LEFT JOIN magasin USING(no_magasin) WHERE m.no_rev_entite = '{0}'", No_Rev_Entite), data =>
                        {
                            vInfoTicket.Nom = (data.DataReader.GetString(0));
                            vInfoTicket.Adresss1 = (data.DataReader.GetString(1));
                            vInfoTicket.Adresss2 = (data.DataReader.GetString(2));
                            vInfoTicket.Adresss3 = (data.DataReader.GetString(3));
                            vInfoTicket.Code_Postal = (data.DataReader.GetString(4));
                            vInfoTicket.Ville = (data.DataReader.GetString(5));
                            vInfoTicket.Tel = (data.DataReader.GetString(6));
                            vInfoTicket.Fax = (data.DataReader.GetString(7));
                            vInfoTicket.Mail = (data.DataReader.GetString(8));
                            vInfoTicket.Pays = (data.DataReader.GetString(9));
                            vInfoTicket.SocieteNom = (data.DataReader.GetString(10));
                            vInfoTicket.Siret = (data.DataReader.GetString(11));
                            vInfoTicket.NAF = (data.DataReader.GetString(12));
                            vInfoTicket.Intra_TVA = (data.DataReader.GetString(13));
                            vInfoTicket.Web = (data.DataReader.GetString(14));
                        });
            List<Ligne> BufferEntete = null;

            {
                vInfoTicket.LogoEpson = new PrintImage.LogoEpson();
                vInfoTicket.LogoEpson.CalculBuffeur(ContexteMetier, no_magasin.ToString(), CodePos);
            }
            if (ParamIDirect.OptionIDirect.EditeLogo)
            {
                BufferEntete = BufferLogo(PrintImage.LogoEpson.LogoTicket);
            }
            else
            {
                BufferEntete = new List<Ligne>();
            }

            Ligne Buffer = null;
            // Uses the same four-step size choice as the store-code header, but adds two line
            // feeds after the name instead of one.
            int marge = vInfoTicket.Nom.Length / 2;
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal + ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneLogo);
            if (marge < ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA / 2)
            {
                Buffer.Add(ImpressionDirect.CodePos.FontAGrasX2Y2);
                Buffer.Add(FormatString.Centre(vInfoTicket.Nom.ToUpper(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA / 2));

            }
            else if (marge < ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB / 2)
            {
                Buffer.Add(ImpressionDirect.CodePos.FontBGrasX2Y2);
                Buffer.Add(FormatString.Centre(vInfoTicket.Nom.ToUpper(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB / 2));
            }
            else if (marge < ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA)
            {
                Buffer.Add(ImpressionDirect.CodePos.FontAGras);
                Buffer.Add(FormatString.Centre(vInfoTicket.Nom, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
            }
            else
            {
                Buffer.Add(ImpressionDirect.CodePos.FontBGras);
                Buffer.Add(FormatString.Centre(vInfoTicket.Nom, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB));
            }
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);

            // Address, city and country lines use font A here, where the store-code header uses
            // font B, and the country is printed without a province.
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer.Add(ImpressionDirect.CodePos.FontANormal);
            Buffer.Add(FormatString.Centre(FormatString.Style(vInfoTicket.Adresss1), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);

            if (vInfoTicket.Adresss2 != "")
            {
                Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                Buffer.Add(FormatString.Centre(FormatString.Style(vInfoTicket.Adresss2), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                BufferEntete.Add(Buffer);
            }
            if (vInfoTicket.Adresss3 != "")
            {
                Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                Buffer.Add(FormatString.Centre(FormatString.Style(vInfoTicket.Adresss3), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                BufferEntete.Add(Buffer);
            }
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer.Add(ImpressionDirect.CodePos.FontANormal);
            Buffer.Add(FormatString.Centre(vInfoTicket.Code_Postal.ToUpper() + " " + FormatString.Style(vInfoTicket.Ville), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);


            string tmpstr = FormatString.Style(vInfoTicket.Pays);
            if (tmpstr != "")
            {
                Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                Buffer.Add(FormatString.Centre(tmpstr, ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                BufferEntete.Add(Buffer);
            }
            if (ParamIDirect.OptionIDirect.EditeTMailMag)
            {
                if (vInfoTicket.Mail != "")
                {
                    Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                    Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                    Buffer.Add(FormatString.Centre(vInfoTicket.Mail.ToLower(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                    Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                    BufferEntete.Add(Buffer);
                }
            }
            if (ContexteMetier.UserParams.GetBool("ParamsEditeWebMag"))
            {
                if (vInfoTicket.Web != "")
                {
                    Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                    Buffer.Add(ImpressionDirect.CodePos.FontANormal);
                    Buffer.Add(FormatString.Centre(vInfoTicket.Web.ToLower(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA));
                    Buffer.Add(ImpressionDirect.CodePos.SautLigne);

                    BufferEntete.Add(Buffer);
                }
            }
            // Telephone and fax go through CoteACote, so they share one line when both fit and
            // split onto two strings otherwise.
            if (ParamIDirect.OptionIDirect.EditeTTelFaxMag)
            {
                string sTel = "";
                string sFax = "";
                if (vInfoTicket.Tel != "")
                    sTel = LoadPack.StringLangFormat(LoadPack.CurrentCulture, "Tel: " + vInfoTicket.Tel);
                if (vInfoTicket.Fax != "")
                    sFax = LoadPack.StringLangFormat(LoadPack.CurrentCulture, " Fax: " + vInfoTicket.Fax);
                if (sTel != "" || sFax != "")
                {
                    Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
                    Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
                    // Add(List<string>) writes the strings back to back with no line-feed byte
                    // between them, and this Ligne adds no SautLigne of its own.
                    Buffer.Add(CoteACote(sTel, sFax));
                    BufferEntete.Add(Buffer);
                }
            }
            // One buffer holds two side-by-side pairs, company name with Siret and NAF with
            // intra-community VAT, and ends with a single line feed.
            Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer.Add(ImpressionDirect.CodePos.FontBNormal);
            Buffer.Add(CoteACote(
               (vInfoTicket.SocieteNom), string.Format("Siret : {0}", vInfoTicket.Siret)));
            Buffer.Add(CoteACote(
                string.Format("Code NAF : {0}", vInfoTicket.NAF),
                string.Format("TVA Intra : {0}", vInfoTicket.Intra_TVA)));
            Buffer.Add(ImpressionDirect.CodePos.SautLigne);
            BufferEntete.Add(Buffer);


            return BufferEntete;

        }
        /// <summary>
        /// Turns each row of the logo matrix into one printer line. Each line sets the line spacing
        /// to the logo height, sends the raster command with the row width as low byte then high
        /// byte, adds the row's bytes, feeds a line and restores the default spacing. A null logo
        /// gives an empty list, with no trailing line either.
        /// </summary>
        private static List<Ligne> BufferLogo(byte[,] LogoTicket)
        {
            List<Ligne> BufferLogo = new List<Ligne>();
            if (LogoTicket == null) return BufferLogo;
            // The second dimension is the number of bytes per row, and the same width is sent for
            // every row.
            int taille = LogoTicket.GetLength(1);
            for (int i = 0; i < LogoTicket.GetLength(0); i++)
            {
                Ligne Buffer = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneLogo);
                Buffer.Add(ImpressionDirect.CodePos.EspaceLigne);
                Buffer.Add((byte)ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneLogo);
                Buffer.Add(ImpressionDirect.CodePos.PrintLigneLogoNormal);
                // The width is split little-endian: 300 bytes (0x012C) is sent as 0x2C then 0x01.
                Buffer.Add((byte)(taille & 0x00FF));
                Buffer.Add((byte)((taille >> 8) & 0x00FF));
                for (int j = 0; j < taille; j++)
                {
                    Buffer.Add(LogoTicket[i, j]);
                }
                Buffer.Add(ImpressionDirect.CodePos.SautLigne);
                Buffer.Add(ImpressionDirect.CodePos.EspaceDefautLigne);
                BufferLogo.Add(Buffer);
            }
            // A blank line separates the logo from the store name that follows.
            Ligne Buffer1 = new Ligne(ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal);
            Buffer1.Add(ImpressionDirect.CodePos.SautLigne);
            BufferLogo.Add(Buffer1);
            return BufferLogo;
        }

        /// <summary>
        /// Collects the bytes of one printed line together with the height passed at construction.
        /// DebutTicket sends only Donnee, in the order the bytes were added.
        /// </summary>
        private class Ligne
        {
            public int Taille = 0;
            public List<byte> Donnee = new List<byte>();

            public Ligne()
            { }

            public Ligne(int taille)
            {
                this.Taille = taille;
            }
            /// <summary>
            /// A line built from text alone takes the normal line height.
            /// </summary>
            public Ligne(string donnee)
            {
                this.Taille = ParamIDirect.OptionIDirect.InformationEpson.HauteurLigneNormal;
                this.Add(donnee);
            }

            public Ligne(int taille, string donnee)
            {
                this.Taille = taille;
                this.Add(donnee);
            }


            public void Add(byte Byte)
            {
                this.Donnee.Add(Byte);
            }
            public void Add(byte[] Byte)
            {
                foreach (byte b in Byte)
                    this.Donnee.Add(b);
            }
            /// <summary>
            /// Strings in the array go through the character-conversion path; every other item must
            /// convert to a byte. A failed conversion is wrapped in an exception that names the
            /// item.
            /// </summary>
            public void Add(object[] Byte)
            {
                foreach (object o in Byte)
                {
                    if (o is string)
                        Add(o as string);
                    else
                    {
                        try { Donnee.Add(System.Convert.ToByte(o)); }
                        catch (Exception e) { throw new Exception("caractére invalide " + o.ToString(), e); }
                    }
                }
            }
            /// <summary>
            /// Each character is first mapped by CodePos.ConvertChar, which may return several
            /// characters, and each result must fit in a byte. Convert.ToByte throws for a
            /// character above 255, and that error is rewrapped with the character in the message.
            /// </summary>
            public void Add(string donnees)
            {
                foreach (char c in donnees.ToCharArray())
                {
                    foreach (char c2 in CodePos.ConvertChar(c).ToCharArray())
                    {
                        try { Donnee.Add(System.Convert.ToByte(c2)); }
                        catch (Exception e) { throw new Exception("caractére invalide " + c2.ToString(), e); }
                    }
                }
            }
            /// <summary>
            /// Converts each string the same way as Add(string) and concatenates them without any
            /// separator.
            /// </summary>
            public void Add(List<string> donnees)
            {
                foreach (string donnee in donnees)
                {
                    foreach (char c in donnee.ToCharArray())
                    {
                        foreach (char c2 in CodePos.ConvertChar(c).ToCharArray())
                        {
                            try { Donnee.Add(System.Convert.ToByte(c2)); }
                            catch (Exception e) { throw new Exception("caractére invalide " + c2.ToString(), e); }
                        }
                    }
                }
            }
        }
        #endregion

        #region Fonction Diverse

        /// <summary>
        /// Writes one payment line sized to the font B width. Local amounts are padded using
        /// _Symbole and formatted with _NumberFormatInfo, so _Print_Open must already have set
        /// both. A null, empty or "%nil%" symbol is shown as "?".
        /// </summary>
        public void WriteModReg(string libelle, DateTime? DataARemettre, decimal? Devise, string Symbole, decimal Montant, decimal? taux, string libelledevise)
        {
            if (Symbole == null || Symbole == "" || Symbole == "%nil%")
                Symbole = "?";
            Symbole = Symbole.Trim();
            // A missing or zero foreign amount means a local payment. With a date, the order is
            // label, date, amount: with a width of 42 and a 1-character symbol, the widths are 19
            // + 1 + 10 + 1 + 11 = 42. Without a date the label gets 30 columns, and 30 + 1 + 11 =
            // 42.
            if (Devise == 0 || Devise == null)
            {
                if (DataARemettre != null && DataARemettre != DateTime.MinValue)
                    WriteLn(string.Format("{0} {2} {1}",
                        FormatString.PadRight(libelle.ToString(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - 10 - 12 - _Symbole.Length),
                        FormatString.PadLeft(string.Format(_NumberFormatInfo, "{0:c}", Montant), 10 + _Symbole.Length),
                        FormatString.PadLeft(string.Format("{0:d}", DataARemettre), 10)));
                else
                {
                    WriteLn(string.Format("{0} {1}",
                        FormatString.PadRight(libelle.ToString(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - 10 - 1 - _Symbole.Length),
                        FormatString.PadLeft(string.Format(_NumberFormatInfo, "{0:c}", Montant), 10 + _Symbole.Length)));
                }
            }
            else
            {
                // A clone carries the payment's currency symbol, so the shared _NumberFormatInfo
                // keeps the local symbol for the amount in the same line.
                NumberFormatInfo NumberFormatInfo = (NumberFormatInfo)(_NumberFormatInfo.Clone());
                NumberFormatInfo.CurrencySymbol = Symbole.Trim();
                string tlib = libelle;
                // The currency name is appended in brackets unless the label already contains it,
                // compared case-insensitively.
                if (libelle.ToLower().IndexOf(libelledevise.ToLower()) < 0)
                    tlib = libelle + " (" + libelledevise + ")";
                // Foreign payments print the label, then the date if any, the rate, the foreign
                // amount and the local amount. The label's width is reduced by the widths of the
                // other fields and the separating spaces, so the line adds up to exactly the font
                // B width with or without a date.
                if (DataARemettre != null && DataARemettre != DateTime.MinValue)
                    WriteLn(string.Format("{0} {3} {4} {2} {1}",
                        FormatString.PadRight(tlib.ToString(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - 30 - 14 - Symbole.Length - _Symbole.Length),
                        FormatString.PadLeft(string.Format(_NumberFormatInfo, "{0:c}", Montant), 10 + _Symbole.Length),
                        FormatString.PadLeft(string.Format(NumberFormatInfo, "{0:c}", Devise), 10 + Symbole.Length),
                        FormatString.PadLeft(string.Format("{0:d}", DataARemettre), 10),
                        FormatString.PadLeft(string.Format(NumberFormatInfo, "{0}", taux), 10)));
                else
                    WriteLn(string.Format("{0} {3} {2} {1}",
                        FormatString.PadRight(tlib.ToString(), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - 30 - 3 - Symbole.Length - _Symbole.Length),
                        FormatString.PadLeft(string.Format(_NumberFormatInfo, "{0:c}", Montant), 10 + _Symbole.Length),
                        FormatString.PadLeft(string.Format(NumberFormatInfo, "{0:c}", Devise), 10 + Symbole.Length),
                        FormatString.PadLeft(string.Format(NumberFormatInfo, "{0}", taux), 10)));
            }
        }
        #endregion

    }

}
