using System;
using System.Collections.Generic;
using TemplateObjet;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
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
	public class AideBloqueSegments : SerializableXml<AideBloqueSegments>
	{
		public List<AideBloqueSegment> BloqueSegments = new List<AideBloqueSegment>();

		[NonSerialized, XmlIgnore]
		public Dictionary<string, AideBloqueSegment> DicBloqueSegments = new Dictionary<string, AideBloqueSegment>();

		public static AideBloqueSegments LoadFromRecourceXML(string DonneeXML)
		{
			AideBloqueSegments o = null;

			string Chemin = NextGenEDI.CheminAideBloqueSegment + DonneeXML;
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<AideBloqueSegments>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			o.DicBloqueSegments.Clear();
			foreach (AideBloqueSegment AideBloqueSegment in o.BloqueSegments)
			{
				o.DicBloqueSegments.Add(AideBloqueSegment.Code, AideBloqueSegment);
			}
			return o;
		}
	}
}
