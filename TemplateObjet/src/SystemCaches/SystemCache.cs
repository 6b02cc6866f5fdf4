using System;
using System.Data.Common;

namespace TemplateObjet.SystemCaches
{
    /// <summary>A store: number, code, name, company and the depot it draws from.</summary>
    public partial class Magasin : CacheItem
    {
        public int Code;
        public string Nom = "";
        public long NoSociete;
        public long? NoDepot;
    }

    /// <summary>A user profile: number, name, store and its user of the audit trail (rev_user).</summary>
    public partial class Profil : CacheItem
    {
        public string Nom = "";
        public long? no_magasin;
        public long? no_rev_user;
    }

    /// <summary>A country: number, name and ISO code.</summary>
    public partial class Pays : CacheItem
    {
        public string Nom = "";
        public string CodeIso = "";
    }

    /// <summary>A product collection: number and label.</summary>
    public partial class Collection : CacheItem
    {
        public string Libelle = "";
    }

    public static class CacheItemListExtensions
    {
        /// <summary>The store of this code (null if none).</summary>
        public static Magasin GetByCode(this CacheItemList<Magasin> Liste, int Code, bool Recharger = false) => Liste.Premier(m => m.Code == Code, Recharger);

        public static Magasin GetByCode(this CacheItemList<Magasin> Liste, string Code, bool Recharger = false) => int.TryParse(Code, out int c) ? Liste.GetByCode(c, Recharger) : null;

        /// <summary>The country of this name, case ignored (null if none).</summary>
        public static Pays GetByNom(this CacheItemList<Pays> Liste, string Nom, bool Recharger = false) => Liste.Premier(p => string.Equals(p.Nom?.Trim(), Nom?.Trim(), StringComparison.OrdinalIgnoreCase), Recharger);
    }

    /// <summary>
    /// The reference tables a user's session keeps in memory (IParamsValues.SystemCache), read
    /// from the program's database.
    /// </summary>
    public partial class SystemCache
    {
        public readonly CacheItemList<Magasin> Magasins;
        public readonly CacheItemList<Profil> Profils;
        public readonly CacheItemList<Pays> Pays;
        public readonly CacheItemList<Collection> Collections;

        static long? LongN(DbDataReader r, int i) => r.IsDBNull(i) ? (long?)null : Convert.ToInt64(r.GetValue(i));
        static string Texte(DbDataReader r, int i) => r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i));

        public SystemCache(ISqlConnectionsPoolPrimaire Pool)
        {
            Magasins = new CacheItemList<Magasin>(Pool,
                "SELECT no_magasin, code_magasin, nom, no_societe, code_depot, ville, (SELECT s.nom FROM societe AS s WHERE s.no_societe = magasin.no_societe), no_monnaies, COALESCE(exterieur, false) FROM magasin",
                r => new Magasin { No = r.GetInt64(0), Code = r.IsDBNull(1) ? 0 : Convert.ToInt32(r.GetValue(1)), Nom = Texte(r, 2), NoSociete = LongN(r, 3) ?? 0, NoDepot = LongN(r, 4), Ville = Texte(r, 5), NomSociete = Texte(r, 6), NoMonnaie = LongN(r, 7) ?? 0, Exterieur = Convert.ToBoolean(r.GetValue(8)) });
            Profils = new CacheItemList<Profil>(Pool,
                "SELECT no_profil, nom, no_magasin, no_rev_user FROM profil",
                r => new Profil { No = r.GetInt64(0), Nom = Texte(r, 1), no_magasin = LongN(r, 2), no_rev_user = LongN(r, 3) });
            Pays = new CacheItemList<Pays>(Pool,
                "SELECT no_pays, pays, codeiso, COALESCE(ue, false) FROM pays",
                r => new Pays { No = r.GetInt64(0), Nom = Texte(r, 1), CodeIso = Texte(r, 2), UE = !r.IsDBNull(3) && Convert.ToBoolean(r.GetValue(3)) });
            Collections = new CacheItemList<Collection>(Pool,
                "SELECT no_collection, libelle FROM collection",
                r => new Collection { No = r.GetInt64(0), Libelle = Texte(r, 1) });
        }
    }
}
