/*
 * Lets the user pick a handheld barcode device type, download its captured data into the database,
 * and then optionally apply that data as an inventory, transfer, reception, supplier return or
 * price-change update. vOk_Click settles the capture type: it asks through a button dialog, takes
 * the piloted value, or forces a transfer when a movement list is present. For transfers it also
 * resolves the emitting and receiving store pair, then hands off to appeltelechargement.
 * appeltelechargement runs the import inside a Traitment and acts on its outcome: it opens the
 * header returned by the import through OpenEntete, or applies an update to the known header
 * through MiseAJour. SetPilotage fixes the header, options and type before the form is used, and
 * SetContext switches the form to web-app mode. The device choice and checkbox values are saved to
 * user parameters through the XML load and save events.
 */
using AvForm;
using AvControl;
using System;
using VegaControl.Templates;
using VegaControl;
using System.Collections.Generic;
using System.Linq;
using TemplateObjet;
using DesignProgress;
using System.Resources;
using SaisieCodeBarres.Inventaire;
using System.ComponentModel;
using Listes;
using SaisieCodeBarres.Transfert;
using System.Windows.Forms;
using SaisieCodeBarres.Receptions;
using SaisieCodeBarres.Retours;
using SaisieCodeBarres.ChangementPrix;
using SaisieCodeBarres.MajBar;
using Port;
using IOLicence;
using System.Windows.Forms.VisualStyles;
using LoadResources;
using LienSGBDM;

namespace SaisieCodeBarres.Communication
{
    public class ReceptionDonnee : VForm
    {
        /// <summary>
        /// Set only by SetPilotage. When true, the checkboxes are neither loaded from nor saved to
        /// user parameters, the capture-type dialog is skipped, and Shown keeps the auto-print box
        /// disabled.
        /// </summary>
        bool _Pilotage;
        bool _NotPrinting;
        /// <summary>
        /// Capture type supplied by SetPilotage; it stays null otherwise, and that null is passed
        /// as is to the non-OPN importers.
        /// </summary>
        ListeSaisie.ListeSaisieType? _ListeSaisieType;
        /// <summary>
        /// Header number. When it has a value, a successful import leads to MiseAJour on this
        /// header. When it is null, the header number returned by the import is opened through
        /// OpenEntete. The web-app import casts it to long, so SetPilotage or SetContext must set
        /// it before that path runs.
        /// </summary>
        long? _No_Entete;
        /// <summary>
        /// Forwarded to MiseAJour as its close argument; it stays true unless the full SetPilotage
        /// overload changes it.
        /// </summary>
        bool _Close = true;
        /// <summary>
        /// Movement ids. When the list is non-empty on the OPN_2001 path, the click is handled as a
        /// transfer resumption and the store pair is read from these rows. The list is also
        /// forwarded to OpenEntete so a transfer header can preselect them.
        /// </summary>
        List<long> _ListTra = new List<long>();

        /// <summary>
        /// Set to true only on two paths: when the user declines the update after a download, and
        /// after a successful web-app import, in both cases just before this form closes.
        /// </summary>
        internal bool AutoOpenSaisie;

        /// <summary>
        /// Both checkboxes are locked to the caller's values. ListTra replaces the current list; a
        /// null list is treated like an empty one by vOk_Click.
        /// </summary>
        public void SetPilotage(long No_Entete,bool Reliquat, bool AutoPrint, bool NotPrinting, bool close,List<long> ListTra, ListeSaisie.ListeSaisieType ListeSaisieType)
        {
            _No_Entete = No_Entete;
            _Pilotage = true;
            _ListTra = ListTra;
            _Close = close;
            vCheckAutoP.Enabled = false;
            vCheckAutoP.Checked = AutoPrint;
            vCheckReliquat.Enabled = false;
            vCheckReliquat.Checked = Reliquat;
            _NotPrinting = NotPrinting;
            _ListeSaisieType = ListeSaisieType;
        }
        /// <summary>
        /// Leaves _ListTra and _Close at their current values, and forces both options off and
        /// locked.
        /// </summary>
        public void SetPilotage(long No_Entete,ListeSaisie.ListeSaisieType ListeSaisieType)
        {
            _No_Entete = No_Entete;
            _Pilotage = true;
            vCheckAutoP.Enabled = false;
            vCheckAutoP.Checked = false;
            vCheckReliquat.Enabled = false;
            vCheckReliquat.Checked = false;
            _NotPrinting = false;
            _ListeSaisieType = ListeSaisieType;
        }


        /// <summary>
        /// Constructeur
        /// </summary>
        public ReceptionDonnee()
        {
            InitializeComponent();
            // init runs after InitializeComponent because it works on the combo box. _IsWebApp is
            // still false here, so the desktop branch applies.
            init();
        }

        /// <summary>
        /// In web-app mode, selects and locks the web-app device type. In desktop mode, applies
        /// IFilter with that same value instead.
        /// </summary>
        private void init()
        {
            if (_IsWebApp)
            {
                this.avComboBoxEnum1.SelectedItem = TypePortableInv.OPN_2001_WebApp;
                this.avComboBoxEnum1.Filter(TypePortableInv.OPN_2001_WebApp);
                avComboBoxEnum1.Enabled = false;
            }
            else
            {
                this.avComboBoxEnum1.IFilter(TypePortableInv.OPN_2001_WebApp);
            }
        }

        bool _IsWebApp;

        public ReceptionDonnee(bool webapp)
        {
            // Assigned before InitializeComponent and init so that init sees the requested mode.
            _IsWebApp = webapp;
            InitializeComponent();
            init();
        }

        /// <summary>
        /// Always forces web-app mode, whatever constructor was used, and reruns init. A header is
        /// read only from an object[] whose first item is "barreent" (case-insensitive) and whose
        /// second item is a string[]. For example, {"BarreEnt", new[]{"1234"}} sets _No_Entete to
        /// 1234. Convert.ToInt64 throws if that first string is not numeric.
        /// </summary>
        public override void SetContext(object Context)
        {
            base.SetContext(Context);
            _IsWebApp = true;
            init();
            object[] args = Context as object[];
            if (args != null && args.Length > 1 && args[0].ToString().ToLower() == "barreent" && args[1] is string[])
            {
                _No_Entete = Convert.ToInt64((args[1] as string[])[0]);
            }
        }

        /// <summary>
        /// The image key is the enum name with "_WebApp" removed, so both OPN variants show the
        /// same picture. If loading fails, the catch clears the image, and the Reliquat enable line
        /// after it is then skipped.
        /// </summary>
        private void avComboBoxEnum1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                vPanel1.BackgroundImage = LoadResources.LoadPack.GetImage(((TypePortableInv)this.avComboBoxEnum1.SelectedItem).ToString().Replace("_WebApp",""));
                vPanel1.BackgroundImageLayout = ImageLayout.Zoom;
                this.vCheckReliquat.Enabled = ((TypePortableInv)this.avComboBoxEnum1.SelectedItem) != TypePortableInv.OPN_2001_WebApp;
            }
            catch
            {
                vPanel1.BackgroundImage = null;
            }
        }

        private void ReceptionDonnee_ApresLectureXml(object sender, EventArgs e)
        {
            if (!_IsWebApp)
            {
                // The device type is stored as an int under "tag". The default 0 is cast to the
                // enum's zero value.
                this.avComboBoxEnum1.SelectedItem = (TypePortableInv) (int) Parametre.CurrentUser.ConfortParams.GetParam("Portable d'inventaire", "tag", 0);
                if (!_Pilotage)
                {
                    // Checkbox defaults are read only when not piloted, so the values forced by
                    // SetPilotage are not overwritten.
                    this.vCheckReliquat.Checked = (bool) Parametre.CurrentUser.ConfortParams.GetParam("SaisieCodeBarres", "Reliquat", true);
                    vCheckAutoP.Checked = (bool)Parametre.CurrentUser.ConfortParams.GetParam("SaisieCodeBarres", "AutoPrint", true);
                }
            }
        }

        private void ReceptionDonnee_AvantSauvegardXml(object sender, EventArgs e)
        {
            if (!_IsWebApp)
            {
                // Mirrors ApresLectureXml: the device type is always saved outside web-app mode,
                // the checkboxes only when not piloted.
                Parametre.CurrentUser.ConfortParams.SetParam("Portable d'inventaire", "tag", (int) (TypePortableInv) this.avComboBoxEnum1.SelectedItem);
                if (!_Pilotage)
                {
                    Parametre.CurrentUser.ConfortParams.SetParam("SaisieCodeBarres", "Reliquat", this.vCheckReliquat.Checked);
                    Parametre.CurrentUser.ConfortParams.SetParam("SaisieCodeBarres", "AutoPrint", vCheckAutoP.Checked);
                }
            }
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            ListeSaisie.ListeSaisieType? typeChoisi = null;
            // The cast assumes the combo has a selection; every later branch depends on this
            // device type.
            TypePortableInv typeportable = (TypePortableInv)avComboBoxEnum1.SelectedItem;

            Tuple<string, string> magsTransfert = null;

            // The web-app import needs no capture type or store pair; it works from _No_Entete
            // alone.
            if (typeportable == TypePortableInv.OPN_2001_WebApp)
            {
                appeltelechargement(typeportable, null, null);
                return;
            }

            VMultiButton dial;
            if (typeportable == TypePortableInv.OPN_2001)
            {
                if (!_Pilotage)
                {
                    dial = new VMultiButton(LoadPack.Translate("Type de saisie"), LoadPack.Translate("Choisissez le type de saisie"));
                    // Offers every capture type except price change. The button tag is the enum
                    // value itself, which is read back through dial.Selected.
                    foreach (ListeSaisie.ListeSaisieType type in Enum.GetValues(typeof (ListeSaisie.ListeSaisieType)))
                    {
                        if (type!=ListeSaisie.ListeSaisieType.ChangementDePrix)
                        {
                            dial.AddButton(EnumDescription.ReturnDescription(type), null, type);
                        }
                    }
                    // Cancelling the dialog abandons the click before any download starts.
                    if (dial.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    typeChoisi= (ListeSaisie.ListeSaisieType)dial.Selected;
                }
                else
                {
                    typeChoisi = _ListeSaisieType;
                }

                #region blocages

                // Only reachable when a piloted type is ChangementDePrix, since the dialog never
                // offers it.
                if (typeChoisi == ListeSaisie.ListeSaisieType.ChangementDePrix)
                {
                    MessageBox.Show(FindForm(),
                        LoadPack.Translate("Ce type de saisie est impossible avec un OPN"),
                        LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                
                #endregion blocages

                // A null or empty movement list means a fresh capture rather than the resumption
                // of existing movements.
                if (_ListTra == null || _ListTra.Count == 0)
                {
                    if (typeChoisi == ListeSaisie.ListeSaisieType.Transfert)
                    {
                        // A transfer needs an emitting and a receiving store. The download starts
                        // from the chooser's ApresParentReactive handler, and only when the
                        // chooser closed with OK, so this click handler returns before the import
                        // runs.
                        var dialMags = new VMagTransfertChooser();
                                dialMags.ApresParentReactive += (sender2, e2) =>
                        {
                            if (dialMags.DialogResult == DialogResult.OK)
                            {
                                    magsTransfert = new Tuple<string, string>(
                                        dialMags.SelectedEmetteur.ToString(),
                                        dialMags.SelectedRecepteur.ToString());
                                    appeltelechargement(typeportable, typeChoisi, magsTransfert);
                                }
                        };
                        dialMags.ShowOwned(FindForm());
                    }
                    else
                    {
                        appeltelechargement(typeportable, typeChoisi, magsTransfert);
                    }
                }
                else //ici c'est un lancement de remise de saisie
                {
                    // Collects one "emitter-receiver" string per distinct store pair found across
                    // the selected movements.
                    HashSet<string> couble = new HashSet<string>();
                    SGBDM.Action(FindForm(), c =>
                    {
                        // GenerationIN builds the IN list from _ListTra, so every selected
                        // movement row is read.
                        c.SQLReader(
                            string.Format(
                                "SELECT no_magasin, no_magasinlien, typeent FROM mvtmagasin WHERE no_mvtmagasin IN({0})",
                                RepCommon.StringSQL.GenerationIN(_ListTra)), data =>
                                {
                                    // When typeent is 64 or less, the row is read as (no_magasin,
                                    // no_magasinlien) = (emitter, receiver); above 64 the two are
                                    // swapped. For example, stores 10 and 20 give "10-20" with
                                    // typeent 5 but "20-10" with typeent 100.
                                    if (data.DataReader.GetInt64(2) <= 64L)
                                    {
                                        magsTransfert = new Tuple<string, string>(data.DataReader.GetInt64(0).ToString(), data.DataReader.GetInt64(1).ToString());
                                    }
                                    else
                                    {
                                        magsTransfert = new Tuple<string, string>(data.DataReader.GetInt64(1).ToString(), data.DataReader.GetInt64(0).ToString());
                                    }
                                    string uneChaine = string.Format("{0}-{1}", magsTransfert.Item1, magsTransfert.Item2);
                                    if (!couble.Contains(uneChaine))
                                    {
                                        couble.Add(uneChaine);
                                    }
                                });
                    }, Source =>
                    {
                        // This completion callback runs after the query, and exactly one distinct
                        // pair is required. magsTransfert then holds the last row's pair, which
                        // equals that single pair.
                        if (couble.Count > 1)
                        {
                            MessageBox.Show(
                                FindForm(),
                                LoadPack.Translate("Tous les bons sélectionnés n'ont pas le même couple de magasin"),
                                LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                        if (couble.Count == 0)
                        {
                            MessageBox.Show(
                                FindForm(),
                                LoadPack.Translate("Impossible de déterminer le couple de magasin"),
                                LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                        // A resumption is always imported as a transfer, whatever type was
                        // piloted.
                        typeChoisi = ListeSaisie.ListeSaisieType.Transfert;

                        appeltelechargement(typeportable, typeChoisi, magsTransfert);
                    });
                }
            }
            else
            {
                // Other device types use only the piloted type, which is null when SetPilotage was
                // not called.
                typeChoisi = _ListeSaisieType;
                appeltelechargement(typeportable, typeChoisi, magsTransfert);
            }
        }

        /// <summary>
        /// Builds a three-step progress dialog, runs the device import in TraitmentProc, and
        /// handles the result in TraitmentComplete. The locals importOk, currentSerials,
        /// currentDeviceSerial and listErreur carry the import outcome from the first handler to
        /// the second.
        /// </summary>
        private void appeltelechargement(TypePortableInv typeportable, ListeSaisie.ListeSaisieType? typeChoisi, Tuple<string, string> magsTransfert)
        {
            var dialPro = new Traitment();
            dialPro.Stats.ClearSteps();
            dialPro.Stats.AddStep(new ProgressStep(LoadPack.Translate("Initialisation"),
                LoadPack.Translate("Recherche du port de communication"), false));
            dialPro.Stats.AddStep(new ProgressStep(LoadPack.Translate("Téléchargement"),
                LoadPack.Translate("Transfert de données"), true));
            dialPro.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement"),
                LoadPack.Translate("Enregistrement des données dans la base"), true));
            dialPro.Stats.Invalidate();
            bool importOk = false;
            string[] currentSerials = null;
            string currentDeviceSerial="";
            List<string> listErreur = new List<string>();

            dialPro.TraitmentProc += (Source, Stats) =>
            {
                // Clears the return data so a value from an earlier run cannot be mistaken for a
                // header produced by this import.
                dialPro.ContextReturnData = null;
                if (typeportable == TypePortableInv.OPN_2001_WebApp)
                {
                    // The result is either a bool, which sets importOk, or a string[]. The
                    // completion handler treats a string[] as the device serials offered for
                    // replacement.
                    var res = OPN.ImportFromOPN2001BarreEnt(new ContexteFrontEnd(Source), (long)_No_Entete, out currentDeviceSerial);
                    if (res is bool)
                        importOk = ((bool)res);
                    else if (res is string[])
                        currentSerials = ((string[])res);
                }
                else if (typeportable == TypePortableInv.OPN_2001)
                {
                    var res = OPN.ImportFromOPN2001(new ContexteFrontEnd(Source), typeChoisi, out currentDeviceSerial, magsTransfert,_No_Entete);
                    if (res is bool)
                        importOk = ((bool)res);
                    else if (res is string[])
                        currentSerials = ((string[])res);
                }
                else
                {
                    // The other device types report problems only through listErreur, which is
                    // shown in the journal at the end. importOk is not set on this path.
                    ComPortable comp = new ComPortable();
                    ContexteFrontEnd context = new ContexteFrontEnd(Source);
                    comp.Comunication(context, typeportable, _No_Entete, listErreur, typeChoisi);
                }
            };
            // Outcomes are checked in this order: error, non-OPN device, successful OPN import,
            // successful web-app import, serial list, and finally nothing imported.
            dialPro.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                if (Error == null)
                {
                    // Non-OPN devices go on to open or update regardless of importOk.
                    if (typeportable != TypePortableInv.OPN_2001 && typeportable != TypePortableInv.OPN_2001_WebApp)
                    {
                        if (!_No_Entete.HasValue && dialPro.ContextReturnData != null)
                        {
                            // The import's return data is expected to be an object[] of {int file
                            // type, string header number}, which is passed to OpenEntete.
                            var res = (object[])dialPro.ContextReturnDatas;
                            int Type_File = (int) res[0];
                            OpenEntete((string)res[1], Type_File, FindForm(), vCheckReliquat.Checked, vCheckAutoP.Checked,null,null,_ListTra);
                        }
                        else if (_No_Entete.HasValue)
                        {
                            // MiseAJour gets two callbacks. The first runs after the update
                            // completes and closes this form and then its owner. The second runs
                            // when the user declines and closes only this form after setting
                            // AutoOpenSaisie.
                            MiseAJour(FindForm(), typeChoisi, _No_Entete, vCheckReliquat.Checked, vCheckAutoP.Checked, _NotPrinting, _Close, (s, ee) =>
                            {
                                Form f = FindForm().Owner;
                                FindForm().Close();

                                if (f != null)
                                {
                                    f.Close();
                                }
                            }, (s, ee) =>
                            {
                                AutoOpenSaisie = true;
                                Form f = FindForm().Owner;
                                FindForm().Close();
                            });
                        }
                    }
                    else if (importOk && typeportable == TypePortableInv.OPN_2001)
                    {
                        if (!_No_Entete.HasValue && dialPro.ContextReturnData != null)
                        {
                            var res = (object[])dialPro.ContextReturnDatas;
                            int Type_File = (int)res[0];
                            OpenEntete((string)res[1], Type_File, FindForm(), vCheckReliquat.Checked, vCheckAutoP.Checked, null, null, _ListTra);
                        }
                        else if (_No_Entete.HasValue)
                        {
                            // Same open-or-update handling as the non-OPN branch, but reached only
                            // when importOk is true.
                            MiseAJour(FindForm(), typeChoisi, _No_Entete, vCheckReliquat.Checked, vCheckAutoP.Checked, _NotPrinting, _Close, (s, ee) =>
                            {
                                Form f = FindForm().Owner;
                                FindForm().Close();

                                if (f != null)
                                {
                                    f.Close();
                                }
                            }, (s, ee) =>
                            {
                                AutoOpenSaisie = true;
                                Form f = FindForm().Owner;
                                FindForm().Close();
                            });
                        }
                    }
                    else if (importOk && typeportable == TypePortableInv.OPN_2001_WebApp)
                    {                        
                        AutoOpenSaisie = true;
                        Form f = FindForm();
                        Form form = f.Owner;
                        // The web-app path closes with DialogResult OK so that the caller can
                        // detect success.
                        f.DialogResult = System.Windows.Forms.DialogResult.OK;
                        f.Close();
                    }
                    else if (currentSerials != null)
                    {
                        List<Tuple<string, Object>> liste = new List<Tuple<string, object>>();
                        foreach (var serial in currentSerials)
                        {
                            liste.Add(new Tuple<string, object>(serial, null));
                        }
                        VBrowseMemSelect dial = new VBrowseMemSelect(LoadPack.Translate("Sélectionnez un numéro de série qui correspond à l'appareil que vous nous souhaitez plus utiliser"));
                        dial.Liste = liste;
                        if (dial.ShowDialog(this) == DialogResult.OK)
                        {
                            if (dial.Selected != null)
                            {
                                string serialToRemove = ((Tuple<string, Object>)dial.Selected).Item1;

                                Traitment dialPro2 = new Traitment();
                                bool changeRes = false;
                                dialPro2.TraitmentProc += (Source2, Stats2) =>
                                {
                                    changeRes = OPN._ChangeDevice(Source2, "OPN-2001", serialToRemove,currentDeviceSerial);
                                };
                                dialPro2.TraitmentComplete += (Traitment Source2, Exception Error2, ref bool ExceptionHandled2) =>
                                {
                                    if (Error2 == null)
                                    {
                                        if (changeRes)
                                        {
                                            // changeRes true means the new device was registered;
                                            // false is reported as a licence refusal.
                                            MessageBox.Show(LoadPack.Translate("L'appareil a été enregistré, vous pouvez commencer à l'utiliser."));
                                        }
                                        else
                                        {
                                            MessageBox.Show(LoadPack.Translate("Impossible d'importer des données depuis cet appareil, votre licence ne vous le permet pas ! Veuillez contacter votre revendeur."));
                                        }
                                    }
                                };

                                dialPro2.BeginExecute(this);
                            }
                        }
                    }
                    else
                    {
                        // Reached when the import returned false and gave no serial list.
                        MessageBox.Show(this, LoadPack.Translate("Rien à importer !"), LoadPack.Translate("Rien à importer !"));
                    }
                }
                else
                {
                    MessageBox.Show(this, Error.Message, LoadPack.Translate("Erreur durant l'importation"));
                }

                // The journal is refreshed after every completion, including errors. On the OPN
                // paths listErreur stays empty.
                this.journalCom1.Liste = listErreur;
                journalCom1.GeneListeNonThread();
            };
            dialPro.BeginExecute(this);
        }

        /// <summary>
        /// Asks for confirmation, then picks an updater by capture type. A transfer goes through
        /// ListeSaisie.MajTransfert with an empty completion handler, so ApresParentReactive is not
        /// raised for transfers. A null type matches no case, and nothing is run. If the user
        /// declines, only ApresParentReactiveNON is raised.
        /// </summary>
        private void MiseAJour(Form Form, ListeSaisie.ListeSaisieType? typeChoisi, long? No_Entete, bool Reliquat, bool Impression, bool NotPrinting, bool close, EventHandler ApresParentReactive=null, EventHandler ApresParentReactiveNON = null)
        {
            if (MessageBox.Show(Form, LoadPack.Translate("Voulez-vous mettre à jour le fichier téléchargé ?"),
                LoadPack.Translate("Confirmation"), MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                SaisieCodeBarres.MajBar.MiseAJourBar mbar = null;

                switch (typeChoisi)
                {
                    case ListeSaisie.ListeSaisieType.Inventaire:
                        mbar = new MAJInventaire();
                        break;
                    case ListeSaisie.ListeSaisieType.Transfert:
                        var liste = new List<string>();
                        liste.Add(No_Entete.ToString());
                        ListeSaisie.MajTransfert(Form, null, liste, Reliquat, Impression, NotPrinting, close,
                            (Traitment Source, Exception Error, ref bool ExceptionHandled) => { });
                        break;
                    case ListeSaisie.ListeSaisieType.Reception:
                        mbar = new MAJReceptionX();
                        break;
                    case ListeSaisie.ListeSaisieType.RetourFournisseur:
                        mbar = new MAJAjustement();
                        break;
                    case ListeSaisie.ListeSaisieType.ChangementDePrix:
                        mbar = new MAJChangPrix();
                        break;
                }

                if (mbar != null)
                {
                    // The completion callback is attached before Run so that the caller's
                    // after-update action fires once the updater finishes.
                    mbar.TraitmentCompleteEventHandler += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                    {
                        if (ApresParentReactive != null)
                            ApresParentReactive(this, new EventArgs());
                    };
                    mbar.Run(Form, No_Entete.ToString(), false);
                }
            }
            else if (ApresParentReactiveNON != null)
                ApresParentReactiveNON(this, new EventArgs());
        }

        /// <summary>
        /// Opens the header form that matches Type_File (0 inventory, 1 transfer, 2 reception, 3
        /// return, 4 price change) for header No_Ent; an empty No_Ent does nothing. When the form's
        /// parent is reactivated, the matching update is offered, and ApresParentReactive is raised
        /// after it, or directly if the record was not validated.
        /// </summary>
        public static void OpenEntete(string No_Ent, int Type_File, Form Form, bool Reliquat, bool Impression, EventHandler ApresParentReactive = null, string Nom = null, List<long> ListTra = null)
        {
            if (No_Ent != "")
            {
                Type Type_Form = null;

                switch (Type_File)
                {
                    case 0:
                        Type_Form = typeof(EnteteInv);
                        break;
                    case 1:
                        Type_Form = typeof(EnteteTra);
                        break;
                    case 2:
                        Type_Form = typeof (EnteteRec);
                        break;
                    case 3:
                        Type_Form = typeof (EnteteRet);
                        break;
                    case 4:
                        Type_Form = typeof (EnteteChg);
                        break;
                    default:
                        break;
                }

                IBrowseRecordFormTemplate Ent_Record = Activator.CreateInstance(Type_Form) as IBrowseRecordFormTemplate;

                // The record window is owned by the calling form so that its ApresParentReactive
                // event is raised back through that owner.
                VForm Ent_RecordForm = (VForm)Ent_Record.CreateRecordWindow(Form);
                Ent_RecordForm.Owner = Form;
                var adf =Ent_Record as IEntBar;
                // Stops the header from opening the capture entry on its own.
                adf.OpenSaisie = false;
                // For a transfer header, preselects each given movement id as a string in the
                // header's selected-movement list.
                if (Type_File == 1 &&ListTra != null)//transfert type == 1
                {
                    foreach (var unmvtmagasin in ListTra)
                    {
                        (Ent_Record as EnteteTra)._DatasTra._NoMvtMagasinSelected.Add(unmvtmagasin.ToString());
                    }
                }
            
                Ent_RecordForm.ApresParentReactive += (sender2, e2) =>
                {

                    IBrowseRecordFormTemplateContainer brftc = sender2 as IBrowseRecordFormTemplateContainer;
                    IBrowseRecordFormTemplate Ent_Record2 = brftc.GetContain();
                    // Only a validated record leads to the update prompt; otherwise the caller's
                    // callback runs straight away.
                    if (Ent_Record2.GetIfRecordValidated())
                    {
                        if (MessageBox.Show(Form, LoadPack.Translate("Voulez-vous mettre à jour le fichier téléchargé ?"),
                            LoadPack.Translate("Confirmation"), MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            SaisieCodeBarres.MajBar.MiseAJourBar mbar = null;
                            if (Ent_Record2 is EnteteInv)
                                mbar = new MAJInventaire();
                            else if (Ent_Record2 is EnteteTra)
                            {
                                 var liste = new List<string>();
                                liste.Add((string)Ent_Record2.GetActiveReference());
                                bool impressionTransfert = true;
                                // For a transfer whose TypeUniversalMvt equals this value, the
                                // sixth MajTransfert argument becomes false instead of true.
                                if ((int)(Ent_Record2 as EnteteTra).TypeUniversalMvt == 15728642)
                                    impressionTransfert = false;
                                ListeSaisie.MajTransfert(Form, null, liste, Reliquat, Impression, impressionTransfert,
                                    false,(Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                                    {
                                    if (ApresParentReactive != null)
                                        ApresParentReactive(sender2, e2);
                                    });
                            }
                            else if (Ent_Record2 is EnteteRec)
                                mbar = new MAJReceptionX();
                            else if (Ent_Record2 is EnteteRet)
                                mbar = new MAJAjustement();
                            else if (Ent_Record2 is EnteteChg)
                                mbar = new MAJChangPrix();
                            if (mbar != null)
                            {
                                mbar.TraitmentCompleteEventHandler += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                                {
                                    if (ApresParentReactive != null)
                                        ApresParentReactive(sender2, e2);
                                };
                                // The update runs on the active reference of the record that was
                                // validated, not on No_Ent.
                                mbar.Run(Form, Ent_Record2.GetActiveReference().ToString(), false);
                            }
                        }
                    }
                    else
                    {
                        if (ApresParentReactive != null)
                            ApresParentReactive(sender2, e2);
                    }
                };
                // Data is loaded last, after the handler is attached and the transfer movements
                // are preselected.
                Ent_Record.LoadData(No_Ent);
            }
        }

        private void vClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks the licence option first and then the user's rights; if either fails, a message
        /// is shown and the form closes. Auto-print is enabled only when a ticket port is
        /// configured and the form is not piloted.
        /// </summary>
        private void ReceptionDonnee_Shown(object sender, EventArgs e)
        {

            if(!SGBDM.Replicateur.CurrentLicence.HaveOption(Modules.SaisieInventaire))
            {
                MessageBox.Show(this.FindForm(),
                                        LoadPack.Translate("Ce module est disponible sur option, si vous souhaitez utiliser ce module contactez votre revendeur."),
                                        LoadPack.Translate("Option indisponible"));
                this.Close();
                return;
            }
            else
            {
                if (!SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.CODE_BARRE_INVENTAIRE))
                {

                    MessageBox.Show(this.FindForm(),
                                        LoadPack.Translate("Vous n'avez pas les droits suffisants."),
                                        LoadPack.Translate("Option indisponible"));
                    this.Close();
                    return;
                }
            }
            if (ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket.IsParametrage && !_Pilotage)
            {
                vCheckAutoP.Enabled = true;
            }
            else
            {
                vCheckAutoP.Enabled = false;
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the components container when it was created, then defers to the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The combo lists TypePortableInv values, both checkboxes start
        /// checked, and the Ok/Close buttons, the combo change event and the XML load/save and
        /// Shown events are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.vClose = new VegaControl.Templates.VButtonTemplate();
            this.vOk = new VegaControl.Templates.VButtonTemplate();
            this.vLabel1 = new VegaControl.VLabel();
            this.vTabControl1 = new VegaControl.VTabControl();
            this.vTabPage1 = new VegaControl.VTabPage();
            this.vPanel1 = new System.Windows.Forms.Panel();
            this.vCheckReliquat = new VegaControl.VCheckBox();
            this.vCheckAutoP = new VegaControl.VCheckBox();
            this.vTabPage2 = new VegaControl.VTabPage();
            this.avComboBoxEnum1 = new VegaControl.AvComboBoxEnum();
            this.journalCom1 = new JournalCom();
            this.vTabControl1.SuspendLayout();
            this.vTabPage1.SuspendLayout();
            this.vTabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // vToolTip
            // 
            this.vToolTip.AutoPopDelay = 4800;
            // 
            // vClose
            // 
            this.vClose.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Fermer;
            this.vClose.Location = new System.Drawing.Point(301, 362);
            this.vClose.Name = "vClose";
            this.vClose.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vClose, "Ferme la fenêtre");
            this.vClose.UseVisualStyleBackColor = true;
            this.vClose.Click += new System.EventHandler(this.vClose_Click);
            // 
            // vOk
            // 
            this.vOk.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Ok;
            this.vOk.Location = new System.Drawing.Point(220, 362);
            this.vOk.Name = "vOk";
            this.vOk.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vOk, "Valide les modifications et ferme la fenêtre");
            this.vOk.UseVisualStyleBackColor = true;
            this.vOk.Click += new System.EventHandler(this.vOk_Click);
            // 
            // vLabel1
            // 
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(3, 13);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(87, 13);
            this.vLabel1.TabIndex = 3;
            this.vLabel1.Text = "Type de portable";
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // vTabControl1
            // 
            this.vTabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTabControl1.Controls.Add(this.vTabPage1);
            this.vTabControl1.Controls.Add(this.vTabPage2);
            this.vTabControl1.Location = new System.Drawing.Point(12, 12);
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.Size = new System.Drawing.Size(364, 293);
            this.vTabControl1.TabIndex = 4;
            this.vToolTip.SetToolTip(this.vTabControl1, "");
            // 
            // vTabPage1
            // 
            this.vTabPage1.Controls.Add(this.vPanel1);
            this.vTabPage1.Controls.Add(this.vLabel1);
            this.vTabPage1.Controls.Add(this.avComboBoxEnum1);
            this.vTabPage1.Location = new System.Drawing.Point(4, 22);
            this.vTabPage1.Name = "vTabPage1";
            this.vTabPage1.Size = new System.Drawing.Size(356, 267);
            this.vTabPage1.TabIndex = 0;
            this.vTabPage1.Text = "Réception de données";
            this.vToolTip.SetToolTip(this.vTabPage1, "");
            // 
            // vPanel1
            // 
            this.vPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.vPanel1.Location = new System.Drawing.Point(3, 37);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.vPanel1.Size = new System.Drawing.Size(349, 227);
            this.vPanel1.TabIndex = 5;
            this.vToolTip.SetToolTip(this.vPanel1, "");
            // 
            // vCheckReliquat
            // 
            this.vCheckReliquat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vCheckReliquat.AutoSize = true;
            this.vCheckReliquat.Checked = true;
            this.vCheckReliquat.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vCheckReliquat.ImageFromIconPack = null;
            this.vCheckReliquat.Location = new System.Drawing.Point(12, 311);
            this.vCheckReliquat.Name = "vCheckReliquat";
            this.vCheckReliquat.Size = new System.Drawing.Size(279, 17);
            this.vCheckReliquat.TabIndex = 5;
            this.vCheckReliquat.Text = "Conserver les reliquats sur les mises à jour de transfert";
            this.vToolTip.SetToolTip(this.vCheckReliquat, "Conserver les reliquats de commandes ou des contrôles de réceptions de marchandises par transfert");
            this.vCheckReliquat.UseVisualStyleBackColor = true;
            // 
            // vCheckAutoP
            // 
            this.vCheckAutoP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vCheckAutoP.AutoSize = true;
            this.vCheckAutoP.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckAutoP.Checked = true;
            this.vCheckAutoP.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vCheckAutoP.ImageFromIconPack = null;
            this.vCheckAutoP.Location = new System.Drawing.Point(12, 334);
            this.vCheckAutoP.Name = "vCheckAutoP";
            this.vCheckAutoP.Size = new System.Drawing.Size(222, 17);
            this.vCheckAutoP.TabIndex = 6;
            this.vCheckAutoP.TabStop = false;
            this.vCheckAutoP.Text = "Impression ticket automatique de transfert";
            this.vToolTip.SetToolTip(this.vCheckAutoP, "");
            this.vCheckAutoP.UseVisualStyleBackColor = true;
            // 
            // vTabPage2
            // 
            this.vTabPage2.Controls.Add(this.journalCom1);
            this.vTabPage2.Location = new System.Drawing.Point(4, 22);
            this.vTabPage2.Name = "vTabPage2";
            this.vTabPage2.Size = new System.Drawing.Size(356, 267);
            this.vTabPage2.TabIndex = 1;
            this.vTabPage2.Text = "Journal de comminication";
            this.vToolTip.SetToolTip(this.vTabPage2, "");
            // 
            // avComboBoxEnum1
            // 
            this.avComboBoxEnum1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.avComboBoxEnum1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avComboBoxEnum1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.avComboBoxEnum1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avComboBoxEnum1.DropDownWidth = 145;
            this.avComboBoxEnum1.Enumeration = "SaisieCodeBarres.Communication.TypePortableInv";
            this.avComboBoxEnum1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.FormattingEnabled = true;
            this.avComboBoxEnum1.Location = new System.Drawing.Point(120, 10);
            this.avComboBoxEnum1.Name = "avComboBoxEnum1";
            this.avComboBoxEnum1.Size = new System.Drawing.Size(149, 21);
            this.avComboBoxEnum1.TabIndex = 2;
            this.vToolTip.SetToolTip(this.avComboBoxEnum1, "");
            this.avComboBoxEnum1.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnum1_SelectedIndexChanged);
            // 
            // journalCom1
            // 
            this.journalCom1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.journalCom1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.journalCom1.BClone = null;
            this.journalCom1.BCreer = null;
            this.journalCom1.BModifier = null;
            this.journalCom1.BSelect = null;
            this.journalCom1.BSupprimer = null;
            this.journalCom1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.journalCom1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.journalCom1.ColorGrille = System.Drawing.Color.LightGray;
            this.journalCom1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
            this.journalCom1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.journalCom1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
            this.journalCom1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.journalCom1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.journalCom1.FenetrePop = false;
            this.journalCom1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.journalCom1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.journalCom1.isRGPD = false;
            this.journalCom1.Location = new System.Drawing.Point(0, 0);
            this.journalCom1.Metro = false;
            this.journalCom1.Name = "journalCom1";
            this.journalCom1.SelectNiveauTree = 0;
            this.journalCom1.Size = new System.Drawing.Size(356, 267);
            this.journalCom1.TabIndex = 0;
            this.journalCom1.TailleHeader = 20;
            this.journalCom1.Tailleligne = 18;
            this.journalCom1.TailleSupHeader = 20;
            this.journalCom1.Text = "journalCom1";
            this.vToolTip.SetToolTip(this.journalCom1, "");
            this.journalCom1.TreeColumn = null;
            this.journalCom1.TypeFormSaisie = "";
            // 
            // ReceptionDonnee
            // 
            this.AcceptButton = this.vOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vClose;
            this.ClientSize = new System.Drawing.Size(388, 397);
            this.Controls.Add(this.vCheckAutoP);
            this.Controls.Add(this.vCheckReliquat);
            this.Controls.Add(this.vTabControl1);
            this.Controls.Add(this.vOk);
            this.Controls.Add(this.vClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ReceptionDonnee";
            this.Text = "Téléchargement de données de votre portable d'inventaire";
            this.vToolTip.SetToolTip(this, "");
            this.ApresLectureXml += new System.EventHandler(this.ReceptionDonnee_ApresLectureXml);
            this.AvantSauvegardXml += new System.EventHandler(this.ReceptionDonnee_AvantSauvegardXml);
            this.Shown += new System.EventHandler(this.ReceptionDonnee_Shown);
            this.vTabControl1.ResumeLayout(false);
            this.vTabPage1.ResumeLayout(false);
            this.vTabPage1.PerformLayout();
            this.vTabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private VegaControl.Templates.VButtonTemplate vClose;
        private VegaControl.Templates.VButtonTemplate vOk;
        /// <summary>
        /// Its selection decides the import route in appeltelechargement, the panel image and
        /// whether Reliquat is enabled.
        /// </summary>
        private VegaControl.AvComboBoxEnum avComboBoxEnum1;
        private VegaControl.VLabel vLabel1;
        private VegaControl.VTabControl vTabControl1;
        private VegaControl.VTabPage vTabPage1;
        private System.Windows.Forms.Panel vPanel1;
        private VegaControl.VCheckBox vCheckReliquat;
        private VegaControl.VCheckBox vCheckAutoP;
        private VegaControl.VTabPage vTabPage2;
        /// <summary>
        /// Shows listErreur after each import completes.
        /// </summary>
        private JournalCom journalCom1;
    }
}
