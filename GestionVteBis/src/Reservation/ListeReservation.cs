using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using Listes;
using LoadResources;
using RepGestionBase;

namespace GestionVteBis.Reservation
{
    /// <summary>
    /// The reservations of a store (si_entcdecli of kind EntreeReservation, not quarantined, not
    /// taken back: the articles kept aside in the parked debit no_ligvte), those of one customer
    /// when a member number is given, made up to the day of sale. The user chooses one:
    /// "Reprendre" returns its debit (Ret = no_ligvte, NoClient = its customer), "Client" returns
    /// only its customer (Ret = "-1"), "Imprimer" raises OnSelect so that the caller builds the
    /// report of the reservation (CR_GrilleReservationID) and hands it back to
    /// SelectedCustomReportClass, which writes the slip. HT_BA: amounts including tax (checked)
    /// or excluding tax.
    /// </summary>
    public partial class ListeReservation : VForm
    {
        /// <summary>Name of the user parameter holding the report of the reservation slip.</summary>
        public const string ParamGrilleReservation = "CR_GrilleReservation";

        private readonly DataGridView vGrille = new DataGridView();
        private readonly VegaControl.VCheckBox vTTC = new VegaControl.VCheckBox();
        private readonly VegaControl.VLabel vStatut = new VegaControl.VLabel();
        private readonly string _NoMagasin;
        private readonly string _NoMembre;
        private readonly DateTime _DateVte;
        private DataTable _Table = new DataTable();

        /// <summary>The debit of the reservation chosen (no_ligvte), "-1" for its customer only, "" when none.</summary>
        public string Ret { get; private set; } = "";

        /// <summary>The customer (no_membre) of the reservation chosen, "" when none.</summary>
        public string NoClient { get; private set; } = "";

        /// <summary>Amounts including tax (true) or excluding tax (false).</summary>
        public bool HT_BA
        {
            get { return vTTC.Checked; }
            set { vTTC.Checked = value; }
        }

        /// <summary>The report (definitions number or UID) of the reservation slip, from the user's parameters.</summary>
        public string CR_GrilleReservationID { get; set; } = "";

        /// <summary>The path of the last slip written.</summary>
        public string DernierFichier { get; private set; } = "";

        /// <summary>Printing of the chosen reservation is asked (ChampDeSelection: its debit number).</summary>
        public event Action<object, BrowseEventDataArgs> OnSelect;

        public ListeReservation(string noMagasin, string NoMembre, DateTime dateVte)
        {
            _NoMagasin = noMagasin ?? "";
            _NoMembre = NoMembre ?? "";
            _DateVte = dateVte;
            Text = LoadPack.Translate("Réservations");
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 380);
            MinimizeBox = false;

            vGrille.SetBounds(8, 8, 624, 300);
            vGrille.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vGrille.ReadOnly = true;
            vGrille.AllowUserToAddRows = false;
            vGrille.AllowUserToDeleteRows = false;
            vGrille.MultiSelect = false;
            vGrille.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            vGrille.RowHeadersVisible = false;
            vGrille.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            vGrille.CellDoubleClick += delegate { Reprendre(); };

            vTTC.Text = LoadPack.Translate("Montants TTC");
            vTTC.Checked = true;
            vTTC.SetBounds(8, 314, 160, 22);
            vTTC.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            vStatut.SetBounds(176, 316, 456, 20);
            vStatut.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            vGrille.Name = "vGrille";
            var reprendre = Bouton("vReprendre", LoadPack.Translate("Reprendre"), 8);
            var client = Bouton("vClient", LoadPack.Translate("Client"), 112);
            var imprimer = Bouton("vImprimer", LoadPack.Translate("Imprimer"), 216);
            var fermer = Bouton("vFermer", LoadPack.Translate("Fermer"), 536);
            fermer.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            fermer.DialogResult = DialogResult.Cancel;
            reprendre.Click += delegate { Reprendre(); };
            client.Click += delegate { ClientSeul(); };
            imprimer.Click += delegate { Imprimer(); };
            fermer.Click += delegate { Close(); };
            CancelButton = fermer;
            Controls.AddRange(new Control[] { vGrille, vTTC, vStatut, reprendre, client, imprimer, fermer });

            Load += delegate { Charger(); };
        }

        VegaControl.VButton Bouton(string nom, string texte, int gauche)
        {
            return new VegaControl.VButton { Name = nom, Text = texte, Left = gauche, Top = 344, Width = 96, Height = 28, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
        }

        /// <summary>Reads the reservations and the report of the slip, then shows them.</summary>
        public void Charger()
        {
            SGBDM.Action(this, c =>
            {
                _Table = LireReservations(c, _NoMagasin, _NoMembre, _DateVte);
                if (CR_GrilleReservationID == "")
                    CR_GrilleReservationID = LireGrille(c);
            });
            vGrille.DataSource = _Table;
            if (vGrille.Columns.Contains("no_ligvte")) vGrille.Columns["no_ligvte"].Visible = false;
            if (vGrille.Columns.Contains("no_membre")) vGrille.Columns["no_membre"].Visible = false;
            vStatut.Text = LoadPack.StringFormat("{0} réservation(s)", _Table.Rows.Count);
        }

        /// <summary>The report of the reservation slip chosen in the user's parameters ("" when none).</summary>
        static string LireGrille(ContexteMetier c)
        {
            try { return c.UserParams?.GetString(ParamGrilleReservation) ?? ""; }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// The reservations of the store (of the customer when NoMembre is a number) made up to
        /// the day of sale, newest first: debit, customer, code, date, name, amounts.
        /// </summary>
        public static DataTable LireReservations(ContexteMetier c, string NoMagasin, string NoMembre, DateTime DateVte)
        {
            long? membre = long.TryParse((NoMembre ?? "").Trim(), out var m) ? m : (long?)null;
            return Table(c, "SELECT e.no_ligvte, e.no_membre, e.code_cde AS code, e.date_cde AS date, "
                + "COALESCE(TRIM(mb.nom || ' ' || mb.prenom), '') AS client, e.mtresttc AS ttc, e.mtresht AS ht "
                + "FROM si_entcdecli AS e LEFT JOIN membre AS mb ON(mb.no_membre = e.no_membre) "
                + "WHERE e.ent_typeentree = {0} AND e.quarantaine = 0 AND e.no_ligvte IS NOT NULL AND NOT e.reprise "
                + "AND e.no_magasin = {1} AND ({2}::bigint IS NULL OR e.no_membre = {2}) AND (e.date_cde IS NULL OR e.date_cde < {3}::date + 1) "
                + "ORDER BY e.date_cde DESC, e.no_si_entcdecli DESC",
                (int)piu_Ventes.CSTEnt_TypeEntree.EntreeReservation, Convert.ToInt64(NoMagasin, CultureInfo.InvariantCulture), membre, DateVte.Date);
        }

        /// <summary>The rows of a query as a table (one column per field, typed as read).</summary>
        public static DataTable Table(ContexteMetier c, string Sql, params object[] Args)
        {
            var t = new DataTable();
            c.SQLReader(Sql, r =>
            {
                var d = r.DataReader;
                for (int i = 0; i < d.FieldCount; i++)
                    t.Columns.Add(d.GetName(i), d.GetFieldType(i) ?? typeof(object));
                while (d.Read())
                {
                    var v = new object[d.FieldCount];
                    d.GetValues(v);
                    t.Rows.Add(v);
                }
            }, Args);
            return t;
        }

        DataRow Choisie()
        {
            if (vGrille.CurrentRow == null || vGrille.CurrentRow.Index < 0 || vGrille.CurrentRow.Index >= _Table.Rows.Count)
                return null;
            return ((DataRowView)vGrille.CurrentRow.DataBoundItem).Row;
        }

        bool Prendre()
        {
            var r = Choisie();
            if (r == null)
            {
                vStatut.Text = LoadPack.Translate("Choisissez une réservation.");
                return false;
            }
            Ret = Convert.ToString(r["no_ligvte"], CultureInfo.InvariantCulture);
            NoClient = Convert.ToString(r["no_membre"], CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>Returns the debit of the chosen reservation.</summary>
        void Reprendre()
        {
            if (!Prendre()) return;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Returns only the customer of the chosen reservation.</summary>
        void ClientSeul()
        {
            if (!Prendre()) return;
            if (NoClient == "")
            {
                vStatut.Text = LoadPack.Translate("Cette réservation n'a pas de client.");
                return;
            }
            Ret = "-1";
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Asks the caller for the report of the chosen reservation.</summary>
        void Imprimer()
        {
            if (!Prendre()) return;
            OnSelect?.Invoke(this, new BrowseEventDataArgs(Ret));
        }

        /// <summary>
        /// The detail of the chosen reservation: its header (association of the form, amounts)
        /// with each of its lines (article, size, quantity, price).
        /// </summary>
        public DataTable DetailReservation()
        {
            DataTable t = null;
            long no = long.TryParse(Ret, out var n) ? n : 0;
            using (var c = new ContexteMetier(new TemplateObjet.ProgressTraitment()))
                t = DetailReservation(c, no);
            return t;
        }

        /// <summary>The detail of the reservation held by debit No_LigVte.</summary>
        public static DataTable DetailReservation(ContexteMetier c, long No_LigVte)
        {
            return Table(c, "SELECT e.no_si_entcdecli, e.code_cde, e.ent_associationinterneformulaire, e.mtres, e.mtresttc, e.mtresht, "
                + "d.no_article, d.no_libtaille, d.qte, d.pvttc "
                + "FROM si_entcdecli AS e LEFT JOIN si_ligcdecli AS l ON(l.no_si_entcdecli = e.no_si_entcdecli) "
                + "LEFT JOIN si_detcdecli AS d ON(d.no_si_ligcdecli = l.no_si_ligcdecli) "
                + "WHERE e.no_ligvte = {0} AND e.ent_typeentree = {1} AND e.quarantaine = 0 ORDER BY d.no_si_detcdecli",
                No_LigVte, (int)piu_Ventes.CSTEnt_TypeEntree.EntreeReservation);
        }

        /// <summary>Writes the plain slip of the chosen reservation (its detail) to the report folder.</summary>
        public void SelectedCustomReportClass(object source)
        {
            var sb = new StringBuilder(VReport.ReportOutput.Header(LoadPack.Translate("Réservation") + " " + Ret));
            var d = DetailReservation();
            VReport.ReportOutput.AppendRows(sb, Colonnes(d), Lignes(d));
            Ecrire(sb);
        }

        /// <summary>
        /// Writes the slip of the chosen reservation with its report: the master row the caller
        /// filled, then the reservation's rows matching the report's condition ({0}: the debit).
        /// </summary>
        public void SelectedCustomReportClass(object source, CustomReportClass ccs)
        {
            if (ccs == null || ccs.MasterRow == null)
            {
                SelectedCustomReportClass(source);
                return;
            }
            string titre = ccs.Desc != null && ccs.Desc.Titre != "" ? ccs.Desc.Titre : LoadPack.Translate("Réservation");
            var sb = new StringBuilder(VReport.ReportOutput.Header(titre + " " + Ret));
            var maitre = ccs.MasterRow.Table;
            VReport.ReportOutput.AppendRows(sb, Colonnes(maitre), Lignes(maitre));
            long no = long.TryParse(Ret, out var n) ? n : 0;
            DataTable lignes = null;
            using (var c = new ContexteMetier(new TemplateObjet.ProgressTraitment()))
                lignes = Table(c, "SELECT e.* FROM si_entcdecli AS e WHERE e.no_ligvte = {0}" + (ccs.SQLWHERE.Trim() != "" ? " AND (" + ccs.SQLWHERE + ")" : ""), no);
            VReport.ReportOutput.AppendRows(sb, Colonnes(lignes), Lignes(lignes));
            Ecrire(sb);
        }

        void Ecrire(StringBuilder sb)
        {
            DernierFichier = VReport.ReportOutput.Write("reservation-" + Ret, sb.ToString());
            vStatut.Text = DernierFichier;
        }

        static List<string> Colonnes(DataTable t)
        {
            var l = new List<string>();
            foreach (DataColumn c in t.Columns) l.Add(c.ColumnName);
            return l;
        }

        static IEnumerable<object[]> Lignes(DataTable t)
        {
            foreach (DataRow r in t.Rows) yield return r.ItemArray;
        }
    }
}
