using System.Collections.Generic;
using TemplateObjet;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using RepCommon;
using static RepCommon.Constantes;
using RepCommon.Filtres;
using RepCommon.Infos;
using RepCommon.Parametrages;
using RepGestionBase;
using RepGestionBase.Database;
using RepGestionBase.Metier.Access;
using RepGestionBase.Metier.Access.PdtImagesLiaisons;
using RepGestionBase.Metier.Access.Replication;
using RepGestionBase.Metier.Access.Replication.B2B;
using RepGestionBase.Metier.Common;
using RepGestionBase.Metier.Common.Marketings.Catalogues;
using RepGestionBase.Metier.Common.Replication;
using RepGestionBase.Metier.Common.Paiments;
using RepGestionBase.Metier.Common.Services.Client;
using RepGestionBase.Metier.Common.Services.Fournisseur;
using RepGestionBase.Metier.Referentiel;
using RepGestionBase.Metier.Setup;
using RepGestionBase.Replication.B2B;
using RepMetier.GestionComposition;
using RepMetier.PdtImagesLiaisons.Images;

namespace mellaNia.NextGenEDI.Structure
{
	public class AideSousSegment
	{
		public string Code = "";
		public string Description = "";
        public readonly List<string> Elements = new List<string>();

		public AideSousSegment()
		{
		}

	}
}
