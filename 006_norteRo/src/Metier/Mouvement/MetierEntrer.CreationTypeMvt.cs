using RepGestionBase;
using System.Collections.Generic;

namespace norteRo.Metier.Mouvement;

// Moved unchanged from MetierEntrer.ModeleSauvegarde.cs: the one method of MetierEntrer that names a type of
// MetierMvt (its movement types), so that the rest of MetierEntrer builds before MetierMvt.
public partial class MetierEntrer
{
	public static MetierEntrer Create(ContexteMetier ContexteMetier, MetierMvt.TypeRealMvt typeEntete, List<long> No_EntCdes = null)
	{
		switch (typeEntete)
		{
		case MetierMvt.TypeRealMvt.ReceptionFournisseur:
			return CreateReception(ContexteMetier, No_EntCdes);
		case MetierMvt.TypeRealMvt.CommandeFournisseur:
			return CreateCommand(ContexteMetier);
		default:
			return null;
		}
	}
}
