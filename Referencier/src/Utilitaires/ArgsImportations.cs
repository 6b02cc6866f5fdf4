/*
 * Edits one CronArgsImportation object: LoadFromString reads the stored XML into _Options and
 * fills the controls, and SaveToString writes the controls back into that same object before
 * serializing it, so settings with no control keep their loaded values. The import rules travel as
 * text: on load each ImportFile becomes a "kind;mask" line of vFichiers, and on save each line is
 * split and checked against TImp before it becomes an ImportFile again. Number fields are saved as
 * trimmed text, not checked as numbers. The sending control offers only folder and FTP, so no mail
 * settings are passed to it or read back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using LoadResources;
using mellaNia.Common;
using mellaNia.TacheCron;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using VegaControl;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// Settings panel of "Importations" (mellaNia.TacheCron.TacheCronImportation): the supplier's
    /// reference (param_referencier number), the files to import (one "kind;mask" a line, the
    /// kind named as TImp names it), the folder or FTP server they come from, the fetch rules
    /// (no second download, deletion at the source, copy of the files in error), and what the
    /// importers take from the task (brand, season, stores, currency, staged models, store,
    /// sub-family, salesperson and stock of the sales history). Kept as XML (CronArgsImportation).
    /// </summary>
    public class ArgsImportations : VUserControl, ICronConfControl
    {
        /// <summary>
        /// Replaced on each load and changed in place on each save; a save before any load starts
        /// from a new CronArgsImportation.
        /// </summary>
        private CronArgsImportation _Options = new CronArgsImportation();
        internal TextBox vReferencier = new TextBox { Width = 300 };
        /// <summary>
        /// Multiline with WordWrap off, so each import rule stays on one visible line, matching the
        /// Lines that SaveToString reads.
        /// </summary>
        internal TextBox vFichiers = new TextBox { Width = 300, Height = 60, Multiline = true, WordWrap = false };
        internal SendWorkControl sendWorkControl1 = new SendWorkControl { Size = new Size(560, 80) };
        internal VCheckBox vNonReTelechargement = new VCheckBox { Text = LoadPack.Translate("Ne pas re-télécharger les fichiers"), AutoSize = true };
        internal VCheckBox vSupp = new VCheckBox { Text = LoadPack.Translate("Supprimer les fichiers importés à la source"), AutoSize = true };
        internal VCheckBox vArchive = new VCheckBox { Text = LoadPack.Translate("Copier les fichiers en erreur"), AutoSize = true };
        internal TextBox vCheminArchive = new TextBox { Width = 300 };
        internal TextBox vMarque = new TextBox { Width = 300 };
        internal TextBox vSaison = new TextBox { Width = 300 };
        internal TextBox vMagasins = new TextBox { Width = 300 };
        internal VCheckBox vForcerMonnaies = new VCheckBox { Text = LoadPack.Translate("Prix dans une autre monnaie"), AutoSize = true };
        internal TextBox vMonnaie = new TextBox { Width = 300 };
        internal VCheckBox vTempListe = new VCheckBox { Text = LoadPack.Translate("Modèles en attente (liste temporaire)"), AutoSize = true };
        internal TextBox vMagasin = new TextBox { Width = 300 };
        internal TextBox vSousFamille = new TextBox { Width = 300 };
        internal TextBox vVendeur = new TextBox { Width = 300 };
        internal VCheckBox vSansModifStock = new VCheckBox { Text = LoadPack.Translate("Ventes sans modification du stock"), AutoSize = true };

        public ArgsImportations()
        {
            var table = new TableArgs();
            table.Ligne("Référencier (numéro)", vReferencier);
            table.Ligne("Fichiers à importer (type;masque, un par ligne)", vFichiers);
            table.Ligne(null, sendWorkControl1);
            table.Ligne(null, vNonReTelechargement);
            table.Ligne(null, vSupp);
            table.Ligne(null, vArchive);
            table.Ligne("Dossier des fichiers en erreur", vCheminArchive);
            table.Ligne("Marque (numéro)", vMarque);
            table.Ligne("Saison (numéro)", vSaison);
            table.Ligne("Magasins (numéros séparés par ;)", vMagasins);
            table.Ligne(null, vForcerMonnaies);
            table.Ligne("Monnaie (numéro)", vMonnaie);
            table.Ligne(null, vTempListe);
            table.Ligne("Magasin des clients (numéro)", vMagasin);
            table.Ligne("Sous-famille des ventes (numéro)", vSousFamille);
            table.Ligne("Vendeur des ventes (numéro)", vVendeur);
            table.Ligne(null, vSansModifStock);
            Controls.Add(table);
            // Only folder and FTP are offered, so the saved URL names one of these two.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.Ftp);
        }

        public void LoadFromString(string XML)
        {
            // When LoadFromXML gives null, a fresh CronArgsImportation is used, so the controls
            // show its defaults rather than values from an earlier load.
            _Options = SerializableXml<CronArgsImportation>.LoadFromXML(XML) ?? new CronArgsImportation();
            vReferencier.Text = _Options.No_Param_Referencier;
            // Each rule is shown as its TImp name, ';' and its mask: a rule whose mask is "*.csv"
            // shows as that kind's name followed by ";*.csv".
            vFichiers.Text = string.Join(Environment.NewLine, _Options.TypeFileImport.Select(f => f.TImp + ";" + f.TypeFile));
            // Only the URL is passed; the mail arguments stay empty since e-mail is not offered.
            sendWorkControl1.SetProtocol(_Options.URL, "", "", "", "");
            vNonReTelechargement.Checked = _Options.NonReTelechargement;
            vSupp.Checked = _Options.DeleteServeur;
            vArchive.Checked = _Options.Archive;
            vCheminArchive.Text = _Options.CheminArchive;
            vMarque.Text = _Options.No_Marque;
            vSaison.Text = _Options.No_Saison;
            // Shown joined by ';', the separator the row label asks the user to type; an empty
            // list gives an empty box.
            vMagasins.Text = string.Join(";", _Options.ListMagasin);
            vForcerMonnaies.Checked = _Options.ForcerMonnaies;
            vMonnaie.Text = _Options.No_Monnaies;
            vTempListe.Checked = _Options.TempListe;
            vMagasin.Text = _Options.No_Magasin;
            vSousFamille.Text = _Options.No_Sous_Famille;
            vVendeur.Text = _Options.No_Vendeur;
            vSansModifStock.Checked = _Options.SansModifStock;
        }

        public void PostData(string NoProfil)
        {
        }

        /// <summary>A line whose kind is not a TImp name is left out.</summary>
        public string SaveToString()
        {
            // Kept as text: the number is trimmed but not parsed here.
            _Options.No_Param_Referencier = vReferencier.Text.Trim();
            // Splitting with a count of 2 cuts at the first ';' only, so a mask holding ';' stays
            // whole: "kind; a;b" gives the kind "kind" and the mask "a;b". A line with no ';',
            // such as an empty line, has one part and is dropped. Kind and mask are trimmed, the
            // kind is matched ignoring case, and on the next load it shows in TImp's own spelling.
            // A line ending in ';' keeps an empty mask.
            _Options.TypeFileImport = vFichiers.Lines.Select(l => l.Split(new[] { ';' }, 2))
                .Where(l => l.Length == 2 && Enum.TryParse(l[0].Trim(), true, out TImp _))
                .Select(l => new CronArgsImportation.ImportFile { TImp = (TImp)Enum.Parse(typeof(TImp), l[0].Trim(), true), TypeFile = l[1].Trim() }).ToList();
            // Read back whatever the method chosen, folder or FTP.
            _Options.URL = sendWorkControl1.URLAddress;
            _Options.NonReTelechargement = vNonReTelechargement.Checked;
            _Options.DeleteServeur = vSupp.Checked;
            _Options.Archive = vArchive.Checked;
            _Options.CheminArchive = vCheminArchive.Text.Trim();
            _Options.No_Marque = vMarque.Text.Trim();
            _Options.No_Saison = vSaison.Text.Trim();
            // The ';' text is turned back into a list by TableArgs.Liste.
            _Options.ListMagasin = TableArgs.Liste(vMagasins.Text);
            _Options.ForcerMonnaies = vForcerMonnaies.Checked;
            _Options.No_Monnaies = vMonnaie.Text.Trim();
            _Options.TempListe = vTempListe.Checked;
            _Options.No_Magasin = vMagasin.Text.Trim();
            _Options.No_Sous_Famille = vSousFamille.Text.Trim();
            _Options.No_Vendeur = vVendeur.Text.Trim();
            _Options.SansModifStock = vSansModifStock.Checked;
            return _Options.ToXml();
        }
    }
}
