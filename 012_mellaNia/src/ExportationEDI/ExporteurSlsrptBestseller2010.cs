/*
 * Keeps the whole ExporteurSlsrpt sales report and overrides two strings: Version becomes D:01B:UN
 * and Association becomes EAN010, as ExportateurInvrpt35Bestseller2010 does for stock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>SLSRPT for Bestseller since 2010 (directory D:01B, association EAN010).</summary>
    public class ExporteurSlsrptBestseller2010 : ExporteurSlsrpt
    {
        public ExporteurSlsrptBestseller2010(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string Version => "D:01B:UN";

        protected override string Association => "EAN010";
    }
}
