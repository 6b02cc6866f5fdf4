/*
 * Fills the about dialog's labels in the constructor from LoadPack values and the list of
 * contributors, then checks for updates in the background once the form is shown. The splash image
 * is painted as the background, with white as the fallback, and a black outline is drawn on top.
 * When the update check completes, it sets the status label and attaches the update button to one
 * of two handlers. _VersionToInstall and _ParamMaj are filled in at that point, and both handlers
 * read them, so the button only does anything after the check has finished. Ctrl+D reveals the
 * hidden contributor label.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZalvarenControl;
using AvForm;
using System.Runtime;
using RepGestionBase;
using RepMetier;
using LoadResources;
using LienSGBDM;
using RepCommon;
using IOLicence;
using RepClient;

namespace Polaris
{
    public partial class AboutWindow : VForm
    {
        /// <summary>
        /// Stays null if loading failed; OnPaintBackground then clears to white instead.
        /// </summary>
        private Image _SplashImg;

        // Variable d'état
        private string _VersionToInstall = "";
        /// <summary>
        /// Set when the update check completes, even when no update exists, and passed to
        /// UpdateWindow.
        /// </summary>
        private ParamMajPolaris _ParamMaj;

        public AboutWindow()
        {
            InitializeComponent();
            try
            {
                // Any failure here is swallowed, leaving _SplashImg null.
                _SplashImg = LoadResources.LoadPack.GetImage("splash");
            }
            catch { }

            labelEditor.Text = LoadResources.LoadPack.StringFormat("{0} est développé, édité par la société {1} et distribué par DISTRIBUTEUR EXEMPLE. Tous droits réservés, {2}.",
                LoadResources.LoadPack.ProductName,
                LoadResources.LoadPack.PublisherName,
                DateTime.Now.Year);

            // "RC" is added only for beta builds, and Categorie and Certificat are joined with no
            // separator.
            labelVersion.Text = LoadResources.LoadPack.StringFormat("Version {0} {1} Certificat {2}{3}",
                LoadResources.LoadPack.ProductVersionToString(),
                LoadResources.LoadPack.Beta ? "RC" : "",
                LoadResources.LoadPack.Categorie,
                LoadResources.LoadPack.Certificat);


            StringBuilder sb = new StringBuilder();

            // Counts the names written under the current heading; while it is zero the next name
            // needs no leading comma.
            int IndexFonction = 0;
            foreach (string Text in SplashWindow.GetIntervenants())
            {
                // An entry ending in ':' is a heading, so each entry must be non-empty. For
                // example, "Dev:", "A", "B", "Test:", "C" gives "\nDev:\n            A,
                // B\n\nTest:\n            C."; the blank line before "Test:" comes from
                // IndexFonction being 2.
                if (Text[Text.Length - 1] == ':')
                {
                    sb.Append("\n");
                    if (IndexFonction != 0)
                    {
                        sb.Append("\n");
                    }
                    IndexFonction = 0;
                    sb.Append(Text);
                    sb.Append("\n            ");
                }
                else
                {
                    if (IndexFonction != 0)
                    {
                        sb.Append(", ");
                    }
                    IndexFonction++;
                    sb.Append(Text);
                }
            }
            sb.Append(".");

            // Stays hidden until Ctrl+D is pressed (see ProcessCmdKey).
            this.labelDevs.Visible = false;
            this.labelDevs.Text = sb.ToString();
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (_SplashImg != null)
            {
                // Drawn at the origin without scaling.
                e.Graphics.DrawImage(_SplashImg, new Point(0, 0));
            }
            else
            {
                e.Graphics.Clear(Color.White);
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws a one-pixel black outline whose size is Width and Height minus one.
            e.Graphics.DrawRectangle(Pens.Black, new Rectangle(0, 0, Width - 1, Height - 1));
        }
        private void vButtonTemplate1_Click(object sender, EventArgs e)
        {
            Close();
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+D only shows the contributor label; the key is still passed on to the base
            // handling.
            if (keyData == (Keys.Control | Keys.D))
            {
                labelDevs.Visible = true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // Fonction
        private void vButtonUpdate_ClickNews(object sender, EventArgs e)
        {
            // Opens the changelog covering the range from the running version to
            // _VersionToInstall. It is attached only when the next major version is beyond the
            // licence release.
            System.Diagnostics.Process.Start("https://updates.example/licence-validation/changelog.php" + "?from=" + LoadResources.LoadPack.ProductVersion.ToString() + "&to=" + _VersionToInstall);
        }
        private void vButtonUpdate_ClickToUpdate(object sender, EventArgs e)
        {
            // The update window is owned by the main window, not by this dialog.
            Polaris.Utilitaires.UpdateWindow Form = new Polaris.Utilitaires.UpdateWindow(_VersionToInstall, _ParamMaj);
            Form.ShowOwned(WindowsManager.Manager.MainWindow);
            // When the parent becomes active again after the update window, this dialog is killed.
            Form.ApresParentReactive += delegate (object s, EventArgs f) { this.Kill(); };
        }

        private void AboutWindow_Shown(object sender, EventArgs e)
        {
            vLabelMAJ.Text = LoadResources.LoadPack.Translate("Vérification des mises à jour...");
            // TraitmentProc performs the query and stores its result in the captured
            // infomiseajour, which TraitmentComplete then reads.
            DesignProgress.Traitment par = new DesignProgress.Traitment();
            GestionMiseAJour.InfoMiseAJour infomiseajour = new GestionMiseAJour.InfoMiseAJour();
            GestionMiseAJour gestionmiseajour = new GestionMiseAJour();
            par.TraitmentProc += delegate (DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
            {
                infomiseajour = gestionmiseajour.IsMiseAjour(new LienSGBDM.ContexteFrontEnd(Source));
            };

            par.TraitmentComplete += delegate (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                // A failure only changes the status text, and ExceptionHandled is set to true so
                // the error is reported as handled.
                if (Error != null)
                {
                    vLabelMAJ.Text = LoadResources.LoadPack.Translate("Impossible d'obtenir les informations de mise à jour !");
                    ExceptionHandled = true;
                    return;
                }
                _ParamMaj = infomiseajour.ParamMajPolaris;
                if (!infomiseajour.IsMajExiste)
                {
                    vLabelMAJ.Text = LoadResources.LoadPack.Translate("Polaris est à jour");
                    return;
                }

                // A user without the UpdatePatch right is told to contact the administrator, and
                // the button stays hidden.
                if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.UpdatePatch))
                {
                    vLabelMAJ.Text = LoadResources.LoadPack.Translate("Une mise à jour est disponible, contactez l'administrateur pour l'installer");
                    return;
                }

                // A null NextVersion falls through to the error message at the end.
                if (infomiseajour.NextVersion != null)
                {
                    _VersionToInstall = infomiseajour.VersionToInstall;
                    // A next major version above the licence release cannot be installed under
                    // this licence, so the button only shows the changelog.
                    if (infomiseajour.NextVersion.Major > LienSGBDM.SGBDM.Replicateur.CurrentLicence.ReleaseInt)
                    {
                        vLabelMAJ.Text = LoadResources.LoadPack.Translate("Une mise à jour est disponible, contactez votre revendeur pour l'installer");
                        vButtonUpdate.Click += vButtonUpdate_ClickNews;
                        vButtonUpdate.Visible = true;
                        vButtonUpdate.Text = LoadResources.LoadPack.Translate("Nouveautés");
                    }
                    else
                    {
                        string VersionInstallable = LoadResources.LoadPack.StringFormat("Une mise à jour est disponible ({0})", LoadResources.LoadPack.VersionToString(infomiseajour.NextVersion));
                        if (infomiseajour.WantedVer != null)
                        {
                            // A missing date is written back as MaxValue; this changes the
                            // _ParamMaj object that is later passed to UpdateWindow.
                            if (!_ParamMaj.DateWanted.HasValue)
                            {
                                _ParamMaj.DateWanted = DateTime.MaxValue;
                            }
                            // MinValue means an update to a newer wanted version is in progress.
                            // MaxValue means the update was ignored when VersionToInstall matches
                            // VersionWanted. Any other date with a newer wanted version means an
                            // update is scheduled. All other cases show the available version.
                            if (_ParamMaj.DateWanted == DateTime.MinValue && infomiseajour.WantedVer > LoadResources.LoadPack.ProductVersion)
                            {
                                vLabelMAJ.Text = LoadResources.LoadPack.StringFormat("La mise à jour à la version {0} est en cours...", LoadResources.LoadPack.VersionToString(infomiseajour.WantedVer));
                            }
                            else if (_ParamMaj.DateWanted == DateTime.MaxValue)
                            {
                                if (infomiseajour.VersionToInstall == _ParamMaj.VersionWanted)
                                {
                                    vLabelMAJ.Text = LoadResources.LoadPack.Translate("Une mise à jour est disponible, mais elle a été ignorée");
                                }
                                else
                                {
                                    vLabelMAJ.Text = VersionInstallable;
                                }
                            }
                            else if (_ParamMaj.DateWanted != DateTime.MaxValue && infomiseajour.WantedVer > LoadResources.LoadPack.ProductVersion)
                            {
                                // The stored date is treated as UTC whatever its Kind, then shown
                                // in local time.
                                DateTime dt = DateTime.SpecifyKind(_ParamMaj.DateWanted.Value, DateTimeKind.Utc);
                                vLabelMAJ.Text = LoadResources.LoadPack.StringFormat("Une mise à jour à été planifiée le {0}", dt.ToLocalTime().ToString("dd/MM/yyyy à HH:mm"));
                            }
                            else
                            {
                                vLabelMAJ.Text = VersionInstallable;
                            }
                        }
                        else
                        {
                            vLabelMAJ.Text = VersionInstallable;
                        }

                        // Every installable branch shows the button with the designer text and
                        // attaches the handler that opens the update window.
                        vButtonUpdate.Visible = true;

                        vButtonUpdate.Click += vButtonUpdate_ClickToUpdate;
                    }
                }
                else
                {
                    vLabelMAJ.Text = LoadResources.LoadPack.Translate("Erreur lors de l'obtention des informations de mise à jour !");
                }
            };

            // Starts the background check with this form passed as the argument.
            par.BeginExecute(this);
        }

        private void labelVersion_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the certificate document with the default handler.
            System.Diagnostics.Process.Start("https://files.example/polaris/CERTIF_5250054-6.pdf");
        }

        private void vLinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the default mail client addressed to the support address.
            System.Diagnostics.Process.Start("mailto:support@support.example");
        }
    }
}
