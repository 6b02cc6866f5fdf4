using System;
using System.Drawing;
using System.Windows.Forms;
using NetworkLayer.Utilitaires;
using RepGestionBase.Utilitaire.TacheCron;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// Where a scheduled task delivers its files (CronTache.SendFiles): a folder, an FTP (or web)
    /// address, or an e-mail (address, subject, optional mail server "smtp://host:port"). A
    /// settings control may offer only some of the ways (ConsiderOnly).
    /// </summary>
    public partial class SendWorkControl : UserControl
    {
        readonly RadioButton _File = new RadioButton { Text = "Dossier", AutoSize = true };
        readonly RadioButton _Ftp = new RadioButton { Text = "FTP / adresse web", AutoSize = true };
        readonly RadioButton _EMail = new RadioButton { Text = "E-mail", AutoSize = true };
        readonly TextBox _Dossier = new TextBox { Width = 300 };
        readonly TextBox _Adresse = new TextBox { Width = 300 };
        readonly TextBox _Courriel = new TextBox { Width = 300 };
        readonly TextBox _Sujet = new TextBox { Width = 300 };
        readonly TextBox _Serveur = new TextBox { Width = 300 };
        readonly TextBox _Fichier = new TextBox { Width = 300 };

        public SendWorkControl()
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            // The fields take the width left by the labels (the control's width), not more.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Action<string, Control> ligne = (texte, c) =>
            {
                table.Controls.Add(new Label { Text = LoadResources.LoadPack.Translate(texte), AutoSize = true, Padding = new Padding(0, 4, 0, 0) });
                c.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                table.Controls.Add(c);
            };
            var choix = new FlowLayoutPanel { AutoSize = true };
            choix.Controls.AddRange(new Control[] { _File, _Ftp, _EMail });
            table.Controls.Add(choix);
            table.SetColumnSpan(choix, 2);
            ligne("Dossier de destination", _Dossier);
            ligne("Adresse (ftp://, http://)", _Adresse);
            ligne("Adresse e-mail", _Courriel);
            ligne("Sujet", _Sujet);
            ligne("Serveur de messagerie (smtp://hôte:port)", _Serveur);
            ligne("Nom du fichier", _Fichier);
            Controls.Add(table);
            foreach (var r in new[] { _File, _Ftp, _EMail }) r.CheckedChanged += (s, e) => MajSaisies();
            _File.Checked = true;
        }

        void MajSaisies()
        {
            _Dossier.Enabled = _File.Checked;
            _Adresse.Enabled = _Ftp.Checked;
            _Courriel.Enabled = _Sujet.Enabled = _Serveur.Enabled = _EMail.Checked;
            _Fichier.Enabled = SaisieFilename;
        }

        /// <summary>Offers only these ways (the others are hidden).</summary>
        public void ConsiderOnly(SendWorkMethods Methodes)
        {
            _File.Visible = (Methodes & SendWorkMethods.File) != 0;
            _Ftp.Visible = (Methodes & SendWorkMethods.Ftp) != 0;
            _EMail.Visible = (Methodes & SendWorkMethods.EMail) != 0;
            if (!((RadioButton)(SelectedMethod == SendWorkMethods.File ? _File : SelectedMethod == SendWorkMethods.Ftp ? _Ftp : _EMail)).Visible)
                SelectedMethod = _File.Visible ? SendWorkMethods.File : _Ftp.Visible ? SendWorkMethods.Ftp : SendWorkMethods.EMail;
        }

        /// <summary>The way chosen.</summary>
        public SendWorkMethods SelectedMethod
        {
            get { return _EMail.Checked ? SendWorkMethods.EMail : _Ftp.Checked ? SendWorkMethods.Ftp : SendWorkMethods.File; }
            set
            {
                _File.Checked = value == SendWorkMethods.File;
                _Ftp.Checked = value == SendWorkMethods.Ftp;
                _EMail.Checked = value == SendWorkMethods.EMail;
            }
        }

        /// <summary>
        /// Shows saved settings: the address (its protocol chooses the way: "file" a folder,
        /// "ftp"/"http" an address, "smtp"/"mailto" or an e-mail address the e-mail), the file
        /// name, the e-mail address and subject, and the extra recipients.
        /// </summary>
        public void SetProtocol(VNWURL URL, string Filename, string EMail, string Subject, string Destinataires)
        {
            string p = (URL?.Protocol ?? "").ToLowerInvariant();
            this.EMail = EMail ?? "";
            this.Subject = Subject ?? "";
            this.Destinataires = Destinataires ?? "";
            if (!string.IsNullOrEmpty(Filename)) this.Filename = Filename;
            if (p == "file")
            {
                FilePath = URL.Path;
                SelectedMethod = SendWorkMethods.File;
            }
            else if (p == "ftp" || p == "http" || p == "https")
            {
                _Adresse.Text = URL.ToString();
                SelectedMethod = SendWorkMethods.Ftp;
            }
            else if (p == "smtp" || p == "mailto" || !string.IsNullOrEmpty(EMail))
            {
                _Serveur.Text = URL != null && !string.IsNullOrEmpty(URL.Host) ? URL.ToString() : "";
                SelectedMethod = SendWorkMethods.EMail;
            }
        }

        /// <summary>
        /// The address of the chosen way: the FTP/web address, or for the e-mail the mail server
        /// (protocol "smtp", no host: the program's mail server).
        /// </summary>
        public VNWURL URLAddress
        {
            get
            {
                switch (SelectedMethod)
                {
                    case SendWorkMethods.Ftp:
                        return new VNWURL(_Adresse.Text.Trim());
                    case SendWorkMethods.EMail:
                        return _Serveur.Text.Trim() == "" ? new VNWURL { Protocol = "smtp" } : new VNWURL(_Serveur.Text.Trim());
                    default:
                        return new VNWURL { Protocol = "file", Path = FilePath };
                }
            }
            set { SetProtocol(value, "", EMail, Subject, Destinataires); }
        }

        public string FilePath { get { return _Dossier.Text; } set { _Dossier.Text = value ?? ""; } }
        public string EMail { get { return _Courriel.Text; } set { _Courriel.Text = value ?? ""; } }
        public string Subject { get { return _Sujet.Text; } set { _Sujet.Text = value ?? ""; } }
        public string Filename { get { return _Fichier.Text; } set { _Fichier.Text = value ?? ""; } }

        /// <summary>Extra recipients of the e-mail (separated by ';').</summary>
        public string Destinataires { get; set; } = "";

        /// <summary>The file name is made by the task.</summary>
        public bool AutoName { get; set; } = true;

        /// <summary>The files are sent as one zip archive.</summary>
        public bool Compression { get; set; }

        bool _SaisieFilename;

        /// <summary>The file name may be typed.</summary>
        public bool SaisieFilename
        {
            get { return _SaisieFilename; }
            set { _SaisieFilename = value; MajSaisies(); }
        }
    }
}
