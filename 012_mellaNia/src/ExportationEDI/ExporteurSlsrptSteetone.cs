using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>SLSRPT for Steetone (barcodes whose sales and returns cancel out left out).</summary>
    public class ExporteurSlsrptSteetone : ExporteurSlsrpt
    {
        public ExporteurSlsrptSteetone(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override bool SansQuantiteNulle => true;
    }
}
