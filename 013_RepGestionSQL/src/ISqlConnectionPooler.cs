using System.Data.Common;
using TemplateObjet;
namespace RepGestionSQL
{
    /// <summary>
    /// L'interface de base des object utilisée pour la core de TemplateObjet
    /// </summary>
    public interface ISqlConnectionUser
    {
        /// <summary>
        /// La connection en cours
        /// </summary>
        DbConnection SQLConnection { get; }
    }

    /// <summary>
    /// L'interface lié au LocalCashedObjet
    /// </summary>
    public interface ISqlConnectionsPool : ISqlConnectionsPoolPrimaire
    {

          /// <summary>
        /// Le schema de base de donnée du groupement 0 de la base, celui de la collection LiaisonSQL 
        /// </summary>
        RepCommon.InfoTables BaseSchema { get; }

        /// <summary>
        /// Le type de base de donnée du groupement 0 de la base, celui de la collection LiaisonSQL 
        /// </summary>
        RepCommon.StringSQL.BaseType TypeBase { get; }

        /// <summary>
        /// True when the pool holds a usable connection.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Etat du gestionnaire de connexions
        /// </summary>
        PoolerState State { get; }

        /// <summary>
        /// Counts one executed query for the pool.
        /// </summary>
        void CountQuery(); 
    }

    /// <summary>
    /// The values are single bits, so several states can hold together. Example: Initing |
    /// UpdatingSGBDM = 0x06.
    /// </summary>
    [System.Flags]
    public enum PoolerState
    {
        /// <summary>
        /// Zero means no flag is set, and a HasFlag test on it always returns true.
        /// </summary>
        NoState = 0,
        ConversionError = 0x01,
        UpdatingSGBDM = 0x02,
        Initing = 0x04,
        /// <summary>
        /// The schema of the base is loaded (cleared by SqlConnectionsPool before it reloads it).
        /// </summary>
        SchemaLoaded = 0x08,
        /// <summary>
        /// The link with the server was lost (cleared by SqlConnectionsPool2 on its first open).
        /// </summary>
        LostConnetion = 0x10
    }

    /// <summary>
    /// Le type de query
    /// </summary>
    public enum TypeQuery
    {
        Query,
        Scalar,
        NonQuery,
        SYNC = Scalar
    }
}
