namespace logger
{
    public partial class ULog
    {
        /// <summary>
        /// Journal of one operation (its name, e.g. "SMS-RET"), whose lines also go to this journal.
        /// </summary>
        public ULog CreateLogOperation(string Operation)
        {
            return new ULog(Operation) { Parent = this, DebugMode = DebugMode };
        }
    }
}
