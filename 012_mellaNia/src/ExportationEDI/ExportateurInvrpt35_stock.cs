/*
 * Reuses the ExportateurInvrpt35 export with SeulementEnStock set to true, as
 * ExportateurInvrpt35Bestseller does, but also overrides Prefixe with INVRPT-STOCK.
 */
using System;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>INVRPT of the barcodes in stock only.</summary>
    public class ExportateurInvrpt35_stock : ExportateurInvrpt35
    {
        public ExportateurInvrpt35_stock(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override bool SeulementEnStock => true;

        protected override string Prefixe => "INVRPT-STOCK";
    }
}
