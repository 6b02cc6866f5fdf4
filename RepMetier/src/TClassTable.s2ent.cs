using System.Collections.Generic;
using RepCommon;
using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TClassTable
    {
        TypeRW? _TypeRWLigne;

        /// <summary>
        /// For a row: access of all its columns (read only, written, forbidden); by default the
        /// access of its table (TRefTable.TypeRW). For a list: how its next Read treats the rows
        /// already held (KeepClassTables: rows not yet in the base and rows changed in memory are
        /// kept, the rows read are added beside them).
        /// </summary>
        public TypeRW TypeRW
        {
            get => _TypeRWLigne ?? _RefTable.TypeRW;
            set
            {
                _TypeRWLigne = value;
                if (!(this is TClassTables))
                    _Comportement?.ForceAll(value);
            }
        }

        /// <summary>
        /// The column points at the row Source: it is written as Source's key, allotted in the
        /// same save when Source is new.
        /// </summary>
        public void SetPointeurMemoire(TClassTable Source, string Colonne)
        {
            SetMagicField(Colonne, new MagicField(Colonne, Source[Colonne] ?? Source[Source._Comportement.NomNo_Interne] ?? "", Source.MagicNumber));
        }

        /// <summary>
        /// Links the row Ligne (and its own linked rows and lists) to this one: it is written with
        /// this row, before it when this row carries its key.
        /// </summary>
        public void LienTClassTableFull(TClassTable Ligne)
        {
            if (Ligne == null || _Liees.Contains(Ligne))
                return;
            Ligne._Parent = this;
            _Liees.Add(Ligne);
        }

        /// <summary>The computed columns of the row (AddAutoCalcul).</summary>
        public IReadOnlyList<AutoCalcul> AutoCalCuls => _AutoCalculs;
    }
}
