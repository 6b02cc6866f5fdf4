namespace ZalvarenControl
{
    /// <summary>The VButton of the Zalvaren look (the VegaControl control it continues).</summary>
    public partial class VButton : VegaControl.VButton
    {
    }
}
