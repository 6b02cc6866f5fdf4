/*
 * Reuses the ExportateurInvrpt35 export with two overrides: Version switches the directory string
 * to D:01B:UN, and SansNegatif returns true; the constructor passes both arguments unchanged.
 */
using System;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>INVRPT for Esprit (directory D:01B, no negative stock).</summary>
    public class ExportateurInvrpt35Esprit : ExportateurInvrpt35
    {
        public ExportateurInvrpt35Esprit(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string Version => "D:01B:UN";

        protected override bool SansNegatif => true;
    }
}
