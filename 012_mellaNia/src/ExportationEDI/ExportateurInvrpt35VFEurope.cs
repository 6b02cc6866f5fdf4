/*
 * Reuses the ExportateurInvrpt35 export with two overrides: Association becomes EAN010 and
 * SansNegatif returns true; Version and the other settings stay as the base class defines them.
 */
using System;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>INVRPT for VF Europe (association EAN010, no negative stock).</summary>
    public class ExportateurInvrpt35VFEurope : ExportateurInvrpt35
    {
        public ExportateurInvrpt35VFEurope(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string Association => "EAN010";

        protected override bool SansNegatif => true;
    }
}
