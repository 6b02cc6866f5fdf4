using System;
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
        /// This row becomes a copy of the row Ligne as read: its values, its linked rows (the same
        /// rows of the base) and the rows of its lists (copies), so that CloneNew then makes of it
        /// and of its list rows new rows (the cancelling clone of MetierEntrer.SetClone).
        /// </summary>
        public void LienTClassTableFull(TClassTable Ligne)
        {
            if (Ligne == null || ReferenceEquals(Ligne, this))
                return;
            _Valeurs = new Dictionary<string, object>(Ligne._Valeurs, StringComparer.OrdinalIgnoreCase);
            _Lues = new Dictionary<string, object>(Ligne._Lues, StringComparer.OrdinalIgnoreCase);
            MagicNumber = Ligne.MagicNumber;
            IsCreation = Ligne.IsCreation;
            _Remplie = Ligne._Remplie;
            foreach (var l in _Liees)
                l.LienTClassTableFull(Ligne._Liees.Find(s => s.Table == l.Table));
            foreach (var liste in _Listes)
            {
                var source = Ligne._Listes.Find(s => s.Table == liste.Table);
                if (source != null)
                    foreach (var s in source)
                        liste.AddNewClassTable().LienTClassTableFull(s);
            }
        }

        /// <summary>The computed columns of the row (AddAutoCalcul).</summary>
        public IReadOnlyList<AutoCalcul> AutoCalCuls => _AutoCalculs;
    }
}
