/*
 * Reads and updates one stock movement held in memory: a header row (_MvtEnt) with child tables
 * per store (mvtmagasin), then lines (mvtlig), then details (mvtdet). The configured movement type
 * and sub-type decide which entry, transfer-price and shop-price policies are offered and which is
 * the default. Defaults apply only while the movement is being created and the header has no
 * stored value; after that the stored value is returned. The setters for tariff and manual price
 * mode keep a session override (_TarifcationEncours, _SaisiePrix), then walk every detail row
 * under MutexRead and reprice it through SetPrix. Per-type preferences are kept in _ParamsValues
 * under keys built from the type's integer value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RepMetier;
using RepGestionBase.Replication;
using RepGestionBase;
using LoadResources;
using logger;
using TemplateObjet.ParamsControl;
using RepCommon;
using IOLicence;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierMvt : CMetier, IOptionOArondi
	{
		public string GetMvtEntLibelle()
		{
			return (string)this._MvtEnt["libelle"];
		}

		public decimal? GetMvtEntFraisCoef()
		{
			return (decimal?)this._MvtEnt["fraiscoef"];
		}

		public void SetMvtEntFraisCoef(decimal fraiscoef)
		{
			this._MvtEnt["fraiscoef"] = fraiscoef;
		}

		/// <summary>
		/// A null no_collection reads as 0 rather than throwing on the cast to long.
		/// </summary>
		public long GetMvtEntNoCollection()
		{
			if (this._MvtEnt["no_collection"] != null)
			{
				return (long)this._MvtEnt["no_collection"];
			}
			return 0L;
		}

		public long? GetMvtEntNoFournisseur()
		{
			return (long?)this._MvtEnt["no_fournisseur"];
		}

		public long? GetMvtEntNoMembre()
		{
			return (long?)this._MvtEnt["no_membre"];
		}

		/// <summary>
		/// Returns the _DateValeur field, not a column of the header row.
		/// </summary>
		public DateTime GetMvtEntDateValeur()
		{
			return this._DateValeur;
		}

		public decimal GetMvtEntCoefPa()
		{
			return (decimal)this._MvtEnt["coef_pa"];
		}

		public decimal GetMvtEntFrais()
		{
			return (decimal)this._MvtEnt["frais"];
		}

		/// <summary>
		/// Strips carriage returns, then splits on line feeds, so "a\r\nb" gives ["a", "b"]. An
		/// empty text gives one empty element.
		/// </summary>
		public string[] GetMvtEntTextInfo()
		{
			return ((string)this._MvtEnt["textinfo"]).Replace("\r", "").Split(new char[]
			{
				'\n'
			});
		}

		public Tarification GetMvtEntTarification()
		{
			return (Tarification)this._MvtEnt["tarification"];
		}

		public MetierMvt.TypeRealMvt GetMvtMagasinsTypeEnt(MagicNumber MagicMagasin)
		{
			return (MetierMvt.TypeRealMvt)((TClassTable)this._MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]["typeent"];
		}

		public decimal GetMvtMagasinCoefPa(MagicNumber MagicMagasin)
		{
			return (decimal)((TClassTable)this._MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]["coef_pa"];
		}

		private decimal GetMvtMagasinCoefPa(TClassTable MvtMagasin)
		{
			return (decimal)MvtMagasin["coef_pa"];
		}

		/// <summary>
		/// Aucune means no filter, so every store row is considered. Rows whose no_mvtmagasin is
		/// null are skipped, so the list can be shorter than the store table.
		/// </summary>
		public List<long> GetMvtMagasinsNoMvtMagasins(MetierMvt.TypeRealMvt TypeRealMvt = MetierMvt.TypeRealMvt.Aucune)
		{
			List<long> list = new List<long>();
			foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
			{
				TClassTable no = (TClassTable)obj;
				if (TypeRealMvt == MetierMvt.TypeRealMvt.Aucune || (MetierMvt.TypeRealMvt)no["typeent"] == TypeRealMvt)
				{
					object obj2 = no["no_mvtmagasin"];
					if (obj2 != null)
					{
						list.Add((long)obj2);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Same filter as GetMvtMagasinsNoMvtMagasins, but returns the rows themselves, including
		/// those with no number yet.
		/// </summary>
		internal List<TClassTable> GetMvtMagasinsTClassTable(MetierMvt.TypeRealMvt TypeRealMvt = MetierMvt.TypeRealMvt.Aucune)
		{
			List<TClassTable> list = new List<TClassTable>();
			foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
			{
				TClassTable item = (TClassTable)obj;
				if (TypeRealMvt == MetierMvt.TypeRealMvt.Aucune || (MetierMvt.TypeRealMvt)item["typeent"] == TypeRealMvt)
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Each returned field carries a Tag of [no_magasin, typeent], so a caller can tell the
		/// store and type apart without going back to the row.
		/// </summary>
		public List<MagicField> GetMvtMagasinsMagicField()
		{
			List<MagicField> list = new List<MagicField>();
			foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
			{
				TClassTable tclassTable = (TClassTable)obj;
				MagicField magicField = tclassTable.GetMagicField("no_mvtmagasin");
				magicField.Tag = new object[]
				{
					tclassTable["no_magasin"],
					tclassTable["typeent"]
				};
				list.Add(magicField);
			}
			return list;
		}

		/// <summary>
		/// True as soon as one store row has a non-null maj other than OpMaj.Aucune. An empty store
		/// table gives false.
		/// </summary>
		public bool IsMaj()
		{
			foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
			{
				object obj2 = ((TClassTable)obj)["maj"];
				if (obj2 != null && (OpMaj)obj2 != OpMaj.Aucune)
				{
					return true;
				}
			}
			return false;
		}

		public MetierMvt.TypeUniversalMvt GetMvtMagasinsSousType(MagicNumber MagicMagasin)
		{
			return (MetierMvt.TypeUniversalMvt)((TClassTable)this._MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]["soustype"];
		}

		public MetierMvt.TypeRealMvt GetMvtEntTypeEntConfiguration()
		{
			return this._TypeRealMvtConfiguration;
		}

		/// <summary>
		/// An explicitly set _SousType wins. Otherwise the sub-type is derived from the configured
		/// real type, and both stock emission and stock reception map to EmissionTra.
		/// </summary>
		public MetierMvt.TypeUniversalMvt GetMvtEntSousTypeConfiguration()
		{
			if (this._SousType != MetierMvt.TypeUniversalMvt.Aucun)
			{
				return this._SousType;
			}
			switch (this._TypeRealMvtConfiguration)
			{
				case MetierMvt.TypeRealMvt.EmissionStock:
				case MetierMvt.TypeRealMvt.ReceptionStock:
					return MetierMvt.TypeUniversalMvt.EmissionTra;
				case MetierMvt.TypeRealMvt.CommandeInterne:
					return MetierMvt.TypeUniversalMvt.PrepaTra;
				case MetierMvt.TypeRealMvt.Devis:
					return MetierMvt.TypeUniversalMvt.Devis;
				case MetierMvt.TypeRealMvt.CommmandeClient:
					return MetierMvt.TypeUniversalMvt.CdeClient;
				case MetierMvt.TypeRealMvt.VenteClient:
					return MetierMvt.TypeUniversalMvt.Retrocession;
				default:
					return MetierMvt.TypeUniversalMvt.Aucun;
			}
		}

		/// <summary>
		/// Only internal orders and stock emission or reception offer entry policies, both transfer
		/// variants. Every other type gets an empty list.
		/// </summary>
		public List<MetierMvt.PolitiqueDeSaisie> GetPolitiqueDeSaisie()
		{
			List<MetierMvt.PolitiqueDeSaisie> list = new List<MetierMvt.PolitiqueDeSaisie>();
			switch (this.GetMvtEntTypeEntConfiguration())
			{
				case MetierMvt.TypeRealMvt.CommandeInterne:
				case MetierMvt.TypeRealMvt.EmissionStock:
				case MetierMvt.TypeRealMvt.ReceptionStock:
					list.Add(MetierMvt.PolitiqueDeSaisie.TransfertDirect);
					list.Add(MetierMvt.PolitiqueDeSaisie.TransfertDirectEmetteurControleRecepteur);
					break;
				case MetierMvt.TypeRealMvt.Devis:
				case MetierMvt.TypeRealMvt.CommmandeClient:
				case MetierMvt.TypeRealMvt.VenteClient:
					break;
				default:
					return list;
			}
			return list;
		}

		/// <summary>
		/// The default is computed only while creating a movement that has no stored policy yet.
		/// Otherwise the stored header value is returned unchanged.
		/// </summary>
		public MetierMvt.PolitiqueDeSaisie GetPolitiqueDeSaisieDefaut()
		{
			if (this.IsCreation() && this._MvtEnt["politiquedesaisie"] == null)
			{
				MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
				switch (mvtEntTypeEntConfiguration)
				{
					case MetierMvt.TypeRealMvt.CommandeInterne:
					case MetierMvt.TypeRealMvt.EmissionStock:
					case MetierMvt.TypeRealMvt.ReceptionStock:
						try
						{
							// Any exception raised while reading the local behaviour setting falls
							// back to TransfertDirect. Types outside the three transfer types get
							// Aucune.
							return (MetierMvt.PolitiqueDeSaisie)this._ParamsValues.LocalComportement.PolitiqueDeSaisie;
						}
						catch
						{
							return MetierMvt.PolitiqueDeSaisie.TransfertDirect;
						}
				}
				return MetierMvt.PolitiqueDeSaisie.Aucune;
			}
			return this.GetMvtEntPolitiqueDeSaisie();
		}

		/// <summary>
		/// The outer switch shifts the sub-type right by 16 bits to recover its real movement type.
		/// Sub-types are grouped by those upper bits, and the nested switch then looks at the full
		/// sub-type.
		/// </summary>
		public List<MetierMvt.PolitiquePrixCession> GetPolitiquePrixCession(ContexteMetier ContexteMetier)
		{
			List<MetierMvt.PolitiquePrixCession> list = new List<MetierMvt.PolitiquePrixCession>();
			switch ((MetierMvt.TypeRealMvt)((int)this.GetMvtEntSousTypeConfiguration() >> 16))
			{
				case MetierMvt.TypeRealMvt.CommandeInterne:
				case MetierMvt.TypeRealMvt.EmissionStock:
				case MetierMvt.TypeRealMvt.ReceptionStock:
				case MetierMvt.TypeRealMvt.Virtuel:
				case MetierMvt.TypeRealMvt.TmpReception:
					list.Add(MetierMvt.PolitiquePrixCession.ManuelPa);
					list.Add(MetierMvt.PolitiquePrixCession.ManuelPamp);
					list.Add(MetierMvt.PolitiquePrixCession.ManuelPcf);
					list.Add(MetierMvt.PolitiquePrixCession.Pa);
					list.Add(MetierMvt.PolitiquePrixCession.Pamp);
					list.Add(MetierMvt.PolitiquePrixCession.Pcf);
					// Tarification is offered only when the licence contains the
					// gestioncommerciale option.
					if (ContexteMetier.IOLicence.ContainsAll(new IOLicenceOptions[]
					{
						IOLicenceOptions.gestioncommerciale
					}))
					{
						list.Add(MetierMvt.PolitiquePrixCession.Tarification);
					}
					break;
				// Sale sub-types not listed in the inner switch get an empty list.
				case MetierMvt.TypeRealMvt.VenteClient:
					switch (this.GetMvtEntSousTypeConfiguration())
					{
						case MetierMvt.TypeUniversalMvt.Devis:
						case MetierMvt.TypeUniversalMvt.CdeClient:
						case MetierMvt.TypeUniversalMvt.VteEnGros:
							if (ContexteMetier.IOLicence.ContainsAll(new IOLicenceOptions[]
							{
								IOLicenceOptions.gestioncommerciale
							}))
							{
								list.Add(MetierMvt.PolitiquePrixCession.Tarification);
							}
							break;
						case MetierMvt.TypeUniversalMvt.Retrocession:
						case MetierMvt.TypeUniversalMvt.RetrocessionAvoir:
							list.Add(MetierMvt.PolitiquePrixCession.ManuelPa);
							list.Add(MetierMvt.PolitiquePrixCession.ManuelPamp);
							list.Add(MetierMvt.PolitiquePrixCession.ManuelPcf);
							list.Add(MetierMvt.PolitiquePrixCession.ManuelPva);
							list.Add(MetierMvt.PolitiquePrixCession.Pa);
							list.Add(MetierMvt.PolitiquePrixCession.Pamp);
							list.Add(MetierMvt.PolitiquePrixCession.Pcf);
							list.Add(MetierMvt.PolitiquePrixCession.Pva);
							break;
					}
					break;
				default:
					// Real types not listed above offer only Pamp.
					list.Add(MetierMvt.PolitiquePrixCession.Pamp);
					break;
			}
			return list;
		}

		/// <summary>
		/// Like the other defaults, this applies only during creation with no stored value;
		/// otherwise the header's politiqueprixcession is returned.
		/// </summary>
		public MetierMvt.PolitiquePrixCession GetPolitiquePrixCessionDefaut()
		{
			if (this.IsCreation() && this._MvtEnt["politiqueprixcession"] == null)
			{
				switch (this.GetMvtEntSousTypeConfiguration())
				{
					case MetierMvt.TypeUniversalMvt.CommandInterneVte:
					case MetierMvt.TypeUniversalMvt.PrepaTraVte:
					case MetierMvt.TypeUniversalMvt.PrepaVteCdeTra:
					case MetierMvt.TypeUniversalMvt.EmissionTra:
					case MetierMvt.TypeUniversalMvt.EmissionVteTra:
					case MetierMvt.TypeUniversalMvt.EmissionVteCdeTra:
					case MetierMvt.TypeUniversalMvt.EmissionRet:
					case MetierMvt.TypeUniversalMvt.ReceptionTra:
					case MetierMvt.TypeUniversalMvt.ReceptionAchTra:
					case MetierMvt.TypeUniversalMvt.ReceptionAchCdeTra:
					case MetierMvt.TypeUniversalMvt.ReceptionRet:
						try
						{
							// A setting of 0 means unset and maps to Pamp. An exception while
							// reading the setting also yields Pamp.
							if (this._ParamsValues.LocalComportement.PolitiquePrixCession == 0)
							{
								return MetierMvt.PolitiquePrixCession.Pamp;
							}
							return (MetierMvt.PolitiquePrixCession)this._ParamsValues.LocalComportement.PolitiquePrixCession;
						}
						catch
						{
							return MetierMvt.PolitiquePrixCession.Pamp;
						}
					case MetierMvt.TypeUniversalMvt.Devis:
					case MetierMvt.TypeUniversalMvt.CdeClient:
					case MetierMvt.TypeUniversalMvt.VteEnGros:
						return MetierMvt.PolitiquePrixCession.Tarification;
					case MetierMvt.TypeUniversalMvt.Retrocession:
					case MetierMvt.TypeUniversalMvt.RetrocessionAvoir:
						// Sale retrocession uses the separate PolitiquePrixCessionVte setting,
						// also with 0 mapped to Pamp, but without a try/catch.
						if (this._ParamsValues.LocalComportement.PolitiquePrixCessionVte == 0)
						{
							return MetierMvt.PolitiquePrixCession.Pamp;
						}
						return (MetierMvt.PolitiquePrixCession)this._ParamsValues.LocalComportement.PolitiquePrixCessionVte;
					default:
						// Sub-types not listed cast the setting directly, so a 0 setting is not
						// remapped here.
						return (MetierMvt.PolitiquePrixCession)this._ParamsValues.LocalComportement.PolitiquePrixCession;
				}
			}
			return this.GetMvtEntPolitiquePrixCession();
		}

		/// <summary>
		/// Internal orders and stock emission or reception offer Aucune and PvDepot. Every other
		/// type gets an empty list.
		/// </summary>
		public List<MetierMvt.PolitiquePrixBoutique> GetPolitiquePrixBoutique()
		{
			List<MetierMvt.PolitiquePrixBoutique> list = new List<MetierMvt.PolitiquePrixBoutique>();
			switch (this.GetMvtEntTypeEntConfiguration())
			{
				case MetierMvt.TypeRealMvt.CommandeInterne:
				case MetierMvt.TypeRealMvt.EmissionStock:
				case MetierMvt.TypeRealMvt.ReceptionStock:
					list.Add(MetierMvt.PolitiquePrixBoutique.Aucune);
					list.Add(MetierMvt.PolitiquePrixBoutique.PvDepot);
					break;
				case MetierMvt.TypeRealMvt.Devis:
				case MetierMvt.TypeRealMvt.CommmandeClient:
				case MetierMvt.TypeRealMvt.VenteClient:
					break;
				default:
					return list;
			}
			return list;
		}

		/// <summary>
		/// Only during creation with no stored value. A failed read of the local setting falls back
		/// to PvDepot, and non-transfer types get Aucune.
		/// </summary>
		public MetierMvt.PolitiquePrixBoutique GetPolitiquePrixBoutiqueDefaut()
		{
			if (this.IsCreation() && this._MvtEnt["politiqueprixboutique"] == null)
			{
				MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
				switch (mvtEntTypeEntConfiguration)
				{
					case MetierMvt.TypeRealMvt.CommandeInterne:
					case MetierMvt.TypeRealMvt.EmissionStock:
					case MetierMvt.TypeRealMvt.ReceptionStock:
						try
						{
							return (MetierMvt.PolitiquePrixBoutique)this._ParamsValues.LocalComportement.PolitiquePrixBoutique;
						}
						catch
						{
							return MetierMvt.PolitiquePrixBoutique.PvDepot;
						}
				}
				return MetierMvt.PolitiquePrixBoutique.Aucune;
			}
			return this.GetMvtEntPolitiquePrixBoutique();
		}

		/// <summary>
		/// The flag is stored per real type under "istypedefaut" plus the type's integer value.
		/// Stock emission and stock reception share the key with suffix 64, so one flag covers
		/// both.
		/// </summary>
		public bool IsTypeDefaut()
		{
			MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
			if (mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.EmissionStock || mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.ReceptionStock)
			{
				return this._ParamsValues.GetBool(string.Format("istypedefaut{0}", 64));
			}
			return this._ParamsValues.GetBool(string.Format("istypedefaut{0}", (int)mvtEntTypeEntConfiguration));
		}

		/// <summary>
		/// Uses the same key rule as IsTypeDefaut, so the two stock types always read and write the
		/// same flag.
		/// </summary>
		public void SetTypeDefaut(bool Type)
		{
			MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
			if (mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.EmissionStock || mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.ReceptionStock)
			{
				this._ParamsValues.SetValue(string.Format("istypedefaut{0}", 64), Type);
				return;
			}
			this._ParamsValues.SetValue(string.Format("istypedefaut{0}", (int)mvtEntTypeEntConfiguration), Type);
		}

		/// <summary>
		/// Reception is folded into emission, then keeps each sub-type whose bits from 16 up equal
		/// the real type and whose bit 8 is clear. Sub-types with bit 8 set are never offered as a
		/// default.
		/// </summary>
		public static List<MetierMvt.TypeUniversalMvt> GetTypeDefaut(MetierMvt.TypeRealMvt TypeRealMvt)
		{
			List<MetierMvt.TypeUniversalMvt> list = new List<MetierMvt.TypeUniversalMvt>();
			if (TypeRealMvt == MetierMvt.TypeRealMvt.ReceptionStock)
			{
				TypeRealMvt = MetierMvt.TypeRealMvt.EmissionStock;
			}
			foreach (object obj in Enum.GetValues(typeof(MetierMvt.TypeUniversalMvt)))
			{
				MetierMvt.TypeUniversalMvt typeUniversalMvt = (MetierMvt.TypeUniversalMvt)obj;
				if ((int)typeUniversalMvt >> 16 == (int)TypeRealMvt && ((int)typeUniversalMvt >> 8 & 1) != 1)
				{
					list.Add(typeUniversalMvt);
				}
			}
			return list;
		}

		public List<MetierMvt.TypeUniversalMvt> GetTypeDefaut()
		{
			return MetierMvt.GetTypeDefaut(this.GetMvtEntTypeEntConfiguration());
		}

		/// <summary>
		/// Returns Aucun unless the per-type flag from IsTypeDefaut is on. The stored integer is
		/// cast back to a sub-type without checking it against GetTypeDefaut.
		/// </summary>
		public MetierMvt.TypeUniversalMvt GetTypeDefautDefaut()
		{
			if (this.IsTypeDefaut())
			{
				MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
				MetierMvt.TypeUniversalMvt typeUniversalMvt = MetierMvt.TypeUniversalMvt.Aucun;
				if (mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.EmissionStock || mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.ReceptionStock)
				{
					typeUniversalMvt = (MetierMvt.TypeUniversalMvt)this._ParamsValues.GetInt32(string.Format("gettypedefautdefaut{0}", 64));
				}
				else
				{
					typeUniversalMvt = (MetierMvt.TypeUniversalMvt)this._ParamsValues.GetInt32(string.Format("gettypedefautdefaut{0}", (int)mvtEntTypeEntConfiguration));
				}
				return typeUniversalMvt;
			}
			return MetierMvt.TypeUniversalMvt.Aucun;
		}

		/// <summary>
		/// A value absent from GetTypeDefaut() is ignored with no error, so only sub-types of the
		/// current real type can be stored.
		/// </summary>
		public void SetTypeDefautDefaut(MetierMvt.TypeUniversalMvt TypeUniversalMvt)
		{
			if (this.GetTypeDefaut().Contains(TypeUniversalMvt))
			{
				MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
				if (mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.EmissionStock || mvtEntTypeEntConfiguration == MetierMvt.TypeRealMvt.ReceptionStock)
				{
					this._ParamsValues.SetValue(string.Format("gettypedefautdefaut{0}", 64), (int)TypeUniversalMvt);
					return;
				}
				this._ParamsValues.SetValue(string.Format("gettypedefautdefaut{0}", (int)mvtEntTypeEntConfiguration), (int)TypeUniversalMvt);
			}
		}

		/// <summary>
		/// With no current model loaded, returns SystemeMetrique.Aucun.
		/// </summary>
		public RepCommon.SystemeMetrique GetModeleUnite()
		{
			if (this._ModeleEnCours != null)
			{
				return (RepCommon.SystemeMetrique)this._ModeleEnCours["unite"];
			}
			return RepCommon.SystemeMetrique.Aucun;
		}

		/// <summary>
		/// With no current model loaded, returns a size of 1.
		/// </summary>
		public int GetModeleTailleEnVente()
		{
			if (this._ModeleEnCours != null)
			{
				return (int)this._ModeleEnCours["tailleenvente"];
			}
			return 1;
		}

		/// <summary>
		/// With no current model loaded, returns a size of 1.
		/// </summary>
		public int GetModeleTailleEnAchat()
		{
			if (this._ModeleEnCours != null)
			{
				return (int)this._ModeleEnCours["tailleenachat"];
			}
			return 1;
		}

		/// <summary>
		/// flag stays true only while every criterion has pm false, so !flag is true if any
		/// criterion has pm set. For example, pm values [false, true] give flag false, so the
		/// result is true. A model with no criteria gives false.
		/// </summary>
		public bool GetCriterePM()
		{
			if (this._ModeleEnCours != null)
			{
				bool flag = true;
				foreach (object obj in ((TClassTable)this._ModeleEnCours.GetTables("critmod")))
				{
					flag &= !(bool)((TClassTable)obj)["pm"];
				}
				return !flag;
			}
			return false;
		}

		public bool GetAutoCoefficient()
		{
			return (bool)this._MvtEnt["autocoef"];
		}

		/// <summary>
		/// Tests the FixePc bit of the current entry mode, which comes from _SaisiePrix or from the
		/// policy-derived default.
		/// </summary>
		public bool IsPcManuel()
		{
			return (this.GetSaisiePrixEnCours() & MetierMvt.SaisiePrix.FixePc) == MetierMvt.SaisiePrix.FixePc;
		}

		public bool IsPvManuel()
		{
			return (this.GetSaisiePrixEnCours() & MetierMvt.SaisiePrix.FixePv) == MetierMvt.SaisiePrix.FixePv;
		}

		/// <summary>
		/// With a store number, that store's own sub-type is tested instead of the configured one.
		/// </summary>
		public bool IsRecCdeParTra(MagicNumber MagicMvtMagasin = null)
		{
			MetierMvt.TypeUniversalMvt typeUniversalMvt = this.GetMvtEntSousTypeConfiguration();
			if (MagicMvtMagasin != null)
			{
				typeUniversalMvt = this.GetMvtMagasinsSousType(MagicMvtMagasin);
			}
			switch (typeUniversalMvt)
			{
				case MetierMvt.TypeUniversalMvt.PrepaVteCdeTra:
				case MetierMvt.TypeUniversalMvt.EmissionVteCdeTra:
				case MetierMvt.TypeUniversalMvt.ReceptionAchCdeTra:
				case MetierMvt.TypeUniversalMvt.TmpReception:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Same test as IsRecCdeParTra, except that PrepaVteCdeTra is not counted.
		/// </summary>
		public bool IsRecCdeParTraLaVraix(MagicNumber MagicMvtMagasin = null)
		{
			MetierMvt.TypeUniversalMvt typeUniversalMvt = this.GetMvtEntSousTypeConfiguration();
			if (MagicMvtMagasin != null)
			{
				typeUniversalMvt = this.GetMvtMagasinsSousType(MagicMvtMagasin);
			}
			switch (typeUniversalMvt)
			{
				case MetierMvt.TypeUniversalMvt.EmissionVteCdeTra:
				case MetierMvt.TypeUniversalMvt.ReceptionAchCdeTra:
				case MetierMvt.TypeUniversalMvt.TmpReception:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The session override set by SetMvtEntTarificationEnCours takes precedence over the
		/// header's stored tariff.
		/// </summary>
		public Tarification GetMvtEntTarificationEnCours()
		{
			if (this._TarifcationEncours == null)
			{
				return this.GetMvtEntTarification();
			}
			return (Tarification)this._TarifcationEncours;
		}

		/// <summary>
		/// The cached mode set by SetPcManuel or SetPvManuel wins. Otherwise a policy that has
		/// every ModeEnCours bit set means FixePc, and any other policy means Auto.
		/// </summary>
		public MetierMvt.SaisiePrix GetSaisiePrixEnCours()
		{
			if (this._SaisiePrix != null)
			{
				return (MetierMvt.SaisiePrix)this._SaisiePrix;
			}
			if ((this.GetMvtEntPolitiquePrixCession() & MetierMvt.PolitiquePrixCession.ModeEnCours) != MetierMvt.PolitiquePrixCession.ModeEnCours)
			{
				return MetierMvt.SaisiePrix.Auto;
			}
			return MetierMvt.SaisiePrix.FixePc;
		}

		public string GetMvtMagasinsTagVte(MagicNumber MagicMagasin)
		{
			return (string)((TClassTable)this._MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]["tagvte"];
		}

		public string GetMvtMagasinsTag(MagicNumber MagicMagasin)
		{
			return (string)((TClassTable)this._MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]["tag"];
		}

		public string GetMvtMagasinsTagMeta(MagicNumber MagicMagasin)
		{
			return (string)((TClassTable)this._MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]["tagmeta"];
		}

		public void SetNegatif(bool Negatif)
		{
			this._Negatif = Negatif;
		}

		/// <summary>
		/// Does nothing unless the policy is Tarification and the value actually changes. The
		/// sub-type then decides whether the value is rejected, kept, or replaced by tarifierien.
		/// </summary>
		public void SetMvtEntTarificationEnCours(Tarification Tarification)
		{
			if (this.GetMvtEntPolitiquePrixCession() == MetierMvt.PolitiquePrixCession.Tarification && this.GetMvtEntTarificationEnCours() != Tarification)
			{
				MetierMvt.TypeUniversalMvt mvtEntSousTypeConfiguration = this.GetMvtEntSousTypeConfiguration();
				switch (mvtEntSousTypeConfiguration)
				{
					case MetierMvt.TypeUniversalMvt.Devis:
					case MetierMvt.TypeUniversalMvt.CdeClient:
					case MetierMvt.TypeUniversalMvt.VteEnGros:
						// Quote, client order and wholesale sub-types reject tarifierien but
						// accept Aucune.
						if (Tarification == Tarification.tarifierien)
							throw new UEG_Exception(16777378, new object[] { LoadPack.Translate(
	"La tarification ne peut être de type A ou aucune", Array.Empty<object>()) });
						break;
					case MetierMvt.TypeUniversalMvt.CommandInterneVte:
					case MetierMvt.TypeUniversalMvt.PrepaTraVte:
					case MetierMvt.TypeUniversalMvt.PrepaVteCdeTra:
					case MetierMvt.TypeUniversalMvt.EmissionVteTra:
					case MetierMvt.TypeUniversalMvt.EmissionVteCdeTra:
					case MetierMvt.TypeUniversalMvt.ReceptionAchTra:
					case MetierMvt.TypeUniversalMvt.ReceptionAchCdeTra:
						// Transfer-with-sale sub-types reject both tarifierien and Aucune.
						if (Tarification == Tarification.tarifierien || Tarification == Tarification.Aucune)
							throw new UEG_Exception(16777378, new object[] { LoadPack.Translate(
		"La tarification ne peut être de type A ou aucune", Array.Empty<object>()) });
						break;
					default:
						// Any other sub-type ignores the requested value and uses tarifierien,
						// which is then stored and pushed to every detail row.
						Tarification = Tarification.tarifierien;
						break;
				}
				this._TarifcationEncours = Tarification;
				lock (this.MutexRead)
				{
					if ((this.GetMvtEntPolitiquePrixCession() & MetierMvt.PolitiquePrixCession.ModeEnCours) != MetierMvt.PolitiquePrixCession.ModeEnCours || this._ModeleEnCours == null)
					{
						// With no model loaded there are no lines, so nothing below reads the criteria.
						TClassTables tclassTables = this._ModeleEnCours?.GetTables("critmod");
						foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
						{
							TClassTable tclassTable = (TClassTable)obj;
							foreach (object obj2 in ((TClassTable)tclassTable.GetTables("mvtlig")))
							{
								TClassTable tclassTable2 = (TClassTable)obj2;
								// The line's no_critmod is looked up in the model's criteria so
								// that SetPrix receives the criterion's MagicNumber.
								MagicNumber magicNumber = ((TClassTable)tclassTables).GetNo((long)tclassTable2["no_critmod"]).MagicNumber;
								foreach (object obj3 in ((TClassTable)tclassTable2.GetTables("mvtdet")))
								{
									TClassTable tclassTable3 = (TClassTable)obj3;
									// The tariff is written to the detail row before SetPrix, so
									// the new price is computed from the new tariff.
									tclassTable3["tarification"] = (int)Tarification;
									this.SetPrix(tclassTable3, magicNumber);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Bit 0 of each detail's manuel value is the manual transfer-price flag. For example,
		/// manuel 3 with Manuel false becomes (3 &amp; -2) + 0 = 2, and bit 1 is kept.
		/// </summary>
		public void SetPcManuel(bool Manuel)
		{
			if (this.IsPcManuel() != Manuel)
			{
				lock (this.MutexRead)
				{
					if ((this.GetMvtEntPolitiquePrixCession() & MetierMvt.PolitiquePrixCession.ModeEnCours) != MetierMvt.PolitiquePrixCession.ModeEnCours || this._ModeleEnCours == null)
					{
						// With no model loaded there are no lines, so nothing below reads the criteria.
						TClassTables tclassTables = this._ModeleEnCours?.GetTables("critmod");
						foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
						{
							TClassTable tclassTable = (TClassTable)obj;
							foreach (object obj2 in ((TClassTable)tclassTable.GetTables("mvtlig")))
							{
								TClassTable tclassTable2 = (TClassTable)obj2;
								MagicNumber magicNumber = ((TClassTable)tclassTables).GetNo((long)tclassTable2["no_critmod"]).MagicNumber;
								foreach (object obj3 in ((TClassTable)tclassTable2.GetTables("mvtdet")))
								{
									TClassTable tclassTable3 = (TClassTable)obj3;
									tclassTable3["manuel"] = ((int)tclassTable3["manuel"] & -2) + (Manuel ? 1 : 0);
									if (Manuel)
									{
										// Prices are recomputed only when switching to manual.
										// Switching back clears the bit without repricing.
										this.SetPrix(tclassTable3, magicNumber);
									}
								}
							}
						}
						// The same bit is set in the cached _SaisiePrix, which then overrides the
						// policy-derived mode in GetSaisiePrixEnCours. If the outer condition
						// fails, nothing changes and IsPcManuel keeps its old value.
						if (this._SaisiePrix == null)
						{
							this._SaisiePrix = (Manuel ? 1 : 0);
						}
						else
						{
							this._SaisiePrix = ((int)this._SaisiePrix & -2) + (Manuel ? 1 : 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses bit 1 (value 2) of manuel for the sale price. Unlike SetPcManuel, it runs
		/// regardless of the price policy or whether a model is loaded.
		/// </summary>
		public void SetPvManuel(bool Manuel)
		{
			if (this.IsPvManuel() != Manuel)
			{
				lock (this.MutexRead)
				{
					// With no model loaded there are no lines, so nothing below reads the criteria.
					TClassTables tclassTables = this._ModeleEnCours?.GetTables("critmod");
					foreach (object obj in ((TClassTable)this._MvtEnt.GetTables("mvtmagasin")))
					{
						TClassTable tclassTable = (TClassTable)obj;
						foreach (object obj2 in ((TClassTable)tclassTable.GetTables("mvtlig")))
						{
							TClassTable tclassTable2 = (TClassTable)obj2;
							MagicNumber magicNumber = ((TClassTable)tclassTables).GetNo((long)tclassTable2["no_critmod"]).MagicNumber;
							foreach (object obj3 in ((TClassTable)tclassTable2.GetTables("mvtdet")))
							{
								TClassTable tclassTable3 = (TClassTable)obj3;
								// For example, manuel 1 with Manuel true becomes (1 & -3) + 2 = 3,
								// and the transfer-price bit is kept.
								tclassTable3["manuel"] = ((int)tclassTable3["manuel"] & -3) + (Manuel ? 2 : 0);
								if (Manuel)
								{
									this.SetPrix(tclassTable3, magicNumber);
								}
							}
						}
					}
					// Updates only bit 1 of the cached mode. A cache that was empty becomes 2 or
					// 0.
					if (this._SaisiePrix == null)
					{
						this._SaisiePrix = (Manuel ? 2 : 0);
					}
					else
					{
						this._SaisiePrix = ((int)this._SaisiePrix & -3) + (Manuel ? 2 : 0);
					}
				}
			}
		}

		/// <summary>
		/// Forwards the type and data to EvChangedParametre subscribers. With none attached, the
		/// call does nothing.
		/// </summary>
		public void SetData(int Type, object Data)
		{
			if (this.EvChangedParametre != null)
			{
				this.EvChangedParametre(this, new MetierMvt.EventArgData(Type, Data));
			}
		}

		/// <summary>
		/// Only internal orders and stock emission or reception store the given policy. Every other
		/// type stores 0 whatever was passed.
		/// </summary>
		public void SetMvtEntPolitiqueDeSaisie(MetierMvt.PolitiqueDeSaisie Politiquedesaisie)
		{
			MetierMvt.TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
			switch (mvtEntTypeEntConfiguration)
			{
				case MetierMvt.TypeRealMvt.CommandeInterne:
				case MetierMvt.TypeRealMvt.EmissionStock:
				case MetierMvt.TypeRealMvt.ReceptionStock:
					this._MvtEnt["politiquedesaisie"] = (int)Politiquedesaisie;
					break;
				default:
					this._MvtEnt["politiquedesaisie"] = 0;
					break;
			}
		}
	}
}
