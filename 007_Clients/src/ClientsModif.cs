/*
 * Edits a client on the sale screen through a MetierClient, the member together with his family
 * address and the other members of the family. ModificationMetier or CreationMetier builds
 * _MetierClient. DataLoaded copies its values into the controls and PrepareData copies them back
 * through its setters, which normalise the text. CheckData runs its check and points each mapped
 * error at a field. _MetierClient is the state these overrides share, so one of the two builders
 * has to run before the others use it. The constructor lays out the controls, fills the title list
 * from the user's parameters and disables the personal-data fields that are not authorised.
 */
using System;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using torbeZo;

namespace Clients
{
    /// <summary>
    /// The client (family) record panel of the sale screen (F3 "new client", F4 and the e-mail
    /// change on a member's sale): the member with his client family, its address and the other
    /// members of the family (torbeZo.MetierClient). Its reference is the member's number. The
    /// member panel shares its rule on the RGPD authorisations: a field the station's parameters
    /// do not authorise is disabled.
    /// </summary>
    public partial class ClientsModif : TemplateRecord.RecordMetier
    {
        /// <summary>
        /// Null until ModificationMetier or CreationMetier sets it.
        /// </summary>
        internal MetierClient _MetierClient;
        private VegaControl.VGroupBox vGroupMain;
        private VegaControl.VLabel vLabelIdent;
        private VegaControl.VComboBox vTextBoxIdent;
        private VegaControl.VLabel vLabelNom;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxNom;
        private VegaControl.VLabel vLabelPrenom;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxPrenom;
        private VegaControl.VLabel vLabelRaisonSociale;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxRaisonSociale;
        private VegaControl.VGroupBox vGroupBoxAdresse;
        private VegaControl.VTextBox vTextBoxAdresse1;
        private VegaControl.VTextBox vTextBoxAdresse2;
        private VegaControl.VTextBox vTextBoxAdresse3;
        private VegaControl.VLabel vLabelCodePostal;
        private VegaControl.VTextBox vTextBoxCodePostal;
        private VegaControl.VLabel vLabelVille;
        private VegaControl.VTextBox vTextBoxVille;
        private VegaControl.VGroupBox vGroupBoxCoordTel;
        private VegaControl.VLabel vLabelTel2;
        private AvTextBox.AvPhone avPhoneTelPortable;
        private VegaControl.VLabel vLabelTel;
        private AvTextBox.AvPhone avPhoneTelBureau;
        private VegaControl.VLabel vLabelEMail;
        private LienSGBDM.UIs.SchemaTextBox vTextBoxEMail;
        private VegaControl.VGroupBox vGroupBoxMembres;
        private ListBox vListeMembres;

        public ClientsModif()
        {
            InitializeComponent();
            // The titles as the member panel offers them ('|', ';' or ',' between them).
            foreach (string s in (Parametre.CurrentUser.Params.GetString("ParamsIdentDefaut") ?? "").Split('|', ';', ','))
                if (s.Trim() != "") vTextBoxIdent.Items.Add(s.Trim());
            // Without ParamsIdentLibre only a listed title can be chosen, and free text is not
            // accepted.
            if (!Parametre.CurrentUser.Params.GetBool("ParamsIdentLibre")) vTextBoxIdent.DropDownStyle = ComboBoxStyle.DropDownList;

            #region params RGPD
            // Runs after InitializeComponent, since the controls must exist before they can be
            // disabled.
            EnableParametre("AutorisationRGPDEmail", vLabelEMail, vTextBoxEMail);
            EnableParametre("AutorisationRGPDTelPortable", vLabelTel2, avPhoneTelPortable);
            EnableParametre("AutorisationRGPDTelfixe", vLabelTel, avPhoneTelBureau);
            #endregion
        }

        /// <summary>
        /// Enables the controls of a personal-data field when its authorisation parameter
        /// (AutorisationRGPD...) is on. A parameter never set leaves the field authorised.
        /// </summary>
        public static void EnableParametre(string Parametre, params Control[] Controles)
        {
            var p = global::Parametre.CurrentUser.Params;
            string valeur = p?.GetString(Parametre);
            // An unset or empty parameter counts as authorised, and GetBool is called only when
            // the parameter has a value. "&& c.Enabled" means this can only disable a control,
            // never re-enable one that is already off.
            bool autorise = string.IsNullOrEmpty(valeur) || p.GetBool(Parametre);
            foreach (var c in Controles)
                if (c != null) c.Enabled = autorise && c.Enabled;
        }

        protected override bool CheckData()
        {
            // The handler runs once per error code. Only codes 1, 5, 6, 13 and 14 point at a
            // control, and any other code gets no field here.
            return _MetierClient.CheckData(new ContexteFrontEnd(new TemplateObjet.ProgressTraitment()), delegate (object sender, CMetier.CheckDataEventArgs e) {
                switch (e.Erreur) {
                    case 1: new VCtrlHotSpot(vTextBoxNom, 150994945); break;
                    case 5: new VCtrlHotSpot(vTextBoxEMail, 150994970); break;
                    case 6: new VCtrlHotSpot(vTextBoxNom, 150994989); break;
                    case 13: new VCtrlHotSpot(avPhoneTelPortable, 150995093); break;
                    case 14: new VCtrlHotSpot(avPhoneTelBureau, 150995093); break;
                }
            });
        }

        protected override CMetier ModificationMetier(SQLDirectReader LoadingTraitment)
        {
            var c = new ContexteFrontEnd(LoadingTraitment);
            // _Reference holds the member number as text.
            _MetierClient = MetierClient.LoadFromClient(c, Convert.ToInt64(_Reference));
            _MetierClient.ForceInsertionImport = false;
            // AddRange appends, so the list shows the family members loaded with this client.
            vListeMembres.Items.AddRange(_MetierClient.GetMembresFamille(c).ToArray());
            return _MetierClient;
        }

        protected override CMetier CreationMetier()
        {
            // A new client is the head of a new family, with his first card of the default type.
            _MetierClient = MetierClient.CreateClient(new ContexteFrontEnd(new TemplateObjet.ProgressTraitment()));
            _MetierClient.ForceInsertionImport = false;
            // CarteDefaut is text: "3" sets card type 3, while an empty or non-numeric value sets
            // no type at all.
            if (long.TryParse(Parametre.CurrentUser.Params.LocalComportement.OptionClient.CarteDefaut, out long carte))
                _MetierClient.SetNoTypeCarte(carte);
            return _MetierClient;
        }

        protected override void OnOpeningCreation()
        {
            base.OnOpeningCreation();
            // The title box gets focus first because the sex of a new client is taken from it in
            // PrepareData.
            vTextBoxIdent.Focus();
        }

        protected override String GetSQLTableName() => "membre";

        protected override String GetTitleOnCreate() => LoadPack.Translate("Création d'un client");

        protected override String GetTitleOnUpdate() => LoadPack.Translate("Modification d'un client");

        protected override void DataLoaded(object LoadedData)
        {
            vTextBoxIdent.Text = _MetierClient.GetMembreIdent();
            // Shown in upper case, as SetMembreNom stores it.
            vTextBoxNom.Text = _MetierClient.GetMembreNom().ToUpper();
            vTextBoxPrenom.Text = _MetierClient.GetMembrePrenom();
            vTextBoxRaisonSociale.Text = _MetierClient.GetMembreRaisonSocial();
            vTextBoxAdresse1.Text = _MetierClient.GetAdressesAdresse1();
            vTextBoxAdresse2.Text = _MetierClient.GetAdressesAdresse2();
            vTextBoxAdresse3.Text = _MetierClient.GetAdressesAdresse3();
            vTextBoxCodePostal.Text = _MetierClient.GetAdressesCodePostal();
            vTextBoxVille.Text = _MetierClient.GetAdressesVille();
            avPhoneTelPortable.Number = _MetierClient.GetMembreTel1();
            avPhoneTelBureau.Number = _MetierClient.GetMembreTel2();
            vTextBoxEMail.Text = _MetierClient.GetMembreMail();
        }

        protected override void PrepareData()
        {
            // The base step runs first, then every field is written back whether or not it was
            // changed.
            base.PrepareData();
            _MetierClient.SetMembreIdent(vTextBoxIdent.Text);
            _MetierClient.SetMembreNom(vTextBoxNom.Text);
            _MetierClient.SetMembrePrenom(vTextBoxPrenom.Text);
            _MetierClient.SetMembreRaisonSocial(vTextBoxRaisonSociale.Text);
            _MetierClient.SetAdressesAdresse1(vTextBoxAdresse1.Text);
            _MetierClient.SetAdressesAdresse2(vTextBoxAdresse2.Text);
            _MetierClient.SetAdressesAdresse3(vTextBoxAdresse3.Text);
            _MetierClient.SetAdressesCodePostal(vTextBoxCodePostal.Text);
            _MetierClient.SetAdressesVille(vTextBoxVille.Text);
            _MetierClient.SetMembreTel1(avPhoneTelPortable.Number);
            _MetierClient.SetMembreTel2(avPhoneTelBureau.Number);
            _MetierClient.SetMembreMail(vTextBoxEMail.Text);
            // For a client already stored, the sex and the family label keep their values.
            if (!IsInCreation) return;
            // As on the member panel, the title of a new client gives his sex; his new family takes his name.
            string t = vTextBoxIdent.Text.ToUpper();
            // The title is compared upper-cased: "Mme" becomes "MME" and gives Femme, "mr." gives
            // Homme, and "Dr" or an empty title gives NonDefini.
            _MetierClient.SetMembreSexe(Array.IndexOf(new[] { "M", "MR", "M.", "MR." }, t) >= 0 ? TemplateObjet.Sexe.Homme
                : Array.IndexOf(new[] { "MME", "MRS", "MLLE", "MISS", "MME.", "MRS.", "MLLE.", "MISS." }, t) >= 0 ? TemplateObjet.Sexe.Femme : TemplateObjet.Sexe.NonDefini);
            // Built from the raw box text, not trimmed, for example "NOM Prénom".
            _MetierClient.SetFamilleClientLibelle(vTextBoxNom.Text + " " + vTextBoxPrenom.Text);
        }

        /// <summary>A label and its box at (x, y) of a group, the label above the box.</summary>
        static T Champ<T>(Control Groupe, VegaControl.VLabel Label, string Texte, T Boite, int X, int Y, int Largeur) where T : Control
        {
            // The label sits 3 px left of the box and 19 px above it, 16 px high and as wide as
            // the box. For Nom at (86, 35, width 150) the label lands at (83, 16). With a null
            // label only the box is added.
            if (Label != null)
            {
                Label.Text = Texte;
                Label.Location = new System.Drawing.Point(X - 3, Y - 19);
                Label.Size = new System.Drawing.Size(Largeur, 16);
                Label.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                Groupe.Controls.Add(Label);
            }
            Boite.Location = new System.Drawing.Point(X, Y);
            Boite.Size = new System.Drawing.Size(Largeur, 20);
            Groupe.Controls.Add(Boite);
            return Boite;
        }

        /// <summary>
        /// The four groups stack down the panel at y 3, 114, 267 and 376, and each height ends
        /// before the next one starts: 3+108=111, 114+150=264, 267+106=373 and 376+100=476, inside
        /// the 480 px panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.vGroupMain = new VegaControl.VGroupBox { Text = LoadPack.Translate("Client"), Location = new System.Drawing.Point(3, 3), Size = new System.Drawing.Size(420, 108) };
            this.vLabelIdent = new VegaControl.VLabel();
            this.vTextBoxIdent = Champ(vGroupMain, vLabelIdent, LoadPack.Translate("Id&ent."), new VegaControl.VComboBox { Name = "vTextBoxIdent" }, 9, 35, 65);
            this.vLabelNom = new VegaControl.VLabel();
            this.vTextBoxNom = Champ(vGroupMain, vLabelNom, LoadPack.Translate("&Nom"), new LienSGBDM.UIs.SchemaTextBox { Name = "vTextBoxNom", Champs = "nom", FileSchema = this.TableSchema, Affichage = LienSGBDM.UIs.SchemaTextBox.TAffichage.Nom }, 86, 35, 150);
            this.vLabelPrenom = new VegaControl.VLabel();
            this.vTextBoxPrenom = Champ(vGroupMain, vLabelPrenom, LoadPack.Translate("&Prénom"), new LienSGBDM.UIs.SchemaTextBox { Name = "vTextBoxPrenom", Champs = "prenom", FileSchema = this.TableSchema, Affichage = LienSGBDM.UIs.SchemaTextBox.TAffichage.PremiereMajuscule }, 248, 35, 160);
            this.vLabelRaisonSociale = new VegaControl.VLabel();
            this.vTextBoxRaisonSociale = Champ(vGroupMain, vLabelRaisonSociale, LoadPack.Translate("&Raison sociale"), new LienSGBDM.UIs.SchemaTextBox { Name = "vTextBoxRaisonSociale", Champs = "raisonsociale", FileSchema = this.TableSchema }, 9, 78, 399);

            this.vGroupBoxAdresse = new VegaControl.VGroupBox { Text = LoadPack.Translate("Adresse"), Location = new System.Drawing.Point(3, 114), Size = new System.Drawing.Size(420, 150) };
            this.vTextBoxAdresse1 = Champ(vGroupBoxAdresse, null, "", new VegaControl.VTextBox { Name = "vTextBoxAdresse1" }, 9, 19, 399);
            this.vTextBoxAdresse2 = Champ(vGroupBoxAdresse, null, "", new VegaControl.VTextBox { Name = "vTextBoxAdresse2" }, 9, 43, 399);
            this.vTextBoxAdresse3 = Champ(vGroupBoxAdresse, null, "", new VegaControl.VTextBox { Name = "vTextBoxAdresse3" }, 9, 67, 399);
            this.vLabelCodePostal = new VegaControl.VLabel();
            this.vTextBoxCodePostal = Champ(vGroupBoxAdresse, vLabelCodePostal, LoadPack.Translate("Code postal"), new VegaControl.VTextBox { Name = "vTextBoxCodePostal" }, 9, 117, 80);
            this.vLabelVille = new VegaControl.VLabel();
            this.vTextBoxVille = Champ(vGroupBoxAdresse, vLabelVille, LoadPack.Translate("Ville"), new VegaControl.VTextBox { Name = "vTextBoxVille" }, 100, 117, 308);

            this.vGroupBoxCoordTel = new VegaControl.VGroupBox { Text = LoadPack.Translate("Coordonnées"), Location = new System.Drawing.Point(3, 267), Size = new System.Drawing.Size(420, 106) };
            this.vLabelTel2 = new VegaControl.VLabel();
            this.avPhoneTelPortable = Champ(vGroupBoxCoordTel, vLabelTel2, LoadPack.Translate("Téléphone portable"), new AvTextBox.AvPhone { Name = "avPhoneTelPortable", Champs = "tel1", FileSchema = this.TableSchema }, 9, 35, 190);
            this.vLabelTel = new VegaControl.VLabel();
            this.avPhoneTelBureau = Champ(vGroupBoxCoordTel, vLabelTel, LoadPack.Translate("Téléphone fixe"), new AvTextBox.AvPhone { Name = "avPhoneTelBureau", Champs = "tel2", FileSchema = this.TableSchema }, 218, 35, 190);
            this.vLabelEMail = new VegaControl.VLabel();
            this.vTextBoxEMail = Champ(vGroupBoxCoordTel, vLabelEMail, LoadPack.Translate("E-&mail"), new LienSGBDM.UIs.SchemaTextBox { Name = "vTextBoxEMail", Champs = "mail", FileSchema = this.TableSchema, Affichage = LienSGBDM.UIs.SchemaTextBox.TAffichage.Mail }, 9, 78, 399);

            this.vGroupBoxMembres = new VegaControl.VGroupBox { Text = LoadPack.Translate("Membres de la famille"), Location = new System.Drawing.Point(3, 376), Size = new System.Drawing.Size(420, 100) };
            this.vListeMembres = new ListBox { Name = "vListeMembres", Dock = DockStyle.Fill, TabStop = false };
            this.vGroupBoxMembres.Controls.Add(this.vListeMembres);

            this.Controls.AddRange(new Control[] { vGroupMain, vGroupBoxAdresse, vGroupBoxCoordTel, vGroupBoxMembres });
            this.Name = "ClientsModif";
            this.Size = new System.Drawing.Size(428, 480);
        }
    }
}
