namespace LienSGBDM
{
    public partial class ContexteFrontEnd
    {
        /// <summary>The specific edition activated for the station (user parameter FRTS); null when none is.</summary>
        public FRTSActived GetFRTSActived()
        {
            string nom = UserParams?.GetString("FRTS");
            return string.IsNullOrWhiteSpace(nom) ? null : new FRTSActived(nom.Trim());
        }
    }
}
