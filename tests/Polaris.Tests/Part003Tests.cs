using NetworkLayer.Utilitaires;
using PlugIns;
using RepGestionBase.Utilitaire.TacheCron;
using velleMex;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 003_Jaldadex: the settings panel of the "Brilatix" task (J2).</summary>
    public class Part003Tests
    {
        // J2: the tasks screen loads the panel by the string of the "Brilatix" entry, gives it the
        // saved arguments and keeps what it gives back.
        [Fact]
        public void J2_ArgsBrilatix_LoadedByItsString_KeepsTheArguments()
        {
            var entree = new PluginCronTache("Brilatix", typeof(object), "Jaldadex.ArgsBrilatix, Jaldadex", "Import - Export/Conversion");
            ICronConfControl panneau = entree.CreateConfControl();
            Assert.NotNull(panneau);
            Assert.Equal("Jaldadex.ArgsBrilatix", panneau.GetType().FullName);

            var args = new CronArgsBrilatix
            {
                URL = new VNWURL("ftp", "127.0.0.1", 2121, "polaris", "secret", "ventes"),
                CheminFichier = "/tmp/brilatix-out",
                NonReTelechargement = true,
                DeleteServeur = true,
                Archive = false,
            };
            panneau.LoadFromString(args.ToXml());
            CronArgsBrilatix relu = CronArgsBrilatix.LoadFromXML(panneau.SaveToString());

            Assert.Equal("127.0.0.1", relu.URL.Host);
            Assert.Equal(2121, relu.URL.Port);
            Assert.Equal("/tmp/brilatix-out", relu.CheminFichier);
            Assert.True(relu.NonReTelechargement);
            Assert.True(relu.DeleteServeur);
            Assert.False(relu.Archive);
        }

        // Empty saved arguments (a new task) give the default options, which save back.
        [Fact]
        public void J2_ArgsBrilatix_EmptyArguments_GiveDefaults()
        {
            ICronConfControl panneau = new PluginCronTache("Brilatix", typeof(object), "Jaldadex.ArgsBrilatix, Jaldadex").CreateConfControl();
            panneau.LoadFromString("");
            CronArgsBrilatix relu = CronArgsBrilatix.LoadFromXML(panneau.SaveToString());
            Assert.Equal("", relu.CheminFichier);
            Assert.False(relu.DeleteServeur);
            Assert.True(relu.Archive);
        }
    }
}
