using System;
using System.IO;
using System.Text;
using logger;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Rules of the framework that the jobs rest on.</summary>
    public partial class FrameworkTests
    {
        // The program runs unlicensed: the licence of the link grants no option, no module, and a
        // maker's archive (label templates) is refused for want of the maker's signature.
        [Fact]
        public void Licence_ProgramRunsUnlicensed()
        {
            var link = new RepClient.RepStream();
            IOLicence.IOLicence licence = link.CurrentLicence;
            Assert.False(licence.Valide);
            Assert.False(licence.HaveOption(IOLicence.IOLicenceOptions.TB_REFERENCER));
            Assert.False(licence.HaveOption(IOLicence.Modules.SaisieInventaire));
            Assert.False(licence.ContainsAll(new[] { IOLicence.IOLicenceOptions.gestioncommerciale }));
            Assert.Null(licence.Lists.GetList("OPN-2001"));
            var archive = new MemoryStream(Encoding.UTF8.GetBytes("<archive/>"));
            var ex = Assert.Throws<UEG_Exception>(() => IOLicence.Distribution.DistributionFile<object>.ImportFromStdAuthArchiveXml(archive));
            Assert.Equal(ErrorsLibrary.ArchiveNonAuthentifiee, ex.UError.IdErr);
        }

        // Results are read leniently: a NULL column reads as ""/0/false and numbers convert to the
        // size asked for, as the parts read columns without checking their SQL type.
        [Fact]
        public void Results_NullAndNumbersReadLeniently()
        {
            string s = "x"; long l = -1; int i = -1; decimal d = -1; bool b = true; long big = 0;
            new SQLDirectReader(TestDb.Pool, "SELECT NULL::text, NULL::bigint, 7::bigint, 2.5::numeric, NULL::boolean, 12::int").OnData((r, res) =>
            {
                while (res.DataReader.Read())
                {
                    s = res.DataReader.GetString(0);
                    l = res.DataReader.GetInt64(1);
                    i = res.DataReader.GetInt32(2);
                    d = res.DataReader.GetDecimal(3);
                    b = res.DataReader.GetBoolean(4);
                    big = res.DataReader.GetInt64(5);
                }
            }).Execute(new ProgressTraitment());
            Assert.Equal("", s);
            Assert.Equal(0L, l);
            Assert.Equal(7, i);
            Assert.Equal(2.5m, d);
            Assert.False(b);
            Assert.Equal(12L, big);
        }
    }
}
