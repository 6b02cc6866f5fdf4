/*
 * Edits one CronArgsExportEDI object: LoadFromString reads the stored XML into _Options and copies
 * each setting into its control, and SaveToString copies the controls back into that same object
 * and serializes it. Settings that no control overwrites on save keep the values loaded with the
 * XML, because _Options is kept between the two calls. The constructor lays the controls out in a
 * TableArgs, one row each in display order, and limits the sending control to folder, FTP and
 * e-mail. PostData does nothing here.
 */
using System.Drawing;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using LoadResources;
using mellaNia.ExportationEDI;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using VegaControl;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// Settings panel of "Exportation EDI" (mellaNia.TacheCronExportEDI): the export, where the
    /// files go (folder, FTP, e-mail; each file as the body of its own mail), the layout of the
    /// segments, the stores, suppliers and brands exported (numbers separated by ';', none: all)
    /// and the EDI identifiers of the sender and the receiver. Kept as XML (CronArgsExportEDI).
    /// </summary>
    public class ArgsExportationEDI : VUserControl, ICronConfControl
    {
        /// <summary>
        /// Replaced on each load and changed in place on each save; a save before any load
        /// serializes the defaults of a new CronArgsExportEDI plus the current control values.
        /// </summary>
        private CronArgsExportEDI _Options = new CronArgsExportEDI();
        /// <summary>
        /// Lists the TypeExportEdit values, found by assembly-qualified name; DropDownList lets the
        /// user pick only a listed value, never type one.
        /// </summary>
        internal AvComboBoxEnum vTypeExport = new AvComboBoxEnum { DropDownStyle = ComboBoxStyle.DropDownList, DrawMode = DrawMode.OwnerDrawFixed, Width = 250, Enumeration = typeof(TypeExportEdit).AssemblyQualifiedName };
        internal SendWorkControl sendWorkControl1 = new SendWorkControl { Size = new Size(560, 190) };
        internal VCheckBox vMessageEdi = new VCheckBox { Text = LoadPack.Translate("Chaque fichier dans le corps de son message"), AutoSize = true };
        internal VCheckBox vRetourAlaLigne = new VCheckBox { Text = LoadPack.Translate("Un segment par ligne"), AutoSize = true };
        internal VCheckBox vSansBuffer = new VCheckBox { Text = LoadPack.Translate("Messages sans attente"), AutoSize = true };
        internal TextBox vMagasins = new TextBox { Width = 300 };
        internal TextBox vFournisseurs = new TextBox { Width = 300 };
        internal TextBox vMarques = new TextBox { Width = 300 };
        internal TextBox vEmetteur = new TextBox { Width = 300 };
        internal TextBox vDestinataire = new TextBox { Width = 300 };

        public ArgsExportationEDI()
        {
            var table = new TableArgs();
            table.Ligne("Exportation", vTypeExport);
            table.Ligne(null, sendWorkControl1);
            table.Ligne(null, vMessageEdi);
            table.Ligne(null, vRetourAlaLigne);
            table.Ligne(null, vSansBuffer);
            table.Ligne("Magasins (numéros séparés par ;)", vMagasins);
            table.Ligne("Fournisseurs (numéros séparés par ;)", vFournisseurs);
            table.Ligne("Marques (numéros séparés par ;)", vMarques);
            table.Ligne("Identifiant EDI de l'émetteur", vEmetteur);
            table.Ligne("Identifiant EDI du destinataire", vDestinataire);
            Controls.Add(table);
            // Limits the choices of the sending control, so the saved URL can only name one of
            // these three methods.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.Ftp | SendWorkMethods.EMail);
        }

        public void LoadFromString(string XML)
        {
            // When LoadFromXML gives null, a fresh CronArgsExportEDI is used, so the controls show
            // its defaults rather than values left over from an earlier load.
            _Options = SerializableXml<CronArgsExportEDI>.LoadFromXML(XML) ?? new CronArgsExportEDI();
            vTypeExport.SelectedItem = _Options.TypeExportEdit;
            // Only the URL, the mail address and the subject are passed; the other two arguments
            // stay empty.
            sendWorkControl1.SetProtocol(_Options.URL, "", _Options.EmailAddress, _Options.EmailSubject, "");
            vMessageEdi.Checked = _Options.MessageEdi;
            vRetourAlaLigne.Checked = _Options.RetourAlaLigne;
            vSansBuffer.Checked = _Options.SansBuffer;
            // The lists are shown joined by ';', the separator the row labels ask the user to
            // type; an empty list gives an empty box.
            vMagasins.Text = string.Join(";", _Options.ListMagasin);
            vFournisseurs.Text = string.Join(";", _Options.ListFournisseur);
            vMarques.Text = string.Join(";", _Options.ListMarque);
            vEmetteur.Text = _Options.ID_Emetteur;
            vDestinataire.Text = _Options.ID_Destinataire;
        }

        public void PostData(string NoProfil)
        {
        }

        public string SaveToString()
        {
            // With nothing selected in the list, Invrpt_35 is saved as the export type.
            _Options.TypeExportEdit = vTypeExport.SelectedItem is TypeExportEdit t ? t : TypeExportEdit.Invrpt_35;
            _Options.URL = sendWorkControl1.URLAddress;
            // Address and subject are overwritten only when e-mail is the chosen method; otherwise
            // the values loaded earlier are kept, so choosing folder or FTP does not erase them.
            if (sendWorkControl1.SelectedMethod == SendWorkMethods.EMail)
            {
                _Options.EmailAddress = sendWorkControl1.EMail;
                _Options.EmailSubject = sendWorkControl1.Subject;
            }
            _Options.MessageEdi = vMessageEdi.Checked;
            _Options.RetourAlaLigne = vRetourAlaLigne.Checked;
            _Options.SansBuffer = vSansBuffer.Checked;
            _Options.ListMagasin = TableArgs.Liste(vMagasins.Text);
            _Options.ListFournisseur = TableArgs.Liste(vFournisseurs.Text);
            _Options.ListMarque = TableArgs.Liste(vMarques.Text);
            // Trimmed so spaces typed around an identifier are not saved with it.
            _Options.ID_Emetteur = vEmetteur.Text.Trim();
            _Options.ID_Destinataire = vDestinataire.Text.Trim();
            return _Options.ToXml();
        }
    }
}
