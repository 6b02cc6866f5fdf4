using System;
using System.IO;
using ImpressionDirect;
using ImpressionDirect.SaisieBar;
using Port.Params;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 009: direct printing drivers (the printer is a file, stand-in of the port).</summary>
    public class Part009Tests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet()));
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static string NouveauPort()
        {
            string p = Path.Combine(Path.GetTempPath(), "polaris_h12_" + Guid.NewGuid().ToString("N") + ".prn");
            File.WriteAllBytes(p, new byte[0]);
            return p;
        }

        /// <summary>
        /// I3: the barcode-capture summary driver takes its options and prints nothing, its
        /// _Print being empty in the first commit.
        /// </summary>
        [Fact]
        public void I3_EditSaisieBarreWeb_Print_NePrintRien()
        {
            string port = NouveauPort();
            var pilote = new EditSaisieBarreWeb { NomPort = port };
            using (var ctx = Contexte())
            {
                IEditPort edit = pilote;
                edit.Print(ctx, new OptionSaisieBarre(ctx.UserParams, "16384"));
            }
            Assert.Empty(pilote.Sortie);
            Assert.Equal(0, new FileInfo(port).Length);
        }

        /// <summary>A driver given data of another kind refuses it.</summary>
        [Fact]
        public void I3_EditSaisieBarreWeb_AutresDonnees_Refusees()
        {
            using (var ctx = Contexte())
                Assert.Throws<InvalidCastException>(() => new EditSaisieBarreWeb().Print(ctx, "16384"));
        }
    }
}
