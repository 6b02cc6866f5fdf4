using RepCommon;

namespace Browse
{
    public partial class BrowseColumnHeader
    {
        ProcedureFormatage.PTransform _procStyle;

        /// <summary>
        /// The procedure that writes the column's cells from the values its SQL reads (set: the
        /// cells are written by it, with the current user's parameters).
        /// </summary>
        public ProcedureFormatage.PTransform procStyle
        {
            get { return _procStyle; }
            set
            {
                _procStyle = value;
                Formateur = value == null ? null
                    : (System.Func<object, string>)(v => value(Parametre.CurrentUser.Params, null, v as object[] ?? new[] { v }));
            }
        }
    }
}
