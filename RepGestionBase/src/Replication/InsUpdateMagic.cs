using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour de la ligne dont la clé primaire est Where (clé, MagicNumber ou MagicField).
    /// </summary>
    public partial class InsUpdateMagic : Instruction
    {
        public readonly Fields Fields;

        /// <summary>
        /// La clé de la ligne : texte, nombre, MagicNumber ou MagicField.
        /// </summary>
        public object Where;

        public InsUpdateMagic(string Table, params Field[] Fields) : base(Table)
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
        }

        public InsUpdateMagic(string Table, IEnumerable<Field> Fields, object Where) : this(Table, Fields.ToArray())
        {
            this.Where = Where;
        }

        public InsUpdateMagic(string Table, Field Field, object Where) : this(Table, new[] { Field })
        {
            this.Where = Where;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            if (Filtres != null)
            {
                if (Filtres.Count > 0)
                    X.MettreAJour(Table, Fields, cmd => string.Join(" OR ", Filtres.Select(f => X.ConditionCle(cmd, Table, f))));
                return;
            }
            object cle = Where;
            if (cle == null)
            {
                // Sans Where, la clé est le champ de clé primaire parmi les champs.
                string pk = X.Schema.ClePrimaire(Table);
                cle = Fields.FirstOrDefault(f => f.Name == pk);
            }
            var champs = Fields.Where(f => !(Where == null && f.Name == X.Schema.ClePrimaire(Table)));
            X.MettreAJour(Table, champs, cmd => X.ConditionCle(cmd, Table, cle));
        }
    }
}
