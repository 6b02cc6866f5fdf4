using System.Collections.Generic;
using System.ComponentModel;

namespace RepGestionSQL.Rgpd
{
	/// <summary>
	/// Classe de base décrivant les usages d'une donnée. Si la liste des usages est vide,
	/// alors la donnée peut être quelconque.
	/// </summary>
	public abstract class Rgpd
	{
		/// <summary>
		/// Usages prévus et documentés de la données dans le cadre d'application du RGPD, correspond
		/// au numéro de list de diffusion aautorisé par le client
		/// </summary>
		[Description("Usages prévus et documentés de la données dans le cadre d'application du RGPD, correspond au numéro de list de diffusion aautorisé par le client")]
		public List<long> Usages = new List<long>();
	}


}
