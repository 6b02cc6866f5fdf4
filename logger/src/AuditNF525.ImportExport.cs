namespace logger
{
    public partial class AuditNF525
    {
        /// <summary>Event 110: data exported (an export file written).</summary>
        public void Audit110_ExportationDonnees(string Descriptif)
        {
            Enregistrer(110, "Exportation de données", Descriptif);
        }

        /// <summary>Event 140: data imported (a file read by an importer).</summary>
        public void Audit140_ImportationDonnees(string Descriptif)
        {
            Enregistrer(140, "Importation de données", Descriptif);
        }
    }
}
