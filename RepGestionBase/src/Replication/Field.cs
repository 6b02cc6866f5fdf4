using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Une colonne et sa valeur dans une instruction de réplication. La valeur "%nil%" écrit NULL ;
    /// une valeur MagicNumber/MagicField est résolue au moment où l'instruction est appliquée.
    /// </summary>
    public partial class Field
    {
        public const string Nil = "%nil%";

        public string Name;

        public object Value;

        public Field(string Name, object Value)
        {
            this.Name = Name;
            this.Value = Value;
        }

        public string FieldName => Name;

        /// <summary>
        /// La valeur à écrire, numéros magiques résolus (null pour NULL).
        /// </summary>
        public virtual object GetValeur()
        {
            return Resoudre(Value);
        }

        internal static object Resoudre(object v)
        {
            switch (v)
            {
                case null: return null;
                case DBNull _: return null;
                case MagicField mf: return mf.GetValeur();
                case MagicNumber mn:
                    if (!mn.IsAlloue) throw new InvalidOperationException("Numéro magique #" + mn.Magic + " non alloué");
                    return mn.Valeur;
                case string s when s == Nil: return null;
                case DoubleOp d: return d.Valeur;
                default:
                    if (v.GetType().IsEnum) return Convert.ToInt32(v);
                    return v;
            }
        }

        public override string ToString() => Name + "=" + Convert.ToString(Value);
    }
}
