namespace Listes
{
    public partial class ListeAvecBouton
    {
        /// <summary>
        /// Builds the rows of the list again (a window that changed them asks the list that
        /// opened it to show them anew).
        /// </summary>
        public void GeneListe()
        {
            GeneListeNonThread();
        }
    }
}
