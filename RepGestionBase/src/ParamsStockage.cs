using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Valeurs des paramètres en base, par lieu : params_global (toute la base), params_magasin
    /// (par magasin), params_poste (par poste). La valeur vue par un poste est celle du poste,
    /// sinon celle de son magasin, sinon la valeur globale, sinon la valeur par défaut du paramètre.
    /// Les clés sont les noms des paramètres en minuscules.
    /// </summary>
    public partial class ParamsStockage
    {
        public readonly ContexteMetier Contexte;
        public readonly long NoMagasin;
        public readonly string Poste;

        public ParamsStockage(ContexteMetier Contexte, long NoMagasin, string Poste)
        {
            this.Contexte = Contexte;
            this.NoMagasin = NoMagasin;
            this.Poste = Poste ?? Environment.MachineName;
        }

        /// <summary>
        /// Lieu de stockage réel d'un lieu de paramètre.
        /// </summary>
        public static ParamLocation LieuStockage(ParamLocation Lieu)
        {
            switch (Lieu)
            {
                case ParamLocation.global:
                case ParamLocation.Inherit:
                    return ParamLocation.global;
                case ParamLocation.magasin:
                    return ParamLocation.magasin;
                default:
                    return ParamLocation.poste;
            }
        }

        /// <summary>
        /// Valeurs vues par ce poste (clé -> valeur), le poste l'emportant sur le magasin et le
        /// magasin sur le global.
        /// </summary>
        public Dictionary<string, string> Lire()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Contexte.SqlMap<string, string>("SELECT params_key, params_value FROM params_global", new object[0]).ToList().ForEach(kv => d[kv.Key] = kv.Value);
            Contexte.SqlMap<string, string>("SELECT params_key, params_value FROM params_magasin WHERE no_magasin = {0} AND quarantaine = 0", NoMagasin).ToList().ForEach(kv => d[kv.Key] = kv.Value);
            Contexte.SqlMap<string, string>("SELECT params_key, params_value FROM params_poste WHERE poste = {0}", Poste).ToList().ForEach(kv => d[kv.Key] = kv.Value);
            return d;
        }

        /// <summary>
        /// Valeur gardée pour ce paramètre à son lieu (null si aucune).
        /// </summary>
        public string LireValeur(Param Param)
        {
            string key = Param.Name.ToLowerInvariant();
            List<string> l;
            switch (LieuStockage(Param.Location))
            {
                case ParamLocation.global:
                    l = Contexte.SqlList<string>("SELECT params_value FROM params_global WHERE params_key = {0}", key);
                    break;
                case ParamLocation.magasin:
                    l = Contexte.SqlList<string>("SELECT params_value FROM params_magasin WHERE params_key = {0} AND no_magasin = {1}", key, NoMagasin);
                    break;
                default:
                    l = Contexte.SqlList<string>("SELECT params_value FROM params_poste WHERE params_key = {0} AND poste = {1}", key, Poste);
                    break;
            }
            return l.Count > 0 ? l[0] : null;
        }

        /// <summary>
        /// Instruction qui garde la valeur d'un paramètre à son lieu.
        /// </summary>
        public Instruction InstructionEcrire(Param Param, object Valeur)
        {
            string key = Param.Name.ToLowerInvariant();
            string v = Valeur is string s ? s : TemplateObjet.ParamsControl.Param.ToStored(Valeur);
            switch (LieuStockage(Param.Location))
            {
                case ParamLocation.global:
                    return new InstInsertToUpdateMagic("params_global", new[] { "params_key" }, new[] { new Field("params_key", key), new Field("params_value", v) });
                case ParamLocation.magasin:
                    return new InstInsertToUpdateMagic("params_magasin", new[] { "no_magasin", "params_key" }, new[] { new Field("no_magasin", NoMagasin), new Field("params_key", key), new Field("params_value", v) });
                default:
                    return new InstInsertToUpdateMagic("params_poste", new[] { "poste", "params_key" }, new[] { new Field("poste", Poste), new Field("params_key", key), new Field("params_value", v) });
            }
        }

        /// <summary>
        /// Garde les valeurs données (nom -> valeur) en une transaction.
        /// </summary>
        public void Ecrire(ParamsSet Set, IDictionary<string, object> Valeurs)
        {
            var ins = new Instructions();
            foreach (var kv in Valeurs)
            {
                Param p = Set.GetParam(kv.Key);
                if (p == null) throw new ArgumentException("Paramètre inconnu : " + kv.Key);
                ins.Add(InstructionEcrire(p, kv.Value));
            }
            Contexte.SendToReplicateur(ins);
        }

        /// <summary>
        /// Valeurs des paramètres du jeu pour ce poste.
        /// </summary>
        public ParamsValues Charger(ParamsSet Set, string NoProfil = "16384", string Username = "")
        {
            var v = new ParamsValues(Set) { No_Profil = NoProfil, Username = Username ?? "" };
            v.SetStored(Lire());
            return v;
        }
    }
}
