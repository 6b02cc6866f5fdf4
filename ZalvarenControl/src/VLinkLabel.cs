namespace ZalvarenControl
{
    /// <summary>The VLinkLabel of the Zalvaren look (the VegaControl control it continues).</summary>
    public partial class VLinkLabel : VegaControl.VLinkLabel
    {
    }
}
