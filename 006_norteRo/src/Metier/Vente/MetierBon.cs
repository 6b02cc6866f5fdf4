/*
 * Represents a voucher row from the bon table and its linked barcode row, and adds the rules for
 * reading, editing, checking, counting prints of, saving and cloning a voucher. Every accessor
 * goes through the single TClassTable _Bon, which NewClass or CreateBon sets up, so one of them
 * must run before any getter or setter. Setters on amounts, dates and links are refused once the
 * voucher has a non-zero n_retour or has been marked printed. Handlers set in the constructor turn
 * the TVA list into JSON and write an NF525 audit line on each save. The nested classes let the
 * Freepry and WebConnect APIs create vouchers and list them through AutoSql queries.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using TemplateObjet;

using RepGestionBase;
using RepCommon;
using RepMetier;
using static RepCommon.Constantes;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl.TypeParametre;
using System.ComponentModel.Design;
using System.Globalization;
using torbeZo;
using EmbeddedHttpServer.Exceptions;
using System.Net;
using RepGestionSQL.AutoSql;
using System.Linq;
using WebServiceCore.SQL;
using Newtonsoft.Json.Linq;
using API = TemplateObjet.API;



namespace norteRo.Metier.Vente
{
    public class MetierBon : CMetier
    {
        /// <summary>
        /// The only table behind this object; the barcode lives in its child table under the alias
        /// "bcode".
        /// </summary>
        protected TClassTable _Bon;
		/// <summary>
		/// How many identical vouchers one Sauvegarde call writes; it is only above 1 while
		/// Sauvegarde(ContexteMetier, int) is running.
		/// </summary>
		private int _NombreBon = 1;

        public MetierBon()
        {
            // Replication priority 1, no per-store segmentation, and batches of 30 instructions;
            // the batch size is what the clone handler uses when it sends copies.
            RepPriorities = RepPriorities.priorite_1;
            SegmentationMagasin = false;
			TailleBlockInstructions = 30; 
            // Captured by both handlers below: it stays true for a voucher built in memory and
            // turns false once a Load ends, which decides whether the audit text says creation or
            // modification.
            bool isCreation = true;
            EvApresLoad += (sender, e) =>
            {
                // The TVA breakdown is stored as JSON in infotva; after load it is rebuilt into
                // the in-memory list_info_tva, which is the form every TVA method works on.
                isCreation = false;
                if (_Bon["infotva"] != null) //importer depuis le champs en JSON
                {
                    _Bon["list_info_tva"] = SerializableJSON<List<infoTVA>>.LoadFromJSON((String)_Bon["infotva"]);
                }
            };
            EvAvantSauvegarde += (sender, e) =>
            {
                // Reverse of the load step: the list is written back to the infotva column before
                // the row is saved, so changes made through addTVA end up in the database.
                if (_Bon["list_info_tva"] != null)//export as JSON
                {
                    _Bon["infotva"] = SerializableJSON<List<infoTVA>>.ToJSON((List<infoTVA>)_Bon["list_info_tva"]);
                }
                // A voucher that has already been returned (n_retour > 0) has SetLectureAll called
                // on its table before the save goes on.
                if (GetBonNRetour()>0)
                {
                    _Bon.SetLectureAll();
                }

                // BonDecaissement vouchers get no audit entry; every other type writes one line
                // per save, either creation or modification.
                if (GetBonTypeBon() != TType_Bon.BonDecaissement)
                {
                    if (isCreation)
                    {
                        // A voucher with no validity date is written with a fixed far-future date
                        // so that the {3:d} placeholder always gets a value.
                        e.ContexteMetier.Logs.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.chequecadeau,
                            string.Format("Création du Bon {0} de type {1} d'un montant de {2:n2} valable jusqu'au {3:d}", GetBonCode().Trim(), GetBonTypeBon().ToString(), GetBonMontant(), GetBonDateValidite() ?? new DateTime(2100, 1, 1)));
                    }
                    else
                    {
                        // Argument 2 is the new amount and argument 3 the old one (GetOldValue),
                        // so the text reads old amount then new amount; the dates use indexes 4
                        // and 5 the same way.
                        e.ContexteMetier.Logs.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.chequecadeau,
                            string.Format("Modification du Bon {0} de type {1} d'un montant de {3:n2} vers {2:n2} valable jusqu'au {5:d} vers {4:d}", GetBonCode().Trim(), GetBonTypeBon().ToString(), GetBonMontant(), _Bon.GetOldValue("montant"), GetBonDateValidite() ?? new DateTime(2100, 1, 1), _Bon.GetOldValue("date_validite") ?? new DateTime(2100, 1, 1)));
                    }
                }
            };
        }

        /// <summary>
        /// When nothing is stored it returns a new empty list without putting it in _Bon, so
        /// entries added to that list are not kept; addTVA creates and stores the list itself.
        /// </summary>
        public List<infoTVA> list_info_tva
        {
            get
            {
                if (_Bon["list_info_tva"] == null)
                {
                    return new List<infoTVA>();
                }
                return (List<infoTVA>)_Bon["list_info_tva"];
            }
            set { _Bon["list_info_tva"] = value; }
        }
        #region "Bon"
        public long GetBonNoMonnaies()
        {
            return (long)_Bon["no_monnaies"];
        }
        public void SetBonNoMonnaies(Nullable<long> NoMonnaies)
        {
            _Bon["no_monnaies"] = NoMonnaies;
        }
        public String GetBonTransacGUID()
        {
            return (String)_Bon["transac_guid"];
        }
        public void SetBonTransacGUID(String guid)
        {
            _Bon["transac_guid"] = guid;
        }
        public Nullable<long> GetBonNoMembre()
        {
            return (Nullable<long>)_Bon["no_membre"];
        }
        public void SetBonNoMembre(Nullable<long> NoMembre)
        {
            // A voucher that has been used keeps its member; the call does nothing in that case.
            if(GetBonNRetour()==0)
                _Bon["no_membre"] = NoMembre;
        }
        public Nullable<long> GetBonNoLigVte()
        {
            return (Nullable<long>)_Bon["no_ligvte"];
        }
        public void SetBonNoLigVte(Nullable<long> NoLigVte)
        {
            // The sale line link can only be set while the object is still being created; after a
            // load the call is ignored.
            if (IsCreation())
                _Bon["no_ligvte"] = NoLigVte;
        }
        /// <summary>
        /// Same rule as the plain overload, but it links through a replication MagicField, for a
        /// sale line whose number is not known yet.
        /// </summary>
        public void SetBonNoLigVte(RepGestionBase.Replication.MagicField MagicField)
        {
            if (IsCreation())
                _Bon.SetMagicField("no_ligvte", MagicField);
        }
	    public DateTime GetBonDateEmis()
        {
            return (DateTime)_Bon["date_emis"];
        }
        /// <summary>
        /// Only applies while IsNotPrint holds; it then recomputes the validity date, so calling it
        /// after SetBonTypeBon is enough to get the automatic expiry.
        /// </summary>
        public void SetBonDateEmis(ContexteMetier ContexteMetier,DateTime DateEmis)
        {
            if (IsNotPrint())
            {
                _Bon["date_emis"] = DateEmis;
                AutoCalCulDateValidite(ContexteMetier);
            }
        }
        public Nullable<DateTime> GetBonDateRetour()
        {
            return (Nullable<DateTime>)_Bon["date_retour"];
        }
        public void SetBonDateRetour(Nullable<DateTime> DateRetour)
        {
            _Bon["date_retour"] = DateRetour;
        }

        //Pourcentage
        public Nullable<decimal> GetBonP100()
        {
            // The column holds a fraction, so 0.25 is returned as 25; a null percentage stays null
            // because nullable arithmetic carries the null through.
            Nullable<decimal> p100 = (Nullable<decimal>)_Bon["pourcentage"];
            int multiplicateur = 100;
            decimal _multiplicateur = (decimal)multiplicateur;

            return p100 * _multiplicateur;
        }
        /// <summary>
        /// Takes a value between 0 and 100: 150 is clamped to 100 and stored as 1, -5 becomes 0.
        /// The amount is set to 0 so that the voucher counts as a percentage voucher.
        /// </summary>
        public void SetBonP100(decimal pourcentage)
        {
            //12/12/12 - Ajout de la validité de 0 à 100%. Si l'un ou l'autre est atteind il est ramené à la valeur max possible
            if (IsNotPrint())
            {
                if (pourcentage > 100)
                    pourcentage = 100;
                if (pourcentage < 0)
                    pourcentage = 0;
                _Bon["montant"] = 0.0M;
                _Bon["pourcentage"] = pourcentage / 100;
            }
        }
        /// <summary>
        /// Same as SetBonP100 but already a fraction, clamped to [0, 1]: 0.2 means 20 %. It also
        /// sets the amount to 0.
        /// </summary>
        public void SetBonPourcentage(decimal pourcentage)
        {
            if (IsNotPrint())
            {
                if (pourcentage > 1)
                    pourcentage = 1;
                if (pourcentage < 0)
                    pourcentage = 0;
                _Bon["montant"] = 0.0M;
                _Bon["pourcentage"] = pourcentage;
            }
        }
        /// <summary>
        /// Percentage mode is decided only by whether pourcentage is null; SetBonMontant and
        /// SetBonMontantMemeSiEmis set it back to null.
        /// </summary>
        public bool IsPourcentage()
        {
            return (_Bon["pourcentage"]!=null);
        }

        //Montant 
        public decimal GetBonMontant()
        {
            return (decimal)_Bon["montant"];
        }

        /// <summary>
        /// Fixed-amount vouchers return the stored amount; percentage vouchers apply the fraction
        /// to the given total and round, for example total 120 with 0.1 gives 12.00 at 2 decimals.
        /// </summary>
        public decimal GetBonMontant(decimal total, Arrondi Arrondi, int TailleDecimal)
        {
            if(_Bon["pourcentage"] == null)
            {
                return (decimal)_Bon["montant"];
            }
            else
            {
                return Arrondi.Round(total * (decimal)(_Bon["pourcentage"]), TailleDecimal);
            }
        }


        /// <summary>
        /// Switches the voucher to fixed-amount mode by clearing the percentage; ignored once
        /// printed or returned.
        /// </summary>
        public void SetBonMontant(decimal Montant)
        {
            if (IsNotPrint())
            {
                _Bon["montant"] = Montant;
                _Bon["pourcentage"] = null;
            }
        }
        public bool Exterieur
        {
            // A null column reads as false; the API creation paths set it to true.
            get => _Bon["exterieur"] != null && (Boolean)_Bon["exterieur"];
            set => _Bon["exterieur"] = value;
        }
		
		public bool GetBonPlusCher()
		{
			// A missing column reads as false.
			return (Nullable<bool>)_Bon["pluscher"] ?? false;
		}
		
		public void SetBonPlusCher(bool PlusCher)
		{
			 _Bon["pluscher"] = PlusCher;
		}
		
		public void SetSeuil(decimal Seuil)
		{
			 _Bon["seuil"] = Seuil;
		}
		
		public decimal	GetSeuil()
		{
			// A missing threshold reads as 0; ListCheckData sets it back to 0 for every type other
			// than BonDecaissement.
			return (Nullable<decimal>)_Bon["seuil"] ?? 0;
		}
		
		/// <summary>
		/// Same as SetBonMontant without the IsNotPrint check, so it also writes on a voucher that
		/// is printed or returned.
		/// </summary>
		public void SetBonMontantMemeSiEmis(decimal Montant)
        {
            _Bon["montant"] = Montant;
            _Bon["pourcentage"] = null;
        }
        

        /// <summary>
        /// Works out how much of a payment this voucher covers and takes it off the remaining max.
        /// For a BonDecaissement whose refseuil is below SeuilDebit it returns 0 and leaves max
        /// unchanged. BonDecaissement, and BonAchat when ParamsChequecadeauNonSecable is set, are
        /// capped at max: a 60 voucher against max 50 returns 50 and max becomes 0. Other types
        /// return their full value and max is floored at 0.
        /// </summary>
        public decimal GetMontant(decimal total, ref decimal max, decimal refseuil, Arrondi Arrondi, int TailleDecimal, bool ParamsChequecadeauNonSecable, decimal SeuilDebit = 0)
        {

            // Because && binds tighter than ||, the threshold only blocks BonDecaissement
            // vouchers; every other type always goes on to compute its value.
            if (refseuil >= SeuilDebit || GetBonTypeBon() != TType_Bon.BonDecaissement)
            {
                decimal value = 0;
                if (_Bon["pourcentage"] == null)
                {
                    value = GetBonMontant();
                }
                else
                {
                    value = Arrondi.Round(total * (decimal)(_Bon["pourcentage"]), TailleDecimal);
                }
                //12/12/12 - Cheque Cadeau, si mode non secable monnaie rendu dû, pas de cheque rendu
                //           Bon remise,  quand le montant est superieur au total on le rammene au total 
                if ((GetBonTypeBon() == TType_Bon.BonDecaissement) || 
                    (GetBonTypeBon() == TType_Bon.BonAchat) && ParamsChequecadeauNonSecable)
                {
                    if (value > max)
                        value = max;
                }
                //Cummul extérieur
                max -= value;
                if (max < 0)
                    max = 0;
                return value;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region "Bon"
        /// <summary>
        /// A voucher can be edited when it is new or bit 1 of flag (the bit CompteImpression sets)
        /// is clear, and in both cases only while n_retour is 0, so a returned voucher is locked
        /// even during creation.
        /// </summary>
        private bool IsNotPrint()
        {
            return (IsCreation() || ((GetBonFlag() & 1) != 1)) && GetBonNRetour()==0;
        }

        public TType_Bon GetBonTypeBon()
        {
            // The column holds the enum's integer; it is unboxed as int first, which throws if the
            // column is null.
            return (TType_Bon)(int)_Bon["type_bon"];
        }
        /// <summary>
        /// The type can only be set while creating; it then tries to compute the validity date,
        /// which happens only if date_emis is already set.
        /// </summary>
        public void SetBonTypeBon(ContexteMetier ContexteMetier, TType_Bon Type_Bon)
        {
            if (IsCreation())
            {
                _Bon["type_bon"] = (int)Type_Bon;
                AutoCalCulDateValidite(ContexteMetier);
            }
        }
        /// <summary>
        /// Runs from both SetBonTypeBon and SetBonDateEmis and does nothing until both fields are
        /// set, so the two setters can be called in either order. With a 30-day option for the
        /// type, the validity becomes the emission day plus 30; with 0 or fewer days the validity
        /// is left as it is. SetBonDateValidite also skips the write on a returned voucher.
        /// </summary>
        private void AutoCalCulDateValidite(ContexteMetier ContexteMetier)
        {
            if (_Bon["type_bon"] != null && _Bon["date_emis"]!=null)
            {
                OptionsBon option = ContexteMetier.UserParams.LocalComportement.OptionVente.SelectParamBon(GetBonTypeBon());
                //Auto calcul de la date de validité à l'emission 
                if (option.NombreJours > 0)
                {
                    SetBonDateValidite(GetBonDateEmis().AddDays(option.NombreJours));
                }
            }
        }
        public void SetBonTypeBon(ContexteMetier ContexteMetier, ComportementReglement cr)
        {
            
            // A behaviour that maps to no voucher type leaves the type unset.
            TType_Bon? Tb = GetTypeBon(cr);
            if (Tb != null) SetBonTypeBon(ContexteMetier, Tb.Value);

        }

        /* Permet de convertir le comportement de règlement
         * en type de bon
         */
        public static TType_Bon? GetTypeBon(ComportementReglement cr)
        {
            // Only the Regl_Type bits choose the case, so extra flag bits in cr do not change the
            // result; GetTypeReglementBon performs the reverse mapping.
            switch (cr & ComportementReglement.Regl_Type)
            {
                case ComportementReglement.ReglAvoirClientEmis:
                    return TType_Bon.BonAvoir;
                case ComportementReglement.ReglAcompteClientEmis:
                    return TType_Bon.BonAcompte;
                case ComportementReglement.ReglcfFournisseurEmis:
                    return TType_Bon.BonDecaissement;
                case ComportementReglement.ReglChequeCadeauEmis:
                    return TType_Bon.BonAchat;
                case ComportementReglement.ParamReglCfFournisseur:
                    return TType_Bon.BonRistourne;
                default: return null;
            }
        }

        /// <summary>
        /// Same mapping as GetTypeBon, but a type is returned only when bit 1 of cr is set;
        /// otherwise null even for a known behaviour.
        /// </summary>
        public static TType_Bon? GetTypeBonRetour(ComportementReglement cr)
        {
            switch (cr & ComportementReglement.Regl_Type)
            {
                case ComportementReglement.ReglAvoirClientEmis:
                    return (((int)cr & 1) == 1) ? TType_Bon.BonAvoir : (TType_Bon?)null;
                case ComportementReglement.ReglAcompteClientEmis:
                    return (((int)cr & 1) == 1) ? TType_Bon.BonAcompte : (TType_Bon?)null;
                case ComportementReglement.ReglcfFournisseurEmis:
                    return (((int)cr & 1) == 1) ? TType_Bon.BonDecaissement : (TType_Bon?)null;
                case ComportementReglement.ReglChequeCadeauEmis:
                    return (((int)cr & 1) == 1) ? TType_Bon.BonAchat : (TType_Bon?)null;
                case ComportementReglement.ParamReglCfFournisseur:
                    return (((int)cr & 1) == 1) ? TType_Bon.BonRistourne : (TType_Bon?)null;
                default: return null;
            }
        }

        /// <summary>
        /// Same mapping as GetTypeBon, gated on bit 2 of cr instead of bit 1.
        /// </summary>
        public static TType_Bon? GetTypeBonEmission(ComportementReglement cr)
        {
            switch (cr & ComportementReglement.Regl_Type)
            {
                case ComportementReglement.ReglAvoirClientEmis:
                    return (((int)cr & 2) == 2) ? TType_Bon.BonAvoir : (TType_Bon?)null;
                case ComportementReglement.ReglAcompteClientEmis:
                    return (((int)cr & 2) == 2) ? TType_Bon.BonAcompte : (TType_Bon?)null;
                case ComportementReglement.ReglcfFournisseurEmis:
                    return (((int)cr & 2) == 2) ? TType_Bon.BonDecaissement : (TType_Bon?)null;
                case ComportementReglement.ReglChequeCadeauEmis:
                    return (((int)cr & 2) == 2) ? TType_Bon.BonAchat : (TType_Bon?)null;
                case ComportementReglement.ParamReglCfFournisseur:
                    return (((int)cr & 2) == 2) ? TType_Bon.BonRistourne : (TType_Bon?)null;
                default: return null;
            }
        }

        /// <summary>
        /// A null column counts as 0, meaning not yet used; most setters compare against this
        /// value.
        /// </summary>
        public int GetBonNRetour()
        {
            if (_Bon["n_retour"] == null)
                return 0;
            return (int)_Bon["n_retour"];
        }

        /// <summary>
        /// Réserve si == 1 sinon libère si == 0.
        /// </summary>
        public int GetBonReserve()
        {
            if(_Bon["reservation"] == null)
                return 0;
            return (int)_Bon["reservation"];
        }

        /// <summary>
        /// Réserve si == 1 sinon libère si == 0.
        /// </summary>
        public void SetBonReserve(int reserve)
        {
            // Reserving a voucher that has already been used throws, while releasing (0) is always
            // allowed.
            if (GetBonNRetour() != 0 && reserve > 0)
                throw new Exception("le bon est déjà utilisé, il ne peut pas être réservé");

            _Bon["reservation"] = reserve;
        }

        public Nullable<long> GetBonNoModReg()
        {
            return (Nullable<long>)_Bon["no_modreg"];
        }
        public void SetBonNoModReg(Nullable<long> NoModReg)
        {
            if(IsCreation())
                _Bon["no_modreg"] = NoModReg;
        }

        public Nullable<long> GetBonNoSiEntCdeCli()
        {
            return (Nullable<long>)_Bon["no_si_entcdecli"];
        }
        public Nullable<long> GetBonNoBon()
        {
            return (Nullable<long>)_Bon["no_bon"];
        }

        public void SetBonNoSiEntCdeCli(Nullable<long> NoSiEntCdeCli)
        {
            if (IsCreation())
                _Bon["no_si_entcdecli"] = NoSiEntCdeCli;
        }
        
        public void SetBonNoSiEntCdeCli(MagicField MetierCdeClientNo)
        {
            if (IsCreation())
            {
                MagicField IDC = MetierCdeClientNo;
                _Bon.SetMagicField("no_si_entcdecli", IDC);
            }
        }
        public String GetBonLibelle()
        {
            return (String)_Bon["libelle"];
        }
        /// <summary>
        /// Unboxes the stored value directly, so it throws on a null column; the table setup writes
        /// 0 there.
        /// </summary>
        public TypeQuarantaine GetBonQuarantaine()
        {
            return (TypeQuarantaine)_Bon["quarantaine"];
        }
        public void SetBonLibelle(String Libelle)
        {
            if(GetBonNRetour()==0)
                _Bon["libelle"] = Libelle;
        }
        public Nullable<DateTime> GetBonDateValidite()
        {
            return (Nullable<DateTime>)_Bon["date_validite"];
        }
        public void SetBonDateValidite(Nullable<DateTime> DateValidite)
        {
            if(GetBonNRetour()==0)
                _Bon["date_validite"] = DateValidite;
        }

        public int GetBonFlag()
        {
            if (_Bon["flag"] == null)
                return 0;
            return (int)_Bon["flag"];
        }
        public void SetBonFlag(int Flag)
        {
            _Bon["flag"] = Flag;
        }

        public void SetBonQuarantaine(TypeQuarantaine Quarantaine)
        {
            _Bon["quarantaine"] = (int)Quarantaine;
        }

        #region "Code"
        public string GetBonCode()
        {

            // The code lives in the child table created by Ref_Code; with no code yet it returns
            // "" and not null.
            TClassTable c = _Bon.GetTable("bcode");
            if(c["code"] != null)
                return ((string)c["code"]).Trim();
            return "";
        }
        public void SetBonCode(string code)
        {
            // Trims the code and drops leading zeros: "  000123 " is stored as "123", and an
            // all-zero code becomes empty. A null code throws.
            _Bon.GetTable("bcode")["code"] = code.Trim().TrimStart('0');
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds the writable "bon" table (with its code child, through Ref_Bon's construction
        /// handler) and keeps it in _Bon for all the accessors.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Bon = new TClassTable(Parent, new Ref_Bon("bon", TypeRW.W), ContexteCMetier);
            return new[] { _Bon};
        }

        /// <summary>
        /// Nécessaire à Cmetier pour le chargement
        /// </summary>
        /// <param name="Parent"></param>
        /// <param name="Alias"></param>
        /// <param name="TypeRW"></param>
        public static void AddRefBon(TClassTable Parent, String Alias, RepCommon.TypeRW TypeRW)
        {
            // Builds a child table on Parent with the given alias and access mode; the result is
            // not kept here.
            new TClassTable(Parent, new Ref_Bon(Alias, TypeRW));
        }

        /// <summary>
        /// Création d'un bon
        /// Exemple d'utilisation :
        ///  metierBon = MetierBon.CreateBon(MetierVente.GetClassVente(eType_Vte.BonEmis));
        ///  metierBon.Load(ContexteMetier,new ChampWhere("bon", String.Format("bon.no_bon = {0}",GetBonNoBon()), "", ""));
        /// </summary>
        /// <param name="Bon">TClassTable correspondant au TRefMetier de type TRefTable appelé "bon"</param>
        /// <returns> Une classe d'objet construite sur la table "bon" </returns>
        public static MetierBon CreateBon(TClassTable Bon)
        {
            // Returns null for any table not built on "bon", so callers must check before use.
            if (Bon.Comportement.Table != "bon") return null;

            MetierBon Result = new MetierBon();

            Result._Bon = Bon;

            // The wrapped table is also set as ClassTables, so the base class works on the table
            // the caller supplied and not on one from NewClass.
            Result.ClassTables = new TClassTable[] { Bon };

            return Result;
        }

        public static MetierBon LoadFromBon(ContexteMetier Contexte, String No_Bon)
        {
            // Convert.ToInt64 throws on text that is not a number and turns a null string into 0.
            return (LoadFromBon(Contexte, Convert.ToInt64(No_Bon)));
        }

        public static MetierBon LoadFromBon(ContexteMetier Contexte, Int64 No_Bon)
        {
            MetierBon bon = new MetierBon();
            // Loads with a where clause on no_bon; a number that matches nothing still returns an
            // object, with no row loaded.
            bon.Load(Contexte,
                    new ChampWhere("bon", String.Format("bon.no_bon = {0}", No_Bon), "", ""));
            return bon;
        }

        public static List<MetierBon> ObtenirBonsDeLaTransaction(ContexteMetier ctx, string transac_guid)
        {
            var list = new List<MetierBon>();
            // The GUID is escaped before it goes into the SQL text; each matching number then gets
            // its own full load, so n matches cost n + 1 queries.
            foreach (var no_bon in ctx.SqlList<long>($"SELECT no_bon FROM bon WHERE transac_guid = '{API.FormatString.SqlEscape(transac_guid)}'"))
            {
                list.Add(LoadFromBon(ctx, no_bon));
            }
            return list;
        }


		#region Vérification
        /// <summary>
        /// Vérification de l'affectation des champs minimums 
        ///  ChequeCadeau : Date_Emis, No_monnaies, Montant ou Pourcentage, Libelle, No_magasinE
        ///       Conseillé : No_vendeurE
        ///  Affectation : Date_Emis, No_monnaies, Montant ou Pourcentage, Libelle
        ///       Conseillé : No_magasinE, No_vendeurE
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns>
        ///         1 la date d'émission n'est pas définie
        ///         2 la monnaie du bon n'est pas définie
        ///         3 Le montant ou le pourcentage du bon n'est pas défini
        ///         4 le type de bon n'est pas défini
        ///         5 le libellé de bon n'est pas défini, mais il peut être vide
        ///         6 Seul les bons de remise peuvent être en pourcentage
        ///         </returns>
        [ErreurAttribut(@"1 la date d'émission n'est pas définie
                         2 la monnaie du bon n'est pas définie
                         3 Le montant ou le pourcentage du bon n'est pas défini
                         4 le type de bon n'est pas défini
                         5 le libellé de bon n'est pas défini, mais il peut être vide
                         6 Seul les bons de remise peuvent être en pourcentage")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Several codes can come back together; an empty list means the required fields are
            // all set.
            List<int> result = new List<int>();

            // Only BonDecaissement keeps a threshold, so a check also clears it on every other
            // type.
            if (GetBonTypeBon() != TType_Bon.BonDecaissement)
                SetSeuil(0);

            if (_Bon["date_emis"] == null)
                result.Add(1);
            if (_Bon["no_monnaies"] == null)
                result.Add(2);
            // A zero value is an error (code 3) only when the voucher is not in quarantine; a
            // quarantined voucher may have 0.
            if (IsPourcentage())
            {
                if (_Bon["pourcentage"] == null ||
                    ((decimal)_Bon["pourcentage"] == 0 &&
                    (TypeQuarantaine)_Bon["quarantaine"] == TypeQuarantaine.Aucune_quarantaine))
                    result.Add(3);
            }
            else if (_Bon["montant"] == null ||
                     ((decimal)_Bon["montant"] == 0 &&
                     (TypeQuarantaine)_Bon["quarantaine"] == TypeQuarantaine.Aucune_quarantaine))
                result.Add(3);
            if (_Bon["type_bon"] == null)
                result.Add(4);
            else
            {
                // A percentage voucher of any type other than BonDecaissement adds code 6.
                if (IsPourcentage() && GetBonTypeBon() != TType_Bon.BonDecaissement)
                    result.Add(6);
            }
            if (_Bon["libelle"] == null)
                result.Add(5);
            return result;
        }
        #endregion

        #region Services
        /// <summary>
        /// Reverse of GetTypeBon; a type it does not know returns 0, meaning no behaviour.
        /// </summary>
        public ComportementReglement GetTypeReglementBon()
        {
            ComportementReglement cr = 0;
            switch(GetBonTypeBon())
            {
                case TType_Bon.BonAvoir:
                    cr = ComportementReglement.ReglAvoirClientEmis;
                    break;
                    
                case TType_Bon.BonAcompte:
                    cr = ComportementReglement.ReglAcompteClientEmis;
                    break;

                case TType_Bon.BonDecaissement:
                    cr = ComportementReglement.ReglcfFournisseurEmis;
                    break;

                case TType_Bon.BonAchat:
                    cr = ComportementReglement.ReglChequeCadeauEmis;
                    break;

                case TType_Bon.BonRistourne:
                    cr = ComportementReglement.ParamReglCfFournisseur;
                    break;
            }
            return cr;
        }

        /// <summary>
        /// Starts from a copy of the current culture so the shared format is not changed, then
        /// applies the voucher's currency symbol from monnaies, no group separator and the
        /// configured decimals; with 2 decimals, 1234.5 prints as 1234.50 followed or preceded by
        /// the symbol.
        /// </summary>
        public NumberFormatInfo GetNumberFormatInfo(ContexteMetier ContexteMetier)
        {
            NumberFormatInfo nfi = (NumberFormatInfo)LoadResources.LoadPack.CurrentCulture.NumberFormat.Clone();
            nfi.CurrencySymbol = ContexteMetier.SQLReader(String.Format("SELECT symbole FROM monnaies WHERE no_monnaies = {0}", GetBonNoMonnaies())).ToString();
            nfi.CurrencyGroupSeparator = "";
            nfi.CurrencyDecimalDigits = ContexteMetier.UserParams.LocalComportement.TailleDecimal;

            return nfi;
        }

        /// <summary>
        /// Sets bit 1 of flag through the replicator, keyed on no_bon, and only when the bit is not
        /// set yet, so repeat calls send nothing. The in-memory flag is left as it is.
        /// </summary>
        public void CompteImpression(ContexteMetier ContexteMetier)
        {
            if ((GetBonFlag() & 1) != 1)
            {
                InsUpdateMagic ius = new InsUpdateMagic("bon",
                                                        new Field[]{
                                                            new Field("flag",GetBonFlag()|1),
                                                        }, GetBonNoBon().ToString());
                ContexteMetier.SendToReplicateur(ius, RepPriorities.priorite_1, JobTypes.InsertJob);
            }
        }

        public MetierCarteClient GetMetierCarteClient(ContexteMetier ContexteMetier)
        {
            // Returns the first card found for the member, or null when there is no member or no
            // card.
            if (GetBonNoMembre() != null)
            {
                List <MetierCarteClient> Result = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, GetBonNoMembre(), null, null, null);
                if(Result.Count > 0)
                    return Result[0];
            }
            return null;
        }
		
		/// <summary>
		/// By default it returns the current date and time. When the voucher is linked to a payment
		/// line, it gives seller, store, till, formatted debit number, sale date and current time,
		/// for example seller 7, store 2, till 3 gives "V7M2C3D…" followed by the dates.
		/// </summary>
		public string GetLibelleEnteteVente(ContexteMetier ContexteMetier)
		{
			string str = LoadResources.LoadPack.StringLangFormat(LoadResources.LoadPack.CurrentCulture,"{0:d} {0:t}",DateTime.Now);
			if (GetBonNoModReg() != null)
			{
				// Column order is code_magasin, caisse, date_vte, n_debit, code_vendeur; format
				// arguments 0 to 4 follow that order and 5 is now, which is why {4} comes first in
				// the text.
				ContexteMetier.SQLReader(String.Format("SELECT code_magasin, caisse, date_vte, n_debit, code_vendeur FROM modreg LEFT JOIN ligvte USING(no_ligvte) LEFT JOIN entvte USING(no_entvte) LEFT JOIN magasin USING(no_magasin) LEFT JOIN vendeur USING(no_vendeur) WHERE no_modreg = {0} ", GetBonNoModReg()), 
					data => str = LoadResources.LoadPack.StringLangFormat(LoadResources.LoadPack.CurrentCulture,"V{4}M{0}C{1}D{3} {2:d} {5:t}",data.DataReader.GetInt32(0),
					                                                                                                                       data.DataReader.GetInt32(1),
					                                                                                                                       data.DataReader.GetDateTime(2),
					                                                                                                                       ProcedureFormatage.PCode(ContexteMetier.UserParams,null,Convert.ToInt64(data.DataReader.GetInt64(3))),
					                                                                                                                       data.DataReader.GetInt32(4),
					                                                                                                                       DateTime.Now));

			}
			
			return str;
		}
			
        #endregion

        #region Sauvegarde

        /// <summary>
        /// Saves one voucher and then, for nombreBon above 1, nombreBon - 1 more copies inside the
        /// same transaction; the lock keeps concurrent calls on this object from sharing _NombreBon
        /// and the handler.
        /// </summary>
        public Nullable<long> Sauvegarde(RepGestionBase.ContexteMetier ContexteMetier, int nombreBon)
		{
			lock (this)
			{
				if (nombreBon > 1)
				{
					_NombreBon = nombreBon;
                    // The handler is attached only for this call; the finally block removes it and
                    // resets the count even if the save throws, so a later save does not clone
                    // again.
                    EvApresSauvegardeAvantCommit += MetierBon_EvApresSauvegardeAvantCommit;
				}
				
				try
				{
					Sauvegarde(ContexteMetier,true);
				}
				finally
				{
					if (nombreBon > 1)
					{
						_NombreBon = 1;
						EvApresSauvegardeAvantCommit -= MetierBon_EvApresSauvegardeAvantCommit;
					}
				}
				return GetBonNoBon();
			}
		}

		/// <summary>
		/// Called after the first row is written and before commit: for 5 vouchers it runs CloneNew
		/// four times, adds each clone's insert instructions to the list, and sends them all at
		/// once in blocks of TailleBlockInstructions.
		/// </summary>
		private void MetierBon_EvApresSauvegardeAvantCommit(object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
		{
			if (_NombreBon > 1)
			{
                //Envoi des instructions de clone !
                Instructions i = new Instructions();
                for (int j = 1; j < _NombreBon; j++)
                {
                    _Bon.CloneNew();
                    i.Add(_Bon.GetNewList(e.ContextTransaction));
                }
                
				e.ContexteMetier.SendToReplicateur(TailleBlockInstructions,i, RepPriorities, JobTypes.InsertJob);
            }
        }

		#endregion

        /// <summary>
        /// Clears the TVA breakdown; the next save has no list to write back into infotva.
        /// </summary>
        public void clearTVA()
        {
            _Bon["list_info_tva"] = null;
        }

        /// <summary>
        /// Takes either a fraction or a multiplier: 1.2 becomes 0.2. For an avoir the TVA is taken
        /// out of the TTC amount, so 120 at 0.2 gives 120 × 0.2 / 1.2 = 20.00. An entry with the
        /// same TVA code is replaced and no second one is added. For every other type the list is
        /// cleared and 0 is returned.
        /// </summary>
        public Decimal addTVA(int codeTVA, decimal tauxTVA, decimal montantTTC, TemplateObjet.ParamsControl.IParamsValues ParamsValues)
        {
            if (tauxTVA > 1)
                tauxTVA -= 1;
            if (GetBonTypeBon()==TType_Bon.BonAvoir)
            {
                if (_Bon["list_info_tva"] == null)
                    _Bon["list_info_tva"] = new List<MetierBon.infoTVA>();
                var listTVA = (List<infoTVA>)_Bon["list_info_tva"];
                for (int i = 0; i < listTVA.Count; i++)
                {
                    if (listTVA[i].CodeTva == codeTVA)
                    {
                        listTVA[i].TauxTVA = tauxTVA;
                        listTVA[i].MontantTVA = Math.Round((montantTTC * tauxTVA) / (tauxTVA + 1), ParamsValues.LocalComportement.TailleDecimal);
                        return listTVA[i].MontantTVA;
                    }
                }
                var tva = new infoTVA();
                tva.TauxTVA = tauxTVA;
                tva.MontantTVA = Math.Round((montantTTC*tauxTVA) / (tauxTVA+1), ParamsValues.LocalComportement.TailleDecimal);
                tva.CodeTva = codeTVA;
                listTVA.Add(tva);
                return tva.MontantTVA;
            }
            _Bon["list_info_tva"] = null;
            return 0;
        }

        /// <summary>
        /// Same as the list_info_tva getter: a new empty list, not stored, when nothing is set.
        /// </summary>
        public List<infoTVA> GetListTVA()
        {
            if (_Bon["list_info_tva"] == null)
                return new List<infoTVA>();
            return (List<infoTVA>)_Bon["list_info_tva"];
        }
        #region Freepry API

        /// <summary>
        /// Input for creating a voucher through the Freepry API; either Montant or Pourcentage
        /// gives the value.
        /// </summary>
        public class FreepryBonClientUpdateable
        {
            [Description("Client")] public torbeZo.MetierClient.FreepryClientId Client;
            [Description("Votre référence de bon")] public String RefExt;
            [Description("Libellé du bon")] public String Libelle;
            [Description("Type de bon")] public TType_Bon Type;
            [Description("Valeur du bon si le bon est un bon de type montant (pourcentage est nul)")] public decimal? Montant;
            [Description("Pourcentage de remise accordée par le bon si le bon est de type pourcentage (montant est nul).")] public decimal? Pourcentage;
            [Description("Date de validité sur les bons qui ont une durée de vie")] public DateTime? DateValidite;

            /// <summary>
            /// Builds and saves a voucher marked external. The client must exist, and a RefExt must
            /// not match a voucher in the same prefixed transaction that has the same amount and
            /// member. A default currency is required. When both Montant and Pourcentage are given,
            /// the percentage wins, because SetBonPourcentage sets the amount to 0.
            /// </summary>
            public MetierBon CreateMetierBon(ContexteMetier ctx, string prefixKey)
            {
                long? ClientNoMembre = null;
                var bon = new MetierBon();
                //Ce bon est créé de façon extérieur
                bon.Exterieur = true;
                if (Client != null)
                {
                    ClientNoMembre = Client.GetNoMembre(ctx, prefixKey);
                    if (ClientNoMembre == null)
                        throw new LoadResources.LException("Le client {0} n'a pas été trouvé", Client);
                    bon.SetBonNoMembre(ClientNoMembre);
                }
                //si une reference est appeleé
                if (RefExt != null && RefExt.Trim() != "")
                {
                    foreach (var test in ObtenirBonsDeLaTransaction(ctx, prefixKey + "-" + RefExt))
                    {
                        if (test.GetBonMontant() == Montant && test.GetBonNoMembre()==ClientNoMembre)
                        {
                            throw new LoadResources.LException("un bon similaire dans une transaction au même id a été trouvé");
                        }
                    }
                    // The transaction key is prefixKey + "-" + RefExt, the same form the duplicate
                    // check searches for and the form FreepryBonClient strips back off.
                    bon.SetBonTransacGUID(prefixKey + "-" + RefExt);
                }
                if (ctx.UserParams.LocalComportement.MonnaieDefaut == null || ctx.UserParams.LocalComportement.MonnaieDefaut == "")
                {
                    throw new Exception("aucune monnaie par défaut n'a été définie");
                }
                // The emission date is set before the type so that the type setter can compute the
                // validity date.
                bon.SetBonDateEmis(ctx, DateTime.Now);
                bon.SetBonLibelle(this.Libelle);
                bon.SetBonTypeBon(ctx, Type);
                bon.SetBonNoMonnaies(Convert.ToInt64(ctx.UserParams.LocalComportement.MonnaieDefaut));
                if (Montant != null)
                bon.SetBonMontant(Montant.Value);
                if (Pourcentage != null)
                bon.SetBonPourcentage(Pourcentage.Value);
                // The given DateValidite, even when null, replaces any date computed from the
                // type's day count.
                bon.SetBonDateValidite(DateValidite);
                
                bon.Sauvegarde(ctx);
                return bon;
            }
        }

        /// <summary>
        /// Read model for the Freepry API: each field is filled from the SQL expression in its
        /// attribute, over the bon, code and membre join built in Load.
        /// </summary>
        public class FreepryBonClient : IAutoSql
        {
            [NonSerialized][AutoSqlAttribute(@"{bon}.no_membre")] public long? NoMembre;

            [AutoSqlAttribute(@"Client")] public torbeZo.MetierClient.FreepryClientMinimal Client;
            /// <summary>
            /// The prefixKey macro already ends with "-", so for prefix "abc" a transac_guid of
            /// "abc-R42" reads as "R42" and other prefixes read as ''. With no prefix the macro is
            /// empty and the whole GUID is returned.
            /// </summary>
            [AutoSqlAttribute(@"(CASE WHEN (SUBSTRING({bon}.transac_guid, 1, LENGTH('@@prefixKey')) = '@@prefixKey') THEN SUBSTRING({bon}.transac_guid, LENGTH('@@prefixKey') + 1) ELSE '' END)", "Votre référence de bon")] public string RefExt;
            [AutoSqlAttribute(@"TRIM({bon}.libelle)", "Libellé du bon")] public string Libelle;
            [AutoSqlAttribute(@"TRIM({code}.code)", "Code barres identifiant le bon", PK = true)] public string Code;
            [AutoSqlAttribute(@"{bon}.type_bon", "Type de bon")] public TType_Bon Type;
            [AutoSqlAttribute(@"{bon}.montant", "Valeur du bon si le bon est un bon de type montant (pourcentage est nul)")] public decimal? Montant;
            [AutoSqlAttribute(@"{bon}.pourcentage", "Pourcentage de remise accordée par le bon si le bon est de type pourcentage (montant est nul).")] public decimal? Pourcentage;
            [AutoSqlAttribute(@"{bon}.date_emis", "Date d'émission du bon")] public DateTime DateEmission;
            [AutoSqlAttribute(@"{bon}.date_validite", "Date de validité sur les bons qui ont une durée de vie")] public DateTime? DateValidite;
            /// <summary>
            /// A voucher counts as used once it has a return and is not held by a reservation.
            /// </summary>
            [AutoSqlAttribute(@"({bon}.n_retour > 0 AND ({bon}.reservation IS NULL OR {bon}.reservation = 0))", "Indique vrai lorsque le bon a déjà été utilisé")] public bool AEteUtilise;
            [AutoSqlAttribute(@"({bon}.quarantaine = 0 AND ({bon}.date_validite IS NULL OR {bon}.date_validite >= CURRENT_DATE) AND {bon}.date_emis <= NOW() AND {bon}.n_retour = 0 AND ({bon}.reservation IS NULL OR {bon}.reservation = 0))", "Indique vrai lorsque le bon peut-être utilisé (date d'émission passée, date de validité non dépassée, bon non utilisé ni marqué comme supprimé)")] public bool EstValide;
            [AutoSqlAttribute(@"({bon}.quarantaine <> 0)", "Vrai quand le bon est marqué pour suppression et devrait être supprimé dans les bases des tiers")] public bool Quarantaine;
            [AutoSqlAttribute(@"{bon}.t_lastmodif", "Date de dernière modification du bon")] public DateTime DerniereModification;
            [AutoSqlAttribute(@"COALESCE({bon}.exterieur, false)", "Le bon a t'il été créer par API")] public bool Exterieur;



            /// <summary>
            /// Looks up one voucher by code, including ones that are expired or already used, and
            /// returns null when none matches.
            /// </summary>
            public static FreepryBonClient Load(ContexteMetier ctx, string prefix, string codeBon)
            {
                foreach (var bon in Load(ctx, prefix, codeBon: codeBon, seulementLesValides: false, exclureLesQuarantaines: true, pager: new PagerConfig() { TI =  false, Nb = 1}).Items)
                {
                    return bon;
                }
                return null;
            }

            /// <summary>
            /// Builds an AND of filters on the bon rows and runs it as a paged query. Terms written
            /// as @@ plus a field name are passed to AutoSqlQuery as they are, next to plain
            /// conditions on the alias b. Codes are escaped; client numbers are numeric and joined
            /// as a list.
            /// </summary>
            public static PagedResult<FreepryBonClient> Load(ContexteMetier ctx, string prefix, IEnumerable<long> noClients = null, string codeBon = null, DateTime? derniereDateModif = null, bool seulementLesValides = true, bool exclureLesQuarantaines = true, PagerConfig pager = null, TType_Bon? typeBon = null)
            {
                var filtre = new List<string>();
                filtre.Add($"b.quarantaine = { (int)TypeQuarantaine.Aucune_quarantaine }");
                if (seulementLesValides)
                {
                    filtre.Add($"@@EstValide = true");
                }
                if (exclureLesQuarantaines)
                {
                    filtre.Add($"@@Quarantaine = false");
                }
                if (codeBon != null)
                {
                    filtre.Add($"@@Code = '{API.FormatString.SqlEscape(codeBon)}'");
                }

                if (noClients != null && noClients.Count() > 0)
                    filtre.Add($"@@NoMembre IN ({String.Join(", ", noClients)})");

                if (derniereDateModif != null)
                    filtre.Add($"@@DerniereModification >= '{derniereDateModif.Value.ToString("u")}'");

                if (typeBon != null)
                    filtre.Add($"@@Type = '{(int)(typeBon.Value)}'");

                //Filtre pour que ce ne sont que les bons non-utilisées.
                filtre.Add($"(b.flag & 4) = 4");

                var query = new AutoSqlQuery<FreepryBonClient>(
                    from: @"bon b 
                LEFT JOIN code c ON (c.no_code = b.no_code) 
                LEFT JOIN membre m ON (m.no_membre = b.no_membre)",
                    where: String.Join(" AND ", filtre));

                // Supplies the escaped prefix plus "-" for the @@prefixKey placeholders in RefExt,
                // or an empty string when there is no prefix.
                query.SetCustomMacro("prefixKey", (prefix != null) ? API.FormatString.SqlEscape(prefix) + "-" : "");

                return WebServiceCore.SQL.PagedQuery<FreepryBonClient>.Run(ctx, query, pager);
            }
        }
        #endregion
        #region WebConnect API
        /// <summary>
        /// Input for creating a voucher through the WebConnect API; compared with the Freepry
        /// version it adds PlusCher and the activation threshold.
        /// </summary>
        public class WebConnectBonClientUpdateable
        {
            [Description("Client")] public torbeZo.MetierClient.WebConnectClientId Client;
            [Description("Votre référence de bon")] public String RefExt;
            [Description("Libellé du bon")] public String Libelle;
            [Description("Type de bon")] public TType_Bon Type;
            [Description("Valeur du bon si le bon est un bon de type montant (pourcentage est nul)")] public decimal? Montant;
            [Description("Pourcentage de remise accordée par le bon si le bon est de type pourcentage (montant est nul). (20% = 0.2)")] public decimal? Pourcentage;
            [Description("Date de validité sur les bons qui ont une durée de vie")] public DateTime? DateValidite;
            [Description("Le pourcentage est sur l'article le plus cher")] public bool? PlusCher;
            [Description("Seuil d'activation")] public decimal? Seuil;
            
            /// <summary>
            /// Same flow as the Freepry creation. In addition, the client's store must be one of
            /// the config's allowed stores when that list is not empty, or the request fails with
            /// 403. PlusCher is only applied to percentage vouchers, and the threshold is set when
            /// given.
            /// </summary>
            public MetierBon CreateMetierBon(ContexteMetier ctx, RepCommon.WebConnectConfig cfg)
            {
                long? ClientNoMembre = null;
                // The escaped prefix is written back into cfg, so after the call cfg.Prefix is
                // escaped, or empty when it was null.
                cfg.Prefix = (cfg.Prefix != null) ? API.FormatString.SqlEscape(cfg.Prefix) : "";
                var bon = new MetierBon();
                //Ce bon est créé de façon extérieur
                bon.Exterieur = true;
                if (Client != null)
                {
                    ClientNoMembre = Client.GetNoMembre(ctx, cfg);
                    if (ClientNoMembre == null)
                        throw new LoadResources.LException("Le client {0} n'a pas été trouvé", Client);

                    // Contrôle du nofamillemagasin associé au client avec les containtes du jeton
                    MetierClient cli = MetierClient.LoadFromClient(ctx, (long)ClientNoMembre, null);

                    if (cfg.NoMagasinsClients != null && cfg.NoMagasinsClients.Count > 0 && !cfg.NoMagasinsClients.Contains(cli.GetFamilleClientNoMagasin()))
                        throw new HttpErrorException(HttpStatusCode.Forbidden, $"Le client n'est associé à aucun magasin autorisé", true);

                    bon.SetBonNoMembre(ClientNoMembre);
                }
                //si une reference est appeleé
                if (RefExt != null && RefExt.Trim() != "")
                {
                    foreach (var test in ObtenirBonsDeLaTransaction(ctx, cfg.Prefix + "-" + RefExt))
                    {
                        if (test.GetBonMontant() == Montant && test.GetBonNoMembre() == ClientNoMembre)
                        {
                            throw new LoadResources.LException("un bon similaire dans une transaction au même id a été trouvé");
                        }
                    }
                    bon.SetBonTransacGUID(cfg.Prefix + "-" + RefExt);
                }
                if (ctx.UserParams.LocalComportement.MonnaieDefaut == null || ctx.UserParams.LocalComportement.MonnaieDefaut == "")
                {
                    throw new Exception("aucune monnaie par défaut n'a été définie");
                }
                bon.SetBonDateEmis(ctx, DateTime.Now);
                bon.SetBonLibelle(this.Libelle);
                bon.SetBonTypeBon(ctx, Type);
                bon.SetBonNoMonnaies(Convert.ToInt64(ctx.UserParams.LocalComportement.MonnaieDefaut));
                if (Montant != null)
                    bon.SetBonMontant(Montant.Value);
                if (Pourcentage != null)
                {
                    bon.SetBonPourcentage(Pourcentage.Value);

                    if (PlusCher != null)
                        bon.SetBonPlusCher(PlusCher.Value);
                        
                }
                bon.SetBonDateValidite(DateValidite);
                if (Seuil != null)
                    bon.SetSeuil(Seuil.Value);
                bon.Sauvegarde(ctx);
                return bon;
            }
        }
        /// <summary>
        /// Read model for the WebConnect API; the join also reaches the client's family and store
        /// so that results can be limited by store.
        /// </summary>
        public class WebConnectBonClient : IAutoSql
        {
            [NonSerialized][AutoSqlAttribute(@"{bon}.no_membre")] public long? NoMembre;

            [AutoSqlAttribute(@"Client")] public torbeZo.MetierClient.WebConnectClientMinimal Client;
            /// <summary>
            /// Unlike the Freepry version, the SQL adds the "-" itself, so the macro holds only the
            /// prefix: "abc-R42" under prefix "abc" reads as "R42".
            /// </summary>
            [AutoSqlAttribute(@"(CASE WHEN (SUBSTRING({bon}.transac_guid, 1, LENGTH('@@prefixKey' || '-')) = '@@prefixKey' || '-') THEN SUBSTRING({bon}.transac_guid, LENGTH('@@prefixKey' || '-') + 1) ELSE '' END)", "Votre référence de bon")] public string RefExt;
            [AutoSqlAttribute(@"TRIM({bon}.libelle)", "Libellé du bon")] public string Libelle;
            [AutoSqlAttribute(@"TRIM({code}.code)", "Code barres identifiant le bon", PK = true)] public string Code;
            [AutoSqlAttribute(@"{bon}.type_bon", "Type de bon")] public TType_Bon Type;
            [AutoSqlAttribute(@"{bon}.montant", "Valeur du bon si le bon est un bon de type montant (pourcentage est nul)")] public decimal? Montant;
            [AutoSqlAttribute(@"{bon}.pourcentage", "Pourcentage de remise accordée par le bon si le bon est de type pourcentage (montant est nul).")] public decimal? Pourcentage;
            [AutoSqlAttribute(@"{bon}.date_emis", "Date d'émission du bon")] public DateTime DateEmission;
            [AutoSqlAttribute(@"{bon}.date_validite", "Date de validité sur les bons qui ont une durée de vie")] public DateTime? DateValidite;
            [AutoSqlAttribute(@"({bon}.n_retour > 0 AND ({bon}.reservation IS NULL OR {bon}.reservation = 0))", "Indique vrai lorsque le bon a déjà été utilisé")] public bool AEteUtilise;
            [AutoSqlAttribute(@"({bon}.quarantaine = 0 AND ({bon}.date_validite IS NULL OR {bon}.date_validite >= CURRENT_DATE) AND {bon}.date_emis <= NOW() AND {bon}.n_retour = 0 AND ({bon}.reservation IS NULL OR {bon}.reservation = 0))", "Indique vrai lorsque le bon peut-être utilisé (date d'émission passée, date de validité non dépassée, bon non utilisé ni marqué comme supprimé)")] public bool EstValide;
            [AutoSqlAttribute(@"({bon}.quarantaine <> 0)", "Vrai quand le bon est marqué pour suppression et devrait être supprimé dans les bases des tiers")] public bool Quarantaine;
            [AutoSqlAttribute(@"{bon}.t_lastmodif", "Date de dernière modification du bon")] public DateTime DerniereModification;
            [AutoSqlAttribute(@"COALESCE({bon}.exterieur, false)", "Le bon a t'il été créer par API")] public bool Exterieur;
            [AutoSqlAttribute(@"COALESCE({bon}.pluscher, false)", "Le pourcentage est sur l'article le plus cher")] public bool PlusCher;
            [AutoSqlAttribute(@"COALESCE({bon}.seuil, 0)", "Seuil d'activation")] public decimal Seuil;
            
            /// <summary>
            /// Looks up one voucher by code without the validity filter and returns null when none
            /// is found.
            /// </summary>
            public static WebConnectBonClient Load(ContexteMetier ctx, RepCommon.WebConnectConfig cfg, string codeBon)
            {
                foreach (var bon in Load(ctx, cfg, codeBon: codeBon, seulementLesValides: false, exclureLesQuarantaines: true, pager: new PagerConfig() { TI =  false, Nb = 1}).Items)
                {
                    return bon;
                }
                return null;
            }
					/// <summary>
					/// Looks up one voucher by number; only the number is filtered, so quarantined,
					/// expired or used vouchers are returned too.
					/// </summary>
					public static WebConnectBonClient Load(ContexteMetier ctx, RepCommon.WebConnectConfig cfg, Int64 NoBon)
					{
						foreach (WebConnectBonClient record in Load(ctx,cfg,NoBon,new PagerConfig(){TI=false,Nb = 1} ).Items)
						{
							return record;
						}
						return null;
					}
					
					/// <summary>
					/// Filter on no_bon only; the joins match the public loader so the same field
					/// expressions work.
					/// </summary>
					private static PagedResult<WebConnectBonClient> Load(ContexteMetier ctx, RepCommon.WebConnectConfig cfg, Int64 NoBon ,PagerConfig pager =null)
					{			
						var filtre = new List<string>();
						filtre.Add($"b.no_bon = {NoBon}");
							
						var query = new AutoSqlQuery<WebConnectBonClient>(
							from: @"bon b 
				LEFT JOIN code c ON (c.no_code = b.no_code) 
				LEFT JOIN membre m ON (m.no_membre = b.no_membre) "                + 
				@" LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) " +
				@"LEFT JOIN magasin AS mag ON (mag.no_magasin = f.no_magasin) ",				
							where: String.Join(" AND ", filtre));
						
						query.SetCustomMacro("prefixKey", (cfg.Prefix != null) ? API.FormatString.SqlEscape(cfg.Prefix) : "");

						return WebServiceCore.SQL.PagedQuery<WebConnectBonClient>.Run(ctx, query, pager);				
					}
					
            /// <summary>
            /// Same filters as the Freepry loader, with no bit-4 flag condition.
            /// </summary>
            public static PagedResult<WebConnectBonClient> Load(ContexteMetier ctx, RepCommon.WebConnectConfig cfg, IEnumerable<long> noClients = null, string codeBon = null, DateTime? derniereDateModif = null, bool seulementLesValides = true, bool exclureLesQuarantaines = true, PagerConfig pager = null, TType_Bon? typeBon = null)
            {
                var filtre = new List<string>();
                filtre.Add($"b.quarantaine = { (int)TypeQuarantaine.Aucune_quarantaine }");
                if (seulementLesValides)
                {
                    filtre.Add($"@@EstValide = true");
                }
                if (exclureLesQuarantaines)
                {
                    filtre.Add($"@@Quarantaine = false");
                }
                if (codeBon != null)
                {
                    filtre.Add($"@@Code = '{API.FormatString.SqlEscape(codeBon)}'");
                }
                if (noClients != null && noClients.Count() > 0)
                {
                    filtre.Add($"@@NoMembre IN ({String.Join(", ", noClients)})");
                    // The allowed-store restriction is only added when client numbers are given; a
                    // search by code alone is not limited by store.
                    if(cfg.NoMagasinsClients != null && cfg.NoMagasinsClients.Count > 0)
                        filtre.Add($"f.no_magasin IN ({String.Join(", ", cfg.NoMagasinsClients)})");
                }
                if (derniereDateModif != null)
                    filtre.Add($"@@DerniereModification >= '{derniereDateModif.Value.ToString("u")}'");

                if (typeBon != null)
                    filtre.Add($"@@Type = '{(int)(typeBon.Value)}'");

                var query = new AutoSqlQuery<WebConnectBonClient>(
                    from: @"bon b 
                LEFT JOIN code c ON (c.no_code = b.no_code) 
                LEFT JOIN membre m ON (m.no_membre = b.no_membre) " +
                    @" LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) " +
                    @"LEFT JOIN magasin AS mag ON (mag.no_magasin = f.no_magasin) ",
                    where: String.Join(" AND ", filtre));

                query.SetCustomMacro("prefixKey", (cfg.Prefix != null) ? API.FormatString.SqlEscape(cfg.Prefix) : "");

                return WebServiceCore.SQL.PagedQuery<WebConnectBonClient>.Run(ctx, query, pager);
            }
        }
        #endregion
        /// <summary>
        /// Table definition for "bon". Its construction handler adds the barcode child table,
        /// forces n_retour to read-write and calls SetLecture with 0 for n_retour and quarantaine
        /// and false for exterieur.
        /// </summary>
        class Ref_Bon : TRefTable
        {
            public Ref_Bon(String alias,RepCommon.TypeRW TypeRW = RepCommon.TypeRW.W)
                : base("bon", alias)
            {
                this.TypeRW = TypeRW;

                EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    // Adds the child table that GetBonCode and SetBonCode reach through the alias
                    // "bcode".
                    new TClassTable(e.Parent, new Ref_Code());
                    e.Parent.Comportement.Force(RepCommon.TypeRW.RW, "n_retour");
                    e.Parent.SetLecture("n_retour", 0);
                    
                    e.Parent.SetLecture("quarantaine", 0);
                    e.Parent.SetLecture("exterieur", false);
                };
            }
        }

        /// <summary>
        /// Table definition for "code" under the alias "bcode".
        /// </summary>
        class Ref_Code : TRefTable
        {
            
            public Ref_Code()
                : base("code", "bcode")
            {
                EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    // Registers an automatic barcode built from the given pattern and the two code
                    // types, and tags the row with the CodeBonClient type.
                    e.Parent.AddAutoCalcul(new AutoCodeBarres("28<id>______<key>", TTypeDeCode.CodeBonClient, TTypeDeCode.CodeBonsVente));
                    e.Parent["type"] = (int)TTypeDeCode.CodeBonClient;
                };
                
             }
        }


        /// <summary>
        /// One TVA line of an avoir: the rate as a fraction, the TVA amount taken out of the TTC
        /// amount, and the TVA code used as the key in addTVA.
        /// </summary>
        public class infoTVA : SerializableJSON<infoTVA>
        {
            public decimal TauxTVA { get; set; }
            public decimal MontantTVA { get; set; }
            public int CodeTva { get; set; }
        }
		
	}
	
}
