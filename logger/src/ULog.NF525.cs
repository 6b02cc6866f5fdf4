namespace logger
{
    public partial class ULog
    {
        AuditNF525 _NF525;

        /// <summary>The NF525 audit trail, recorded through this log.</summary>
        public AuditNF525 NF525
        {
            get { return _NF525 ?? (_NF525 = new AuditNF525(this)); }
        }
    }
}
