using System.ComponentModel;

namespace RepGestionSQL.Rgpd
{
	/// <summary>
	/// Représente un numéro de téléphone
	/// </summary>
	[Description("Représente un numéro de téléphone")]
	public class Telephone : Rgpd
	{
		/// <summary>
		/// Null until it is set by the constructor or by a mapper.
		/// </summary>
		public string Numero = null;

		public Telephone() { }

		public Telephone(string telephone)
		{
			Numero = telephone;
		}
	}
}
