using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LoadResources;
using PlugIns;
using Polaris.Parametres;
using quaveZa;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;
using Xunit;

namespace Polaris.Tests
{
    public class Part004Tests
    {
        const long Magasin = 4000016384L;

        /// <summary>The program's start for the parameters: plug-ins loaded, tree built, values read and applied.</summary>
        static RepEnvironment Demarrer()
        {
            if (!PluginManager.Plugins.OfType<quaveZa.PlugInfos>().Any()) PluginManager.Register(new quaveZa.PlugInfos());
            // The voucher parameters that quaveZa's ApplyParams reads are declared by the stock plug-in of 006.
            if (!PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any()) PluginManager.Register(new norteRo.PluginGestionStock());
            var env = new RepEnvironment(TestDb.Pool, null);
            GestionParametres.Initialiser(env, Magasin, "poste-004");
            return env;
        }

        // Q1: the sales pages of quaveZa are in the parameters screen; a value changed there is
        // saved in the database and its dependent parameter follows it.
        [Fact]
        public void Q1_PagesDeVente_DansLEcranDesParametres()
        {
            var env = Demarrer();
            using (var w = new ParamsWindow(env))
            {
                w.Show();
                Application.DoEvents();
                TreeNode ventes = w.Arbre.Nodes.Find("OptionsVente", true).Single();
                Assert.Equal("Magasins", ventes.Parent.Name);
                Assert.Equal(LoadPack.Translate("Options de ventes"), ventes.Text);
                Assert.NotEmpty(w.Arbre.Nodes.Find("ParamsCassierMag", true));
                Assert.NotEmpty(w.Arbre.Nodes.Find("ParamsClavierTactile", true));

                w.AfficherCategorie("ParamsCassierMag");
                var coche = (CheckBox)w.Editeur("ParamsCassierMagasin");
                Control caissier = w.Editeur("CassierDefautMagasin");
                coche.Checked = false;
                Assert.False(caissier.Enabled);
                coche.Checked = true;
                Assert.True(caissier.Enabled);
                caissier.Text = "17";
                w.Enregistrer();
            }

            Assert.Equal("True", TestDb.Scalar("SELECT params_value FROM params_poste WHERE poste = 'poste-004' AND lower(params_key) = 'paramscassiermagasin'"));
            Assert.Equal("17", TestDb.Scalar("SELECT params_value FROM params_poste WHERE poste = 'poste-004' AND lower(params_key) = 'cassierdefautmagasin'"));
            Assert.True(ParamVente.OptionVente.AutoCaissier);
            Assert.Equal("17", ParamVente.OptionVente.No_Caissier);
        }

        // Q2: saved values reach the sale screen's options through ApplyParams.
        [Fact]
        public void Q2_ApplyParams_RemplitOptionVente()
        {
            var env = Demarrer();
            var arrondi = new Arrondi();
            arrondi.BorneArrondis.Add(new BorneArrondi { TArrondi = BorneArrondi.TypeArrondi.Supérieur });
            arrondi.BorneArrondis[0].ArrondireAs.Add(new ArrondireA { Valeur = 0.05m });

            GestionParametres.Enregistrer(env, new Dictionary<string, object>
            {
                { "ParamsCTActiveBas", true },
                { "ClavierBas", "3" },
                { "ParamsErreurAveugle", 5 },
                { "ParamsDetaxeSup", true },
                { "ParamsArrondiRemise", arrondi },
                { "ParamsTypeAffichageVte", RepCommon.TypeAffichageVte.AffLibelle | RepCommon.TypeAffichageVte.PUHT },
                { "ParamsAvoirsTextFin", "Merci" },
                { "ParamsAvoirsJour", 60 },
            });

            Assert.Empty(GestionParametres.Erreurs);
            ParamVente o = ParamVente.OptionVente;
            Assert.True(o.TactileBas);
            Assert.Equal("3", o.No_TactileBas);
            Assert.Equal(5, o.ErreurAveugle);
            Assert.True(o.DetaxeSup);
            Assert.Equal(RepCommon.TypeAffichageVte.AffLibelle | RepCommon.TypeAffichageVte.PUHT, o.TypeAffichageVte);
            Assert.Equal("Merci", o.Avoirs.TextFinTicket);
            Assert.Equal(60, o.Avoirs.NombreJours);
            Assert.Equal(OptionsBon.TSupport.TICKET, o.Avoirs.Support);
            // The rounding rule comes back whole: 12.31 rounded up to the next 0.05.
            Assert.Equal(12.35m, o.ArrondiRemise.Round(12.31m, 2));
            // Not saved: the declared default.
            Assert.Equal("16384", o.TaxeVenteDefaut);
        }

        // The store-level cashier wins over the profile one; the profile one applies when the
        // store checkbox is off.
        [Fact]
        public void Caissier_MagasinPrioritaireSurProfil()
        {
            var env = Demarrer();
            GestionParametres.Enregistrer(env, new Dictionary<string, object>
            {
                { "ParamsCassierMagasin", true }, { "CassierDefautMagasin", "21" },
                { "ParamsCassierProfil", true }, { "CassierDefautProfile", "22" },
            });
            Assert.Equal("21", ParamVente.OptionVente.No_Caissier);

            GestionParametres.Enregistrer(env, new Dictionary<string, object> { { "ParamsCassierMagasin", false } });
            try
            {
                Assert.True(ParamVente.OptionVente.AutoCaissier);
                Assert.Equal("22", ParamVente.OptionVente.No_Caissier);
            }
            finally
            {
                // The profile cashier is kept in params_global: the other sale-screen tests ask for a cashier.
                GestionParametres.Enregistrer(env, new Dictionary<string, object> { { "ParamsCassierProfil", false } });
            }
        }
    }
}
