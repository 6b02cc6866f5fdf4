using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Writes a barcode row (table code) of a criterion and size: a new code is inserted with its
    /// computed columns (AutoCalCuls, e.g. a GTIN made from a mask), an existing one (key known)
    /// is updated. The critmod and size it belongs to are kept with the instruction (the critcode
    /// row written after it ties them).
    /// </summary>
    public partial class InstGencodMagic : Instruction
    {
        public readonly Fields Fields;
        public readonly MagicField CritMod;
        public readonly long No_LibTaille;
        public readonly List<AutoCalcul> AutoCalCuls = new List<AutoCalcul>();

        public InstGencodMagic(IEnumerable<Field> Fields, MagicField CritMod, long No_LibTaille) : base("code")
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
            this.CritMod = CritMod;
            this.No_LibTaille = No_LibTaille;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            string pk = X.Schema.ClePrimaire(Table) ?? "no_code";
            var cle = Fields[pk] as MagicField;
            if (cle == null || cle.IsNew)
            {
                var champs = Fields.Where(f => !AutoCalCuls.Any(a => a.Name == f.Name)).ToList();
                champs.AddRange(AutoCalCuls);
                X.Inserer(Table, champs);
                return;
            }
            var maj = Fields.Where(f => f.Name != pk && !(f is AutoCalcul)).ToList();
            if (maj.Count > 0)
                X.MettreAJour(Table, maj, cmd => X.ConditionCle(cmd, Table, cle.Valeur));
            X.Retour.ListMagic.Add(cle);
        }
    }
}
