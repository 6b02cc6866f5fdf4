namespace LienSGBDM
{
    /// <summary>
    /// The specific edition activated for the station (user parameter FRTS: its name), which the
    /// documents of the sale printed as whole tickets with their picture need (a voucher of
    /// deferred payment...). Without it, these documents are not printed.
    /// </summary>
    public class FRTSActived
    {
        /// <summary>Name of the edition (printed above its pictures).</summary>
        public readonly string Nom;

        public FRTSActived(string Nom)
        {
            this.Nom = Nom ?? "";
        }
    }
}
