using TemplateObjet;

namespace RepGestionSQL
{
    public partial class SqlConnectionsPool2
    {
        // This pool has no exclusive maintenance lock (unlike SqlConnectionsPool): no operation
        // ever holds the database for itself through it.

        /// <summary>Always 0: no exclusive access is held through this pool.</summary>
        public int ExclusiveLockProgress => 0;

        /// <summary>Always None: no exclusive access is held through this pool.</summary>
        public SqlMaintenanceOperation ExclusiveLockReason => SqlMaintenanceOperation.None;
    }
}
