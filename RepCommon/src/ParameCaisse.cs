using System;

namespace RepCommon
{
    /// <summary>
    /// The sales a statistics screen starts on: a period (DateDeb..DateFin, whole days), a range of
    /// tills (CaisseDeb..CaisseFin) and a store (NoMagasin, null: every store the user may see).
    /// </summary>
    public partial class ParameCaisse
    {
        public DateTime DateDeb { get; set; } = DateTime.Today;
        public DateTime DateFin { get; set; } = DateTime.Today;
        public int CaisseDeb { get; set; } = 0;
        public int CaisseFin { get; set; } = 99;
        public long? NoMagasin { get; set; }
    }
}
