namespace VegaControl
{
    /// <summary>How a VPanel draws its edge (VPanel.ExStyle).</summary>
    public enum PanelExStyle
    {
        /// <summary>No edge.</summary>
        None = 0,
        /// <summary>A one-pixel line in the system's border colour.</summary>
        Border = 1,
    }
}
