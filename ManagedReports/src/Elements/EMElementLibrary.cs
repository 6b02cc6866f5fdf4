using System;
using System.Collections.Generic;

namespace ManagedReports.Elements
{
    /// <summary>
    /// The bricks known to the reports, by UID, read from the definitions table (categories
    /// Brique 0x10 and CalculBrique 0x20).
    /// </summary>
    public class EMElementLibrary
    {
        public readonly Dictionary<string, EMElement> Elements = new Dictionary<string, EMElement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads every brick of the definitions table; quarantined rows only when
        /// IncludeQuarantaine. A row that cannot be read is left out.
        /// </summary>
        public static EMElementLibrary CreateFromBdd(RepGestionBase.ContexteMetier ctx, bool IncludeQuarantaine)
        {
            var lib = new EMElementLibrary();
            var defs = ctx.SqlList<string>("SELECT def FROM definitions WHERE category IN (16, 32) AND def IS NOT NULL"
                + (IncludeQuarantaine ? "" : " AND quarantaine = 0") + " ORDER BY no_definitions");
            foreach (var def in defs)
            {
                EMElement e;
                try
                {
                    if (def.Contains("<EMSQLElement ")) e = EMSQLElement.FromXml(def);
                    else if (def.Contains("<EMOperationElement ")) e = EMOperationElement.FromXml(def);
                    else continue;
                }
                catch (Exception ex)
                {
                    logger.ULog.AppLog.Warning(ex);
                    continue;
                }
                lib.Elements[e.UID] = e;
            }
            return lib;
        }

        /// <summary>The brick of that UID, null if unknown.</summary>
        public EMElement Get(string UID)
        {
            return UID != null && Elements.TryGetValue(UID, out var e) ? e : null;
        }
    }
}
