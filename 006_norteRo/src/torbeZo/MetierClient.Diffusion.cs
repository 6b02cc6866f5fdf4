using System.Collections.Generic;
using System.ComponentModel;
using RepGestionBase;

namespace torbeZo
{
    public partial class MetierClient
    {
        /// <summary>
        /// A mailing list (clidiffusion) as a member sees it: whether he is on it (a live
        /// clidiffusionlien row).
        /// </summary>
        [Description("Liste de diffusion du client")]
        public partial class Diffusion
        {
            public long NoCliDiffusion;
            public string Libelle;
            public int Canal;
            public bool Abonne;

            /// <summary>
            /// The live lists, each marked when the member (null: a member not yet written) is on it.
            /// </summary>
            public static List<Diffusion> Load(ContexteMetier Contexte, long? NoMembre)
            {
                var ret = new List<Diffusion>();
                Contexte.SQLReader(@"SELECT d.no_clidiffusion, COALESCE(d.libelle, ''), COALESCE(d.canal, 0),
  EXISTS (SELECT 1 FROM clidiffusionlien l WHERE l.no_clidiffusion = d.no_clidiffusion AND l.no_membre = {0} AND l.quarantaine = 0)
FROM clidiffusion d WHERE d.quarantaine = 0 ORDER BY d.libelle, d.no_clidiffusion", r =>
                {
                    while (r.DataReader.Read())
                        ret.Add(new Diffusion
                        {
                            NoCliDiffusion = r.DataReader.GetInt64(0),
                            Libelle = r.DataReader.GetString(1),
                            Canal = r.DataReader.GetInt32(2),
                            Abonne = r.DataReader.GetBoolean(3),
                        });
                }, (object)NoMembre ?? -1L);
                return ret;
            }
        }
    }
}
