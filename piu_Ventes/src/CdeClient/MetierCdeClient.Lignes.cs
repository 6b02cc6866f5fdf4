using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;

namespace piu_Ventes.CdeClient
{
    public partial class MetierCdeClient
    {
        List<SiLigCdeCli> _SiLigCdeClis = new List<SiLigCdeCli>();

        /// <summary>The number of the order (the name the sale screen gives to No_Si_EntCdeCli).</summary>
        public long NoSiEntCdeCli => No_Si_EntCdeCli;

        /// <summary>The customer the order is for (null: none).</summary>
        public long? NoMembre { get; private set; }

        /// <summary>Last day the order or quote may be taken at the till (null or MinValue: no limit).</summary>
        public DateTime? DateValiditeAnnulation { get; private set; }

        /// <summary>The model lines of the order.</summary>
        public List<SiLigCdeCli> GetSiLigCdeClis() => new List<SiLigCdeCli>(_SiLigCdeClis);

        /// <summary>A model ordered (si_ligcdecli).</summary>
        public class SiLigCdeCli
        {
            internal readonly List<SiDetCdeCli> _SiDetCdeClis = new List<SiDetCdeCli>();

            public long No_Si_LigCdeCli { get; internal set; }
            public long NoCritmod { get; internal set; }

            /// <summary>Its sizes; AvecSupprimes: with the sizes taken off the order (quarantine).</summary>
            public List<SiDetCdeCli> GetSiDetCdeClis(bool AvecSupprimes) => _SiDetCdeClis.Where(d => AvecSupprimes || !d.Supprime).ToList();
        }

        /// <summary>A size of a model ordered (si_detcdecli): quantity ordered, delivered and its price.</summary>
        public class SiDetCdeCli
        {
            public long No_Si_DetCdeCli { get; internal set; }
            public long NoLibTaille { get; internal set; }
            public int Qte { get; internal set; }
            public int QteLivree { get; internal set; }
            /// <summary>Unit price with taxes.</summary>
            public decimal PVTTC { get; internal set; }
            public bool Supprime { get; internal set; }

            /// <summary>Quantity left to deliver (never below 0).</summary>
            public int QteRestante => Math.Max(0, Qte - QteLivree);

            /// <summary>Price with taxes of the quantity left to deliver.</summary>
            public decimal PVTTTCRestante => PVTTC * QteRestante;
        }

        /// <summary>
        /// Reads the orders given by number (those not in quarantine, in the order given) with
        /// their models and sizes.
        /// </summary>
        public static List<MetierCdeClient> LoadFromCdeClients(ContexteMetier ContexteMetier, List<string> No_Si_EntCdeClis)
        {
            var result = new List<MetierCdeClient>();
            foreach (string no in No_Si_EntCdeClis)
            {
                long n;
                if (!long.TryParse(no, out n))
                    continue;
                bool vivant = ContexteMetier.SqlList<long>("SELECT no_si_entcdecli FROM si_entcdecli WHERE no_si_entcdecli = {0} AND quarantaine = 0", n).Count > 0;
                if (!vivant)
                    continue;
                MetierCdeClient c = LoadFromCdeClient(ContexteMetier, n);
                ContexteMetier.SQLReader("SELECT date_validite, no_membre FROM si_entcdecli WHERE no_si_entcdecli = {0}", d =>
                {
                    var r = d.DataReader;
                    if (!r.Read()) return;
                    c.DateValiditeAnnulation = r.IsDBNull(0) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(0));
                    c.NoMembre = r.IsDBNull(1) ? (long?)null : r.GetInt64(1);
                }, n);
                var lignes = new Dictionary<long, SiLigCdeCli>();
                ContexteMetier.SQLReader("SELECT no_si_ligcdecli, COALESCE(no_critmod, 0) FROM si_ligcdecli WHERE no_si_entcdecli = {0} AND quarantaine = 0 ORDER BY no_si_ligcdecli", d =>
                {
                    while (d.DataReader.Read())
                    {
                        var l = new SiLigCdeCli { No_Si_LigCdeCli = d.DataReader.GetInt64(0), NoCritmod = d.DataReader.GetInt64(1) };
                        lignes[l.No_Si_LigCdeCli] = l;
                        c._SiLigCdeClis.Add(l);
                    }
                }, n);
                ContexteMetier.SQLReader("SELECT d.no_si_detcdecli, d.no_si_ligcdecli, COALESCE(d.no_libtaille, 0), COALESCE(d.qte, 0), COALESCE(d.qte_livree, 0), COALESCE(d.pvttc, 0), d.quarantaine "
                    + "FROM si_detcdecli AS d JOIN si_ligcdecli AS l ON(l.no_si_ligcdecli = d.no_si_ligcdecli) WHERE l.no_si_entcdecli = {0} ORDER BY d.no_si_detcdecli", d =>
                {
                    var r = d.DataReader;
                    while (r.Read())
                    {
                        SiLigCdeCli l;
                        if (!lignes.TryGetValue(r.GetInt64(1), out l))
                            continue;
                        l._SiDetCdeClis.Add(new SiDetCdeCli
                        {
                            No_Si_DetCdeCli = r.GetInt64(0),
                            NoLibTaille = r.GetInt64(2),
                            Qte = Convert.ToInt32(r.GetValue(3)),
                            QteLivree = Convert.ToInt32(r.GetValue(4)),
                            PVTTC = Convert.ToDecimal(r.GetValue(5)),
                            Supprime = Convert.ToInt32(r.GetValue(6)) != 0,
                        });
                    }
                }, n);
                result.Add(c);
            }
            return result;
        }
    }
}
