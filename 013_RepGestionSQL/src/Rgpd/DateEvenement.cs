using System.ComponentModel;

namespace RepGestionSQL.Rgpd
{
	/// <summary>
	/// Représente un évènement fixe ou récurrent (jour, mois et année optionnels)
	/// </summary>
	[Description("Représente un évènement fixe ou récurrent (jour, mois et année optionnels)")]
	public class DateEvenement : Rgpd
	{
		/// <summary>
		/// Each part is nullable so that a recurring event can leave out the year, or the month or
		/// day as well.
		/// </summary>
		public int? Jour = null;
		public int? Mois = null;
		public int? Annee = null;

		public DateEvenement() { }

		public DateEvenement(int? jour, int? mois, int? annee)
		{
			Jour = jour;
			Mois = mois;
			Annee = annee;
		}
	}
}
