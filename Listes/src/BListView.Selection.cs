using System;

namespace Listes
{
    public partial class BListView
    {
        /// <summary>Raises SelectedIndexChanged (a list that selects a line itself after filling).</summary>
        protected void OnSelectedIndexChanged(EventArgs e) => SelectedIndexChanged?.Invoke(this, e);
    }
}
