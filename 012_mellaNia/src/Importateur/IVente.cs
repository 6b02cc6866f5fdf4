/*
 * Imports point-of-sale sales from a text file in two phases: each line is routed by record type
 * into an in-memory tree of store days, registers, tickets, item lines and payments, then the tree
 * is written to the database as sales days and tickets. The import methods share the current
 * store-day key, register number and ticket tag in fields. A header line must therefore come
 * before its ticket lines, and a ticket line before its item and payment lines. Registers that
 * already hold a matching ticket are skipped on write, so re-running the same file adds nothing
 * twice.
 */
#define Typage
#undef TypageStrict

using System;
using System.Collections.Generic;
using System.Data;
using logger;
using LoadResources;
using torbeZo;
using norteRo;
using mellaNia.Common;
using piu_Ventes;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace mellaNia.Importateur
{
	/// <summary>
	/// Sales importer. Parsing fills _EntVente line by line, and Enregistrement later walks that
	/// tree in one database reader session.
	/// </summary>
	public class IVente : Utilitaire.Extracteur
	{
		/// <summary>
		/// One store and sale date, keyed in _EntVente by "No_Magasin-Date_Vte" in short date form.
		/// It holds one EntCaisse per register number.
		/// </summary>
		private class EntVente
		{
			public int Code_Magasin = 0;
			public DateTime Date_Vte = DateTime.MinValue;
			public string No_Magasin = "";
			public string Magasin = "";
			public Dictionary<int, EntCaisse> DCaisse = new Dictionary<int, EntCaisse>();
		}

		/// <summary>
		/// One register of a store day. ListDebit is keyed by the ticket tag, so lines with the
		/// same tag merge into one ticket. MetierJourneeVente is filled only during Enregistrement.
		/// </summary>
		private class EntCaisse
		{
			public int Caisse;
			public MetierJourneeVente MetierJourneeVente;
			public Dictionary<string, DebitVente> ListDebit = new Dictionary<string, DebitVente>();
		}

		/// <summary>
		/// One ticket as read from the file. N_Debit packs two numbers: the low 14 bits and the
		/// bits above them (see _ImportDebit).
		/// </summary>
		private class DebitVente
		{
			public long? N_Debit = 0;
			public List<DetailVente> ListDetail = new List<DetailVente>();
			public List<RegVente> ListReg = new List<RegVente>();
			public string CodeClient = "";
			public string Nom = "";
			public string Prenom = "";
			public string No_Caissier = "";
			public string Libelle = "";
			public string tagvte = "";
		}

		/// <summary>
		/// One sold item. It is written by EAN when Ean13 is non-empty, otherwise by sub-family
		/// number.
		/// </summary>
		private class DetailVente
		{
			public decimal Pamp = 0;
			public decimal PVU = 0;
			public decimal PVT = 0;
			public int Qte = 0;
			public string Ean13 = "";
			public DateTime Heure = DateTime.MinValue;
			public string No_Sous_Famille = "";
			public string Sous_Famille = "";
			public string CodePromo = "";
			public string No_CritMod = "%nil%";
			public string No_Article = "%nil%";
			public string No_Vendeur = "";
			public string Ensemble="";
		}

		/// <summary>
		/// One payment. TypeReg is a lowercase payment code, which Enregistrement may switch to its
		/// opposite-sign counterpart.
		/// </summary>
		private class RegVente
		{
			public decimal Rg = 0;
			public decimal Devise = 0;
			public ComportementReglement OReg;
			public string NomDevise = "";
			public DateTime DateDif = DateTime.MinValue;
			public string TypeReg = "";
		}

		/// <summary>
		/// Register of the line being parsed. Header and ticket lines set it, and item and payment
		/// lines use it to find their ticket.
		/// </summary>
		private int _Caisse;
		/// <summary>
		/// Parsed sales tree, recreated by Init and read by Enregistrement.
		/// </summary>
		private Dictionary<string, EntVente> _EntVente;
		private bool _SansModifStock;
		/// <summary>
		/// Number of distinct tickets added while parsing; used as the progress total when writing.
		/// </summary>
		private int _CptDebit;

		/// <summary>
		/// Key of the current store day in _EntVente; while it is "", ticket, item and payment
		/// lines are refused.
		/// </summary>
		string _Key = "";
		/// <summary>
		/// Tag of the current ticket within the current register; while it is "", item and payment
		/// lines are refused.
		/// </summary>
		string _Tag = "";
		/// <summary>
		/// Default sub-family number, used when an item line gives no usable sub-family code.
		/// </summary>
		string _No_Sous_Famille = "";
		/// <summary>
		/// Default seller number, used for tickets and items that carry no seller of their own.
		/// </summary>
		string _No_Vendeur = "";

		#region Definition
		public IVente(
			Utilitaire.IExtracteur IExtracteur, 
			IParamsValues UserParams,
			OptionImp OptionImp,
			string No_Param_Referencier,
			string No_Sous_Famille,
			string No_Vendeur,
			bool ForcerMonnaies,
			string No_Monnaies,
			bool SansModifStock) : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, "", ForcerMonnaies, No_Monnaies)
		{
			// The last three settings are kept here, while the others go to the base extractor.
			_No_Sous_Famille = No_Sous_Famille;
			_No_Vendeur = No_Vendeur;
			_SansModifStock = SansModifStock;
		}

		public override TImp TypeImport
		{
			get
			{
				return TImp.Vente;
			}
		}
		#endregion

		#region Methodes
		protected override void Import(ProgressTraitment Source, int Cpt, string Ligne)
		{

		}

		/// <summary>
		/// Routes one line to all four record importers, in the order header, ticket, item,
		/// payment. When a type field is active, a line reaches that importer only if the field
		/// equals the configured type string in lowercase. When the field is inactive, every line
		/// reaches that importer. With all four type fields inactive, each line is therefore read
		/// as header, ticket, item and payment at once.
		/// </summary>
		protected override void TraitmentEntete(ProgressTraitment Source, string Ligne)
		{
			InfoChamp EntVte = _InfoImportation[ChampDImportation.EntVte];
			if (EntVte != null && EntVte.Actif)
			{
				if (EntVte.Champ == _InfoImportation[OptionImportion.TypeEntVte].String.ToLower())
				   { _ImportEntete(Source, Ligne); }
			}
			else
			  { _ImportEntete(Source, Ligne); }

			InfoChamp DebVte = _InfoImportation[ChampDImportation.DebVte];
			if (DebVte != null && DebVte.Actif)
			{
				if (DebVte.Champ == _InfoImportation[OptionImportion.TypeDebVte].String.ToLower())
				   { _ImportDebit(Source, Ligne); }
			}
			else
			  { _ImportDebit(Source, Ligne); }

			InfoChamp DetVte = _InfoImportation[ChampDImportation.DetVte];
			if (DetVte != null && DetVte.Actif)
			{
				if (DetVte.Champ == _InfoImportation[OptionImportion.TypeDetVte].String.ToLower())
				   { _ImportDetail(Source, Ligne); }
			}
			else
			  { _ImportDetail(Source, Ligne); }

			InfoChamp RegVte = _InfoImportation[ChampDImportation.RegVte];
			if (RegVte != null && RegVte.Actif)
			{
				if (RegVte.Champ == _InfoImportation[OptionImportion.TypeRegVte].String.ToLower())
				   { _ImportReglement(Source, Ligne); }
			}
			else
			  { _ImportReglement(Source, Ligne); }
		}

		/// <summary>
		/// Reads a header line, sets _Key and _Caisse, and registers the store day and register if
		/// they are new. A missing store or date field throws.
		/// </summary>
		private void _ImportEntete(ProgressTraitment Source, string Ligne)
		{
			EntVente EntVente1 = new EntVente();

			string en_erreur = "";

			// Column description of the store code, used by ALaBonneTaille to fit the file value
			// to the column size.
			DescriptionChamp MagChamp = ((TChamps<DescriptionChamp>)((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("ref_magasin").Champs).ReturnObject("code_magasin");
			InfoChamp Mag = _InfoImportation[ChampDImportation.Magasin];
			if (Mag.Actif)
			{
				// When the MagasinPolaris option is off, the code is resolved through _CalculNo,
				// which also fills Magasin with the code; otherwise NoMagasin resolves it
				// directly.
				if ((int)_InfoImportation[OptionImportion.MagasinPolaris].TBool == (int)TBool.False)
				{
					EntVente1.No_Magasin = _CalculNo(Source, ALaBonneTaille(Mag.Champ, MagChamp), _ErrMagasin,
						_RMagasin, ref _OpenMagasin, ref EntVente1.Magasin,
						"ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref en_erreur,
						null);
				}
				else
				{
					EntVente1.No_Magasin = NoMagasin(Source, ALaBonneTaille(Mag.Champ, MagChamp));
				}
				EntVente1.Code_Magasin = Convert.ToInt32(IExtracteur.DonneeMoiLeNoDe(Source,
					string.Format("SELECT code_magasin FROM magasin WHERE no_magasin = {0}", EntVente1.No_Magasin)));
			}
			else
				 { throw new UEG_Exception(16777319, LoadPack.Translate("Magasin")); }

			InfoChamp DateVte = _InfoImportation[ChampDImportation.DateVte];

			if (DateVte.Actif)
			{
				EntVente1.Date_Vte = DeFormatDate(DateVte.Champ, OptionImportion.TypeDate);
			}
			else
				{ throw new UEG_Exception(16777319, LoadPack.Translate("Date de ventes")); }
			
			// A second header for the same store and date reuses the existing entry, so the new
			// EntVente1 is dropped along with its Magasin value.
			_Key = string.Format("{0}-{1:d}", EntVente1.No_Magasin, EntVente1.Date_Vte);
			if (!_EntVente.ContainsKey(_Key))
					_EntVente.Add(_Key, EntVente1);
			
			InfoChamp CaisseVte = _InfoImportation[ChampDImportation.Caisse];
			// Without a register field, every ticket of the day goes to register 0 unless a ticket
			// line names another one.
			if (CaisseVte.Actif)
			{
				_Caisse = Convert.ToInt32(CaisseVte.Champ);
				if (!_EntVente[_Key].DCaisse.ContainsKey(_Caisse))
				{
					EntCaisse EntCaisse= new EntCaisse();
					EntCaisse.Caisse = Convert.ToInt32(CaisseVte.Champ);
					_EntVente[_Key].DCaisse.Add(_Caisse, EntCaisse);
				}
			}
			else
			{
				_Caisse = 0;
				if (!_EntVente[_Key].DCaisse.ContainsKey(_Caisse))
				{
					EntCaisse EntCaisse = new EntCaisse();
					EntCaisse.Caisse = 0;
					_EntVente[_Key].DCaisse.Add(_Caisse, EntCaisse);
				}
			}

			// Register numbers must lie between 0 and 9999 inclusive. For example, 10000 throws.
			if (_EntVente[_Key].DCaisse[_Caisse].Caisse < 0 || _EntVente[_Key].DCaisse[_Caisse].Caisse > 9999)
			{
				throw new UEG_Exception(16777319, LoadPack.StringFormat("Caisse {0} non supporté par le systéme", _EntVente[_Key].DCaisse[_Caisse].Caisse));
			}
		}

		/// <summary>
		/// Reads a ticket line for the current store day. It may switch the register, resolves the
		/// cashier, builds the ticket tag and adds the ticket once per tag.
		/// </summary>
		private void _ImportDebit(ProgressTraitment Source, string Ligne)
		{
			if (_Key == "")
			{ 
				MessageErr(LoadPack.StringFormat("Entête de vente non définie la ligne suivante ne peut pas être importée : {0}", Ligne));
				return;
			}


			// A register given on the ticket line overrides the one from the header for this and
			// the following lines.
			InfoChamp CaisseDebit = _InfoImportation[ChampDImportation.CaisseDebit];
			if (CaisseDebit.Actif)
			{
				_Caisse = Convert.ToInt32(CaisseDebit.Champ);
				if (!_EntVente[_Key].DCaisse.ContainsKey(_Caisse))
				{
					EntCaisse EntCaisse = new EntCaisse();
					EntCaisse.Caisse = Convert.ToInt32(CaisseDebit.Champ);
					_EntVente[_Key].DCaisse.Add(_Caisse, EntCaisse);
				}
			}

			if (_EntVente[_Key].DCaisse[_Caisse].Caisse < 0 || _EntVente[_Key].DCaisse[_Caisse].Caisse > 9999)
			{
				throw new UEG_Exception(16777319, LoadPack.StringFormat("Caisse {0} non supporté par le systéme", _EntVente[_Key].DCaisse[_Caisse].Caisse));
			}

			string No_Vendeur = _No_Vendeur;
			// The cashier code is looked up through the _RVendeur query with quotes doubled. An
			// unknown code reports an error and skips the line before the ticket is built.
			InfoChamp CaisierVte = _InfoImportation[ChampDImportation.Caisier];
			if (CaisierVte.Actif)
			{
				DescriptionChamp VendeurCode = ((TChamps<DescriptionChamp>)((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("vendeur").Champs).ReturnObject("code_vendeur");
				No_Vendeur = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RVendeur,
					ALaBonneTaille(CaisierVte.Champ, VendeurCode).Replace("'", "''")));
				if (No_Vendeur == "")
				{
					MessageErr(LoadPack.StringFormat("Le code vendeur {0} n'existe pas", ALaBonneTaille(CaisierVte.Champ, VendeurCode)));
					return;
				}
			}

			string CodeClient = "";
			string NomClient = "";
			string PrenomClient = "";
			string LibelleVente = "";

			// Column descriptions used to cut client names, label and tag to their database sizes.
			InfoTable MemberInfo = ((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("membre");
			InfoTable LigVteInfo = ((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("ligvte");
			DescriptionChamp NomChamp = ((TChamps<DescriptionChamp>)MemberInfo.Champs).ReturnObject("nom");
			DescriptionChamp PrenomChamp = ((TChamps<DescriptionChamp>)MemberInfo.Champs).ReturnObject("prenom");
			DescriptionChamp LibelleChamp = ((TChamps<DescriptionChamp>)LigVteInfo.Champs).ReturnObject("libelle");
			DescriptionChamp TagChamp = ((TChamps<DescriptionChamp>)LigVteInfo.Champs).ReturnObject("tag");

			InfoChamp CodeClientVte = _InfoImportation[ChampDImportation.CodeClient];
			if (CodeClientVte.Actif)
			{
				CodeClient = CodeClientVte.Champ;
			}

			InfoChamp NomClientVte = _InfoImportation[ChampDImportation.NomClient];
			if (NomClientVte.Actif)
			{
				NomClient = ALaBonneTaille(NomClientVte.Champ, NomChamp);
			}

			InfoChamp PrenomClientVte = _InfoImportation[ChampDImportation.PrenomClient];
			if (PrenomClientVte.Actif)
			{
				PrenomClient = ALaBonneTaille(PrenomClientVte.Champ, PrenomChamp);
			}

			InfoChamp LibelleVten = _InfoImportation[ChampDImportation.LibelleVente];
			if (LibelleVten.Actif)
			{
				LibelleVente = ALaBonneTaille(LibelleVten.Champ, LibelleChamp);
			}

			InfoChamp TagVte = _InfoImportation[ChampDImportation.TagVente];
			InfoChamp TicketVte = _InfoImportation[ChampDImportation.Code_debit];
			long? N_Debit = null;
			_Tag = "";

			DebitVente Debit = new DebitVente();

			// N_Debit is built from the ticket number field. With DebFormat on, "12-3" gives 12 +
			// (3 << 14) = 12 + 49152 = 49164, and "12" alone gives 12. With DebFormat off, "5"
			// gives 5 << 14 = 81920, leaving the low 14 bits zero.
			if (TicketVte.Actif)
			{
				if (_InfoImportation[OptionImportion.DebFormat].TBool == TBool.True)
				{
					string[] sep = TicketVte.Champ.Split(new char[] { '-' });
					if (sep.Length > 1)
					{
						N_Debit = (Convert.ToInt64(sep[0])) + (Convert.ToInt64(sep[1]) << 14);
					}
					else
					{
						N_Debit = (Convert.ToInt64(sep[0]));
					}
				}
				else
				{
					N_Debit = Convert.ToInt64(TicketVte.Champ) << 14;
				}
#pragma warning disable CA1305 // Spécifier IFormatProvider
				// The default tag has the form yyyy-MM-dd-CodeMagasin-Caisse-N_Debit, so a ticket
				// number is unique per store, day and register.
				_Tag = string.Format("{0:yyyy-MM-dd}-{1}-{2}-{3}", _EntVente[_Key].Date_Vte, _EntVente[_Key].Code_Magasin, _EntVente[_Key].DCaisse[_Caisse].Caisse, N_Debit);
#pragma warning restore CA1305 // Spécifier IFormatProvider
			}

			// An explicit tag field replaces the tag built from the ticket number.
			if (TagVte.Actif)
			{
				_Tag = ALaBonneTaille(TagVte.Champ, TagChamp);
			}


			// When the tag is already present, the first ticket line's client, cashier and label
			// are kept. Later item and payment lines still attach to that ticket.
			if (!_EntVente[_Key].DCaisse[_Caisse].ListDebit.ContainsKey(_Tag))
			{
				// The client code is lowercased, trimmed and stripped of leading zeros. For
				// example, " 00123" becomes "123", and "000" becomes "", which means no client
				// card on write.
				Debit.CodeClient = CodeClient.ToLower().Trim().TrimStart(new char[] { '0' });
				Debit.N_Debit = N_Debit;
				Debit.Nom = NomClient.Trim();
				Debit.Prenom = PrenomClient.Trim();
				Debit.No_Caissier = No_Vendeur;
				Debit.Libelle = LibelleVente;
				Debit.tagvte = _Tag;
				_EntVente[_Key].DCaisse[_Caisse].ListDebit.Add(_Tag, Debit);
				_CptDebit++;
			}

			if (_Tag == "")
				{ throw new UEG_Exception(16777319, LoadPack.Translate("Tag du ticket")); }
		}
		
		/// <summary>
		/// Reads an item line into the current ticket. It needs both _Key and _Tag, otherwise it
		/// reports the line and skips it.
		/// </summary>
		private void _ImportDetail(ProgressTraitment Source, string Ligne)
		{
			if (_Key == "")
			{
				MessageErr(LoadPack.StringFormat("Entête de vente non définie la ligne suivante ne peut pas être importée : {0}", Ligne));
				return;
			}

			if (_Tag == "")
			{
				MessageErr(LoadPack.StringFormat("Débit de vente non définie la ligne suivante ne peut pas être importée : {0}", Ligne));
				return;
			}

			string Ensemble = "";

			DetailVente Detail = new DetailVente();

			InfoChamp EanFournisseur = _InfoImportation[ChampDImportation.Ean];
			if (EanFournisseur.Actif)
			{
				// An active but empty EAN field leaves Ean13 empty, so the item is written by
				// sub-family instead.
				if (EanFournisseur.Champ != "")
					Detail.Ean13 = Ean(Ligne);
				else
					Detail.Ean13 = "";
			}
			else
			{
				Detail.Ean13 = "";
			}

			// Passed by reference to _CalculNo; it starts empty for every line, so no previous
			// sub-family value carries over between lines.
			string _No_OldGroupe3 = "";

			InfoTable RefSousFamilleInfo = ((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("ref_sous_famille");
			InfoTable DetVTeInfo = ((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("detvte");
			DescriptionChamp GroupeFour = ((TChamps<DescriptionChamp>)RefSousFamilleInfo.Champs).ReturnObject("code_sous_famille");
			Detail.No_Sous_Famille = _No_Sous_Famille;
			// With RFSPolaris on, the code from GroupeRFS is stored into the Groupe3 field and
			// resolved with the _RSousFamilleNormal query. Without Groupe3, the default sub-family
			// is used.
			if (_InfoImportation[OptionImportion.RFSPolaris].TBool == TBool.True)
			{
				InfoChamp Grp3 = _InfoImportation[ChampDImportation.Groupe3];
				if (Grp3.Actif)
				{
					int errw = 0;
					string Groupe3 = GroupeRFS(ref errw, GroupeFour.Taille);
					Grp3.Champ = Groupe3;
					Detail.No_Sous_Famille = _CalculNo(Source, Grp3.Champ, _ErrSous_Famille, _RSousFamilleNormal, ref _OpenSous_Famille,
						ref Detail.Sous_Famille,
						"ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref _No_OldGroupe3,
						null);
				}
				else
				{
					Detail.No_Sous_Famille = _No_Sous_Famille;
				}
			}
			else
			{
				// Without RFSPolaris, an empty code from GroupeRFS keeps the default sub-family,
				// unless GroupeRFS set aa to a non-zero value, which throws.
				int aa = 0;
				string Groupe3 = GroupeRFS(ref aa, GroupeFour.Taille);
				if (Groupe3 != "")
				{
					Detail.No_Sous_Famille = _CalculNo(Source, Groupe3, _ErrSous_Famille, _RSousFamille, ref _OpenSous_Famille,
						ref Detail.Sous_Famille,
						"ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref _No_OldGroupe3,
						null);
				}
				else if (aa != 0)
				{
					throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
				}
			}




			InfoChamp VendeurVte = _InfoImportation[ChampDImportation.Vendeur];
			if (VendeurVte.Actif)
			{
				DescriptionChamp VendeurCode = ((TChamps<DescriptionChamp>)((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("vendeur").Champs).ReturnObject("code_vendeur");
				// Item seller lookup works like the cashier lookup; an unknown code reports an
				// error and the whole item line is dropped.
				Detail.No_Vendeur = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RVendeur,ALaBonneTaille(VendeurVte.Champ, VendeurCode).Replace("'", "''")));
				if (Detail.No_Vendeur == "")
				{
					MessageErr(LoadPack.StringFormat("Le code vendeur {0} n'existe pas", ALaBonneTaille(VendeurVte.Champ, VendeurCode)));
					return;
				}

			}

            // Bundle type, cut to the detvte.typeensemble column size. A non-empty value later
            // marks the item as part of a promotional set.
            InfoChamp EnsembleVte = _InfoImportation[ChampDImportation.Ensemble];
			if (EnsembleVte.Actif)
			{
				DescriptionChamp EnsembleType = ((TChamps<DescriptionChamp>)DetVTeInfo.Champs).ReturnObject("typeensemble");
                Ensemble=ALaBonneTaille(EnsembleVte.Champ, EnsembleType);
			}
            Detail.Ensemble = Ensemble;

			// Quantity is required; an inactive quantity field throws.
			InfoChamp QteVte = _InfoImportation[ChampDImportation.Qte];
			if (QteVte.Actif)
			{
				Detail.Qte = (int)QteVte.ChampInt;
			}
			else
				{ throw new UEG_Exception(16777319, LoadPack.Translate("Quantité")); }

			InfoChamp CodePromoVte = _InfoImportation[ChampDImportation.codepromo];
			if (CodePromoVte.Actif)
			{
				Detail.CodePromo = CodePromoVte.Champ;
			}

			InfoChamp PAch = _InfoImportation[ChampDImportation.PA];
			if (PAch.Actif)
			{
				Detail.Pamp = PAch.ChampNumeric;
			}

			InfoChamp PrixU = _InfoImportation[ChampDImportation.PVU];
			if (PrixU.Actif)
			{
				Detail.PVU = PrixU.ChampNumeric;
			}

			InfoChamp PrixT = _InfoImportation[ChampDImportation.PVT];
			if (PrixT.Actif)
			{
				Detail.PVT = PrixT.ChampNumeric;
			}

			// With the TypeDePrix option on, prices in the file are in hundredths. For example,
			// 1250 becomes 12.50. Only active fields are divided.
			if ((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
			{
				if (PAch.Actif)
				{
					Detail.Pamp = Detail.Pamp / 100;
				}

				if (PrixU.Actif)
				{
					Detail.PVU = Detail.PVU / 100;
				}

				if (PrixT.Actif)
				{
					Detail.PVT = Detail.PVT / 100;
				}
			}

			InfoChamp DetailHeure = _InfoImportation[ChampDImportation.Heure];
			if (DetailHeure.Actif)
			{
				// The time is parsed with Convert.ToDateTime, so it follows the current culture.
				Detail.Heure = Convert.ToDateTime(DetailHeure.Champ);
			}


			// Attaches the item to the ticket selected by the last header and ticket lines.
			_EntVente[_Key].DCaisse[_Caisse].ListDebit[_Tag].ListDetail.Add(Detail);
		}

		/// <summary>
		/// Reads a payment line into the current ticket, with the same _Key and _Tag checks as item
		/// lines.
		/// </summary>
		private void _ImportReglement(ProgressTraitment Source, string Ligne)
		{
			if (_Key == "")
			{
				MessageErr(LoadPack.StringFormat("Entête de vente non définie la ligne suivante ne peut pas être importée : {0}", Ligne));
				return;
			}


			if (_Tag == "")
			{
				MessageErr(LoadPack.StringFormat("Débit de vente non définie la ligne suivante ne peut pas être importée : {0}", Ligne));
				return;
			}

			RegVente Reg = new RegVente();
			InfoChamp RegVte = _InfoImportation[ChampDImportation.MontantRg];
			if (RegVte.Actif)
			{
				Reg.Rg = RegVte.ChampNumeric;
			}

			InfoChamp DeviseVte = _InfoImportation[ChampDImportation.DeviseRg];
			if (DeviseVte.Actif)
			{
				Reg.Devise = DeviseVte.ChampNumeric;
			}

			// The same hundredths conversion as for item prices applies to the amount and the
			// currency amount.
			if ((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
			{
				if (DeviseVte.Actif)
				{
					Reg.Devise = Reg.Devise / 100;
				}

				if (RegVte.Actif)
				{
					Reg.Rg = Reg.Rg / 100;
				}
			}

			InfoChamp DeviseName = _InfoImportation[ChampDImportation.Devise];
			if (DeviseName .Actif)
			{
				Reg.NomDevise = DeviseName.Champ.ToLower();
			}

			InfoChamp DateDif = _InfoImportation[ChampDImportation.DateRg];
			// An empty deferred date leaves DateMinValue, which Enregistrement writes as no date.
			if (DateDif .Actif && DateDif.Champ != "")
			{
				Reg.DateDif = DeFormatDate(DateDif.Champ, OptionImportion.TypeDate);
			}

			InfoChamp TypeRegVte = _InfoImportation[ChampDImportation.Rg];
			if (TypeRegVte .Actif)
			{
				Reg.TypeReg = TypeRegVte.Champ.ToLower();
			}

			InfoChamp TypeRegVteComp = _InfoImportation[ChampDImportation.TypeRg];
			if (TypeRegVteComp.Actif)
			{
				// The behaviour field holds the integer value of ComportementReglement.
				Reg.OReg = (ComportementReglement)Convert.ToInt32(TypeRegVteComp.Champ);
			}

			_EntVente[_Key].DCaisse[_Caisse].ListDebit[_Tag].ListReg.Add(Reg);
		}

		/// <summary>
		/// Resets the progress display, the parsed tree and the ticket count before lines are read.
		/// </summary>
		protected override void Init(ProgressTraitment Source)
		{
			Source.Stats.ClearSteps();
			Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des ventes"), LoadPack.Translate("Traitement du fichier"), false));
			Source.Stats.Invalidate();
			IExtracteur.Message(LoadPack.Translate("Traitement des ventes"));
			_EntVente = new Dictionary<string, EntVente>();
			_CptDebit = 0;
		}

		/// <summary>
		/// Any parse error cancels the write and sets _ToBeContinue to false. Otherwise the data is
		/// written right away only in graphical mode.
		/// </summary>
		protected override void Fin(ProgressTraitment Source)
		{
			if (CptError != 0)
			{
				_ToBeContinue = false;
				return;
			}

			if (_IExtracteur.Graphique)
			{
				this.Enregistrement(Source);
			}
		}

		/// <summary>
		/// Writes the parsed tree to the database, one ticket at a time, inside a single SQLReader
		/// session. In training-register mode nothing is written, only a warning is shown.
		/// </summary>
		public override void Enregistrement(ProgressTraitment Source)
		{
			ContexteMetier MyCtxM = _IExtracteur.CreateContexteMetier(Source);

			if (MyCtxM.ModeEcoleCaisse)
			{
				_IExtracteur.Warning(LoadPack.Translate("Mode école activé l'importation de ventes est impossible"));
				return;
			}

			Source.Stats.ClearSteps();
			Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des ventes"), LoadPack.Translate("Ecriture dans la base"), true));
			// The step total is _CptDebit, and CurrentNbMade grows once per ticket, including
			// tickets skipped because they already exist.
			Source.Stats.ChangeToStep(0, _CptDebit);
			Source.Stats.Invalidate();
			MyCtxM.SQLReader(delegate(SQLDirectReader Reader)
			{
				InfoChamp InfoMag = _InfoImportation[ChampDImportation.Magasin];
				int nb = 0;

				// nb counts the active group fields: Groupe0 to Groupe3 without RFSPolaris, only
				// Groupe3 with it. When nb is 0, items without EAN keep their stored sub-family
				// number unchecked.
				InfoChamp Grp3 = _InfoImportation[ChampDImportation.Groupe3];
				if ((int)_InfoImportation[OptionImportion.RFSPolaris].TBool == (int)TBool.False)
				{
					InfoChamp Grp0 = _InfoImportation[ChampDImportation.Groupe0];
					InfoChamp Grp1 = _InfoImportation[ChampDImportation.Groupe1];
					InfoChamp Grp2 = _InfoImportation[ChampDImportation.Groupe2];

					if (Grp0.Actif)
						{ nb++; }
					if (Grp1.Actif)
						{ nb++; }
					if (Grp2.Actif)
						{ nb++; }
					if (Grp3.Actif)
						{ nb++; }
				}
				else
				{
					if (Grp3.Actif)
						{ nb++; }
				}

				foreach (EntVente entvte in _EntVente.Values)
				{
					foreach (EntCaisse ec in entvte.DCaisse.Values)
					{
						// Registers without tickets create no sales day.
						if (ec.ListDebit.Count > 0)
						{
							// A store number that is not valid is resolved again from the stored
							// store name. If this fails, the error is reported and the return
							// leaves the whole delegate, so no later store day or register is
							// written.
							if (!_AModifier(entvte.No_Magasin) && InfoMag.Actif)
							{
								entvte.No_Magasin = NoMagasin(Source, entvte.Magasin.Replace("'", "''"));
								if (!_AModifier(entvte.No_Magasin))
								{
									MessageErr(LoadPack.StringFormat("Le code magasin ({0}) n'est pas défini, le fichier est ignoré", entvte.Magasin.ToUpper()));
									return;
								}
							}

							entvte.Code_Magasin = Convert.ToInt32(MyCtxM.SQLReader(string.Format("SELECT code_magasin FROM magasin WHERE no_magasin = '{0}'", entvte.No_Magasin)));
							long? no_entvte = null;
							// Looks up the existing sales day for this store, register and date. A
							// closed day only adds an error message; writing goes on.
							MyCtxM.SQLReader(string.Format(
								"SELECT no_entvte, cloture FROM entvte WHERE no_magasin = '{0}' AND caisse = '{1}' AND date_vte = '{2}' ",
								entvte.No_Magasin, ec.Caisse, StringSQL.FormatSQLDate(entvte.Date_Vte)), delegate(SQLReaderResult data)
								{
									no_entvte = data.DataReader.GetInt64(0);
									if (data.DataReader.GetBoolean(1))
									{
										MessageErr(LoadPack.StringFormat("Journée de vente du {0:d} du magasin {1} de la caisse {2} est clôturée ", entvte.Date_Vte, entvte.Code_Magasin, ec.Caisse));
									}
								});

							// A missing day is created and saved first so that its number exists
							// before tickets are added. An existing day is loaded. Both paths pass
							// the Recuperation option.
							if (!no_entvte.HasValue)
							{
								ec.MetierJourneeVente = MetierJourneeVente.CreateMetierJourneeVente(MyCtxM, entvte.Date_Vte, Convert.ToInt64(entvte.No_Magasin), (short)ec.Caisse, true, true, false, (TBool)_InfoImportation[OptionImportion.Recuperation].Donnee == TBool.True);
								ec.MetierJourneeVente.Sauvegarde(MyCtxM, true);
								no_entvte = ec.MetierJourneeVente.GetEntVteNoEntVte();
							}
							else
							{
								ec.MetierJourneeVente = MetierJourneeVente.LoadEntVte(MyCtxM, no_entvte.Value, true, true, (TBool)_InfoImportation[OptionImportion.Recuperation].Donnee == TBool.True);
							}

							// These options can only turn fixed stock on and card updates off for
							// the day; they never reverse those settings.
							if ((TBool)_InfoImportation[OptionImportion.StockFixe].Donnee == TBool.True && !ec.MetierJourneeVente.StockFixe)
							{
								ec.MetierJourneeVente.SetStockFixe(MyCtxM, true);
							}

							if ((TBool)_InfoImportation[OptionImportion.MajCarteDisabled].Donnee == TBool.True && ec.MetierJourneeVente.MajCarte)
							{
								ec.MetierJourneeVente.SetMajCarte(MyCtxM, false);
							}

							foreach (DebitVente Debit in ec.ListDebit.Values)
							{
								int nbdetail = 0;
								int nbreg = 0;
								string orequetecarte = "";
								long? no_debit = null;
								// A ticket is looked up first by its tag in ligvte, then by
								// N_Debit within this sales day. When either lookup finds it, the
								// ticket is skipped.
								if (Debit.tagvte != "")
								{
									orequetecarte = string.Format(
											"SELECT no_ligvte FROM ligvte WHERE tag = '{0}'", Debit.tagvte.Replace("'", "''"));
									no_debit = (long?)MyCtxM.SQLReader(orequetecarte);

								}
								if (!no_debit.HasValue && Debit.N_Debit.HasValue)
								{
									
									// When the low 14 bits are zero, only the upper part is
									// compared: n_debit & ~16383 equals N_Debit. For example,
									// 81920 matches stored values 81920 to 98303. Otherwise the
									// whole value must match.
									if ((Debit.N_Debit & 16383) == 0)
									{
										orequetecarte = string.Format(
										"SELECT no_ligvte FROM ligvte WHERE no_entvte = '{0}' AND n_debit & {2} = '{1}'", ec.MetierJourneeVente.GetEntVteNoEntVte(),
										Debit.N_Debit, ~16383L);
									}
									else
									{

										orequetecarte = string.Format(
										"SELECT no_ligvte FROM ligvte WHERE no_entvte = '{0}' AND n_debit = '{1}'", ec.MetierJourneeVente.GetEntVteNoEntVte(),
										Debit.N_Debit, ~16383L);
									}
									no_debit = (long?) MyCtxM.SQLReader(orequetecarte);
								}

								if (!no_debit.HasValue)
								{
									// Tickets without a cashier use the default seller number.
									if (Debit.No_Caissier == "")
										{ Debit.No_Caissier = _No_Vendeur; }
									MetierDebit Ticket = ec.MetierJourneeVente.CreateDebit(MyCtxM, Convert.ToInt64(Debit.No_Caissier), false);

									// When the client code is not found as a card, a client is
									// created from the file's name, first name and code, with the
									// day's store and date, the default country and, if set, the
									// default card type. The card is then attached again.
									if (Debit.CodeClient != "" && Debit.CodeClient != "0")
									{

										Ticket.AddCarte(MyCtxM, null, null, null, Debit.CodeClient, null);
										if (!Ticket.IsCarte())
										{
											MetierClient Client = MetierClient.CreateClient(MyCtxM);
											Client.SetMembreNom(Debit.Nom);
											Client.SetMembrePrenom(Debit.Prenom);
											Client.SetFamilleClientNoMagasin(ec.MetierJourneeVente.GetEntVteNoMagasin());
											Client.SetFamilleClientDateCreate(ec.MetierJourneeVente.GetEntVteDateVte());
											Client.SetAdressesNoPays(Convert.ToInt64(_UserParams.LocalComportement.PaysDefaut));
											Client.SetCodeBarre(Debit.CodeClient);
											if (MyCtxM.UserParams.LocalComportement.OptionClient.CarteDefaut != "")
											{
												Client.SetNoTypeCarte(Convert.ToInt64(MyCtxM.UserParams.LocalComportement.OptionClient.CarteDefaut));

											}
											
											Client.Sauvegarde(MyCtxM, false);
											Ticket.AddCarte(MyCtxM, null, null, null, Debit.CodeClient, null);

										}
  								}

									if (Debit.tagvte != "")
									{
										Ticket.SetLigVteTag(Debit.tagvte);
									}

									Ticket.SetLigVteLibelle(Debit.Libelle);
									Ticket.AddCarte(MyCtxM, null, null, null, Debit.CodeClient, null);
									foreach (DetailVente Detail in Debit.ListDetail)
									{
										// Each item is added with quantity 1, then its real
										// quantity, cost and prices overwrite the defaults.
										MetierDebit.DetVte Dt = null;
										if (Detail.Ean13 != "")
										{
											Dt = Ticket.AddDetail(MyCtxM, Detail.Ean13, norteRo.QueVeuxTu.TAction.Vente, 1, null);
										}
										else
										{
											// In non-RFSPolaris mode, an unresolved sub-family is
											// looked up again by its code and the referencing
											// parameter. A code that still does not resolve is
											// reported and replaced by the default sub-family.
											if (!_AModifier(Detail.No_Sous_Famille) && nb > 0)
											{
												if ((int)_InfoImportation[OptionImportion.RFSPolaris].TBool == (int)TBool.False)
												{
													Detail.No_Sous_Famille = IExtracteur.DonneeMoiLeNoDe(Reader, string.Format(_RSousFamille, Detail.Sous_Famille.Replace("'", "''"), _No_Param_Referencier));
												}

												if (!_AModifier(Detail.No_Sous_Famille))
												{
													MessageErr(LoadPack.StringFormat("Le code sous-famille ({0}) n'est pas défini", Detail.Sous_Famille.ToUpper()));
													Detail.No_Sous_Famille = _No_Sous_Famille;
												}

											}
											Dt = Ticket.AddDetail(MyCtxM,
												Convert.ToInt64(Detail.No_Sous_Famille), 1, null);
										}
                                        Dt.SetIsPromoEnsemble(Detail.Ensemble!="", Detail.Ensemble);
										Ticket.SetLigVteHeure(Detail.Heure);
										if (Detail.No_Vendeur == "")
											{ Detail.No_Vendeur = _No_Vendeur; }
										Dt.SetVendeur(MyCtxM, Convert.ToInt64(Detail.No_Vendeur));
										Dt.PAMP = Detail.Pamp;
										Dt.PV = Detail.PVU;
										Dt.QT_Vte = Detail.Qte;
										Dt.PVT = Detail.PVT;
										// For sale or promotional items the promo code picks the
										// status: "s" gives Soldes, "r" gives Offert, and "p" or
										// any other code gives Promo. All other items are Normal.
										if (Dt.IsSoldeOrPromo)
										{
											switch (Detail.CodePromo.ToLower())
											{
												case "s":
													Dt.Statut = StatutVte.Soldes;
													break;
												case "r":
													Dt.Statut = StatutVte.Offert;
													break;
												case "p":
													Dt.Statut = StatutVte.Promo;
													break;
												default:
													Dt.Statut = StatutVte.Promo;
													break;
											}
										}
										else
										{
											Dt.Statut = StatutVte.Normal;
										}

										nbdetail++;
									}
									foreach (RegVente Reg in Debit.ListReg)
									{
										Reg.TypeReg = Reg.TypeReg.ToLower();
										// With the regsigne option on, each payment code paired
										// with an opposite code follows the amount's sign. "ea"
										// with a positive amount becomes "ra", and "ra" with a
										// negative amount becomes "ea"; the same holds for every
										// listed pair, such as "cpp"/"rpp" and "de"/"rd". A zero
										// amount and any unlisted code stay unchanged.
										if (_InfoImportation[OptionImportion.regsigne].TBool == TBool.True)
										{
											switch (Reg.TypeReg)
											{
												case "ea":
													if (Reg.Rg > 0) { Reg.TypeReg = "ra"; }
													break;
												case "ra":
													if (Reg.Rg < 0) { Reg.TypeReg = "ea"; }
													break;
												case "eh":
													if (Reg.Rg > 0) { Reg.TypeReg = "rh"; }
													break;
												case "rh":
													if (Reg.Rg < 0) { Reg.TypeReg = "eh"; }
													break;
												case "ep":
													if (Reg.Rg > 0) { Reg.TypeReg = "rp"; }
													break;
												case "rp":
													if (Reg.Rg < 0) { Reg.TypeReg = "ep"; }
													break;
												case "eb":
													if (Reg.Rg > 0) { Reg.TypeReg = "rb"; }
													break;
												case "rb":
													if (Reg.Rg < 0) { Reg.TypeReg = "eb"; }
													break;
												case "epa":
													if (Reg.Rg > 0) { Reg.TypeReg = "rpa"; }
													break;
												case "rpa":
													if (Reg.Rg < 0) { Reg.TypeReg = "epa"; }
													break;
												case "ec":
													if (Reg.Rg > 0) { Reg.TypeReg = "rc"; }
													break;
												case "rc":
													if (Reg.Rg < 0) { Reg.TypeReg = "ec"; }
													break;
												case "er":
													if (Reg.Rg > 0) { Reg.TypeReg = "rr"; }
													break;
												case "rr":
													if (Reg.Rg < 0) { Reg.TypeReg = "er"; }
													break;
												case "era":
													if (Reg.Rg > 0) { Reg.TypeReg = "rra"; }
													break;
												case "rra":
													if (Reg.Rg < 0) { Reg.TypeReg = "era"; }
													break;
												case "cpp":
													if (Reg.Rg > 0) { Reg.TypeReg = "rpp"; }
													break;
												case "rpp":
													if (Reg.Rg < 0) { Reg.TypeReg = "cpp"; }
													break;
												case "de":
													if (Reg.Rg > 0) { Reg.TypeReg = "rd"; }
													break;
												case "rd":
													if (Reg.Rg < 0) { Reg.TypeReg = "de"; }
													break;
											}
										}
										MetierDebit.ModReg RegVte= Ticket.AddModReg(Reg.TypeReg, Reg.Rg);
										RegVte.SetDevise(Reg.Devise);
										// DateTime.MinValue stands for no deferred date here and
										// is written as null.
										RegVte.Date_Dif = (Reg.DateDif != DateTime.MinValue) ? Reg.DateDif : (DateTime?)null;
										RegVte.Rg = Reg.Rg;
										nbreg++;
									}
									// A failed ticket save is logged as a warning with the ticket
									// details, and the loop goes on with the next ticket. The
									// inner catch makes sure a failure while building those
									// details does not stop the logging.
									try
									{
										Ticket.SetNomLogiciel(IExtracteur.NomImportation);
										Ticket.Sauvegarde(MyCtxM, true);
									}
									catch (Exception e)
									{
										string info = "";
										try
										{
											info = Ticket.InfoVente().ToString();
										}
										catch
										{
										}
										MyCtxM.Logs.Warning(e, "<br/>"+info);
									}
								}
								Source.Stats.CurrentNbMade++;
							}
						}
					}
				}
			});

			// After writing, the control file built by AddControlFile is sent to the replicator.
			_IExtracteur.SendToReplicateur(Source, (Instruction)AddControlFile());

		}
		#endregion
	}
}
