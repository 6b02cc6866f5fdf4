using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// SLSRPT for ETAM: the sale days not sent yet (entvte.flag 0) whatever their date; the days
    /// sent are kept in HEntVte so that the task marks them (flag 1) in their store.
    /// </summary>
    public class ExporteurSlsrpETAM : ExporteurSlsrpt
    {
        public readonly Dictionary<long, ExporteurRecadvETAM.InfoReplique> HEntVte = new Dictionary<long, ExporteurRecadvETAM.InfoReplique>();

        public ExporteurSlsrpETAM(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string FiltreJournee => "COALESCE(e.flag, 0) = 0";

        protected override object[] ValeursJournee => new object[0];

        protected override void Journee(long NoEntVte, Magasin m)
        {
            HEntVte[NoEntVte] = new ExporteurRecadvETAM.InfoReplique { No_Magasin = m.No, No_Ent = NoEntVte };
        }
    }
}
