/*
 * Edits one CronArgsPhotoParDossier object: LoadFromString reads the stored XML into _Options and
 * fills the controls, and SaveToString writes the controls back into that same object and
 * serializes it, so settings with no control keep their loaded values. The sending control offers
 * only folder and FTP, and PostData does nothing here.
 */
using System.Drawing;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using LoadResources;
using mellaNia.TacheCron;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using VegaControl;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// Settings panel of "Importation de photos" (mellaNia.TacheCron.TacheCronPhotoParDossier):
    /// the folder or FTP server of the images, whether their names are barcodes, whether the
    /// photos are added after the model's, the kind of media and the deletion at the source.
    /// Kept as XML (CronArgsPhotoParDossier).
    /// </summary>
    public class ArgsPhotoParDossier : VUserControl, ICronConfControl
    {
        /// <summary>
        /// Replaced on each load and changed in place on each save; a save before any load starts
        /// from a new CronArgsPhotoParDossier.
        /// </summary>
        private CronArgsPhotoParDossier _Options = new CronArgsPhotoParDossier();
        internal SendWorkControl sendWorkControl1 = new SendWorkControl { Size = new Size(560, 80) };
        internal VCheckBox vParGencod = new VCheckBox { Text = LoadPack.Translate("Les fichiers sont nommés par code barre"), AutoSize = true };
        internal VCheckBox vAjout = new VCheckBox { Text = LoadPack.Translate("Ajouter après les photos du modèle"), AutoSize = true };
        /// <summary>
        /// Lists the TypeMedia values, found by assembly-qualified name; DropDownList lets the user
        /// pick only a listed value.
        /// </summary>
        internal AvComboBoxEnum vTypeMedia = new AvComboBoxEnum { DropDownStyle = ComboBoxStyle.DropDownList, DrawMode = DrawMode.OwnerDrawFixed, Width = 200, Enumeration = typeof(TypeMedia).AssemblyQualifiedName };
        internal VCheckBox vSupp = new VCheckBox { Text = LoadPack.Translate("Supprimer les fichiers à la source"), AutoSize = true };

        public ArgsPhotoParDossier()
        {
            var table = new TableArgs();
            table.Ligne(null, sendWorkControl1);
            table.Ligne(null, vParGencod);
            table.Ligne(null, vAjout);
            table.Ligne("Type de média", vTypeMedia);
            table.Ligne(null, vSupp);
            Controls.Add(table);
            // Only folder and FTP are offered, so the saved URL names one of these two.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.Ftp);
        }

        public void LoadFromString(string XML)
        {
            // When LoadFromXML gives null, a fresh CronArgsPhotoParDossier is used, so the
            // controls show its defaults.
            _Options = SerializableXml<CronArgsPhotoParDossier>.LoadFromXML(XML) ?? new CronArgsPhotoParDossier();
            // Only the URL is passed; the mail arguments stay empty since e-mail is not offered.
            sendWorkControl1.SetProtocol(_Options.URL, "", "", "", "");
            vParGencod.Checked = _Options.ParGencod;
            vAjout.Checked = _Options.Ajout;
            vTypeMedia.SelectedItem = _Options.TypeMedia;
            vSupp.Checked = _Options.DeleteServeur;
        }

        public void PostData(string NoProfil)
        {
        }

        public string SaveToString()
        {
            _Options.URL = sendWorkControl1.URLAddress;
            _Options.ParGencod = vParGencod.Checked;
            _Options.Ajout = vAjout.Checked;
            // With nothing selected in the list, Photo is saved as the kind of media.
            _Options.TypeMedia = vTypeMedia.SelectedItem is TypeMedia t ? t : TypeMedia.Photo;
            _Options.DeleteServeur = vSupp.Checked;
            return _Options.ToXml();
        }
    }
}
