namespace logger
{
    public partial class AuditNF525
    {
        /// <summary>Event 320: a sale being entered was abandoned (cancelled before its end).</summary>
        public void Audit320_Abandonvente(string Descriptif)
        {
            Enregistrer(320, "Abandon de vente", Descriptif);
        }
    }
}
