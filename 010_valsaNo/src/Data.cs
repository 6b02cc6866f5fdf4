/*
 * Holds the state shared by one export run: output writer, progress tracker, database connection,
 * cron and user parameters, and DicEnt, which journal writers fill with keyed entries;
 * GetTextASCII returns its argument unchanged.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

using RepCommon;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace valsaNo
{
    class Data
    {
        public StreamWriter Flux;
        public ProgressTraitment CronTraitment;
        public DbConnection SqlConnection;
        public CronArgsCompta CronArgsCompta;
        public IParamsValues UserParams;
        public Dictionary<string, bool> DicEnt = new Dictionary<string, bool>();

        public static string GetTextASCII(string chaine16)
        {
            return chaine16;
        }
    }
}
