/*
 * Keeps the whole ExportateurInvrpt35 export and overrides one setting, SeulementEnStock, to true;
 * ExportateurInvrpt35Bestseller2010 derives from this class and inherits it.
 */
using System;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>INVRPT for Bestseller (barcodes in stock).</summary>
    public class ExportateurInvrpt35Bestseller : ExportateurInvrpt35
    {
        public ExportateurInvrpt35Bestseller(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override bool SeulementEnStock => true;
    }
}
