namespace ImpressionDirect
{
    public partial class ParamIDirect
    {
        /// <summary>The cash drawer of the till (opened at the end of a sale paid in cash...).</summary>
        public PortTiroir PortTiroir = new PortTiroir();
    }
}
