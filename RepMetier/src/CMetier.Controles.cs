using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using static RepCommon.Constantes;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        public partial class ContexteCMetier
        {
            /// <summary>
            /// The row of the object that has that number (searched in every row the object
            /// holds); null when none.
            /// </summary>
            public TClassTable GetClassTable(MagicNumber Magic)
            {
                if (Metier == null || Magic == null) return null;
                // The row that owns the number comes first: a row that shares another's values
                // (LienTClassTable) is only given when the owner is not held.
                TClassTable lien = null;
                foreach (var t in Metier._ClassTables)
                    foreach (var r in t.Arbre())
                        if (TClassTable.SameMagic(r.MagicNumber, Magic))
                        {
                            if (!r.IsLien) return r;
                            lien = lien ?? r;
                        }
                return lien;
            }
        }

        /// <summary>True when a row of the object is new or changed since it was read.</summary>
        public bool IsModification()
        {
            return _ClassTables.Any(t => t.Arbre().Any(r => r.IsModification || r.IsDeleted));
        }

        /// <summary>Checks the data: Erreurs gets the error codes; true when there is none.</summary>
        public bool CheckData(ContexteMetier ContexteMetier, ref List<int> Erreurs)
        {
            Erreurs = CheckData(ContexteMetier);
            return Erreurs.Count == 0;
        }

        /// <summary>The priority the object's writes are sent with.</summary>
        public RepPriorities GetRepPriorities()
        {
            return RepPriorities;
        }
    }
}
