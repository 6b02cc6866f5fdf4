using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace ralrifen_Systeme.Parametre
{
    /// <summary>
    /// The parameters of one place (a store...) as a business object sees them: the
    /// parameters of the set stored at that place, read with the object (CreatePluginMetier: the
    /// object's row of that table gives the place), and written with it when the object becomes
    /// another place (a new store made from a copy of another one takes its parameters).
    /// </summary>
    public partial class MetierParametre
    {
        /// <summary>Where the parameters are seen from (the station by default).</summary>
        public partial class ParamLocationParam
        {
            public readonly ParamLocation Location;

            public ParamLocationParam(ParamLocation Location)
            {
                this.Location = Location;
            }
        }

        readonly IOLicence.IOLicence _Licence;
        readonly ParamsSet _Set;
        readonly ParamLocationParam _Location;
        readonly bool _LectureSeule;

        /// <summary>Values stored at the place (parameter name in lower case -> stored value).</summary>
        readonly Dictionary<string, string> _Valeurs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Profile the parameters are seen for ("": none).</summary>
        public string No_Profil { get; set; }

        /// <summary>Store the values held were read for ("": none, a store not yet written or a copy).</summary>
        public string No_Magasin { get; set; }

        public MetierParametre(IOLicence.IOLicence Licence, ParamsSet Set, ParamLocationParam Location, string No_Profil, string No_Magasin, bool LectureSeule)
        {
            _Licence = Licence;
            _Set = Set;
            _Location = Location ?? new ParamLocationParam(ParamLocation.Location);
            _LectureSeule = LectureSeule;
            this.No_Profil = No_Profil ?? "";
            this.No_Magasin = No_Magasin ?? "";
        }

        /// <summary>The parameters of the set kept at a place (the place named as its table: "magasin").</summary>
        IEnumerable<Param> ParamsDe(ParamLocation Lieu)
        {
            return (_Set?.Params ?? new List<Param>()).Where(p => ParamsStockage.LieuStockage(p.Location) == Lieu);
        }

        /// <summary>
        /// The plug-in that reads and writes, with a business object, the parameters kept at the
        /// place its row of that table is (Table "magasin": the store's parameters, params_magasin).
        /// </summary>
        public PluginMetier CreatePluginMetier(string Table)
        {
            return new PluginParametres(this, Table);
        }

        class PluginParametres : PluginMetier
        {
            readonly MetierParametre _Parametre;
            readonly string _Table;
            TClassTable _Ligne;

            public PluginParametres(MetierParametre Parametre, string Table)
            {
                _Parametre = Parametre;
                _Table = Table;
            }

            long? NoLigne()
            {
                if (_Ligne == null) return null;
                object v = _Ligne[_Ligne.Comportement.NomNo_Interne];
                if (v == null && _Ligne.MagicNumber.IsAlloue) v = _Ligne.MagicNumber.Valeur;
                return v == null ? (long?)null : Convert.ToInt64(v);
            }

            public override void NewClass(CMetier Metier, TClassTable[] ClassTables)
            {
                _Ligne = ClassTables.FirstOrDefault(t => string.Equals(t.Table, _Table, StringComparison.OrdinalIgnoreCase)) ?? ClassTables.FirstOrDefault();
                if (!string.Equals(_Table, "magasin", StringComparison.OrdinalIgnoreCase)) return;
                Metier.EvApresLoad += (s, e) =>
                {
                    _Parametre._Valeurs.Clear();
                    long? no = NoLigne();
                    if (no == null) return;
                    var connus = new HashSet<string>(_Parametre.ParamsDe(ParamLocation.magasin).Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
                    foreach (var kv in e.ContexteMetier.SqlMap<string, string>("SELECT params_key, params_value FROM params_magasin WHERE no_magasin = {0} AND quarantaine = 0", no.Value))
                        if (connus.Contains(kv.Key)) _Parametre._Valeurs[kv.Key] = kv.Value;
                };
                Metier.EvApresSauvegardeAvantCommit += (s, e) =>
                {
                    long? no = NoLigne();
                    // Values already at their store (read for it) are not written again.
                    if (_Parametre._LectureSeule || no == null || _Parametre._Valeurs.Count == 0 || _Parametre.No_Magasin == no.Value.ToString()) return;
                    var ins = new Instructions();
                    foreach (var kv in _Parametre._Valeurs)
                        ins.Add(new InstInsertToUpdateMagic("params_magasin", new[] { "no_magasin", "params_key" },
                            new[] { new Field("no_magasin", no.Value), new Field("params_key", kv.Key.ToLowerInvariant()), new Field("params_value", kv.Value) }));
                    e.ContexteMetier.SendToReplicateur(ins, Metier.RepPriorities);
                    _Parametre.No_Magasin = no.Value.ToString();
                };
            }
        }
    }
}
