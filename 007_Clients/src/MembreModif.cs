/*
 * Provides the edit screen for one record of the "membre" table on top of a record base class.
 * CreationMetier or ModificationMetier builds or loads the business object into _MetierMembre.
 * DataLoaded copies its values into the controls, PrepareData copies them back, CheckData
 * validates them and WritingData saves them. Saving a new member first looks for existing matches
 * and can load a chosen one instead of inserting. Changing anniversary dates on an existing member
 * needs a rights authorization, and the final save and close happen later on the UI thread. Name
 * fields are reformatted on leave, and the sex radios and the title combo fill each other in.
 */
using AvForm;
using AvForm.FormFlottante;
using AvTextBox;
using LienSGBDM;
using LoadResources;
using logger;
using torbeZo;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using MsgLog = RepMetier.MsgLog;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TemplateObjet.API;

namespace Clients {
    public class MembreModif : TemplateRecord.RecordMetier {
        #region Méthodes de base RM

        /// <summary>
        /// Holds the business object that every override below reads or writes without a null
        /// check, so CreationMetier or ModificationMetier must have set it before any of them runs.
        /// </summary>
        internal MetierMembre _MetierMembre;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxPrenom;
        private VegaControl.VLabel vLabelPrenom;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxNom;
        private VegaControl.VLabel vLabelNom;
        private VegaControl.VLabel vLabelIdent;
        private VegaControl.VLabel vLabelTel;
        private VegaControl.VLabel vLabelTel2;
        private VegaControl.VRadioButton vRadioButtonFemme;
        private VegaControl.VRadioButton vRadioButtonInconnu;
        private VegaControl.VRadioButton vRadioButtonHomme;
        private VegaControl.VGroupBox vGroupBoxCoordTel;
        private VegaControl.VGroupBox vGroupBoxSexe;
        private System.ComponentModel.IContainer components;
        private VegaControl.VButton vButtonCheckNames;
        private ConteneurTabForm vTabFormConteneur;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxEMail;
        private VegaControl.VLabel vLabelEMail;
        private VegaControl.VGroupBox vGroupMain;
        private VegaControl.VGroupBox vGroupBoxInfosComp;
        private AvComboMonth avComboMonthMM3;
        private AvComboMonth avComboMonthMM2;
        private AvComboMonth avComboMonthMM1;
        private VegaControl.VNumericUpDown vNumericUpDownAge;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownAA1;
        private VegaControl.VLabel vLabelEvt1;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownJJ1;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownAA3;
        private VegaControl.VLabel vLabelAge;
        private VegaControl.VLabel vLabelNee;
        private VegaControl.VLabel vLabelEvt2;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownJJ2;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownAA2;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownJJ3;
        private VegaControl.VGroupBox vGroupBoxCriteres;
        private VegaControl.VLabel vLabelCrit3;
        private VegaControl.VLabel vLabelCrit2;
        private VegaControl.VLabel vLabelCrit1;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownCrit3;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownCrit1;
        private LienSGBDM.UIs.SchemaNumericUpDown vNumericUpDownCrit2;
        private VegaControl.VTabPage vTabPage1;
        private VegaControl.VGroupBox vGroupeCarte;
        private AvRechFile avRechFileCarte;
        private VegaControl.VSplitContainer vSplitContainer1;
        private AvPhone avPhoneTelPortable;
        private AvPhone avPhoneTelBureau;
        private LienSGBDM.UIs.SchemaNumericUpDown vCompte;
        private VegaControl.VLabel vLabel1;
        private TabForms.BrowseCliDiffusion browseCliDiffusion1;
        private VegaControl.VComboBox vTextBoxIdent;
        /// <summary>
        /// Set through SetBrowseContext and parsed with Convert.ToInt64 in PrepareData, so it must
        /// hold a numeric string by then; the empty default would not parse.
        /// </summary>
        private string _No_FamilleClient = String.Empty;

        public MembreModif() {
            InitializeComponent();

            // The form cannot be built at all without a default loyalty card type;
            // OnOpeningCreation later relies on this value being non-empty.
            if (Parametre.CurrentUser.Params.LocalComportement.OptionClient.CarteDefaut == String.Empty) {
                throw new UEG_Exception(150994989, LoadPack.Translate("la carte de fidèlité"));
            }

            vLabelEvt1.Text = Parametre.CurrentUser.Params.LocalComportement.EvtClient1;
            vLabelEvt2.Text = Parametre.CurrentUser.Params.LocalComportement.EvtClient2;
            // The starting account field stays editable only for users holding the matching right.
            vCompte.Enabled = SGBDM.Replicateur.CurrentRights.ContainsAll(IOLicence.CSTRights.CliCompteDepart);

            // Titles come from one parameter string split on '|', ';' or ','; for example "M |
            // Mme;Mlle" gives "M", "Mme" and "Mlle" after trimming, and an empty segment such as
            // in "M,,Mme" stays as an empty item.
            string[] Items = Parametre.CurrentUser.Params.GetString("ParamsIdentDefaut").Split(new char[] { '|', ';', ',' });
            for (int i = 0; i < Items.Length; i++) Items[i] = Items[i].Trim();
            vTextBoxIdent.Items.AddRange(Items);
            // Without the free-entry parameter the combo only accepts the listed titles.
            if (!Parametre.CurrentUser.Params.GetBool("ParamsIdentLibre")) vTextBoxIdent.DropDownStyle = ComboBoxStyle.DropDownList;

            #region params RGPD
            // Each call names one consent parameter together with every label and input it
            // governs; the birthday entry covers day, month, year and the derived age, so a new
            // field tied to a consent must be added to the matching call.
            ClientsModif.EnableParametre("AutorisationRGPDEmail", vLabelEMail, vTextBoxEMail);
            ClientsModif.EnableParametre("AutorisationRGPDTelPortable", vLabelTel2, avPhoneTelPortable);
            ClientsModif.EnableParametre("AutorisationRGPDTelfixe", vLabelTel, avPhoneTelBureau);
            ClientsModif.EnableParametre("AutorisationRGPDAnniversaire", vLabelNee, vLabelAge, vNumericUpDownJJ1, vNumericUpDownAge, avComboMonthMM1, vNumericUpDownAA1);
            ClientsModif.EnableParametre("AutorisationRGPDEvènement1", vLabelEvt1, vNumericUpDownJJ2, avComboMonthMM2, vNumericUpDownAA2);
            ClientsModif.EnableParametre("AutorisationRGPDEvènement2", vLabelEvt2, vNumericUpDownJJ3, avComboMonthMM3, vNumericUpDownAA3);
            ClientsModif.EnableParametre("AutorisationRGPDCompteDépart", vLabel1, vCompte);
            ClientsModif.EnableParametre("AutorisationRGPDCritere1", vLabelCrit1, vNumericUpDownCrit1);
            ClientsModif.EnableParametre("AutorisationRGPDCritere2", vLabelCrit2, vNumericUpDownCrit2);
            ClientsModif.EnableParametre("AutorisationRGPDCritere3", vLabelCrit3, vNumericUpDownCrit3);
            ClientsModif.EnableParametre("AutorisationRGPDSex", vGroupBoxSexe);
            ClientsModif.EnableParametre("AutorisationRGPDTypeCarte", vGroupeCarte);
            #endregion
        }

        /// <summary>
        /// Validation itself is done by the business object; the callback only turns each error
        /// code into a highlighted control, and the return value is the business result unchanged.
        /// </summary>
        protected override bool CheckData() {
            return _MetierMembre.CheckData(new ContexteFrontEnd(new TemplateObjet.ProgressTraitment()), delegate (object sender, CMetier.CheckDataEventArgs e) {
                switch (e.Erreur) {
                    case 1: new VCtrlHotSpot(vTextBoxNom, 150994945); break;
                    case 2: new VCtrlHotSpot(vNumericUpDownAA1, 150994997);  break;
                    case 3: new VCtrlHotSpot(vNumericUpDownAA2, 150994997); break;
                    case 4: new VCtrlHotSpot(vNumericUpDownAA3, 150994997); break;
                    case 5: new VCtrlHotSpot(vTextBoxEMail, 150994970); break;
                    // Code 6 concerns the card type, so the picker is asked to check that its
                    // choice exists instead of showing a hotspot.
                    case 6: avRechFileCarte.CheckMustExist(true); break;
                    case 13:new VCtrlHotSpot(avPhoneTelPortable, 150995093); break;
                    // Codes 7 to 12, and any code not listed, are accepted without highlighting a
                    // control.
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:break;
                    case 14: new VCtrlHotSpot(avPhoneTelBureau, 150995093); break;
                }
            });
        }

        /// <summary>
        /// _Reference is converted to a long member number. Diffusions are loaded on the caller's
        /// reader context and the browser is filled with its non-threaded generator, unlike the
        /// creation path.
        /// </summary>
        protected override CMetier ModificationMetier(SQLDirectReader LoadingTraitment) {
            var c = new ContexteFrontEnd(LoadingTraitment);
            _MetierMembre = MetierMembre.LoadFromMembre(c, Convert.ToInt64(_Reference));
            // The import insertion mode is switched off on both the load and create paths.
            _MetierMembre.ForceInsertionImport = false;
            // Chargement des diffusions client
            browseCliDiffusion1.Liste = _MetierMembre.GetDiffusions(c);
            browseCliDiffusion1.GeneListeNonThread();
            return _MetierMembre;
        }

        /// <summary>
        /// A new member gets a fresh progress context rather than a loading reader.
        /// </summary>
        protected override CMetier CreationMetier() {
            _MetierMembre = MetierMembre.CreateClient(new ContexteFrontEnd(new TemplateObjet.ProgressTraitment()));
            _MetierMembre.ForceInsertionImport = false;
            return _MetierMembre;
        }

        protected override void OnOpeningCreation() {
            base.OnOpeningCreation();

            // The title, sex and diffusions are taken from the freshly created business object, so
            // a new member opens with whatever defaults it holds.
            vTextBoxIdent.Text = _MetierMembre.GetMembreIdent();

            // The default card type is guaranteed non-empty by the constructor check, and the
            // picker is editable only with the card list right.
            avRechFileCarte.Choix = Parametre.CurrentUser.Params.LocalComportement.OptionClient.CarteDefaut;
            avRechFileCarte.Enabled = SGBDM.Replicateur.CurrentRights.ContainsAll(IOLicence.CSTRights.ListCarte);

            switch (_MetierMembre.GetMembreSexe()) {
                case TemplateObjet.Sexe.Homme: vRadioButtonHomme.Checked = true; break;
                case TemplateObjet.Sexe.Femme: vRadioButtonFemme.Checked = true; break;
                default: vRadioButtonInconnu.Checked = true; break;
            }

            // Chargement des diffusions client
            var Liste = new List<MetierClient.Diffusion>();
            // The first delegate fills the local list from the data context, and the second hands
            // that same local to the browser and generates it.
            SGBDM.Action(FindForm(), (c) =>
            {
                Liste = _MetierMembre.GetDiffusions(c);
            }, t =>
            {
                browseCliDiffusion1.Liste = Liste;
                browseCliDiffusion1.GeneListe();
            });

            // The tab container is told about this record, and focus goes to the title so entry
            // starts there.
            vTabFormConteneur.PublishContextChanged(this);
            vTextBoxIdent.Focus();
        }

        protected override String GetSQLTableName() {
            return "membre";
        }

        protected override String GetTitleOnCreate() {
            // Both title overrides also enable maximizing on the host form, so ParentForm must
            // already exist when the base asks for the title.
            ParentForm.MaximizeBox = true;
            return LoadPack.Translate("Création d'un membre");
        }

        protected override String GetTitleOnUpdate() {
            ParentForm.MaximizeBox = true;
            return LoadPack.Translate("Modification d'un membre");
        }

        /// <summary>
        /// Returns _Reference only when it is a string; "as" yields null for any other type,
        /// including a number.
        /// </summary>
        public String Reference {
            get {
                return _Reference as String;
            }
        }

        #endregion

        /// <summary>
        /// Only during creation, the typed title sets the sex: "m.", "Mr" or "MR." give Homme,
        /// "mme", "Miss." and similar give Femme, and anything else, even empty, resets to Inconnu
        /// and overrides a manual choice.
        /// </summary>
        private void vTextBoxIdent_Leave(object sender, EventArgs e) {
            if (IsInCreation) {
                switch (vTextBoxIdent.Text.ToUpper()) {
                    case "M":
                    case "MR":
                    case "M.":
                    case "MR.": vRadioButtonHomme.Checked = true; break;

                    case "MME":
                    case "MRS":
                    case "MLLE":
                    case "MISS":
                    case "MME.":
                    case "MRS.":
                    case "MLLE.":
                    case "MISS.": vRadioButtonFemme.Checked = true; break;

                    default: vRadioButtonInconnu.Checked = true; break;
                }
            }
        }

        private void vButtonCheckNames_Click(object sender, EventArgs e) {
            // A dialog to check names is only opened when at least one of the two names holds more
            // than spaces.
            if (vTextBoxNom.Text.Trim() == String.Empty && vTextBoxPrenom.Text.Trim() == String.Empty)
                MessageBox.Show(FindForm(), LoadPack.Translate("Les champs nom et prénom sont vides"),
                    LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else {
                var sr = new VerifNoms(vTextBoxNom.Text, vTextBoxPrenom.Text);
                // The corrected names are written back from the dialog's FormClosing event rather
                // than after ShowDialog returns.
                sr.FormClosing += NewVerifNoms_FormClosing;
                sr.ShowDialog();
            }
        }

        /// <summary>
        /// FormClosing fires on every way of closing the dialog, so both fields always take the
        /// dialog's values.
        /// </summary>
        private void NewVerifNoms_FormClosing(object sender, FormClosingEventArgs e){
            vTextBoxNom.Text = ((VerifNoms)sender).NomToSend;
            vTextBoxPrenom.Text = ((VerifNoms)sender).PrenomToSend;
        }

        /// <summary>
        /// Only changes made while the box lacks focus, such as loading or the check-names dialog,
        /// are formatted at once; typed text is formatted on Leave. Rewriting Text re-enters this
        /// handler once, and the second pass gives the same text and stops.
        /// </summary>
        private void vTextBoxNom_TextChanged(object sender, EventArgs e) {
            if (vTextBoxNom.Focused == false)
                FormatNomToUpper();
        }

        private void vTextBoxNom_Leave(object sender, EventArgs e) {
            FormatNomToUpper();
        }

        /// <summary>
        /// The first name follows the same rule as the last name but uses word capitalization
        /// instead of full uppercase.
        /// </summary>
        private void vTextBoxPrenom_TextChanged(object sender, EventArgs e) {
            if (vTextBoxPrenom.Focused == false)
                FormatNomNormal(vTextBoxPrenom);
        }

        private void vTextBoxPrenom_Leave(object sender, EventArgs e) {
            FormatNomNormal(vTextBoxPrenom);
        }

        private void FormatNomToUpper() {
            vTextBoxNom.Text = vTextBoxNom.Text.ToUpper();
        }

        /// <summary>
        /// Rebuilds a name with each word capitalized while keeping its separators, e.g. "
        /// jean-marie de la " becomes "jean-marie de la", splits into jean, marie, de, la, and
        /// joins back with '-', ' ', ' ' to give "Jean-Marie De La".
        /// </summary>
        private void FormatNomNormal(VegaControl.VTextBox champText) {
            string s1 = champText.Text;

            //On retire les espaces en début et fin de champ
            s1 = s1.TrimEnd();
            s1 = s1.TrimStart();
            //On applique un tableau de String isolant chaque nom sépar par - ou espace.
            string[] h1 = new String[15];
            // Splitting on n separators always yields n+1 pieces, so the separator list below has
            // one entry for each gap between pieces; consecutive separators produce empty pieces
            // and are kept as typed.
            h1 = s1.Split('-', ' ');
            //On vérifie si doit mettre en majuscule
            for (int i = 0; i < h1.Length; i++) {
                h1[i] = FormatString(h1[i]);
            }
            //On récupère les - et espaces (et autres caractères coupés) dans un tableau d'ArrayList
            var mutableList = new System.Collections.ArrayList();
            //si on met d'autres séparateurs que - et espace il faut les mettre ici
            foreach (var c1 in s1) { if (c1 == '-' || c1 == ' ') { mutableList.Add(c1); } }
            //On ajoute ensuite le tout dans une string
            string s2 = "";
            // Every piece except the last is followed by the separator at the same index; an empty
            // field gives one empty piece and stays empty.
            for (int i = 0; i < h1.Length; i++) {
                if (i == h1.Length - 1) { s2 = s2 + h1[i]; }
                else { s2 = s2 + h1[i] + Convert.ToString(mutableList[i]); }
            }
            //On implémente dans la textbox correspondante
            champText.Text = s2;
        }

        /// <summary>
        /// Only the first character is uppercased and the rest is kept as typed, so "mCDONALD"
        /// becomes "MCDONALD"; an empty or one-character string is simply uppercased.
        /// </summary>
        private string FormatString(string s)
        {
            //si le nom ou prenom fait plus d'un caractère, on met en majuscule la première lettre
            if (s.Length>1)
            {
                s = s[0].ToString().ToUpper() + s.Substring(1, s.Length - 1);
            } else
            {
                s = s.ToUpper();
            }
            return s;
        }

        /// <summary>
        /// Assigning the year and day boxes here runs their ValueChanged checks, and the birth year
        /// handler recomputes the age. The later assignment from GetAge therefore decides the age
        /// shown. Tel2 feeds the landline box and Tel1 the mobile box.
        /// </summary>
        protected override void DataLoaded(object LoadedData) {
            vTabFormConteneur.PublishContextChanged(this);
            vTextBoxIdent.Text = _MetierMembre.GetMembreIdent();
            vTextBoxNom.Text = _MetierMembre.GetMembreNom().ToUpper();
            vTextBoxPrenom.Text = _MetierMembre.GetMembrePrenom();
            avPhoneTelBureau.Number = _MetierMembre.GetMembreTel2();
            avPhoneTelPortable.Number = _MetierMembre.GetMembreTel1();
            vTextBoxEMail.Text = _MetierMembre.GetMembreMail();
            vNumericUpDownJJ1.Value = _MetierMembre.GetMembreJJ1();
            vNumericUpDownJJ2.Value = _MetierMembre.GetMembreJJ2();
            vNumericUpDownJJ3.Value = _MetierMembre.GetMembreJJ3();
            avComboMonthMM1.Value = _MetierMembre.GetMembreMM1();
            avComboMonthMM2.Value = _MetierMembre.GetMembreMM2();
            avComboMonthMM3.Value = _MetierMembre.GetMembreMM3();
            vNumericUpDownAA1.Value = _MetierMembre.GetMembreAA1();
            vNumericUpDownAA2.Value = _MetierMembre.GetMembreAA2();
            vNumericUpDownAA3.Value = _MetierMembre.GetMembreAA3();
            vNumericUpDownCrit1.Value = _MetierMembre.GetMembreCrit1();
            vNumericUpDownCrit2.Value = _MetierMembre.GetMembreCrit2();
            vNumericUpDownCrit3.Value = _MetierMembre.GetMembreCrit3();
            vNumericUpDownAge.ValueInt = _MetierMembre.GetAge();
            // Without a stored starting account the control keeps its current value.
            if (_MetierMembre.GetCompteDepart().HasValue) vCompte.Value = _MetierMembre.GetCompteDepart().Value;

            switch (_MetierMembre.GetMembreSexe()) {
                case TemplateObjet.Sexe.Homme: vRadioButtonHomme.Checked = true; break;
                case TemplateObjet.Sexe.Femme: vRadioButtonFemme.Checked = true; break;
                default: vRadioButtonInconnu.Checked = true; break;
            }

            // Disabling the group locks the card type on an existing member even when the right
            // enables the picker inside it, because WinForms disables children of a disabled
            // container.
            vGroupeCarte.Enabled = false;
            avRechFileCarte.NextGenChoix = _MetierMembre.GetNoTypeCarte();
            avRechFileCarte.Enabled = SGBDM.Replicateur.CurrentRights.ContainsAll(IOLicence.CSTRights.ListCarte);
        }

        /// <summary>
        /// The browse context is cast to string, so any non-string value other than null throws
        /// here.
        /// </summary>
        public override void SetBrowseContext(object Data){
            _No_FamilleClient = (String)Data;
        }

        /// <summary>
        /// The base preparation runs first, then every control value is copied back. Numeric fields
        /// are cast to short, and an Inconnu choice is stored as NonDefini.
        /// </summary>
        protected override void PrepareData() {
            base.PrepareData();
            _MetierMembre.SetMembreNoFamilleClient(Convert.ToInt64(_No_FamilleClient));
            _MetierMembre.SetMembreIdent(vTextBoxIdent.Text);
            _MetierMembre.SetMembreNom(vTextBoxNom.Text);
            _MetierMembre.SetMembrePrenom(vTextBoxPrenom.Text);
            _MetierMembre.SetMembreTel2(avPhoneTelBureau.Number);
            _MetierMembre.SetMembreTel1(avPhoneTelPortable.Number);
            _MetierMembre.SetMembreMail(vTextBoxEMail.Text);
            _MetierMembre.SetMembreJJ1((short)vNumericUpDownJJ1.ValueInt);
            _MetierMembre.SetMembreJJ2((short)vNumericUpDownJJ2.ValueInt);
            _MetierMembre.SetMembreJJ3((short)vNumericUpDownJJ3.ValueInt);
            _MetierMembre.SetMembreMM1((short)avComboMonthMM1.Value);
            _MetierMembre.SetMembreMM2((short)avComboMonthMM2.Value);
            _MetierMembre.SetMembreMM3((short)avComboMonthMM3.Value);
            _MetierMembre.SetMembreAA1((short)vNumericUpDownAA1.ValueInt);
            _MetierMembre.SetMembreAA2((short)vNumericUpDownAA2.ValueInt);
            _MetierMembre.SetMembreAA3((short)vNumericUpDownAA3.ValueInt);
            _MetierMembre.SetMembreCrit1((short)vNumericUpDownCrit1.ValueInt);
            _MetierMembre.SetMembreCrit2((short)vNumericUpDownCrit2.ValueInt);
            _MetierMembre.SetMembreCrit3((short)vNumericUpDownCrit3.ValueInt);
            _MetierMembre.SetCompteDepart(vCompte.Value);

            if (vRadioButtonHomme.Checked) {
                _MetierMembre.SetMembreSexe(TemplateObjet.Sexe.Homme);
            } else if (vRadioButtonFemme.Checked) {
                _MetierMembre.SetMembreSexe(TemplateObjet.Sexe.Femme);
            } else {
                _MetierMembre.SetMembreSexe(TemplateObjet.Sexe.NonDefini);
            }
            // The card type is always copied back, including on an existing member where the
            // picker was locked.
            _MetierMembre.SetNoTypeCarte(avRechFileCarte.NextGenChoix);
            vTabFormConteneur.ReturnControls(this);
        }
        private void MembreModif_Resize(object sender, EventArgs e) {

        }

        /// <summary>
        /// The check ignores the month: any day above 31 is flagged with a hotspot and the value is
        /// left in place. The same rule applies to the other two day boxes.
        /// </summary>
        private void vNumericUpDownJJ1_ValueChanged(object sender, EventArgs e) {
            if (vNumericUpDownJJ1.Value > 31)
                new VCtrlHotSpot(vNumericUpDownJJ1, 150994952);
        }

        private void vNumericUpDownJJ2_ValueChanged(object sender, EventArgs e) {
            if (vNumericUpDownJJ2.Value > 31)
                new VCtrlHotSpot(vNumericUpDownJJ2, 150994952);
        }

        private void vNumericUpDownJJ3_ValueChanged(object sender, EventArgs e) {
            if (vNumericUpDownJJ3.Value > 31)
                new VCtrlHotSpot(vNumericUpDownJJ3, 150994952);
        }

        /// <summary>
        /// The age follows the birth date; the month and year handlers both call the same
        /// calculation with day, month and year.
        /// </summary>
        private void avComboMonth1_DataChanged(object sender, EventArgs e) {
            vNumericUpDownAge.ValueInt = FormatDate.CalculAge(vNumericUpDownJJ1.ValueInt, avComboMonthMM1.Value, vNumericUpDownAA1.ValueInt);
        }

        /// <summary>
        /// A year of 0 means not entered and is not flagged; otherwise it must lie between 1850 and
        /// the current year, so 1849 is flagged. The age is recalculated even when the year is
        /// flagged.
        /// </summary>
        private void vNumericUpDownAA1_ValueChanged(object sender, EventArgs e) {
            if (vNumericUpDownAA1.Value != 0) if (vNumericUpDownAA1.Value < 1850 || vNumericUpDownAA1.Value > DateTime.Now.Year) new VCtrlHotSpot(vNumericUpDownAA1, 150994952);
            vNumericUpDownAge.ValueInt = FormatDate.CalculAge(vNumericUpDownJJ1.ValueInt, avComboMonthMM1.Value, vNumericUpDownAA1.ValueInt);
        }

        /// <summary>
        /// The two event years use the same range check but have no derived value.
        /// </summary>
        private void vNumericUpDownAA2_ValueChanged(object sender, EventArgs e) {
            if (vNumericUpDownAA2.Value != 0) if (vNumericUpDownAA2.Value < 1850 || vNumericUpDownAA2.Value > DateTime.Now.Year) new VCtrlHotSpot(vNumericUpDownAA2, 150994952);
        }

        private void vNumericUpDownAA3_ValueChanged(object sender, EventArgs e) {
            if (vNumericUpDownAA3.Value != 0) if (vNumericUpDownAA3.Value < 1850 || vNumericUpDownAA3.Value > DateTime.Now.Year) new VCtrlHotSpot(vNumericUpDownAA3, 150994952);
        }

        /// <summary>
        /// A title is filled in only when the box is empty, so a typed title is never replaced;
        /// Inconnu has no such handler.
        /// </summary>
        private void vRadioButtonHomme_CheckedChanged(object sender, EventArgs e) {
            if (vRadioButtonHomme.Checked && vTextBoxIdent.Text == String.Empty)
                vTextBoxIdent.Text = LoadPack.Translate("Mr");
        }

        private void vRadioButtonFemme_CheckedChanged(object sender, EventArgs e) {
            if (vRadioButtonFemme.Checked && vTextBoxIdent.Text == String.Empty)
                vTextBoxIdent.Text = LoadPack.Translate("Mme");
        }
        //Edite la carte client seulement lorsque ajout un nouveau membre et si le paramètre est à oui.
        private void creeCarte(ContexteMetier ctx, long? no_membre)
        {
            // A card is printed only when automatic card printing is on and the caller passes
            // null. Creation paths pass null after the insert, while the anniversary path passes
            // the saved number and so never prints.
            if (ImpressionDirect.ParamIDirect.OptionIDirect.EltronAutoCli && no_membre == null)
            {
                // This runs after the write, when the business object has its member number, and
                // takes that member's highest card number.
                var numcarte = (long?)ctx.SQLReader($"SELECT Max(no_carte) FROM carte WHERE no_membre = {_MetierMembre.GetMembreNoMembre()}");
                if (numcarte != null)
                {
                    ListeCartes.PrintCarte(AvForm.WindowsManager.Manager.MainWindow, new string[] { (numcarte != null ? numcarte.Value.ToString() : null) });//Lance l'impression de la carte du nouveau membre
                }
            }
        }

        /// <summary>
        /// Has three outcomes: insert a new member after a duplicate search, save an existing
        /// member whose anniversary dates changed after an authorization, or save directly.
        /// </summary>
        protected override void WritingData(DesignProgress.Traitment WritingTraitment, object Data)
        {
            var ctx = new ContexteFrontEnd((TemplateObjet.ProgressTraitment)WritingTraitment);
            // A null number means the member has not been inserted yet.
            long? no_membre = _MetierMembre.GetMembreNoMembre();
            if (no_membre == null)
            {
                var doublon = false;
                // Returns possible existing matches and sets doublon through the ref argument.
                var liste = _MetierMembre.IsExistBase(ctx, ref doublon);
                // When matches exist, nothing is written now: the method returns, and the
                // selection dialog later decides on the UI thread whether to load a match or
                // insert.
                if (liste.Count > 0)
                {
                    BeginInvoke(new Action(() =>
                    {
                        var sc = new Clients.Carte.SelectionClient(liste);
                        sc.ApresParentReactive += (object sender, EventArgs e) =>
                        {
                            // OK loads the chosen existing member instead of inserting. The record
                            // is marked validated both before and after LoadData, so it stays
                            // validated around the load.
                            if (sc.DialogResult == DialogResult.OK) 
                            {
                                //Si l'utilisateur choisi une carte de la liste
                                no_membre = sc.NoMembre;
                                _ValidatedRecord = true;
                                LoadData(sc.NoMembre.Value, false, ""); //on charge la carte.
                                _ValidatedRecord = true;
                            }
                            else if (sc.DialogResult == DialogResult.Cancel)//Sinon il créé la carte.
                            {
                                // When the search flagged a duplicate, inserting needs the
                                // duplicate right. On refusal nothing is written and the form
                                // stays open.
                                if (doublon)
                                {// Ask confirmation
                                    AvControl.VBVerrouNext.Autorisation(ctx, IOLicence.CSTRights.OptionDuplicata, IOLicence.CSTRights.OptionDuplicataCli
                                                                        , FindForm(), new MsgLog.UMsgLogCSTRights(ULog.AppLog), delegate //Si Paramètre Gestion des homonymes true alors verouillage possible
                                    {
                                        // The write, reading the new number and printing run in
                                        // the first delegate; the reference is then set from the
                                        // new number and the form is closed.
                                        SGBDM.Action(FindForm(), (c) =>
                                        {
                                            base.WritingData(WritingTraitment, Data);
                                            no_membre = _MetierMembre.GetMembreNoMembre();
                                            creeCarte(ctx, null);
                                        }, t =>
                                        {
                                            _Reference = (no_membre == null) ? null : no_membre.Value.ToString();
                                            _ValidatedRecord = true;
                                            FindForm().Close();
                                        });
                                    }, delegate
                                    {//else si paramètre false
                                        return;
                                    });
                                }
                                else
                                {
                                    // Write Data
                                    SGBDM.Action(FindForm(), (c) =>
                                    {
                                        base.WritingData(WritingTraitment, Data);
                                        no_membre = _MetierMembre.GetMembreNoMembre();
                                        creeCarte(ctx, null);
                                    }, t =>
                                    {
                                        _Reference = (no_membre == null) ? null : no_membre.Value.ToString();
                                        _ValidatedRecord = true;
                                        FindForm().Close();
                                    });
                                }
                            }
                        };
                        sc.ShowOwned(FindForm());
                    }));
                    return;
                }
                else
                {
                    // With no matches the insert is synchronous, and creeCarte gets the number
                    // captured before the write, which is null, so printing depends only on the
                    // option.
                    base.WritingData(WritingTraitment, Data);
                    creeCarte(ctx, no_membre);
                }
            }
            else if (_MetierMembre.IsModificationAnniversaire)
            {
               // The reference and validation flag are cleared before the deferred authorization;
               // only its two outcomes set them again.
               _Reference = null;
               _ValidatedRecord = false;
               BeginInvoke(new Action(() =>
               {   //On regarde si modifications dates anniversaire peut être changé autant de fois qu'on le souhaite sans verrouillage
                  // Each outcome sets the reference to the member number; granting saves and
                  // closes, and refusing saves nothing, shows a warning and leaves the form open.
                  AvControl.VBVerrouNext.Autorisation(ctx, IOLicence.CSTRights.ChgAnniversaireCli, IOLicence.CSTRights.ChgAnniversaireCliReadOnly
                                                      , FindForm(), new MsgLog.UMsgLogCSTRights(ULog.AppLog), delegate
                  {
                     SGBDM.Action(FindForm(), (c) =>
                     {
                         base.WritingData(WritingTraitment, Data);
                         no_membre = _MetierMembre.GetMembreNoMembre();
                         // The number here is not null, so creeCarte never prints on this path.
                         creeCarte(ctx, no_membre);
                     }, t =>
                     {
                            _Reference = (no_membre == null) ? null : no_membre.Value.ToString();
                            _ValidatedRecord = true;
                         FindForm().Close();
                     });
                  }, delegate
                  {//else si paramètre false
                     _Reference = (no_membre == null) ? null : no_membre.Value.ToString();
                     _ValidatedRecord = true;
                     MessageBox.Show(FindForm(), LoadPack.Translate("La date d'anniversaire ne peut modifier une nouvelle fois, contacter votre administrateur."),
                           LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                  });
               }));
               return;
            }
            else
            {
                // An existing member without anniversary changes is saved with no extra check.
                base.WritingData(WritingTraitment, Data);
            }
        }

        /// <summary>
        /// Builds the controls; each schema control's Champs names the table column it edits, and
        /// the name, date, radio and title handlers above are wired here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.vTextBoxPrenom = new LienSGBDM.UIs.SchemaTextBox();
            this.vLabelPrenom = new VegaControl.VLabel();
            this.vTextBoxNom = new LienSGBDM.UIs.SchemaTextBox();
            this.vLabelNom = new VegaControl.VLabel();
            this.vLabelIdent = new VegaControl.VLabel();
            this.vLabelTel2 = new VegaControl.VLabel();
            this.vLabelTel = new VegaControl.VLabel();
            this.vRadioButtonFemme = new VegaControl.VRadioButton();
            this.vRadioButtonInconnu = new VegaControl.VRadioButton();
            this.vRadioButtonHomme = new VegaControl.VRadioButton();
            this.vGroupBoxCoordTel = new VegaControl.VGroupBox();
            this.avPhoneTelPortable = new AvTextBox.AvPhone();
            this.avPhoneTelBureau = new AvTextBox.AvPhone();
            this.vTextBoxEMail = new LienSGBDM.UIs.SchemaTextBox();
            this.vLabelEMail = new VegaControl.VLabel();
            this.vButtonCheckNames = new VegaControl.VButton();
            this.vGroupBoxSexe = new VegaControl.VGroupBox();
            this.vGroupMain = new VegaControl.VGroupBox();
            this.vTextBoxIdent = new VegaControl.VComboBox();
            this.vTabFormConteneur = new AvForm.FormFlottante.ConteneurTabForm();
            this.vTabPage1 = new VegaControl.VTabPage();
            this.browseCliDiffusion1 = new Clients.TabForms.BrowseCliDiffusion();
            this.vCompte = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vLabel1 = new VegaControl.VLabel();
            this.vGroupeCarte = new VegaControl.VGroupBox();
            this.avRechFileCarte = new AvTextBox.AvRechFile();
            this.vGroupBoxInfosComp = new VegaControl.VGroupBox();
            this.avComboMonthMM3 = new AvTextBox.AvComboMonth();
            this.avComboMonthMM2 = new AvTextBox.AvComboMonth();
            this.avComboMonthMM1 = new AvTextBox.AvComboMonth();
            this.vNumericUpDownAge = new VegaControl.VNumericUpDown();
            this.vNumericUpDownAA1 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vLabelEvt1 = new VegaControl.VLabel();
            this.vNumericUpDownJJ1 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vNumericUpDownAA3 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vLabelAge = new VegaControl.VLabel();
            this.vLabelNee = new VegaControl.VLabel();
            this.vLabelEvt2 = new VegaControl.VLabel();
            this.vNumericUpDownJJ2 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vNumericUpDownAA2 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vNumericUpDownJJ3 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vGroupBoxCriteres = new VegaControl.VGroupBox();
            this.vLabelCrit3 = new VegaControl.VLabel();
            this.vLabelCrit2 = new VegaControl.VLabel();
            this.vLabelCrit1 = new VegaControl.VLabel();
            this.vNumericUpDownCrit3 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vNumericUpDownCrit1 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vNumericUpDownCrit2 = new LienSGBDM.UIs.SchemaNumericUpDown();
            this.vSplitContainer1 = new VegaControl.VSplitContainer();
            this.vGroupBoxCoordTel.SuspendLayout();
            this.vGroupBoxSexe.SuspendLayout();
            this.vGroupMain.SuspendLayout();
            this.vTabFormConteneur.SuspendLayout();
            this.vTabPage1.SuspendLayout();
            this.vGroupeCarte.SuspendLayout();
            this.vGroupBoxInfosComp.SuspendLayout();
            this.vGroupBoxCriteres.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
            this.vSplitContainer1.Panel1.SuspendLayout();
            this.vSplitContainer1.Panel2.SuspendLayout();
            this.vSplitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vTextBoxPrenom
            // 
            this.vTextBoxPrenom.Affichage = ((LienSGBDM.UIs.SchemaTextBox.TAffichage)(2));
            this.vTextBoxPrenom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxPrenom.Champs = "prenom";
            this.vTextBoxPrenom.FileSchema = this.TableSchema;
            this.vTextBoxPrenom.ForceColor = false;
            this.vTextBoxPrenom.Location = new System.Drawing.Point(210, 35);
            this.vTextBoxPrenom.Name = "vTextBoxPrenom";
            this.vTextBoxPrenom.Size = new System.Drawing.Size(103, 20);
            this.vTextBoxPrenom.SupportTransparency = false;
            this.vTextBoxPrenom.TabIndex = 6;
            this.vTextBoxPrenom.TextInterieur = "";
            this.vTextBoxPrenom.TextChanged += new System.EventHandler(this.vTextBoxPrenom_TextChanged);
            this.vTextBoxPrenom.Leave += new System.EventHandler(this.vTextBoxPrenom_Leave);
            // 
            // vLabelPrenom
            // 
            this.vLabelPrenom.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelPrenom.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelPrenom.Location = new System.Drawing.Point(207, 16);
            this.vLabelPrenom.Name = "vLabelPrenom";
            this.vLabelPrenom.Size = new System.Drawing.Size(62, 16);
            this.vLabelPrenom.TabIndex = 5;
            this.vLabelPrenom.Text = "&Prénom";
            this.vLabelPrenom.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // vTextBoxNom
            // 
            this.vTextBoxNom.Affichage = ((LienSGBDM.UIs.SchemaTextBox.TAffichage)(4));
            this.vTextBoxNom.Champs = "nom";
            this.vTextBoxNom.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.vTextBoxNom.FileSchema = this.TableSchema;
            this.vTextBoxNom.ForceColor = false;
            this.vTextBoxNom.Location = new System.Drawing.Point(86, 35);
            this.vTextBoxNom.Name = "vTextBoxNom";
            this.vTextBoxNom.Size = new System.Drawing.Size(91, 20);
            this.vTextBoxNom.SupportTransparency = false;
            this.vTextBoxNom.TabIndex = 3;
            this.vTextBoxNom.TextInterieur = "";
            this.vTextBoxNom.TextChanged += new System.EventHandler(this.vTextBoxNom_TextChanged);
            this.vTextBoxNom.Leave += new System.EventHandler(this.vTextBoxNom_Leave);
            // 
            // vLabelNom
            // 
            this.vLabelNom.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelNom.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelNom.Location = new System.Drawing.Point(83, 16);
            this.vLabelNom.Name = "vLabelNom";
            this.vLabelNom.Size = new System.Drawing.Size(72, 16);
            this.vLabelNom.TabIndex = 2;
            this.vLabelNom.Text = "&Nom";
            this.vLabelNom.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // vLabelIdent
            // 
            this.vLabelIdent.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelIdent.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelIdent.Location = new System.Drawing.Point(6, 16);
            this.vLabelIdent.Name = "vLabelIdent";
            this.vLabelIdent.Size = new System.Drawing.Size(40, 16);
            this.vLabelIdent.TabIndex = 0;
            this.vLabelIdent.Text = "Id&ent.";
            this.vLabelIdent.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // vLabelTel2
            // 
            this.vLabelTel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelTel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelTel2.Location = new System.Drawing.Point(6, 59);
            this.vLabelTel2.Name = "vLabelTel2";
            this.vLabelTel2.Size = new System.Drawing.Size(109, 16);
            this.vLabelTel2.TabIndex = 2;
            this.vLabelTel2.Text = "Téléphone portable";
            this.vLabelTel2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // vLabelTel
            // 
            this.vLabelTel.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelTel.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelTel.Location = new System.Drawing.Point(166, 59);
            this.vLabelTel.Name = "vLabelTel";
            this.vLabelTel.Size = new System.Drawing.Size(103, 16);
            this.vLabelTel.TabIndex = 4;
            this.vLabelTel.Text = "Téléphone fixe";
            this.vLabelTel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vRadioButtonFemme
            // 
            this.vRadioButtonFemme.AutoSize = true;
            this.vRadioButtonFemme.BackColor = System.Drawing.SystemColors.Control;
            this.vRadioButtonFemme.Location = new System.Drawing.Point(190, 19);
            this.vRadioButtonFemme.Name = "vRadioButtonFemme";
            this.vRadioButtonFemme.Size = new System.Drawing.Size(59, 17);
            this.vRadioButtonFemme.TabIndex = 2;
            this.vRadioButtonFemme.TabStop = true;
            this.vRadioButtonFemme.Text = "&Femme";
            this.vRadioButtonFemme.UseVisualStyleBackColor = false;
            this.vRadioButtonFemme.CheckedChanged += new System.EventHandler(this.vRadioButtonFemme_CheckedChanged);
            // 
            // vRadioButtonInconnu
            // 
            this.vRadioButtonInconnu.AutoSize = true;
            this.vRadioButtonInconnu.BackColor = System.Drawing.SystemColors.Control;
            this.vRadioButtonInconnu.Location = new System.Drawing.Point(6, 17);
            this.vRadioButtonInconnu.Name = "vRadioButtonInconnu";
            this.vRadioButtonInconnu.Size = new System.Drawing.Size(64, 17);
            this.vRadioButtonInconnu.TabIndex = 0;
            this.vRadioButtonInconnu.TabStop = true;
            this.vRadioButtonInconnu.Text = "&Inconnu";
            this.vRadioButtonInconnu.UseVisualStyleBackColor = false;
            // 
            // vRadioButtonHomme
            // 
            this.vRadioButtonHomme.AutoSize = true;
            this.vRadioButtonHomme.BackColor = System.Drawing.SystemColors.Control;
            this.vRadioButtonHomme.Location = new System.Drawing.Point(96, 17);
            this.vRadioButtonHomme.Name = "vRadioButtonHomme";
            this.vRadioButtonHomme.Size = new System.Drawing.Size(61, 17);
            this.vRadioButtonHomme.TabIndex = 1;
            this.vRadioButtonHomme.TabStop = true;
            this.vRadioButtonHomme.Text = "&Homme";
            this.vRadioButtonHomme.UseVisualStyleBackColor = false;
            this.vRadioButtonHomme.CheckedChanged += new System.EventHandler(this.vRadioButtonHomme_CheckedChanged);
            // 
            // vGroupBoxCoordTel
            // 
            this.vGroupBoxCoordTel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBoxCoordTel.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxCoordTel.Controls.Add(this.avPhoneTelPortable);
            this.vGroupBoxCoordTel.Controls.Add(this.avPhoneTelBureau);
            this.vGroupBoxCoordTel.Controls.Add(this.vTextBoxEMail);
            this.vGroupBoxCoordTel.Controls.Add(this.vLabelEMail);
            this.vGroupBoxCoordTel.Controls.Add(this.vLabelTel);
            this.vGroupBoxCoordTel.Controls.Add(this.vLabelTel2);
            this.vGroupBoxCoordTel.Location = new System.Drawing.Point(0, 71);
            this.vGroupBoxCoordTel.Name = "vGroupBoxCoordTel";
            this.vGroupBoxCoordTel.Size = new System.Drawing.Size(319, 112);
            this.vGroupBoxCoordTel.TabIndex = 1;
            this.vGroupBoxCoordTel.TabStop = false;
            this.vGroupBoxCoordTel.Text = "Coordonnées téléphoni&ques";
            // 
            // avPhoneTelPortable
            // 
            this.avPhoneTelPortable.Affichage = ((LienSGBDM.UIs.SchemaTextBox.TAffichage)(0));
            this.avPhoneTelPortable.Champs = "tel1";
            this.avPhoneTelPortable.FileSchema = this.TableSchema;
            this.avPhoneTelPortable.ForceColor = false;
            this.avPhoneTelPortable.Location = new System.Drawing.Point(9, 78);
            this.avPhoneTelPortable.Name = "avPhoneTelPortable";
            this.avPhoneTelPortable.NoPays = null;
            this.avPhoneTelPortable.Number = "";
            this.avPhoneTelPortable.Size = new System.Drawing.Size(155, 20);
            this.avPhoneTelPortable.SupportTransparency = false;
            this.avPhoneTelPortable.TabIndex = 3;
            this.avPhoneTelPortable.TextInterieur = "";
            // 
            // avPhoneTelBureau
            // 
            this.avPhoneTelBureau.Affichage = ((LienSGBDM.UIs.SchemaTextBox.TAffichage)(0));
            this.avPhoneTelBureau.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.avPhoneTelBureau.Champs = "tel2";
            this.avPhoneTelBureau.FileSchema = this.TableSchema;
            this.avPhoneTelBureau.ForceColor = false;
            this.avPhoneTelBureau.Location = new System.Drawing.Point(169, 78);
            this.avPhoneTelBureau.Name = "avPhoneTelBureau";
            this.avPhoneTelBureau.NoPays = null;
            this.avPhoneTelBureau.Number = "";
            this.avPhoneTelBureau.Size = new System.Drawing.Size(143, 20);
            this.avPhoneTelBureau.SupportTransparency = false;
            this.avPhoneTelBureau.TabIndex = 5;
            this.avPhoneTelBureau.TextInterieur = "";
            // 
            // vTextBoxEMail
            // 
            this.vTextBoxEMail.Affichage = ((LienSGBDM.UIs.SchemaTextBox.TAffichage)(3));
            this.vTextBoxEMail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxEMail.Champs = "mail";
            this.vTextBoxEMail.FileSchema = this.TableSchema;
            this.vTextBoxEMail.ForceColor = false;
            this.vTextBoxEMail.Location = new System.Drawing.Point(9, 36);
            this.vTextBoxEMail.Name = "vTextBoxEMail";
            this.vTextBoxEMail.Size = new System.Drawing.Size(304, 20);
            this.vTextBoxEMail.SupportTransparency = false;
            this.vTextBoxEMail.TabIndex = 1;
            this.vTextBoxEMail.TextInterieur = "";
            // 
            // vLabelEMail
            // 
            this.vLabelEMail.AutoSize = true;
            this.vLabelEMail.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelEMail.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelEMail.Location = new System.Drawing.Point(6, 16);
            this.vLabelEMail.Name = "vLabelEMail";
            this.vLabelEMail.Size = new System.Drawing.Size(36, 13);
            this.vLabelEMail.TabIndex = 0;
            this.vLabelEMail.Text = "E-Mai&l";
            // 
            // vButtonCheckNames
            // 
            this.vButtonCheckNames.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vButtonCheckNames.IconSize = 32;
            this.vButtonCheckNames.ImageFromIconPack = null;
            this.vButtonCheckNames.Location = new System.Drawing.Point(183, 35);
            this.vButtonCheckNames.MultiLineLabel = true;
            this.vButtonCheckNames.Name = "vButtonCheckNames";
            this.vButtonCheckNames.Size = new System.Drawing.Size(21, 21);
            this.vButtonCheckNames.TabIndex = 4;
            this.vButtonCheckNames.TabStop = false;
            this.vButtonCheckNames.Text = "?";
            this.vButtonCheckNames.UseVisualStyleBackColor = true;
            this.vButtonCheckNames.Click += new System.EventHandler(this.vButtonCheckNames_Click);
            // 
            // vGroupBoxSexe
            // 
            this.vGroupBoxSexe.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxSexe.Controls.Add(this.vRadioButtonFemme);
            this.vGroupBoxSexe.Controls.Add(this.vRadioButtonInconnu);
            this.vGroupBoxSexe.Controls.Add(this.vRadioButtonHomme);
            this.vGroupBoxSexe.Location = new System.Drawing.Point(5, 9);
            this.vGroupBoxSexe.Name = "vGroupBoxSexe";
            this.vGroupBoxSexe.Size = new System.Drawing.Size(257, 43);
            this.vGroupBoxSexe.TabIndex = 0;
            this.vGroupBoxSexe.TabStop = false;
            this.vGroupBoxSexe.Text = "Sexe";
            // 
            // vGroupMain
            // 
            this.vGroupMain.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupMain.Controls.Add(this.vTextBoxIdent);
            this.vGroupMain.Controls.Add(this.vLabelIdent);
            this.vGroupMain.Controls.Add(this.vLabelNom);
            this.vGroupMain.Controls.Add(this.vTextBoxPrenom);
            this.vGroupMain.Controls.Add(this.vButtonCheckNames);
            this.vGroupMain.Controls.Add(this.vTextBoxNom);
            this.vGroupMain.Controls.Add(this.vLabelPrenom);
            this.vGroupMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.vGroupMain.Location = new System.Drawing.Point(0, 0);
            this.vGroupMain.Name = "vGroupMain";
            this.vGroupMain.Size = new System.Drawing.Size(319, 65);
            this.vGroupMain.TabIndex = 0;
            this.vGroupMain.TabStop = false;
            this.vGroupMain.Text = "Identifiant client";
            // 
            // vTextBoxIdent
            // 
            this.vTextBoxIdent.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.vTextBoxIdent.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vTextBoxIdent.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.vTextBoxIdent.DropDownWidth = 250;
            this.vTextBoxIdent.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vTextBoxIdent.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vTextBoxIdent.FormattingEnabled = true;
            this.vTextBoxIdent.Location = new System.Drawing.Point(9, 34);
            this.vTextBoxIdent.Name = "vTextBoxIdent";
            this.vTextBoxIdent.Size = new System.Drawing.Size(71, 21);
            this.vTextBoxIdent.TabIndex = 1;
            this.vTextBoxIdent.Leave += new System.EventHandler(this.vTextBoxIdent_Leave);
            // 
            // vTabFormConteneur
            // 
            this.vTabFormConteneur.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vTabFormConteneur.Controls.Add(this.vTabPage1);
            this.vTabFormConteneur.Location = new System.Drawing.Point(0, 189);
            this.vTabFormConteneur.Name = "vTabFormConteneur";
            this.vTabFormConteneur.SelectedIndex = 0;
            this.vTabFormConteneur.Size = new System.Drawing.Size(639, 256);
            this.vTabFormConteneur.TabIndex = 1;
            // 
            // vTabPage1
            // 
            this.vTabPage1.Controls.Add(this.browseCliDiffusion1);
            this.vTabPage1.Controls.Add(this.vCompte);
            this.vTabPage1.Controls.Add(this.vLabel1);
            this.vTabPage1.Controls.Add(this.vGroupeCarte);
            this.vTabPage1.Controls.Add(this.vGroupBoxSexe);
            this.vTabPage1.Location = new System.Drawing.Point(4, 23);
            this.vTabPage1.Name = "vTabPage1";
            this.vTabPage1.Size = new System.Drawing.Size(631, 229);
            this.vTabPage1.TabIndex = 0;
            this.vTabPage1.Text = "Informations complémentaires";
            // 
            // browseCliDiffusion1
            // 
            this.browseCliDiffusion1.ActiveSelection = false;
            this.browseCliDiffusion1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.browseCliDiffusion1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browseCliDiffusion1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browseCliDiffusion1.BClone = null;
            this.browseCliDiffusion1.BCreer = null;
            this.browseCliDiffusion1.BModifier = null;
            this.browseCliDiffusion1.BSelect = null;
            this.browseCliDiffusion1.BSupprimer = null;
            this.browseCliDiffusion1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browseCliDiffusion1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browseCliDiffusion1.ColorGrille = System.Drawing.Color.LightGray;
            this.browseCliDiffusion1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.browseCliDiffusion1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browseCliDiffusion1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.browseCliDiffusion1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browseCliDiffusion1.FenetrePop = false;
            this.browseCliDiffusion1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browseCliDiffusion1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browseCliDiffusion1.Location = new System.Drawing.Point(268, 9);
            this.browseCliDiffusion1.Metro = false;
            this.browseCliDiffusion1.Name = "browseCliDiffusion1";
            this.browseCliDiffusion1.SelectNiveauTree = 0;
            this.browseCliDiffusion1.Size = new System.Drawing.Size(360, 217);
            this.browseCliDiffusion1.TabIndex = 4;
            this.browseCliDiffusion1.TailleHeader = 6;
            this.browseCliDiffusion1.Tailleligne = 4;
            this.browseCliDiffusion1.TailleSupHeader = 6;
            this.browseCliDiffusion1.Text = "browseCliDiffusion1";
            this.browseCliDiffusion1.TreeColumn = null;
            this.browseCliDiffusion1.TypeFormSaisie = "";
            // 
            // vCompte
            // 
            this.vCompte.BackColor = System.Drawing.SystemColors.Window;
            this.vCompte.Champs = "comptedepart";
            this.vCompte.FileSchema = this.TableSchema;
            this.vCompte.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vCompte.Location = new System.Drawing.Point(165, 104);
            this.vCompte.Name = "vCompte";
            this.vCompte.Negatif = true;
            this.vCompte.Size = new System.Drawing.Size(97, 21);
            this.vCompte.TabIndex = 3;
            this.vToolTip.SetToolTip(this.vCompte, "Valeur d'équilibrage des crédits. (saisir la somme que le client vous doit)");
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(8, 104);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(151, 21);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Compte débiteur de départ";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vGroupeCarte
            // 
            this.vGroupeCarte.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupeCarte.Controls.Add(this.avRechFileCarte);
            this.vGroupeCarte.Location = new System.Drawing.Point(5, 58);
            this.vGroupeCarte.Name = "vGroupeCarte";
            this.vGroupeCarte.Size = new System.Drawing.Size(257, 43);
            this.vGroupeCarte.TabIndex = 1;
            this.vGroupeCarte.TabStop = false;
            this.vGroupeCarte.Text = "T&ype de carte client par défaut";
            // 
            // avRechFileCarte
            // 
            this.avRechFileCarte.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileCarte.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileCarte.IgnoreRef = "";
            this.avRechFileCarte.Location = new System.Drawing.Point(6, 16);
            this.avRechFileCarte.MaxLength = 0;
            this.avRechFileCarte.Name = "avRechFileCarte";
            this.avRechFileCarte.Size = new System.Drawing.Size(243, 20);
            this.avRechFileCarte.TabIndex = 0;
            this.avRechFileCarte.TableToUse = ((AvTextBox.AvRechFile.table)(31));
            // 
            // vGroupBoxInfosComp
            // 
            this.vGroupBoxInfosComp.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxInfosComp.Controls.Add(this.avComboMonthMM3);
            this.vGroupBoxInfosComp.Controls.Add(this.avComboMonthMM2);
            this.vGroupBoxInfosComp.Controls.Add(this.avComboMonthMM1);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownAge);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownAA1);
            this.vGroupBoxInfosComp.Controls.Add(this.vLabelEvt1);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownJJ1);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownAA3);
            this.vGroupBoxInfosComp.Controls.Add(this.vLabelAge);
            this.vGroupBoxInfosComp.Controls.Add(this.vLabelNee);
            this.vGroupBoxInfosComp.Controls.Add(this.vLabelEvt2);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownJJ2);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownAA2);
            this.vGroupBoxInfosComp.Controls.Add(this.vNumericUpDownJJ3);
            this.vGroupBoxInfosComp.Dock = System.Windows.Forms.DockStyle.Top;
            this.vGroupBoxInfosComp.Location = new System.Drawing.Point(0, 0);
            this.vGroupBoxInfosComp.Name = "vGroupBoxInfosComp";
            this.vGroupBoxInfosComp.Size = new System.Drawing.Size(316, 126);
            this.vGroupBoxInfosComp.TabIndex = 1;
            this.vGroupBoxInfosComp.TabStop = false;
            this.vGroupBoxInfosComp.Text = "Principales &dates";
            // 
            // avComboMonthMM3
            // 
            this.avComboMonthMM3.BackColor = System.Drawing.SystemColors.Control;
            this.avComboMonthMM3.Location = new System.Drawing.Point(160, 96);
            this.avComboMonthMM3.MaximumSize = new System.Drawing.Size(10000, 21);
            this.avComboMonthMM3.MinimumSize = new System.Drawing.Size(10, 21);
            this.avComboMonthMM3.Name = "avComboMonthMM3";
            this.avComboMonthMM3.Size = new System.Drawing.Size(94, 21);
            this.avComboMonthMM3.TabIndex = 12;
            // 
            // avComboMonthMM2
            // 
            this.avComboMonthMM2.BackColor = System.Drawing.SystemColors.Control;
            this.avComboMonthMM2.Location = new System.Drawing.Point(160, 70);
            this.avComboMonthMM2.MaximumSize = new System.Drawing.Size(10000, 21);
            this.avComboMonthMM2.MinimumSize = new System.Drawing.Size(10, 21);
            this.avComboMonthMM2.Name = "avComboMonthMM2";
            this.avComboMonthMM2.Size = new System.Drawing.Size(94, 21);
            this.avComboMonthMM2.TabIndex = 8;
            // 
            // avComboMonthMM1
            // 
            this.avComboMonthMM1.BackColor = System.Drawing.SystemColors.Control;
            this.avComboMonthMM1.Location = new System.Drawing.Point(160, 19);
            this.avComboMonthMM1.MaximumSize = new System.Drawing.Size(10000, 21);
            this.avComboMonthMM1.MinimumSize = new System.Drawing.Size(10, 21);
            this.avComboMonthMM1.Name = "avComboMonthMM1";
            this.avComboMonthMM1.Size = new System.Drawing.Size(94, 21);
            this.avComboMonthMM1.TabIndex = 2;
            this.avComboMonthMM1.DataChanged += new System.EventHandler(this.avComboMonth1_DataChanged);
            // 
            // vNumericUpDownAge
            // 
            this.vNumericUpDownAge.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownAge.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownAge.Location = new System.Drawing.Point(108, 43);
            this.vNumericUpDownAge.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.vNumericUpDownAge.Name = "vNumericUpDownAge";
            this.vNumericUpDownAge.Size = new System.Drawing.Size(46, 20);
            this.vNumericUpDownAge.TabIndex = 5;
            // 
            // vNumericUpDownAA1
            // 
            this.vNumericUpDownAA1.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownAA1.Champs = "aa1";
            this.vNumericUpDownAA1.FileSchema = this.TableSchema;
            this.vNumericUpDownAA1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownAA1.Location = new System.Drawing.Point(260, 20);
            this.vNumericUpDownAA1.Name = "vNumericUpDownAA1";
            this.vNumericUpDownAA1.Size = new System.Drawing.Size(50, 20);
            this.vNumericUpDownAA1.TabIndex = 3;
            this.vNumericUpDownAA1.ThousandsSeparator = false;
            this.vNumericUpDownAA1.ValueChanged += new System.EventHandler(this.vNumericUpDownAA1_ValueChanged);
            // 
            // vLabelEvt1
            // 
            this.vLabelEvt1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelEvt1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelEvt1.Location = new System.Drawing.Point(6, 69);
            this.vLabelEvt1.Name = "vLabelEvt1";
            this.vLabelEvt1.Size = new System.Drawing.Size(97, 20);
            this.vLabelEvt1.TabIndex = 6;
            this.vLabelEvt1.Text = "Evènement 1";
            this.vLabelEvt1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vNumericUpDownJJ1
            // 
            this.vNumericUpDownJJ1.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownJJ1.Champs = "jj1";
            this.vNumericUpDownJJ1.FileSchema = this.TableSchema;
            this.vNumericUpDownJJ1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownJJ1.Location = new System.Drawing.Point(108, 19);
            this.vNumericUpDownJJ1.Name = "vNumericUpDownJJ1";
            this.vNumericUpDownJJ1.Size = new System.Drawing.Size(46, 20);
            this.vNumericUpDownJJ1.TabIndex = 1;
            this.vNumericUpDownJJ1.ValueChanged += new System.EventHandler(this.vNumericUpDownJJ1_ValueChanged);
            // 
            // vNumericUpDownAA3
            // 
            this.vNumericUpDownAA3.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownAA3.Champs = "aa3";
            this.vNumericUpDownAA3.FileSchema = this.TableSchema;
            this.vNumericUpDownAA3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownAA3.Location = new System.Drawing.Point(260, 96);
            this.vNumericUpDownAA3.Name = "vNumericUpDownAA3";
            this.vNumericUpDownAA3.Size = new System.Drawing.Size(50, 20);
            this.vNumericUpDownAA3.TabIndex = 13;
            this.vNumericUpDownAA3.ThousandsSeparator = false;
            this.vNumericUpDownAA3.ValueChanged += new System.EventHandler(this.vNumericUpDownAA3_ValueChanged);
            // 
            // vLabelAge
            // 
            this.vLabelAge.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelAge.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelAge.Location = new System.Drawing.Point(6, 43);
            this.vLabelAge.Name = "vLabelAge";
            this.vLabelAge.Size = new System.Drawing.Size(80, 20);
            this.vLabelAge.TabIndex = 4;
            this.vLabelAge.Text = "Age";
            this.vLabelAge.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabelNee
            // 
            this.vLabelNee.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelNee.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelNee.Location = new System.Drawing.Point(6, 19);
            this.vLabelNee.Name = "vLabelNee";
            this.vLabelNee.Size = new System.Drawing.Size(80, 20);
            this.vLabelNee.TabIndex = 0;
            this.vLabelNee.Text = "Né(e) le";
            this.vLabelNee.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabelEvt2
            // 
            this.vLabelEvt2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelEvt2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelEvt2.Location = new System.Drawing.Point(6, 97);
            this.vLabelEvt2.Name = "vLabelEvt2";
            this.vLabelEvt2.Size = new System.Drawing.Size(97, 20);
            this.vLabelEvt2.TabIndex = 10;
            this.vLabelEvt2.Text = "Evènement 2";
            this.vLabelEvt2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vNumericUpDownJJ2
            // 
            this.vNumericUpDownJJ2.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownJJ2.Champs = "jj2";
            this.vNumericUpDownJJ2.FileSchema = this.TableSchema;
            this.vNumericUpDownJJ2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownJJ2.Location = new System.Drawing.Point(108, 69);
            this.vNumericUpDownJJ2.Name = "vNumericUpDownJJ2";
            this.vNumericUpDownJJ2.Size = new System.Drawing.Size(46, 20);
            this.vNumericUpDownJJ2.TabIndex = 7;
            this.vNumericUpDownJJ2.ValueChanged += new System.EventHandler(this.vNumericUpDownJJ2_ValueChanged);
            // 
            // vNumericUpDownAA2
            // 
            this.vNumericUpDownAA2.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownAA2.Champs = "aa2";
            this.vNumericUpDownAA2.FileSchema = this.TableSchema;
            this.vNumericUpDownAA2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownAA2.Location = new System.Drawing.Point(260, 69);
            this.vNumericUpDownAA2.Name = "vNumericUpDownAA2";
            this.vNumericUpDownAA2.Size = new System.Drawing.Size(50, 20);
            this.vNumericUpDownAA2.TabIndex = 9;
            this.vNumericUpDownAA2.ThousandsSeparator = false;
            this.vNumericUpDownAA2.ValueChanged += new System.EventHandler(this.vNumericUpDownAA2_ValueChanged);
            // 
            // vNumericUpDownJJ3
            // 
            this.vNumericUpDownJJ3.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownJJ3.Champs = "jj3";
            this.vNumericUpDownJJ3.FileSchema = this.TableSchema;
            this.vNumericUpDownJJ3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownJJ3.Location = new System.Drawing.Point(108, 97);
            this.vNumericUpDownJJ3.Name = "vNumericUpDownJJ3";
            this.vNumericUpDownJJ3.Size = new System.Drawing.Size(46, 20);
            this.vNumericUpDownJJ3.TabIndex = 11;
            this.vNumericUpDownJJ3.ValueChanged += new System.EventHandler(this.vNumericUpDownJJ3_ValueChanged);
            // 
            // vGroupBoxCriteres
            // 
            this.vGroupBoxCriteres.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBoxCriteres.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBoxCriteres.Controls.Add(this.vLabelCrit3);
            this.vGroupBoxCriteres.Controls.Add(this.vLabelCrit2);
            this.vGroupBoxCriteres.Controls.Add(this.vLabelCrit1);
            this.vGroupBoxCriteres.Controls.Add(this.vNumericUpDownCrit3);
            this.vGroupBoxCriteres.Controls.Add(this.vNumericUpDownCrit1);
            this.vGroupBoxCriteres.Controls.Add(this.vNumericUpDownCrit2);
            this.vGroupBoxCriteres.Location = new System.Drawing.Point(0, 132);
            this.vGroupBoxCriteres.Name = "vGroupBoxCriteres";
            this.vGroupBoxCriteres.Size = new System.Drawing.Size(316, 51);
            this.vGroupBoxCriteres.TabIndex = 0;
            this.vGroupBoxCriteres.TabStop = false;
            // 
            // vLabelCrit3
            // 
            this.vLabelCrit3.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelCrit3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelCrit3.Location = new System.Drawing.Point(209, 4);
            this.vLabelCrit3.Name = "vLabelCrit3";
            this.vLabelCrit3.Size = new System.Drawing.Size(60, 17);
            this.vLabelCrit3.TabIndex = 4;
            this.vLabelCrit3.Text = "Critères 3";
            this.vLabelCrit3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabelCrit2
            // 
            this.vLabelCrit2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelCrit2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelCrit2.Location = new System.Drawing.Point(106, 4);
            this.vLabelCrit2.Name = "vLabelCrit2";
            this.vLabelCrit2.Size = new System.Drawing.Size(60, 17);
            this.vLabelCrit2.TabIndex = 2;
            this.vLabelCrit2.Text = "Critères 2";
            this.vLabelCrit2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabelCrit1
            // 
            this.vLabelCrit1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelCrit1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelCrit1.Location = new System.Drawing.Point(3, 4);
            this.vLabelCrit1.Name = "vLabelCrit1";
            this.vLabelCrit1.Size = new System.Drawing.Size(60, 17);
            this.vLabelCrit1.TabIndex = 0;
            this.vLabelCrit1.Text = "C&ritères 1";
            this.vLabelCrit1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vNumericUpDownCrit3
            // 
            this.vNumericUpDownCrit3.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownCrit3.Champs = "crit3";
            this.vNumericUpDownCrit3.FileSchema = this.TableSchema;
            this.vNumericUpDownCrit3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownCrit3.Location = new System.Drawing.Point(212, 24);
            this.vNumericUpDownCrit3.Name = "vNumericUpDownCrit3";
            this.vNumericUpDownCrit3.Size = new System.Drawing.Size(98, 21);
            this.vNumericUpDownCrit3.TabIndex = 5;
            // 
            // vNumericUpDownCrit1
            // 
            this.vNumericUpDownCrit1.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownCrit1.Champs = "crit1";
            this.vNumericUpDownCrit1.FileSchema = this.TableSchema;
            this.vNumericUpDownCrit1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownCrit1.Location = new System.Drawing.Point(6, 24);
            this.vNumericUpDownCrit1.Name = "vNumericUpDownCrit1";
            this.vNumericUpDownCrit1.Size = new System.Drawing.Size(97, 21);
            this.vNumericUpDownCrit1.TabIndex = 1;
            // 
            // vNumericUpDownCrit2
            // 
            this.vNumericUpDownCrit2.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDownCrit2.Champs = "crit2";
            this.vNumericUpDownCrit2.FileSchema = this.TableSchema;
            this.vNumericUpDownCrit2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDownCrit2.Location = new System.Drawing.Point(109, 24);
            this.vNumericUpDownCrit2.Name = "vNumericUpDownCrit2";
            this.vNumericUpDownCrit2.Size = new System.Drawing.Size(97, 21);
            this.vNumericUpDownCrit2.TabIndex = 3;
            // 
            // vSplitContainer1
            // 
            this.vSplitContainer1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Dock = System.Windows.Forms.DockStyle.Top;
            this.vSplitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.vSplitContainer1.IsSplitterFixed = true;
            this.vSplitContainer1.Location = new System.Drawing.Point(0, 0);
            this.vSplitContainer1.Name = "vSplitContainer1";
            // 
            // vSplitContainer1.Panel1
            // 
            this.vSplitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Panel1.Controls.Add(this.vGroupMain);
            this.vSplitContainer1.Panel1.Controls.Add(this.vGroupBoxCoordTel);
            // 
            // vSplitContainer1.Panel2
            // 
            this.vSplitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Panel2.Controls.Add(this.vGroupBoxCriteres);
            this.vSplitContainer1.Panel2.Controls.Add(this.vGroupBoxInfosComp);
            this.vSplitContainer1.Size = new System.Drawing.Size(639, 183);
            this.vSplitContainer1.SplitterDistance = 319;
            this.vSplitContainer1.TabIndex = 0;
            this.vSplitContainer1.TabStop = false;
            // 
            // MembreModif
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vSplitContainer1);
            this.Controls.Add(this.vTabFormConteneur);
            this.MinimumSize = new System.Drawing.Size(639, 445);
            this.Name = "MembreModif";
            this.ParentResizable = true;
            this.Size = new System.Drawing.Size(639, 445);
            this.Resize += new System.EventHandler(this.MembreModif_Resize);
            this.vGroupBoxCoordTel.ResumeLayout(false);
            this.vGroupBoxCoordTel.PerformLayout();
            this.vGroupBoxSexe.ResumeLayout(false);
            this.vGroupBoxSexe.PerformLayout();
            this.vGroupMain.ResumeLayout(false);
            this.vGroupMain.PerformLayout();
            this.vTabFormConteneur.ResumeLayout(false);
            this.vTabPage1.ResumeLayout(false);
            this.vGroupeCarte.ResumeLayout(false);
            this.vGroupBoxInfosComp.ResumeLayout(false);
            this.vGroupBoxCriteres.ResumeLayout(false);
            this.vSplitContainer1.Panel1.ResumeLayout(false);
            this.vSplitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
            this.vSplitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
