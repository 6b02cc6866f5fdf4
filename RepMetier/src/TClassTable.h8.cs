namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>True when the column was changed since it was read.</summary>
        public bool IsGetModificationChamp(string Colonne)
        {
            return GetIsModifDonnee(Colonne);
        }
    }
}
