namespace LienSGBDM
{
    public partial class ContexteFrontEnd
    {
        /// <summary>The receipts may be sent by e-mail (user parameter OptionsTicketMailActif of quaveZa).</summary>
        public bool OptionsTicketMail => UserParams?.GetBool("OptionsTicketMailActif") ?? false;
    }
}
