/*
 * Edits the options of the ranking import task. LoadFromString fills the source control, the file
 * name, the ranking label and the delete box from the saved XML. SaveToString writes them back
 * into the same options object and returns its XML, so fields the panel does not show are kept.
 */
using System.Windows.Forms;
using CronDesigner.LocalControls;
using LoadResources;
using NetworkLayer.Utilitaires;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using velleMex;
using VegaControl;

namespace Jaldadex
{
    /// <summary>
    /// Settings panel of "Importation Top des ventes" (velleMex.TacheJaldadexTopVente): where the
    /// ranking file is fetched (a folder or an FTP server), its name (wildcards allowed), the
    /// label of the ranking, and whether the file is deleted at the source. Kept as XML
    /// (CronArgsJaldadexTopVente).
    /// </summary>
    public class ArgsJaldadexTopVente : VUserControl, ICronConfControl
    {
        private CronArgsJaldadexTopVente _Options = new CronArgsJaldadexTopVente();
        internal SendWorkControl sendWorkControl1 = new SendWorkControl();
        internal TextBox vNomFichier = new TextBox();
        internal TextBox vLibelle = new TextBox();
        internal VCheckBox vSupp = new VCheckBox();

        public ArgsJaldadexTopVente()
        {
            vSupp.Text = LoadPack.Translate("Supprimer le fichier à la source");
            vSupp.Dock = DockStyle.Top;
            vLibelle.Dock = DockStyle.Top;
            vNomFichier.Dock = DockStyle.Top;
            sendWorkControl1.Dock = DockStyle.Fill;
            // Top-docked controls added later sit above those added earlier, so reading the adds
            // backwards gives the layout top to bottom: file name caption and box, label caption
            // and box, delete box, then the source control filling the rest.
            Controls.Add(sendWorkControl1);
            Controls.Add(vSupp);
            Controls.Add(vLibelle);
            Controls.Add(new Label { Text = LoadPack.Translate("Libellé du classement"), Dock = DockStyle.Top, Height = 18 });
            Controls.Add(vNomFichier);
            Controls.Add(new Label { Text = LoadPack.Translate("Nom du fichier"), Dock = DockStyle.Top, Height = 18 });
            sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.Ftp);
        }

        public void LoadFromString(string XML)
        {
            _Options = SerializableXml<CronArgsJaldadexTopVente>.LoadFromXML(XML) ?? new CronArgsJaldadexTopVente();
            // A file source has no e-mail fields, so empty strings are passed for them.
            sendWorkControl1.SetProtocol(_Options.URL, "", "", "", "");
            vNomFichier.Text = _Options.NomFichier;
            vLibelle.Text = _Options.Libelle;
            vSupp.Checked = _Options.DeleteServeur;
        }

        public void PostData(string NoProfil)
        {
        }

        public string SaveToString()
        {
            VNWURL url = sendWorkControl1.URLAddress;
            _Options.URL = url;
            // A blank name is saved as "*", so every file at the source matches.
            _Options.NomFichier = vNomFichier.Text.Trim() == "" ? "*" : vNomFichier.Text.Trim();
            _Options.Libelle = vLibelle.Text.Trim();
            _Options.DeleteServeur = vSupp.Checked;
            return _Options.ToXml();
        }
    }
}
