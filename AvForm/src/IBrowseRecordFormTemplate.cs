using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// A record panel (create/modify one row) that a list or a screen opens in its own window.
    /// </summary>
    public interface IBrowseRecordFormTemplate
    {
        /// <summary>Context given by the opener (e.g. the parent row's number).</summary>
        void SetBrowseContext(object Data);

        /// <summary>The window holding the panel (not shown yet: LoadData shows it).</summary>
        VForm CreateRecordWindow(Form Owner);

        /// <summary>Loads the row of this reference ("" or null: a new row) and shows the window.</summary>
        void LoadData(object Reference);

        /// <summary>True when the row was written when the window closed.</summary>
        bool GetIfRecordValidated();

        /// <summary>The reference of the row written (or loaded).</summary>
        object GetActiveReference();
    }
}
