using RepGestionSQL;

namespace RepGestionBase
{
    public partial class ContexteMetier
    {
        /// <summary>
        /// Runs the query with a reader of the part 013 on the connection of the context; the
        /// treatment gets the reader and the result once, and walks the rows itself.
        /// </summary>
        public void SQLReader(string Query, SQLDirectReader.DataTraitmentEventHandler Traitement)
        {
            SQLReaderDirect(Query, Traitement, new object[0]);
        }

        /// <summary>
        /// The same reading, the data given (ImageType...) being the context data of the reader
        /// (SQLDirectReader.ContextDatas) that the treatment may read.
        /// </summary>
        public void SQLReader(string Query, object Donnee1, object Donnee2, object Donnee3, SQLDirectReader.DataTraitmentEventHandler Traitement)
        {
            SQLReaderDirect(Query, Traitement, new object[] { Donnee1, Donnee2, Donnee3 });
        }

        void SQLReaderDirect(string Query, SQLDirectReader.DataTraitmentEventHandler Traitement, object[] Donnees)
        {
            var reader = new SQLDirectReader(SqlConnection, Query);
            reader.DatasTraitment += Traitement;
            reader.Execute(Donnees);
        }
    }
}
