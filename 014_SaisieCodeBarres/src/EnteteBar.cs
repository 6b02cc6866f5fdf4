using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using RepGestionBase.Replication;

namespace SaisieCodeBarres
{
    /// <summary>
    /// Header window of a barcode entry (a terminal's download): its label, date and store, the
    /// number of codes it holds and whether it is still being downloaded (maj = -1). OK writes
    /// the label and date (the header is then validated), Cancel leaves it as it is.
    /// </summary>
    public abstract partial class EnteteBar : UserControl, IBrowseRecordFormTemplate, IEntBar
    {
        /// <summary>Table of the headers (entinvbar, enttrabar...).</summary>
        public abstract string Table { get; }
        /// <summary>Table of the lines (invcode, tracode...).</summary>
        public abstract string TableLignes { get; }
        /// <summary>Title of the window.</summary>
        public abstract string Titre { get; }

        protected readonly TextBox _Libelle = new TextBox { Width = 260 };
        protected readonly DateTimePicker _Date = new DateTimePicker { Width = 260 };
        protected readonly Label _Infos = new Label { AutoSize = true };
        Form _Owner;
        VForm _Fenetre;
        string _Reference = "";
        bool _Valide;

        public bool OpenSaisie { get; set; } = true;
        /// <summary>Store of the header.</summary>
        public long? No_Magasin { get; private set; }
        /// <summary>maj of the header: -1 while it is downloaded, 0 once complete.</summary>
        public int Maj { get; private set; }
        /// <summary>Number of codes of the entry.</summary>
        public int NbCodes { get; private set; }

        protected EnteteBar()
        {
            Size = new Size(300, 140);
            var l1 = new Label { Text = LoadResources.LoadPack.Translate("Libellé"), Location = new Point(10, 8), AutoSize = true };
            var l2 = new Label { Text = LoadResources.LoadPack.Translate("Date"), Location = new Point(10, 54), AutoSize = true };
            _Libelle.Location = new Point(10, 26);
            _Date.Location = new Point(10, 72);
            _Infos.Location = new Point(10, 104);
            Controls.AddRange(new Control[] { l1, _Libelle, l2, _Date, _Infos });
        }

        public virtual void SetBrowseContext(object Data) { }

        /// <summary>The window holding the header, with OK and Cancel.</summary>
        public VForm CreateRecordWindow(Form Owner)
        {
            _Owner = Owner;
            var f = new FenetreEntete(this) { Text = Titre, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(300, 180), FormBorderStyle = FormBorderStyle.FixedDialog };
            Dock = DockStyle.Top;
            var ok = new Button { Text = "OK", Location = new Point(130, 146) };
            var annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler"), Location = new Point(210, 146), DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => { Ecrire(); f.Close(); };
            f.Controls.Add(this);
            f.Controls.Add(ok);
            f.Controls.Add(annuler);
            f.CancelButton = annuler;
            _Fenetre = f;
            return f;
        }

        /// <summary>Reads the header of this number and shows the window.</summary>
        public void LoadData(object Reference)
        {
            _Reference = Convert.ToString(Reference ?? "");
            _Valide = false;
            if (_Reference != "")
            {
                long no = Convert.ToInt64(_Reference);
                SGBDM.Action(_Owner, c =>
                {
                    c.SQLReader("SELECT COALESCE(libelle, ''), date, no_magasin, COALESCE(maj, 0) FROM " + Table + " WHERE no_" + Table + " = " + no, data =>
                    {
                        _Libelle.Text = data.DataReader.GetString(0);
                        if (!data.DataReader.IsDBNull(1)) _Date.Value = Convert.ToDateTime(data.DataReader.GetValue(1));
                        No_Magasin = data.DataReader.IsDBNull(2) ? (long?)null : Convert.ToInt64(data.DataReader.GetValue(2));
                        Maj = data.DataReader.GetInt32(3);
                    });
                    NbCodes = Convert.ToInt32(c.SQLReader("SELECT count(*) FROM " + TableLignes + " WHERE no_" + Table + " = " + no) ?? 0);
                    Charger(c, no);
                });
                _Infos.Text = LoadResources.LoadPack.StringFormat("{0} code(s){1}", NbCodes, Maj < 0 ? " - " + LoadResources.LoadPack.Translate("téléchargement incomplet") : "");
            }
            _Fenetre?.ShowOwned(_Owner);
        }

        /// <summary>What a kind of header reads besides the common fields.</summary>
        protected virtual void Charger(RepGestionBase.ContexteMetier Contexte, long No) { }

        /// <summary>Writes the label and date of the header; the header is then validated.</summary>
        protected virtual void Ecrire()
        {
            if (_Reference == "") return;
            SGBDM.Action(_Owner, c => c.SendToReplicateur(new InstUpdateNoInterne(Table, new Field[] { new Field("libelle", _Libelle.Text), new Field("date", _Date.Value) }, _Reference)));
            _Valide = true;
        }

        public bool GetIfRecordValidated() => _Valide;

        public object GetActiveReference() => _Reference;

        /// <summary>The window of a header (the header is its content).</summary>
        class FenetreEntete : VForm, IBrowseRecordFormTemplateContainer
        {
            readonly EnteteBar _Entete;
            public FenetreEntete(EnteteBar Entete) { _Entete = Entete; }
            public IBrowseRecordFormTemplate GetContain() => _Entete;
        }
    }
}
