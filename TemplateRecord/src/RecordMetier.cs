using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;

namespace TemplateRecord
{
    /// <summary>
    /// A panel creating or modifying one row of a table through its business object (CMetier).
    /// LoadData opens it on a row (ModificationMetier, then DataLoaded) or on a new one
    /// (CreationMetier, then OnOpeningCreation). Validating runs PrepareData (the controls into
    /// the object), CheckData, then WritingData (the object written); the window closes when the
    /// record is validated.
    /// </summary>
    public partial class RecordMetier : VegaControl.VUserControl, IBrowseRecordFormTemplate
    {
        /// <summary>Reference (key as text) of the row shown; null for a new row.</summary>
        protected object _Reference;

        /// <summary>True once the row has been written (or another one chosen) by this panel.</summary>
        protected bool _ValidatedRecord;

        protected CMetier _Metier;

        /// <summary>Context given by the opener.</summary>
        protected object _BrowseContext;

        /// <summary>Tool tip the panel's controls use.</summary>
        protected VegaControl.VTooltip vToolTip = new VegaControl.VTooltip();

        public RecordMetier()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) vToolTip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>True while the panel creates a new row.</summary>
        public bool IsInCreation { get; private set; }

        /// <summary>The window may be resized by the user.</summary>
        public bool ParentResizable { get; set; }

        /// <summary>The table the controls are bound to.</summary>
        public string TableSchema => GetSQLTableName();

        public CMetier Metier => _Metier;

        #region To override

        protected virtual string GetSQLTableName() => "";
        protected virtual string GetTitleOnCreate() => GetSQLTableName();
        protected virtual string GetTitleOnUpdate() => GetSQLTableName();
        protected virtual CMetier CreationMetier() => null;
        protected virtual CMetier ModificationMetier(SQLDirectReader LoadingTraitment) => null;
        protected virtual void OnOpeningCreation() { }
        protected virtual void DataLoaded(object LoadedData) { }
        protected virtual void PrepareData() { }

        public virtual void SetBrowseContext(object Data)
        {
            _BrowseContext = Data;
        }

        /// <summary>Checks the object; the errors are shown by the overrides.</summary>
        protected virtual bool CheckData()
        {
            return _Metier == null || _Metier.CheckData(new ContexteFrontEnd(new TemplateObjet.ProgressTraitment()), null);
        }

        /// <summary>Writes the object, then takes its key as the reference.</summary>
        protected virtual void WritingData(DesignProgress.Traitment WritingTraitment, object Data)
        {
            if (_Metier == null) return;
            using (var ctx = new ContexteFrontEnd(WritingTraitment ?? new DesignProgress.Traitment()))
                _Metier.Sauvegarde(ctx);
            var t = _Metier.ClassTables.Length > 0 ? _Metier.ClassTables[0] : null;
            object cle = t?["no_" + GetSQLTableName()];
            _Reference = cle?.ToString();
            _ValidatedRecord = true;
        }

        #endregion

        #region Load / validate

        public void LoadData(object Reference)
        {
            LoadData(Reference, true, "");
        }

        /// <summary>
        /// Loads the row of this reference (null or "": a new row). Afficher shows the window
        /// when the panel has one; Titre replaces the title when not empty.
        /// </summary>
        public void LoadData(object Reference, bool Afficher, string Titre)
        {
            string r = Reference?.ToString() ?? "";
            if (r == "")
            {
                _Reference = null;
                IsInCreation = true;
                _Metier = CreationMetier();
                OnOpeningCreation();
                TitreFenetre(Titre != "" ? Titre : GetTitleOnCreate());
            }
            else
            {
                _Reference = r;
                IsInCreation = false;
                using (var reader = new SQLDirectReader((System.Data.Common.DbConnection)null))
                    _Metier = ModificationMetier(reader);
                DataLoaded(_Metier);
                TitreFenetre(Titre != "" ? Titre : GetTitleOnUpdate());
            }
            var f = FindForm();
            if (Afficher && f != null && !f.Visible)
            {
                if (f is VForm vf && f.Owner != null) vf.ShowOwned(f.Owner);
                else f.Show();
            }
        }

        void TitreFenetre(string Titre)
        {
            var f = FindForm();
            if (f != null && Titre != null) f.Text = Titre;
        }

        /// <summary>
        /// The OK of the window: controls into the object, check, write; the window closes once
        /// the record is validated (a panel may defer its write and close the window itself).
        /// </summary>
        public virtual void Valider()
        {
            _ValidatedRecord = false;
            PrepareData();
            if (!CheckData()) return;
            WritingData(new DesignProgress.Traitment(), null);
            if (_ValidatedRecord) FindForm()?.Close();
        }

        public bool GetIfRecordValidated() => _ValidatedRecord;

        public object GetActiveReference() => _Reference;

        #endregion

        /// <summary>The window holding the panel, with OK and Cancel.</summary>
        public VForm CreateRecordWindow(Form Owner)
        {
            var f = new RecordWindow(this) { Owner = Owner };
            return f;
        }

        /// <summary>The window of a record panel.</summary>
        public partial class RecordWindow : VForm, IBrowseRecordFormTemplateContainer
        {
            readonly RecordMetier _Panel;

            public RecordWindow(RecordMetier Panel)
            {
                _Panel = Panel;
                var boutons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                var annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler"), DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = LoadResources.LoadPack.Translate("Valider") };
                ok.Click += (s, e) => _Panel.Valider();
                // A window shown without ShowDialog does not close on its DialogResult.
                annuler.Click += (s, e) => Close();
                boutons.Controls.Add(annuler);
                boutons.Controls.Add(ok);
                Panel.Dock = DockStyle.Fill;
                ClientSize = new Size(Math.Max(Panel.Width, 300), Panel.Height + boutons.Height);
                Controls.Add(Panel);
                Controls.Add(boutons);
                CancelButton = annuler;
                FormBorderStyle = Panel.ParentResizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
            }

            public IBrowseRecordFormTemplate GetContain() => _Panel;
        }
    }
}
