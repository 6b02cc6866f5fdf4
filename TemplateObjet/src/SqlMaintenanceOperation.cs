/*
 * Reasons for taking exclusive access to the database, each member carrying a Description
 * attribute with its French label.
 */
using System.ComponentModel;

namespace TemplateObjet
{
    /// <summary>Reason for taking the database for oneself (exclusive access)</summary>
    public enum SqlMaintenanceOperation
    {
        [Description("Aucune")]
        None = 0,
        /// <summary>
        /// Members after None take implicit values 1 to 5 in declaration order, so inserting one
        /// shifts all later values.
        /// </summary>
        [Description("Mise à jour de la structure de la base de données")]
        MiseAJourBase,
        [Description("Sauvegarde de la base de données")]
        Sauvegarde,
        [Description("Restauration de la base de données")]
        Restauration,
        [Description("Maintenance de la base de données")]
        Maintenance,
        [Description("Purge de la base de données")]
        Purge
    }
}
