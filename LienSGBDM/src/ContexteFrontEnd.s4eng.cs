namespace LienSGBDM
{
    public partial class ContexteFrontEnd
    {
        /// <summary>The receipts may be sent by e-mail (user parameter ParamsTicketMail).</summary>
        public bool OptionsTicketMail => UserParams?.GetBool("ParamsTicketMail") ?? false;
    }
}
