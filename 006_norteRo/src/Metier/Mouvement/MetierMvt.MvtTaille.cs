/*
 * Holds the per-size data of a movement: its order, a size-label row and an availability row, read
 * through properties that return fixed defaults when a row or column is missing. The two rows are
 * internal fields filled after construction, so every property has to cope with null.
 */
using System;
using System.Linq;
using IOLicence;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using RepCommon;
using RepGestionSQL;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierMvt : CMetier
	{
		/// <summary>
		/// Created only inside the assembly; the owning MetierMvt is kept so ADispo can read its
		/// local settings.
		/// </summary>
		public class MvtTaille : IMetierData
		{
			#region Fields
			private readonly MetierMvt _MetierMvt;
			private readonly int _Ordre;

			internal TClassTable _libtaille;
			internal TClassTable _DispoTaille;

			internal bool _ADispo;
			#endregion

			#region Propertys
			public MagicNumber MagicLibTaille { get { return _libtaille == null ? null : _libtaille.MagicNumber; } }


			/// <summary>
			/// The two values are compared as integers, so when the availability row is absent both
			/// read Jamais and the result is Jamais.
			/// </summary>
			public MetierDisponibilite.TypeDispo Dispo
			{
				get
				{
					// le pd de dispo est le plus genereux des pd renseigné
					return (MetierDisponibilite.TypeDispo)Math.Max((int)DispoVrac, (int)DispoPack);
				}
			}
			/// <summary>
			/// Defaults to true when either the row or its vractaille column is null.
			/// </summary>
			public Boolean VracTaille
			{
				get
				{
					if (_DispoTaille == null
						|| _DispoTaille["vractaille"] == null)
						return true;

					return (Boolean)_DispoTaille["vractaille"];
				}
			}

			/// <summary>
			/// These three properties return null when _DispoTaille is missing, like DispoVrac and
			/// DispoPack.
			/// </summary>
			public DateTime? DateDispoVrac { get { return _DispoTaille == null ? null : (DateTime?)_DispoTaille["date_dispo"]; } }
			public DateTime? DateDispoPack { get { return _DispoTaille == null ? null : (DateTime?)_DispoTaille["date_dispopack"]; } }

			public DateTime? DateMEP { get { return _DispoTaille == null ? null : (DateTime?)_DispoTaille["date_mep"]; } }
			public MetierDisponibilite.TypeDispo DispoVrac
			{ get { return _DispoTaille == null || _DispoTaille["dispo"] == null ? MetierDisponibilite.TypeDispo.Jamais : (MetierDisponibilite.TypeDispo)_DispoTaille["dispo"]; } }
			public MetierDisponibilite.TypeDispo DispoPack
			{ get { return _DispoTaille == null || _DispoTaille["dispopack"] == null ? MetierDisponibilite.TypeDispo.Jamais : (MetierDisponibilite.TypeDispo)_DispoTaille["dispopack"]; } }

			/// <summary>
			/// True only when both the local setting and the per-size flag given to the constructor
			/// or set later are true.
			/// </summary>
			public bool ADispo { get { return _MetierMvt._ParamsValues.LocalComportement.ADispo && _ADispo; } }


			/// <summary>
			/// With no label row the label is empty, and NolibTaille and No_GrilleTaille read 0.
			/// </summary>
			public String libTaille { get { return _libtaille != null ? (String)_libtaille["libelle"] : ""; } }

			public Int64 NolibTaille { get { return _libtaille != null ? (Int64)_libtaille["no_libtaille"] : 0; } }

			public Int32 Ordre { get { return _Ordre; } }

			public Int64 No_GrilleTaille { get { return _libtaille != null ? (Int64)_libtaille["no_grille_taille"] : 0; } }
			#endregion

			#region builder

			internal MvtTaille(MetierMvt MetierMvt, Int32 Ordre, Boolean ADispo)
			{
				_MetierMvt = MetierMvt;
				_Ordre = Ordre;
				_ADispo = ADispo;
			}

			#endregion

		}
	}
}
