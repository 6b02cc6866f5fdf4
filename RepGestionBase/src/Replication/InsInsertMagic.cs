using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion d'une ligne dont la clé (MagicField de la clé primaire, ou absente) est allouée
    /// par le réplicateur ; les autres MagicField sont résolus au moment de l'application.
    /// </summary>
    public partial class InsInsertMagic : Instruction
    {
        public readonly Fields Fields;

        /// <summary>
        /// Demande la mise à jour de la ligne maître après l'insertion (sans effet sur une base seule).
        /// </summary>
        public bool ForceUpdateMaster;

        /// <summary>
        /// La clé allouée (après application).
        /// </summary>
        public MagicField Cle { get; private set; }

        public InsInsertMagic(string Table, params Field[] Fields) : base(Table)
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
        }

        public InsInsertMagic(string Table, IEnumerable<Field> Fields) : this(Table, Fields.ToArray()) { }

        public InsInsertMagic(string Table, MagicField Cle, params Field[] Fields) : this(Table, new Field[] { Cle }.Concat(Fields).ToArray()) { }

        public InsInsertMagic(string Table, Field[] Fields, bool ForceUpdateMaster) : this(Table, Fields)
        {
            this.ForceUpdateMaster = ForceUpdateMaster;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            Cle = X.Inserer(Table, Fields);
        }
    }
}
