using System;
using System.Threading;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Numéro magique : la clé d'une ligne, connue (ligne existante) ou à allouer par le réplicateur
    /// au moment où l'instruction d'insertion est appliquée. Toutes les instructions qui partagent
    /// le même MagicNumber voient la clé allouée.
    /// </summary>
    public partial class MagicNumber
    {
        static long _Compteur = 0;

        /// <summary>
        /// Identifiant unique du numéro magique dans le processus (clé de dictionnaire des appelants).
        /// </summary>
        public readonly uint Magic;

        string _Valeur;

        /// <summary>
        /// Nouveau numéro magique, la clé sera allouée à l'écriture.
        /// </summary>
        public MagicNumber()
        {
            Magic = (uint)Interlocked.Increment(ref _Compteur);
            Enregistre(this);
        }

        /// <summary>
        /// Numéro magique d'une ligne dont la clé est connue ("" ou null : clé à allouer).
        /// </summary>
        public MagicNumber(string Valeur) : this()
        {
            _Valeur = string.IsNullOrEmpty(Valeur) ? null : Valeur;
        }

        public MagicNumber(long Valeur) : this(Valeur.ToString()) { }

        public MagicNumber(long? Valeur) : this(Valeur?.ToString()) { }

        public static MagicNumber CreateMagic() => new MagicNumber();

        public static MagicNumber CreateMagic(string Valeur) => new MagicNumber(Valeur);

        /// <summary>
        /// La clé (texte) ; null tant qu'elle n'est pas allouée.
        /// </summary>
        public string Valeur
        {
            get => _Valeur;
            set => _Valeur = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Vrai quand la clé est connue.
        /// </summary>
        public bool IsAlloue => _Valeur != null;

        public long? ValeurLong => _Valeur == null ? (long?)null : Convert.ToInt64(_Valeur);

        public override string ToString() => _Valeur ?? ("#" + Magic);
    }
}
