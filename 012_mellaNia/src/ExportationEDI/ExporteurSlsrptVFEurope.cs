/*
 * Same sales report as ExporteurSlsrpt, with only Association overridden to EAN010; every other
 * setting comes from the base class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>SLSRPT for VF Europe (association EAN010).</summary>
    public class ExporteurSlsrptVFEurope : ExporteurSlsrpt
    {
        public ExporteurSlsrptVFEurope(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string Association => "EAN010";
    }
}
