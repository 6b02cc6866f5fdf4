using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ clé lié à un numéro magique : la valeur est celle donnée, sinon la clé du numéro
    /// magique (allouée à l'insertion de la ligne qui porte ce numéro).
    /// </summary>
    public partial class MagicField : Field
    {
        readonly MagicNumber _MagicNumber;

        /// <summary>
        /// Nouvelle clé à allouer.
        /// </summary>
        public MagicField(string Name) : this(Name, "", new MagicNumber()) { }

        /// <summary>
        /// Clé connue ; "" ou null : nouvelle clé à allouer.
        /// </summary>
        public MagicField(string Name, object Value) : this(Name, Value, Value as MagicNumber ?? new MagicNumber()) { }

        public MagicField(string Name, object Value, MagicNumber Magic) : base(Name, Value is MagicNumber ? null : Value)
        {
            _MagicNumber = Magic ?? new MagicNumber();
            string v = this.Value == null ? null : Convert.ToString(this.Value, System.Globalization.CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(v) && v != Nil && !_MagicNumber.IsAlloue)
                _MagicNumber.Valeur = v;
        }

        /// <summary>
        /// Champ lié au numéro magique donné (clé de la ligne qui le porte).
        /// </summary>
        public MagicField(string Name, MagicNumber Magic) : this(Name, "", Magic) { }

        public MagicNumber GetMagicNumber() => _MagicNumber;

        public MagicNumber Magic => _MagicNumber;

        /// <summary>
        /// Donnée libre des appelants.
        /// </summary>
        public object Tag;

        /// <summary>
        /// La clé (texte), null tant qu'elle n'est pas allouée.
        /// </summary>
        public string Valeur => _MagicNumber.Valeur;

        public bool IsNew => !_MagicNumber.IsAlloue;

        /// <summary>
        /// La clé du numéro magique (texte ; null tant qu'elle n'est pas allouée).
        /// </summary>
        public string MagicID => _MagicNumber.Valeur;

        public override object GetValeur()
        {
            if (!_MagicNumber.IsAlloue)
                throw new InvalidOperationException("Clé " + Name + " non allouée (#" + _MagicNumber.Magic + ")");
            return _MagicNumber.Valeur;
        }
    }
}
