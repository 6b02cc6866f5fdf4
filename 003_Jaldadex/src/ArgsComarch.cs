using System;
using System.Linq;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using LoadResources;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using velleMex;
using VegaControl;

namespace Jaldadex
{
    /// <summary>
    /// Settings panel of "Jaldadex Comarch" (velleMex.TacheComarch) and "Exportation Jaldadex
    /// AKOLADE" (velleMex.TacheJaldadexAKOLADE): where the
    /// file goes (folder, FTP, e-mail) and the stores exported (numbers separated by ';', none:
    /// all). The options are kept as XML (CronArgsComarch).
    /// </summary>
    public class ArgsComarch : VUserControl, ICronConfControl
    {
        private CronArgsComarch _Options = new CronArgsComarch();
        internal SendWorkControl sendWorkControl1 = new SendWorkControl();
        internal TextBox vMagasins = new TextBox();

        public ArgsComarch()
        {
            var label = new Label { Text = LoadPack.Translate("Magasins (numéros séparés par ;)"), Dock = DockStyle.Top, Height = 18 };
            vMagasins.Dock = DockStyle.Top;
            sendWorkControl1.Dock = DockStyle.Fill;
            Controls.Add(sendWorkControl1);
            Controls.Add(vMagasins);
            Controls.Add(label);
            sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.Ftp | SendWorkMethods.EMail);
        }

        public void LoadFromString(string XML)
        {
            _Options = SerializableXml<CronArgsComarch>.LoadFromXML(XML) ?? new CronArgsComarch();
            sendWorkControl1.SetProtocol(_Options.URL, "", _Options.EmailAddress, _Options.EmailSubject, "");
            sendWorkControl1.Compression = _Options.Compression;
            vMagasins.Text = string.Join(";", _Options.ListMagasin);
        }

        public void PostData(string NoProfil)
        {
        }

        public string SaveToString()
        {
            _Options.URL = sendWorkControl1.URLAddress;
            if (sendWorkControl1.SelectedMethod == SendWorkMethods.EMail)
            {
                _Options.EmailAddress = sendWorkControl1.EMail;
                _Options.EmailSubject = sendWorkControl1.Subject;
            }
            _Options.Compression = sendWorkControl1.Compression;
            _Options.ListMagasin = vMagasins.Text.Split(';', ',').Select(s => s.Trim()).Where(s => s != "").ToList();
            return _Options.ToXml();
        }
    }
}
