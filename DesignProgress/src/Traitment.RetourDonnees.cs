namespace DesignProgress
{
    public partial class Traitment
    {
        /// <summary>What the procedure handed back to the caller (ContextReturnData).</summary>
        public object ContextReturnDatas => ContextReturnData;
    }
}
