using System;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>INVRPT for Bestseller since 2010 (directory D:01B, association EAN010, barcodes in stock).</summary>
    public class ExportateurInvrpt35Bestseller2010 : ExportateurInvrpt35Bestseller
    {
        public ExportateurInvrpt35Bestseller2010(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string Version => "D:01B:UN";

        protected override string Association => "EAN010";
    }
}
