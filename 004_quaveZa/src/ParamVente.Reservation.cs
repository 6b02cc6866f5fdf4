namespace quaveZa
{
    public partial class ParamVente
    {
        /// <summary>A deposit is asked when a reservation is made (parameter ParamAcompteReservation).</summary>
        public bool ReservationAcompte = true;

        /// <summary>Wording of the reservation deposit printed on the reservation slip (column ReservationMag of its report).</summary>
        public string DescriptionReservationAcompte = "Acompte sur réservation";
    }
}
