using System.Windows.Forms;
using logger;

namespace AvForm
{
    public partial class VCtrlHotSpot
    {
        /// <summary>Marks the control with an error: its id and arguments are shown.</summary>
        public VCtrlHotSpot(Control Control, UEG_Error Erreur) : this(Control, Erreur?.Message ?? "")
        {
            IdMessage = Erreur?.IdErr ?? 0;
        }
    }
}
