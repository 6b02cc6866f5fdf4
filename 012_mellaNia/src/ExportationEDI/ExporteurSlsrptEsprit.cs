/*
 * Same sales report as ExporteurSlsrpt, with only Version overridden to D:01B:UN, the directory
 * ExportateurInvrpt35Esprit also uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>SLSRPT for Esprit (directory D:01B).</summary>
    public class ExporteurSlsrptEsprit : ExporteurSlsrpt
    {
        public ExporteurSlsrptEsprit(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string Version => "D:01B:UN";
    }
}
