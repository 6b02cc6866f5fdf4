using System;

namespace ManagedReports.Constantes
{
    /// <summary>Options of an analysis edition (stored in its XML).</summary>
    [Flags]
    public enum EMEditionOptions
    {
        None = 0,
        /// <summary>Edition delivered by the maker: not editable by the user</summary>
        Protected = 0x01,
        /// <summary>Edition kept up to date by the imports of the maker's definitions</summary>
        ManageToUpdate = 0x02,
    }
}
