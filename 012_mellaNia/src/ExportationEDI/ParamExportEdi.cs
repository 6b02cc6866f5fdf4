using System.Data.Common;
using mellaNia.Utilitaire;
using RepGestionBase;
using TemplateObjet;

namespace mellaNia.ExportationEDI
{
    /// <summary>What an EDI exporter is given by the task: its arguments, progress, environment and connection.</summary>
    public class ParamExportEdi
    {
        public CronArgsExportEDI CronArgsExportEDI;

        public ProgressTraitment CronTraitment;

        public RepEnvironment RepEnvironment;

        public DbConnection SqlConnection;

        public IEReplicateur IEReplicateur;
    }
}
