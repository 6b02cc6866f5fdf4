/*
 * Tests the sale screen's reservation list against the test database. Each test builds its own
 * store with Magasin, using numbers from the polaris_no sequence, and opens a sale day. It parks
 * saved debits and marks them as reservations in si_entcdecli. It then opens ListeReservation for
 * the store and a member, pumps messages, clicks the list's buttons, and checks the grid, Ret and
 * NoClient. Contexte replaces the process-wide RepEnvironment.Current, so it runs before the list
 * and the report objects are created.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DesignProgress;
using GestionVteBis.Reservation;
using Listes;
using norteRo;
using piu_Ventes;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes, the reservations of the sale screen (F5): the list of the store's
    /// reservations (GestionVteBis.Reservation.ListeReservation) returns the parked debit of the
    /// one chosen, which the day takes back; printing it builds the slip with the report of the
    /// list (CustomReportClass) the way the screen does.
    /// </summary>
    public class Part015ReservationTests
    {
        static ContexteMetier Contexte()
        {
            // Assigning Current makes code that reads the process-wide environment use this pool
            // and these parameters, not those left by an earlier test.
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        /// <summary>
        /// Every call takes the next value of the sequence, so keys and codes from different tests
        /// never collide in the shared database.
        /// </summary>
        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        /// <summary>
        /// Find with true also searches nested controls, and First throws if no control has the
        /// name, so a renamed control fails the test at once.
        /// </summary>
        static T Ctl<T>(Control Racine, string Nom) where T : Control
            => (T)Racine.Controls.Find(Nom, true).First();

        static void Pomper()
        {
            // Twenty rounds of DoEvents with a 10 ms sleep, about 200 ms, let the form load and
            // handle posted messages before the asserts.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>A store with its cashier and an article valued 30 (barcode Ean), a customer.</summary>
        class Magasin
        {
            /// <summary>
            /// Keys of the store, its cashier and its customer, kept so tests can build
            /// reservations and filters from them.
            /// </summary>
            public long No_Magasin, No_Vendeur, No_Membre;
            public string Ean;

            /// <summary>
            /// Inserts the whole chain the article needs: tax group and rate, model, criterion,
            /// size, barcode and valuation.
            /// </summary>
            public Magasin()
            {
                // Six hex characters that make the store name and model code unique for this
                // instance.
                string u = Guid.NewGuid().ToString("N").Substring(0, 6);
                No_Magasin = No(); No_Vendeur = No(); No_Membre = No();
                long m = No(), cm = No(), lt = No(), c = No(), gt = No(), tx = No();
                // "29" plus the sequence value modulo 10^11, padded to 11 digits, for example 1234
                // gives "2900000001234", a 13-character code.
                Ean = "29" + (No() % 100000000000L).ToString("D11");
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({No_Magasin}, {TestDb.CodeMagasinLibre(No_Magasin)}, 'Boutique {u}');
INSERT INTO rev_entite (no_rev_entite, nom, no_magasin) VALUES (nextval('polaris_no'), 'Boutique {u}', {No_Magasin});
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({No_Vendeur}, 7, 'Morel', 'Jean');
INSERT INTO membre (no_membre, nom, prenom) VALUES ({No_Membre}, 'Durand', 'Lea');
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'robe', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm}, {m}, 'rouge', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T38', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{Ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cm}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cm}, 30);");
            }

            /// <summary>A debit of one article parked and saved, reserved for the customer (code Code): its debit number.</summary>
            public long Reservation(ContexteMetier c, MetierJourneeVente j, long Code, long? Membre, int Type = (int)CSTEnt_TypeEntree.EntreeReservation, long? Magasin = null)
            {
                // The debit is made on the given day with the store's cashier and holds one unit
                // of the article found by its barcode.
                var d = j.CreateDebit(c, No_Vendeur);
                d.AddDetail(c, Ean, QueVeuxTu.TAction.Article, 1, null);
                d.Sauvegarde(c, false);
                // Value throws if saving gave the debit no ligvte number, which stops the test
                // before the reservation row is written.
                long lig = d.GetLigVteNoLigVte().Value;
                // This row is what makes the debit a reservation. The type defaults to
                // EntreeReservation and the store to this one, and a null member is written as SQL
                // NULL. Code becomes code_cde, and 'F' plus the code becomes the form association
                // that the print test expects as 'F701'.
                TestDb.Exec($@"INSERT INTO si_entcdecli (no_si_entcdecli, ent_typeentree, no_ligvte, no_magasin, no_membre, code_cde, date_cde, mtres, mtresttc, mtresht, ent_associationinterneformulaire)
VALUES (nextval('polaris_no'), {Type}, {lig}, {Magasin ?? No_Magasin}, {(Membre?.ToString() ?? "NULL")}, {Code}, CURRENT_DATE, 30, 30, 25, 'F{Code}')");
                return lig;
            }
        }

        static ListeReservation Ouvrir(Magasin mag, string NoMembre)
        {
            // An empty member string lists the whole store, as Reservation_ClientSeul shows; the
            // list is shown and pumped before use.
            var lr = new ListeReservation(mag.No_Magasin.ToString(), NoMembre, DateTime.Today);
            lr.Show();
            Pomper();
            return lr;
        }

        // F5 for a member: only the member's reservations of this store are listed (not another
        // kind of entry, not another store's, not another customer's); "Reprendre" returns the
        // debit of the one chosen, which the day takes back with its article.
        [Fact]
        public void Reservation_ListeDuMembre_RepriseDuDebit()
        {
            var mag = new Magasin();
            long autre = No();
            using (var c = Contexte())
            {
                var j = MetierJourneeVente.Ouverture(c, mag.No_Magasin, 1, DateTime.Today);
                // Only 501 passes every filter: 502 belongs to another customer, 503 is an order
                // rather than a reservation, and 504 names a store number that was never inserted.
                long lig = mag.Reservation(c, j, 501, mag.No_Membre);
                mag.Reservation(c, j, 502, autre);
                mag.Reservation(c, j, 503, mag.No_Membre, (int)CSTEnt_TypeEntree.EntreeCommande);
                mag.Reservation(c, j, 504, mag.No_Membre, Magasin: No());
                var lr = Ouvrir(mag, mag.No_Membre.ToString());
                try
                {
                    var g = Ctl<DataGridView>(lr, "vGrille");
                    Assert.Equal(1, g.Rows.Count);
                    Assert.Equal("501|Durand Lea", g.Rows[0].Cells["code"].Value + "|" + g.Rows[0].Cells["client"].Value);
                    // PerformClick runs the button's handler; pumping afterwards lets the form
                    // close before DialogResult is read.
                    Ctl<Button>(lr, "vReprendre").PerformClick();
                    Pomper();
                    Assert.Equal(DialogResult.OK, lr.DialogResult);
                    Assert.Equal(lig.ToString(), lr.Ret);
                    Assert.Equal(mag.No_Membre.ToString(), lr.NoClient);
                    // Loading the returned number back through the day proves that the debit can
                    // be taken back.
                    var d = j.LoadDebit(j.GetFormatContext(), Convert.ToInt64(lr.Ret));
                    Assert.Equal(lig, d.GetLigVteNoLigVte());
                }
                finally { lr.Dispose(); }
            }
        }

        // "Client" of a reservation returns only its customer (Ret -1); without a member number
        // every reservation of the store is listed.
        [Fact]
        public void Reservation_ClientSeul()
        {
            var mag = new Magasin();
            long autre = No();
            using (var c = Contexte())
            {
                var j = MetierJourneeVente.Ouverture(c, mag.No_Magasin, 1, DateTime.Today);
                mag.Reservation(c, j, 601, autre);
                mag.Reservation(c, j, 602, autre);
                // With no member number the list is not filtered by customer, so both reservations
                // of the other customer appear.
                var lr = Ouvrir(mag, "");
                try
                {
                    Assert.Equal(2, Ctl<DataGridView>(lr, "vGrille").Rows.Count);
                    Ctl<Button>(lr, "vClient").PerformClick();
                    Pomper();
                    // Ret "-1" means only the customer was chosen; both rows belong to the same
                    // customer, so NoClient is that customer whichever row is selected.
                    Assert.Equal("-1", lr.Ret);
                    Assert.Equal(autre.ToString(), lr.NoClient);
                }
                finally { lr.Dispose(); }
            }
        }

        // Printing (the screen's OnSelect): the report of the list read from the definitions,
        // its condition's reservation code replaced by the nomenclature, its master row filled
        // with the reservation, customer, deposit wording and the TTC amount of the detail; the
        // slip written holds them and the reservation's row.
        [Fact]
        public void Reservation_ImpressionAvecSonRapport()
        {
            var mag = new Magasin();
            long def = No();
            // The placeholder is escaped with &lt; and &gt; in the XML and is read back as
            // <%...%>, which is the exact text the handler replaces with the nomenclature's SQL
            // code.
            string xml = "<CustomReportClass><Titre>Bon de reservation</Titre>"
                + "<SQLWHERE>e.ent_typeentree = &lt;%SQL.CODE:ENT_TYPEENTREE:EntreeReservation%&gt;</SQLWHERE>"
                + "<EntTableauNumeric><string>TOTALHTMONNAIEFRANCHISE</string></EntTableauNumeric>"
                + "<EntTableauVarChar><string>NoClient</string><string>ReservationMag</string><string>Ent_AssociationInterneFormulaire</string></EntTableauVarChar>"
                + "</CustomReportClass>";
            // Category 8 holds the list's report definitions. The XML contains no single quote, so
            // it is inserted without escaping.
            TestDb.Exec($"INSERT INTO definitions (no_definitions, category, def, quarantaine) VALUES ({def}, 8, '{xml}', 0)");
            using (var c = Contexte())
            {
                var j = MetierJourneeVente.Ouverture(c, mag.No_Magasin, 1, DateTime.Today);
                long lig = mag.Reservation(c, j, 701, mag.No_Membre);
                var lr = Ouvrir(mag, mag.No_Membre.ToString());
                // The definition number is set after opening and before printing, because the
                // handler reads it when the report is built.
                lr.CR_GrilleReservationID = def.ToString();
                try
                {
                    // The handler builds the report the way the screen's OnSelect does. ENT_NO is
                    // added to the numeric columns and filled from Ret. The deposit wording comes
                    // from the sale options. The form association and MTRESTTC are read from the
                    // first detail row and stored under their format names, so the TTC amount of
                    // 30 fills TOTALHTMONNAIEFRANCHISE.
                    lr.OnSelect += delegate (object source, BrowseEventDataArgs e)
                    {
                        var t = new Traitment();
                        var ccs = new CustomReportClass(lr.CR_GrilleReservationID);
                        var f = t.CurrentContexte.Formatage;
                        ccs.EntTableauNumeric.Add("ENT_NO");
                        ccs.SQLWHERE = ccs.SQLWHERE.Replace("<%SQL.CODE:ENT_TYPEENTREE:EntreeReservation%>", j.HelperMetier.MetierNomenclature.GetSqlCode((int)CSTEnt_TypeEntree.EntreeReservation));
                        var gr = lr.DetailReservation();
                        ccs.MasterRow["Ent_No"] = lr.Ret;
                        ccs.MasterRow["NoClient"] = lr.NoClient;
                        ccs.MasterRow["ReservationMag"] = quaveZa.ParamVente.OptionVente.DescriptionReservationAcompte;
                        ccs.MasterRow[f.GetFormat("ENT_ASSOCIATIONINTERNEFORMULAIRE")] = f.OutToSql(gr.Rows[0][f.GetSQLField("ENT_ASSOCIATIONINTERNEFORMULAIRE")]);
                        ccs.MasterRow[f.GetFormat("TOTALHTMONNAIEFRANCHISE")] = f.OutToSql(gr.Rows[0][f.GetSQLField("MTRESTTC")]);
                        lr.SelectedCustomReportClass(source, ccs);
                    };
                    // The print button raises OnSelect. SelectedCustomReportClass then writes the
                    // slip, whose path is read from DernierFichier.
                    Ctl<Button>(lr, "vImprimer").PerformClick();
                    string texte = File.ReadAllText(lr.DernierFichier);
                    Assert.Contains("Bon de reservation " + lig, texte);
                    // The master row's fields are expected tab-separated in this order: amount
                    // with four decimals, debit number, customer, deposit wording, quoted form
                    // association.
                    Assert.Contains($"30.0000\t{lig}\t{mag.No_Membre}\tAcompte sur réservation\t'F701'", texte);
                    // The last non-blank line of the slip is the reservation's own row, which
                    // carries its code 701.
                    Assert.Contains("701", texte.Split('\n').Last(l => l.Trim() != ""));
                }
                finally { lr.Dispose(); }
            }
        }
    }
}
