namespace logger
{
    public partial class UEG_Error
    {
        /// <summary>The id in hexadecimal as the error lists show it: "0x0010000A3".</summary>
        public string HexaNoErr => "0x" + IdErr.ToString("X9");
    }
}
