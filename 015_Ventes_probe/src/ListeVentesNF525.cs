using System.Collections.Generic ;

using AvForm ;

namespace Ventes
{
    public partial class ListeVentesNF525 : VForm
    {
        #region Subclasses

        private class _Ligne
        {
            /// <summary>
            /// Defaults to an empty string, never null.
            /// </summary>
            public string No_LigVte = "";
            /// <summary>
            /// Starts empty, so a line with no settled payments has an empty list rather than null.
            /// </summary>
            public List<_Reg> Regs = new List<_Reg>();
        }

        private class _Reg
        {
            public decimal Rg;
            public string Type = "";
        }

        #endregion
    }
}
