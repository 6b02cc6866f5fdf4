using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace torbeZo
{
    public partial class MetierClient
    {
        /// <summary>
        /// (s3bon) The member of that number with the store of his client family
        /// (familleclient.no_magasin); the plug-ins given have nothing to add to this reading.
        /// </summary>
        public static MetierClient LoadFromClient(ContexteMetier Contexte, long No_Membre, List<PluginMetier> PluginMetiers)
        {
            MetierClient c = LoadFromClient(Contexte, No_Membre);
            Contexte.SQLReader("SELECT fc.no_magasin FROM membre AS m JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) WHERE m.no_membre = {0}", r =>
            {
                if (r.DataReader.Read() && !r.DataReader.IsDBNull(0)) c._Lu["no_magasin"] = r.DataReader.GetValue(0);
            }, No_Membre);
            return c;
        }

        /// <summary>(s3bon) Store of the member's client family (0: none).</summary>
        public long GetFamilleClientNoMagasin() => _Lu.TryGetValue("no_magasin", out object v) && v != null ? Convert.ToInt64(v) : 0L;
    }
}
