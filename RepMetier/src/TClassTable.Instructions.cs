using System;
using System.Collections.Generic;
using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>
        /// The rows still shown (not marked to delete), as a copy.
        /// </summary>
        public List<TClassTable> A_Afficher
        {
            get
            {
                var l = new List<TClassTable>();
                foreach (TClassTable t in this) if (!t.IsDeleted) l.Add(t);
                return l;
            }
        }

        /// <summary>
        /// Takes the row of this magic number out of the list; it is deleted at the save.
        /// </summary>
        public void Delete(MagicNumber Magic)
        {
            if (this is TClassTables liste) { liste.Delete(Magic); return; }
            if (this[Magic] != null) Delete();
        }

        /// <summary>
        /// True when the row has its key (read from the base, or key given). A new row whose key was
        /// just allotted by the save in progress (not yet committed) has none yet.
        /// </summary>
        public bool IsPrimaryKey => this[_Comportement.NomNo_Interne] != null || (MagicNumber.IsAlloue && !IsCreation);

        /// <summary>
        /// Raised when the instructions of a save are built, with the whole list (the handler may
        /// put instructions before or after those of the rows).
        /// </summary>
        public event EventHandler<InstructionsEventArgs> EvConstructionInstructions;

        internal void RaiseConstructionInstructions(Instructions Instructions)
        {
            EvConstructionInstructions?.Invoke(this, new InstructionsEventArgs(this, Instructions));
            foreach (var l in _Liees) l.RaiseConstructionInstructions(Instructions);
            foreach (var liste in _Listes)
                foreach (TClassTable r in liste) r.RaiseConstructionInstructions(Instructions);
        }

        /// <summary>
        /// The write instruction of the row built for the save in progress (null before).
        /// </summary>
        public Instruction Instruction => _Instruction;
    }
}
