namespace Ventes.HtmlFormat
{
    /// <summary>
    /// Gestion HTML dans VxServ des clients
    /// </summary>
    internal class HTMLClient
    {
        private bool _Actif = true;

        /// <summary>
        /// Actif defaults to true when the caller passes nothing.
        /// </summary>
        public HTMLClient(bool Actif = true)
        {
            _Actif = Actif;
        }

        public void AddCSS(System.Collections.Generic.List<string> CSS)
        {
            // The memo colour follows the user's theme alert colour, converted to an HTML colour.
            CSS.Add(string.Format("#Memo {{color: {0};}}",
                TemplateObjet.API.HTML.CouleurToHtml(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurAlert1Html)));
        }

        /// <summary>
        /// Generation builds the client table in a fresh writer on each call and returns its body
        /// lines.
        /// </summary>
        public System.Collections.Generic.List<string> Generation(torbeZo.MetierCarteClient metiercarteclient)
        {
            TemplateObjet.API.MiniHtmlWriter html = new TemplateObjet.API.MiniHtmlWriter();
            html.Table();

            // The identifier is uppercased and joined to the formatted name with a space. Trim
            // removes the space left over when the name part is empty.
            string identifiant = metiercarteclient.GetMembreIdent().ToUpper() + " " + RepCommon.ProcedureFormatage.PMembre(Parametre.CurrentUser.Params, null, metiercarteclient.GetMembreNom(), metiercarteclient.GetMembrePrenom());
            LigneTableClient(html, "", Infoclient.identifiant, System.Net.WebUtility.HtmlEncode(identifiant.Trim()));

            // rgpd
            if (metiercarteclient.GetMembreRaisonSocial() != "" && metiercarteclient.GetMembreRaisonSocial() != null)
            {
                LigneTableClient(html, "AutorisationRGPDRaisonSociale", Infoclient.RaisonSocial, System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreRaisonSocial()));
            }

            // This row is closed by the TrFin at the end of Generation, after all the other rows.
            html.Tr();
            // cumul adr
            if (Parametre.CurrentUser.Params.GetBool("AutorisationRGPDAdresse") || Parametre.CurrentUser.Params.GetBool("AutorisationRGPDCPVille") || Parametre.CurrentUser.Params.GetBool("AutorisationRGPDPays"))
            {
                // The address row is built inline rather than through LigneTableClient, so it is
                // never skipped because of an empty value.
                html.Th(string.Format("th_{0}", Infoclient.adresse));
                html.AddBody(TemplateObjet.EnumDescription.ReturnDescription(Infoclient.adresse));
                html.ThFin();
                html.Td(Infoclient.adresse.ToString());
                if (Parametre.CurrentUser.Params.GetBool("AutorisationRGPDAdresse"))
                {
                    html.AddBodyLn(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreAdresse1()));
                    html.AddBodyLn(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreAdresse2()));
                    html.AddBodyLn(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreAdresse3()));
                }
                if (Parametre.CurrentUser.Params.GetBool("AutorisationRGPDCPVille"))
                {
                    html.AddBodyLn(string.Format("{0} {1}", System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreCodePostal()), TemplateObjet.API.FormatString.Style(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreVille()))));
                }
                if (Parametre.CurrentUser.Params.GetBool("AutorisationRGPDPays"))
                {
                    html.AddBodyLn(string.Format("{0} {1}", TemplateObjet.API.FormatString.Style(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembrePays())), TemplateObjet.API.FormatString.Style(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreProvince()))));
                }
                html.TdFin();
            }

            // Styler les données
            LigneTableClient(html, "AutorisationRGPDEmail", Infoclient.mail, TemplateObjet.API.FormatString.Style(System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreMail1())));
            // Phone numbers are only encoded, while mail, city and country are also passed through
            // Style.
            LigneTableClient(html, "AutorisationRGPDTelPortable", Infoclient.telp, System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreTel1()));
            LigneTableClient(html, "AutorisationRGPDTelfixe", Infoclient.telb, System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreTel2()));
            LigneTableClient(html, "AutorisationRGPDTelautre", Infoclient.teld, System.Net.WebUtility.HtmlEncode(metiercarteclient.GetAdresseTel1()));
            LigneTableClient(html, "AutorisationRGPDfax", Infoclient.fax, System.Net.WebUtility.HtmlEncode(metiercarteclient.GetAdresseFax()));

            foreach (torbeZo.MetierCarteClient.CacheMembre cachemembre in metiercarteclient.GetCacheMembre())
            {
                // External references use no privacy setting. The prefix is uppercased, encoded
                // and appended to the header, as in "Référence extérieure : PREFIX".
                LigneTableClient(html, "", Infoclient.cleExterne, System.Net.WebUtility.HtmlEncode(cachemembre.Cle), titre: cachemembre.Prefix);
            }

            int jj = metiercarteclient.GetMembreJJ1();
            int mm = metiercarteclient.GetMembreMM1();
            int aa = metiercarteclient.GetMembreAA1();
            // The date is shown unless all three parts are zero. A partial date such as day 0,
            // month 5, year 0 still appears as "0/5/0".
            if (jj != 0 || mm != 0 || aa != 0)
            {
                LigneTableClient(html, "AutorisationRGPDAnniversaire", Infoclient.date0, LoadResources.LoadPack.StringFormat("{0}/{1}/{2}", jj, mm, aa));
            }
            int age = TemplateObjet.API.FormatDate.CalculAge(jj, mm, aa);
            // The age row uses the birthday permission. It is only written when CalculAge returns
            // a nonzero value.
            LigneTableClient(html, "AutorisationRGPDAnniversaire", Infoclient.age, age);

            int JJ2 = metiercarteclient.GetMembreJJ2();
            int MM2 = metiercarteclient.GetMembreMM2();
            int AA2 = metiercarteclient.GetMembreAA2();
            if (JJ2 != 0 || MM2 != 0 || AA2 != 0)
            {
                LigneTableClient(html, "AutorisationRGPDEvènement1", Infoclient.date1, LoadResources.LoadPack.StringFormat("{0}/{1}/{2}", JJ2, MM2, AA2));
            }

            int JJ3 = metiercarteclient.GetMembreJJ3();
            int MM3 = metiercarteclient.GetMembreMM3();
            int AA3 = metiercarteclient.GetMembreAA3();
            if (JJ3 != 0 || MM3 != 0 || AA3 != 0)
            {
                LigneTableClient(html, "AutorisationRGPDEvènement2", Infoclient.date2, LoadResources.LoadPack.StringFormat("{0}/{1}/{2}", JJ3, MM3, AA3));
            }

            // The sex is shown through its enum description text, so an empty description omits
            // the row.
            LigneTableClient(html, "AutorisationRGPDSex", Infoclient.sexe, TemplateObjet.EnumDescription.ReturnDescription(metiercarteclient.GetMembreSexe()));
            // The criteria are shown as their numeric values, and a value of 0 is omitted.
            LigneTableClient(html, "AutorisationRGPDCritere1", Infoclient.crit1, (int)metiercarteclient.GetMembreCrit1());
            LigneTableClient(html, "AutorisationRGPDCritere2", Infoclient.crit2, (int)metiercarteclient.GetMembreCrit2());
            LigneTableClient(html, "AutorisationRGPDCritere3", Infoclient.crit3, (int)metiercarteclient.GetMembreCrit3());
            // "D" gives the long date pattern of the current culture.
            LigneTableClient(html, "", Infoclient.datecreate, string.Format("{0:D}", metiercarteclient.GetMembreDateCreation()));
            // The memo is encoded before newlines become <br>. Reversing the order would escape
            // the inserted tags into visible text.
            LigneTableClient(html, "AutorisationRGPDMemo", Infoclient.memo, System.Net.WebUtility.HtmlEncode(metiercarteclient.GetMembreMemo()).Replace("\n", "<br>"));

            html.TrFin();
            html.TableFin();
            return html.GenerationBody();
        }

        private void LigneTableClient(TemplateObjet.API.MiniHtmlWriter html, string Option, Infoclient Titre, string donnee, string titre = null)
        {
            // An empty string means "no value", so no row is written at all.
            if (donnee != "")
            {
                // An empty Option means the row does not depend on a privacy setting. Otherwise
                // the named user parameter must be true for the row to appear.
                if (Option != "" && !Parametre.CurrentUser.Params.GetBool(Option))
                {
                }
                else
                {
                    html.Tr();
                    html.Th(string.Format("th_{0}", Titre));
                    // The two event rows take their header from the user's own event names rather
                    // than from the enum description.
                    if (Titre == Infoclient.date1)
                    {
                        html.AddBody(string.Format("{0}{1}", TemplateObjet.API.FormatString.Style(Parametre.CurrentUser.Params.LocalComportement.EvtClient1), titre != null ? $" : {System.Net.WebUtility.HtmlEncode(titre.ToUpper())}" : ""));
                    }
                    else if (Titre == Infoclient.date2)
                    {
                        html.AddBody(string.Format("{0}{1}", TemplateObjet.API.FormatString.Style(Parametre.CurrentUser.Params.LocalComportement.EvtClient2), titre != null ? $" : {System.Net.WebUtility.HtmlEncode(titre.ToUpper())}" : ""));
                    }
                    else
                    {
                        html.AddBody(string.Format("{0}{1}", TemplateObjet.EnumDescription.ReturnDescription(Titre), titre != null ? $" : {System.Net.WebUtility.HtmlEncode(titre.ToUpper())}" : ""));
                    }
                    html.ThFin();
                    html.Td(Titre.ToString());
                    html.AddBody(donnee);
                    html.TdFin();
                    html.TrFin();
                }
            }
        }

        private void LigneTableClient(TemplateObjet.API.MiniHtmlWriter html, string Option, Infoclient Titre, int donnee)
        {
            // Zero means "no value". An age of 0 or a criterion of 0 produces no row.
            if (donnee != 0)
            {
                if (Option != "" && !Parametre.CurrentUser.Params.GetBool(Option))
                {
                }
                else
                {
                    html.Tr();
                    html.Th(string.Format("th_{0}", Titre));
                    html.AddBody(TemplateObjet.EnumDescription.ReturnDescription(Titre));
                    html.ThFin();
                    html.Td(Titre.ToString());
                    html.AddBody(donnee.ToString());
                    html.TdFin();
                    html.TrFin();
                }
            }
        }

        /// <summary>
        /// Each member's Description text is the row header, and its name is used in the "th_"
        /// header id and passed to Td. Renaming a member therefore changes the generated HTML.
        /// </summary>
        private enum Infoclient
        {
            [System.ComponentModel.Description("Identifiant")]
            identifiant,

            [System.ComponentModel.Description("Adresse")]
            adresse,

            [System.ComponentModel.Description("Téléphone domicile")]
            teld,

            [System.ComponentModel.Description("Téléphone portable")]
            telp,

            [System.ComponentModel.Description("Téléphone bureau")]
            telb,

            [System.ComponentModel.Description("Télécopie")]
            fax,

            [System.ComponentModel.Description("Adresse électronique")]
            mail,

            [System.ComponentModel.Description("Né(e)")]
            date0,

            [System.ComponentModel.Description("Événement 1")]
            date1,

            [System.ComponentModel.Description("Événement 2")]
            date2,

            [System.ComponentModel.Description("Sexe")]
            sexe,

            [System.ComponentModel.Description("Critère 1")]
            crit1,

            [System.ComponentModel.Description("Critère 2")]
            crit2,

            [System.ComponentModel.Description("Critère 3")]
            crit3,

            [System.ComponentModel.Description("Date de création de la famille du membre")]
            datecreate,

            [System.ComponentModel.Description("Mémo")]
            memo,

            [System.ComponentModel.Description("Age")]
            age,

            [System.ComponentModel.Description("Raison Sociale")]
            RaisonSocial,

            [System.ComponentModel.Description("Référence extérieure")]
            cleExterne,
        }
    }
}
