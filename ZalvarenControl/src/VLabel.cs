namespace ZalvarenControl
{
    /// <summary>The VLabel of the Zalvaren look (the VegaControl control it continues).</summary>
    public partial class VLabel : VegaControl.VLabel
    {
    }
}
