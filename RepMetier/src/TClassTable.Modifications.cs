namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>True when the column was changed since it was read.</summary>
        public bool IsGetModificationChamp(string Colonne)
        {
            return GetIsModifDonnee(Colonne);
        }

        /// <summary>
        /// The column takes the number of another row (a magic field): written as that row's
        /// number once it is allotted, in the same save.
        /// </summary>
        public void SetMagicField(string Colonne, RepGestionBase.Replication.MagicField MagicField)
        {
            _Valeurs[Colonne] = MagicField;
            Metier?.RaiseMiseAJourVariable(this, Colonne);
        }
    
        /// <summary>
        /// Flags the column as changed so that the next save writes it again (the value read is
        /// forgotten: GetOldValue gives null afterwards).
        /// </summary>
        public void SetModifDonnee(string Colonne)
        {
            if (!IsCreation) _Lues.Remove(Colonne);
        }
    }
}
