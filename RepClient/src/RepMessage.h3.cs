namespace RepClient
{
    /// <summary>
    /// Answer of the replication server: its fields as strings.
    /// </summary>
    public partial class RepMessage
    {
        public string[] StringDatas = new string[0];

        public RepMessage(params string[] StringDatas)
        {
            this.StringDatas = StringDatas ?? new string[0];
        }
    }
}
