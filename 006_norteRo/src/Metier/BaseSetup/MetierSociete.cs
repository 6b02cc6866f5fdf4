/*
 * Manages one company record: typed getters and normalising setters over a single TClassTable row,
 * checks that the legal identifiers are present and well formed, logs changes when the row is
 * saved, and checks an intra-EU VAT number. NewClass creates the Societe table wrapper and stores
 * it in _Societe, which every accessor then reads or writes. LoadFromSocietes builds an instance
 * and loads it with a where clause on no_societe. On save, Societe.ConstructionWrite adds a
 * revision instruction when tracked fields change, and the handler set in the constructor writes
 * NF525 audit entries and raises EvLogChangementOrdre for cheque payee changes. Verification first
 * checks the format against a static per-country pattern table, then queries a remote service.
 */
using LoadResources;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using RepMetier.MsgLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using TemplateObjet.API;

namespace norteRo.Metier.BaseSetup
{
    public class MetierSociete : CMetier
    {
        # region Constructeur

        /// <summary>
        /// Raised only from the handler set in the constructor, and only when an existing company's
        /// ordrecheque changed; subscribers get the args with UMsgLogOrdre already built and may
        /// change it before InsertLog runs.
        /// </summary>
        public event EventHandler<EventArgsLogChangementOrdre> EvLogChangementOrdre;// evenement d'ajout de log supplémentaire si changement d'ordre sur la société 
        /// <summary>
        /// Assigned only in NewClass; every getter, setter and the save handler dereference it, so
        /// they throw NullReferenceException if the base class has not yet called NewClass.
        /// </summary>
        TClassTable _Societe;
        #region Ref_Societe

        /// <summary>
        /// Table reference for the societe table; its only addition is forcing the quarantaine
        /// column to read-write while the reference is being built.
        /// </summary>
        class Ref_Societe : TRefTable
        {
            public Ref_Societe() : base("societe")
            {
                this.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    e.Parent.Comportement.Force(TypeRW.ReadWrite, "quarantaine");
                };
            }
        }

        #endregion

        public MetierSociete()
        {
            this.TransactionClient = true;
            this.RepPriorities = Constantes.RepPriorities.Lire;

            // Attached to EvApresSauvegardeAvantCommit; the checks below compare current values
            // with GetOldValue, so they see both the saved value and the one it replaced.
            this.EvApresSauvegardeAvantCommit += delegate (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                // A newly created company is skipped, so there is no previous payee to report;
                // only an update that touched ordrecheque goes on.
                if (!_Societe.IsCreation &&
                    _Societe.IsGetModificationChamp("ordrecheque")
                )
                { // si on a le paramétrage
                    // With no subscriber, no UMsgLogOrdre is built and no payee change log is
                    // inserted.
                    if (this.EvLogChangementOrdre != null)
                    {
                        // The args constructor takes No_Societe before OldOrdre, unlike
                        // UMsgLogOrdre, so the next line reads the values by field name. The
                        // string casts accept null but throw for a non-string value;
                        // Convert.ToString turns a null no_societe into "".
                        var newArg = new EventArgsLogChangementOrdre(e.ContexteMetier, (string)_Societe["ordrecheque"], Convert.ToString(_Societe["no_societe"]), (string)_Societe.GetOldValue("ordrecheque"), (string)_Societe["nom"]);
                        newArg.UMsgLogOrdre = new UMsgLogOrdre(Logs, newArg.NewOrdre, newArg.OldOrdre, newArg.RaisonSociale, newArg.No_Societe);
                        EvLogChangementOrdre(this, newArg); // on appelle le log pour le changement de l'ordre des chèques
                        // InsertLog runs after the subscribers return, so whatever they set on
                        // newArg.UMsgLogOrdre is what gets written.
                        newArg.UMsgLogOrdre.InsertLog();
                    }
                }
                if (_Societe.GetIsModifDonnee("date_exercice"))
                {
                    // The date is formatted as yyyyMMdd and followed by the company name.
                    e.ContexteMetier.Logs.NF525.Audit400_ChangementExercice(string.Format("{0:yyyyMMdd} : " + this.GetSocietesNom(), this.GetSocietesDateExercice()));
                    // A date set for the first time has no old value, so it only produces the
                    // exercise change entry above, not a parameter modification entry.
                    if (_Societe.GetOldValue("date_exercice") != null)
                    {
                        e.ContexteMetier.Logs.NF525.Audit270_ModificationParametre("date_exercice", _Societe.GetOldValue("date_exercice")?.ToString(), this.GetSocietesDateExercice().ToString());
                        
                    }
                }
                if (_Societe.GetIsModifDonnee("fact_lib"))
                {
                    // A missing old footer label is logged as "" rather than null.
                    e.ContexteMetier.Logs.NF525.Audit270_ModificationParametre("Libelle de fin de facture : " + this.GetSocietesNom(), _Societe.GetOldValue("fact_lib") != null ? _Societe.GetOldValue("fact_lib")?.ToString() : "", this.GetSocieteLibFacturation());
                }
                if (_Societe.GetIsModifDonnee("siret"))
                {
                    // The message reads "old->new" when a previous SIRET existed, otherwise just
                    // the new value.
                    e.ContexteMetier.Logs.NF525.Audit128_Changementassujett("Changement de SIREN/SIRET : " + this.GetSocietesNom() + " " + (_Societe.GetOldValue("siret")?.ToString() != null ? _Societe.GetOldValue("siret")?.ToString() + "->" + this.GetSocietesSiret() : this.GetSocietesSiret()));
                }
            };
        }



        /// <summary>
        /// Built once when the type is initialised; each key equals the NoPays of its entry, and
        /// Verification looks entries up by the company's no_pays.
        /// </summary>
        private static Dictionary<long, infoControlTva> ControlTva = ListDesControles();
        private static Dictionary<long, infoControlTva> ListDesControles()
        {
            // Every pattern is anchored and case-sensitive, so the whole number must match and a
            // lowercase prefix fails. Some allow separators, e.g. the FR pattern accepts both
            // "FR12123456789" and "FR 12 123 456 789".
            return new Dictionary<long, infoControlTva>
            {
                { 1949696L,  new infoControlTva() { NoPays = 1949696L ,CodePays="FR",  ExpretionRegulier="^FR[ ]{0,1}[0-9A-Z]{2}[ ]{0,1}[0-9]{3}[ ]{0,1}[0-9]{3}[ ]{0,1}[0-9]{3}$" } },
                { 327680L,  new infoControlTva() { NoPays = 327680L , CodePays="BE" ,ExpretionRegulier="^BE[0-9]{4}[.]{0,1}[0-9]{3}[.]{0,1}[0-9]{3}$" } },
                { 81920L,  new infoControlTva() { NoPays = 81920L , CodePays="DE" ,ExpretionRegulier="^DE[0-9]{9}$" } },
                { 2293760L,  new infoControlTva() { NoPays = 2293760L , CodePays="IT" ,ExpretionRegulier="^IT[0-9]{11}$" } },
                { 1064960L,  new infoControlTva() { NoPays = 1064960L , CodePays="ES" ,ExpretionRegulier="^ES[A-Z]{1}[0-9]{7}[A-Z]{1}$" } },
                { 3129344L,  new infoControlTva() { NoPays = 3129344L , CodePays="NL" ,ExpretionRegulier="^NL[0-9]{9}B[0-9]{2}$" } },
                { 2572288L,  new infoControlTva() { NoPays = 2572288L , CodePays="LU" ,ExpretionRegulier="^LU[0-9]{8}$" } },
                { 212992L,  new infoControlTva() { NoPays = 212992L , CodePays="AT" ,ExpretionRegulier="^ATU[0-9]{8}$" } },
                { 3194880L,  new infoControlTva() { NoPays = 3194880L , CodePays="PT" ,ExpretionRegulier="^PT[0-9]{9}$" } },
                { 966656L,  new infoControlTva() { NoPays = 966656L , CodePays="DK" ,ExpretionRegulier="^DK[0-9]{2}[ ]{0,1}[0-9]{2}[ ]{0,1}[0-9]{2}[ ]{0,1}[0-9]{2}$" } },
                { 1933312L,  new infoControlTva() { NoPays = 1933312L , CodePays="FI" ,ExpretionRegulier="^FI[0-9]{8}$" } },
                { 3620864L,  new infoControlTva() { NoPays = 3620864L,CodePays="SE" ,ExpretionRegulier="^SE[0-9]{12}$" } },
                { 2244608L,  new infoControlTva() { NoPays = 2244608L , CodePays="IE" ,ExpretionRegulier="^IE[0-9]{1}[A-Z]{1}[0-9]{5}[A-Z]{1}$" } },
                { 802816L,  new infoControlTva() { NoPays = 802816L , CodePays="CY" ,ExpretionRegulier="^CY[0-9]{8}[A-Z]{1}$" } },
                { 3244032L,  new infoControlTva() { NoPays = 3244032L , CodePays="CZ" ,ExpretionRegulier="^CZ[0-9]{8,10}$" } },
                { 2179072L,  new infoControlTva() { NoPays = 2179072L , CodePays="HU" ,ExpretionRegulier="^HU[0-9]{8}$" } },
                { 3178496L,  new infoControlTva() { NoPays = 3178496L , CodePays="PL" ,ExpretionRegulier="^PL[0-9]{10}$" } },
                { 3538944L,  new infoControlTva() { NoPays = 3538944L,CodePays="SK" ,ExpretionRegulier="^SK[0-9]{10}$" } },
                { 3555328L,  new infoControlTva() { NoPays = 3555328L, CodePays="SI" ,ExpretionRegulier="^SI[0-9]{8}$" } },
                { 3260416L,  new infoControlTva() { NoPays = 3260416L , CodePays="RO" ,ExpretionRegulier="^RO[0-9]{2,10}$" } },
                { 2555904L,  new infoControlTva() { NoPays = 2555904L, CodePays="LT" ,ExpretionRegulier="^LT([0-9]{9}|[0-9]{12})$" } },
                { 2473984L,  new infoControlTva() { NoPays = 2473984L,CodePays="LV" ,ExpretionRegulier="^LV[0-9]{11}$" } },
                { 1081344L,  new infoControlTva() { NoPays = 1081344L ,CodePays="EE" ,ExpretionRegulier="^EE[0-9]{9}$" } },
                { 507904L,  new infoControlTva() { NoPays = 507904L, CodePays="BG" ,ExpretionRegulier="^BG[0-9]{9,10}$" } },
                { 933888L,  new infoControlTva() { NoPays = 933888L, CodePays="HR" ,ExpretionRegulier="^HR[0-9]{11}$" } },
                { 2686976L,  new infoControlTva() { NoPays = 2686976L ,CodePays="MT" ,ExpretionRegulier="^MT[0-9]{8}$" } },
                { 2031616L,  new infoControlTva() { NoPays = 2031616L ,CodePays="EL" ,ExpretionRegulier="^EL[0-9]{9}$" } },
            };
        }
        #endregion

        #region GeterSeters

        /// <summary>
        /// A non-numeric No_Societes leaves noSociete at 0, so the load runs with no_societe = 0.
        /// The clause is built from the parsed long, so it only ever holds a number. The instance
        /// is returned whatever Load finds.
        /// </summary>
        public static MetierSociete LoadFromSocietes(ContexteMetier Contexte, string No_Societes)
        {
            var metierA = new MetierSociete();
            long.TryParse(No_Societes, out var noSociete);
            metierA.Load(Contexte, new ChampWhere("societe", $"societe.no_societe = {noSociete}"));
            return metierA;
        }

        [ErreurAttribut(@"1 : Nom de la société non défini     
                         2 : Pays non défini
                         3 : Le SIREN est obligatoire (000000000)
                         4 : le code NAD/APE est obligatoire (0000L)
                         5 : le code TVA IntraCommunautaire est obligatoire (en fonction du pays), doit exister et être compatible avec le SIREN
                         6 : le code de facturation est obligatoire et doit être unique par société
                         7 : la date de fin d'exercice doit être saisie
                         8 : Forme juridique n'est pas saisie
                         9 : Le capital n'est pas saisie
                         10 : la ville du greffe n'est pas saisie
                         11 : le RCS n'est pas saisie (A - pour les commerçants personnes physiques ou B - pour les sociétés (personnes morales)),
                         12 : Le code RM doit être de chiffre")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // An empty list means the record passes. Codes can repeat: an empty SIRET adds 3
            // twice, once from the null-or-empty check and once from the failed pattern.
            var validation = new List<int>();
            if (this.GetSocietesNom() == "" || this.GetSocietesNom() == null) { validation.Add(1); }
            if (this.GetSocietesNoPays() == 0) { validation.Add(2); }

            // Only the country key that ControlTva pairs with FR gets the identifier, legal form
            // and registry checks; any other country is checked only for codes 1, 2, 6 and 7.
            if (this.NoPays == 1949696L)
            {
                if (this.GetSocietesSiret() == null || this.GetSocietesSiret() == "") { validation.Add(3); }
                // Nine digits, with an optional single space after the third and sixth, e.g. "123
                // 456 789". A 14-digit SIRET fails here and adds code 3.
                if (!Regex.IsMatch(this.GetSocietesSiret() ?? "", "^[0-9]{3}[ ]{0,1}[0-9]{3}[ ]{0,1}[0-9]{3}$")) { validation.Add(3); } //controle du SIREN/SIRET

                if (this.GetSocietesCodeNAF() == null || this.GetSocietesCodeNAF() == "") { validation.Add(4); }
                // Four digits then one letter of either case, e.g. "6201Z" or "6201z".
                if (!Regex.IsMatch(this.GetSocietesCodeNAF() ?? "", "^[0-9]{4}[a-zA-Z]{1}$")) { validation.Add(4); } //controle du code APE/NAF                    

                // Only presence is checked here; the format of the number is checked separately by
                // Verification.
                if (this.GetSocietesCodeTVAIntraCommunautaire() == null || this.GetSocietesCodeTVAIntraCommunautaire() == "") { validation.Add(5); }
                // Adds code 3, not 5: the intra-community VAT number must contain the SIRET/SIREN
                // as read by GetSocietesSiret, spaces ignored on both sides, so a mismatch is reported against
                // the identifier. Example: SIREN "123456789" is accepted inside "FR12123456789".
                if (!(this.GetSocietesCodeTVAIntraCommunautaire() ?? "").Replace(" ", "").Contains((this.GetSocietesSiret() ?? "").Replace(" ", ""))) { validation.Add(3); } // la tva intra même si TVA UE doit contenir le siret de la societé
                if (this.FormeJuridique == null || this.FormeJuridique == "") { validation.Add(8); }
                // Two to eight letters with no spaces or digits. The setter stores lowercase, so
                // "SARL" becomes "sarl" and passes, while "sa rl" adds code 8.
                if (!Regex.IsMatch(this.FormeJuridique ?? "", "^[a-zA-Z]{2,8}$")) { validation.Add(8); }
                // Only presence is required; any text passes.
                if (this.CapitalSocial == null || this.CapitalSocial == "") { validation.Add(9); }
                if (this.VilleDuGreffe == null || this.VilleDuGreffe == "") { validation.Add(10); }
                // Null or empty gives 11. The setter stores lowercase, so ToUpper lets a stored
                // "a" or "b" pass.
                if ((this.RCS ?? "").ToUpper() != "A" && (this.RCS ?? "").ToUpper() != "B") { validation.Add(11); }
                // RM is optional; when given it must be exactly two digits, e.g. "07", otherwise
                // code 12.
                if (this.RM != null && this.RM != "")
                {
                    if (!Regex.IsMatch(this.RM, "^[0-9]{2}$")) { validation.Add(12); }
                }

            }

            // Codes 6 and 7 apply whatever the country.
            if (this.GetSocieteCodeFSoc() == null || this.GetSocieteCodeFSoc() == "") { validation.Add(6); }
            if (!this.GetSocietesDateExercice().HasValue) { validation.Add(7); }
            return validation;
        }

        /// <summary>
        /// Like the other setters in this class, the value must be non-null, since Trim is called
        /// on it; the getter gives null when the column is empty.
        /// </summary>
        public string FormeJuridique
        {
            set { _Societe["formejuridique"] = value.Trim().ToLower(); }
            get { return _Societe["formejuridique"]?.ToString(); }
        }
        public string CapitalSocial
        {
            set { _Societe["capitalsocial"] = value.Trim(); }
            get { return _Societe["capitalsocial"]?.ToString(); }
        }
        public string RCS
        {
            set { _Societe["rcs"] = value.Trim().ToLower(); }
            get { return _Societe["rcs"]?.ToString(); }
        }
        public string VilleDuGreffe
        {
            set { _Societe["villedugreffe"] = value.Trim().ToLower(); }
            get { return _Societe["villedugreffe"]?.ToString(); }
        }
        public string RM
        {
            set { _Societe["rm"] = value.Trim().ToLower(); }
            get { return _Societe["rm"]?.ToString(); }
        }

        /// <summary>
        /// Unboxing cast: a null column or a value that is not a boxed long throws.
        /// </summary>
        public long GetSocietesNoRevEntiter()
        {
            return (long)_Societe["no_rev_entite"];
        }

        public string GetSocietesNom()
        {
            return _Societe["nom"] as string;
        }
        public string GetSocietesAdresse1()
        {
            return _Societe["adresse1"] as string;
        }

        public string GetSocietesAdresse2()
        {
            return _Societe["adresse2"] as string;
        }

        public string GetSocietesAdresse3()
        {
            return _Societe["adresse3"] as string;
        }

        public string GetSocietesCodePostal()
        {
            return _Societe["code_postal"] as string;
        }

        public string GetSocietesVille()
        {
            return _Societe["ville"] as string;
        }

        /// <summary>
        /// A country not set reads as 0.
        /// </summary>
        public long GetSocietesNoPays()
        {
            // Lets ListCheckData treat a missing country as 0 and report code 2.
            return NoPays ?? 0;
        }
        public long? NoPays
        {
            // as long? gives null both for an empty column and for a value boxed as another type,
            // such as int.
            get { return _Societe["no_pays"] as long?; }
        }
        public string GetSocietesTel1()
        {
            return _Societe["tel1"] as string;
        }

        public string GetSocietesFax()
        {
            return _Societe["fax"] as string;
        }

        public DateTime? GetSocietesDateExercice()
        {
            return _Societe["date_exercice"] as DateTime?;
        }

        /// <summary>
        /// Donne le code RCS à mettre sur les documents
        /// </summary>
        public string CodeRCS
        {
            // Setters store the city and RCS in lowercase, so they appear lowercase here; null
            // parts become empty strings and leave double spaces between the words.
            get { return "RCS " + VilleDuGreffe + " " + RCS + " " + GetSocietesSiret(); }
        }

        public string GetSocietesMail1()
        {
            return _Societe["mail1"] as string;
        }

        public string GetSocietesWeb1()
        {
            return _Societe["web1"] as string;
        }

        public string GetSocietesSiret()
        {
            // Trimmed on read as well as on write, so the SIREN pattern and the Contains check in
            // ListCheckData see no outer spaces.
            return (_Societe["siret"] as string)?.Trim();
        }

        public string GetSocietesOrdreCheque()
        {
            return _Societe["ordrecheque"] as string;
        }

        public string GetSocietesCodeNAF()
        {
            return _Societe["code_naf"] as string;
        }

        public string GetSocietesCodeTVAIntraCommunautaire()
        {
            return _Societe["tva_intra"] as string;
        }

        /// <summary>
        /// An empty column reads as 0, matching SetSocietesNoSequencePhoto, which stores 0 as null.
        /// </summary>
        public long GetSocietesNoSequencePhoto()
        {
            var valeur = _Societe["no_sequencephoto"];
            if (valeur == null)
                return 0L;
            else
                return (long)valeur;
        }
        public string GetSocieteLibFacturation()
        {
            return _Societe["fact_lib"] as string;
        }
        public string GetSocieteCodeFSoc()
        {
            // Read as uppercase with '#' turned into '_', e.g. stored "ab#1" reads "AB_1". A null
            // column reads as null, so ListCheckData reports code 6.
            return _Societe["codefsoc"] != null ? ((string)_Societe["codefsoc"]).ToUpper().Replace('#', '_') : _Societe["codefsoc"] as string;
        }

        public void SetSocieteCodeFSoc(string codefsoc)
        {
            // Stored uppercase but with '#' kept; the replacement only happens in the getter.
            _Societe["codefsoc"] = codefsoc.ToUpper().Trim();
        }

        public void SetSocietesNom(string Nom)
        {
            _Societe["nom"] = Nom.Trim().ToLower();
        }

        public void SetSocietesAdresse1(string Adresse1)
        {
            _Societe["adresse1"] = Adresse1.Trim();
        }

        public void SetSocietesAdresse2(string Adresse2)
        {
            _Societe["adresse2"] = Adresse2.Trim();
        }

        public void SetSocietesAdresse3(string Adresse3)
        {
            _Societe["adresse3"] = Adresse3.Trim();
        }

        public void SetSocietesCodePostal(string Code_Postal)
        {
            _Societe["code_postal"] = Code_Postal.Trim().ToLower();
        }

        public void SetSocietesVille(string Ville)
        {
            _Societe["ville"] = Ville.Trim().ToLower();
        }

        /// <summary>
        /// Called without an argument, it stores the key that ControlTva pairs with FR.
        /// </summary>
        public void SetSocietesNoPays(long No_Pays = 1949696)
        {
            _Societe["no_pays"] = No_Pays;
        }

        public void SetSocietesTel1(string Tel1)
        {
            _Societe["tel1"] = StringSQL.PhoneNumberToSQL(Tel1.Trim());
        }

        public void SetSocietesFax(string Fax)
        {
            _Societe["fax"] = StringSQL.PhoneNumberToSQL(Fax.Trim());
        }

        public void SetSocietesDateExercice(DateTime Date_Exercice)
        {
            // Year 1 (the default DateTime) clears the column, so ListCheckData then reports code
            // 7.
            if (Date_Exercice.Date.Year < 2)
                _Societe["date_exercice"] = null;
            else
                if (Date_Exercice.Date.Year < 2000)
            {
                // A year before 2000 is moved to the current year, keeping month and day: a value
                // in 1999 gets AddYears(currentYear - 1999). A 29 February lands on the 28th when
                // the target year is not a leap year.
                Date_Exercice = Date_Exercice.AddYears(-Date_Exercice.Date.Year + DateTime.Now.Year);
                _Societe["date_exercice"] = Date_Exercice.Date;
            }
            else
                _Societe["date_exercice"] = Date_Exercice.Date;
        }

        public void SetSocietesWeb1(string Web1)
        {
            _Societe["web1"] = Web1.Trim().ToLower();
        }

        public void SetSocietesMail1(string Mail1)
        {
            _Societe["mail1"] = Mail1.Trim().ToLower();
        }

        public void SetSocietesSiret(string Siret)
        {
            _Societe["siret"] = Siret.Trim();
        }

        public void SetSocietesOrdreCheque(string OrdreCheque)
        {
            _Societe["ordrecheque"] = OrdreCheque.Trim();
        }

        public void SetSocietesCodeNAF(string value)
        {
            _Societe["code_naf"] = value.Trim();
        }

        public void SetSocietesCodeTVAIntraCommunautaire(string value)
        {
            _Societe["tva_intra"] = value.Trim();
        }


        /// <summary>
        /// Both null and 0 clear the column; the getter maps it back to 0.
        /// </summary>
        public void SetSocietesNoSequencePhoto(long? No_SequencePhoto)
        {
            if (No_SequencePhoto == null)
                _Societe["no_sequencephoto"] = null;
            else
            if (No_SequencePhoto == 0L)
                _Societe["no_sequencephoto"] = null;
            else
                _Societe["no_sequencephoto"] = No_SequencePhoto;
        }

        public void SetSocieteLibFacturation(string FactLib)
        {
            _Societe["fact_lib"] = FactLib.Trim();
        }
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            // The only place _Societe is set; the returned array holds this single table.
            _Societe = new Societe(Parent, ContexteCMetier);
            return new TClassTable[] { _Societe };
        }
        protected override string Journal { get { return "OrdreCh"; } }
        #endregion

        #region TClassTable de Societe
        class Societe : RepMetier.TClassTable
        {
            public Societe(RepMetier.TClassTable Parent, RepMetier.CMetier.ContexteCMetier ContexteCMetier) : base(Parent, new Ref_Societe(), ContexteCMetier)
            {
            }

            /// <summary>
            /// The base instructions come first; a revision instruction for this no_societe is then
            /// added when any listed field changed. Fields not listed, such as ordrecheque,
            /// fact_lib, web1 or no_sequencephoto, do not add one.
            /// </summary>
            protected override List<Instruction> ConstructionWrite(Fields Fields, ref int Pos, bool ErreurStop)
            {
                var Result = new List<Instruction>();
                Result.AddRange(base.ConstructionWrite(Fields, ref Pos, ErreurStop));

                if (GetIsModifDonnee("no_pays", "adresse1", "adresse2", "adresse3", "code_postal", "ville", "tel1", "fax", "mail1", "nom",
                                        "siret", "tva_intra", "code_naf", "nom", "codefsoc", "date_exercice",
                                        "formejuridique", "capitalsocial", "rcs", "villedugreffe", "rm"))
                    Result.Add(new InsRevEntite(Fields.ReturnObject("no_societe")));

                return Result;
            }
        }
        #endregion

        #region Classe UMsgLogOrdre
        /// <summary>
        /// Log message for a change of the cheque payee, built by the save handler from the old and
        /// new ordrecheque, the company name and its number.
        /// </summary>
        public class UMsgLogOrdre : UMsgLogCSTRights // ce sont les droits dans User log
        {
            public UMsgLogOrdre(ULog Ulog) : base(Ulog) { }
            public UMsgLogOrdre(ULog Ulog, string NewOrdre, string OldOrdre, string RaisonSociale, string No_Societe) : base(Ulog)
            {
                this.NewOrdre = NewOrdre;
                this.OldOrdre = OldOrdre;
                this.RaisonSociale = RaisonSociale;
                this.No_Societe = No_Societe;
            }
            public string NewOrdre;
            public string OldOrdre;
            public string RaisonSociale;
            public string No_Societe;
            protected override void GenerationString()
            {
                // Base text is generated first, then the sentence giving the old payee, the new
                // payee and the company name, each passed through FormatString.Style.
                base.GenerationString();
                _Log.Append(LoadResources.LoadPack.StringFormat("Ancien ordre des chèques : \"{0}\", nouvel ordre des chèques \"{1}\" de la société {2}", FormatString.Style(this.OldOrdre), FormatString.Style(this.NewOrdre), FormatString.Style(this.RaisonSociale)));
            }
        }
        #endregion

        #region EventArgsLogChangementOrdre
        /// <summary>
        /// Carries the context and the cheque payee change to EvLogChangementOrdre subscribers.
        /// </summary>
        public class EventArgsLogChangementOrdre : EventArgs
        {
            public readonly ContexteMetier ContexteMetier;
            /// <summary>
            /// The "" defaults are always overwritten by the constructor, which can pass null when
            /// a column is empty.
            /// </summary>
            public readonly string NewOrdre = "";
            public readonly string No_Societe = "";
            public readonly string OldOrdre = "";
            public readonly string RaisonSociale = "";

            /// <summary>
            /// Mutable and set by the raiser before the event fires, so subscribers can use or
            /// replace it.
            /// </summary>
            public UMsgLogOrdre UMsgLogOrdre;
            public EventArgsLogChangementOrdre(ContexteMetier ContexteMetier, string NewOrdre, string No_Societe, string OldOrdre, string RaisonSociale)
            {
                this.NewOrdre = NewOrdre;
                this.No_Societe = No_Societe;
                this.OldOrdre = OldOrdre;
                this.RaisonSociale = RaisonSociale;
                this.ContexteMetier = ContexteMetier;
            }
        }
        #endregion

        #region Controle Europeen de n° TVA

        public VatValidationResponse Verification(string codeTVA)
        {
            // A company with no country passes 0, which returns the local "0" result without any
            // remote call.
            return Verification(codeTVA, this.NoPays.GetValueOrDefault());
        }

        public static VatValidationResponse Verification(string codeTVA, long NoPays)
        {
            // No country gives isValid false by default and vatNumber "0", without any lookup.
            if (NoPays == 0L || NoPays.Equals(null))
            {
                return new VatValidationResponse() { vatNumber = "0" };
            }

            // A country without an entry in ControlTva counts as valid, and nothing is sent.
            if (!ControlTva.ContainsKey(NoPays))
                return new VatValidationResponse() { isValid = true, vatNumber = "0" };

            var CodePays = ControlTva[NoPays].CodePays.ToUpper();
            // The number must include its country prefix to match, e.g. "DE123456789". An empty
            // value or a pattern mismatch returns isValid false, with vatNumber left at "0".
            if (string.IsNullOrEmpty(codeTVA) || !Regex.IsMatch(codeTVA, ControlTva[NoPays].ExpretionRegulier))
                return new VatValidationResponse() { isValid = false };



            // The full number, prefix included, is URL-encoded and sent after the country code
            // taken from the table.
            var url = $"{ServicesExterieurs.ViesURL}/ms/{ CodePays}/vat/{WebUtility.UrlEncode(codeTVA)}";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/json; charset=utf-8";


            try
            {
                // An HTTP error status makes GetResponse throw WebException, which reaches the
                // caller. The JSON body is mapped onto VatValidationResponse by matching property
                // names.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    var serializer = new DataContractJsonSerializer(typeof(MetierSociete.VatValidationResponse));
                    var data = serializer.ReadObject(response.GetResponseStream()) as VatValidationResponse;
                    if (data != null)
                    {
                        return data;
                    }
                    else
                    {
                        // A body that does not deserialise to the expected type throws instead of
                        // returning null.
                        throw new Exception("La réponse n'est pas du type attendu.");
                    }
                }
            }
            catch (WebException ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Deserialised from the remote JSON and also built locally for the early returns; there
        /// vatNumber keeps its "0" default and isValid its false default, except for the
        /// unknown-country case.
        /// </summary>
        public class VatValidationResponse
        {
            public bool isValid { get; set; }

            public string requestDate { get; set; }
            public string userError { get; set; }
            public string name { get; set; }
            public string address { get; set; }
            public string requestIdentifier { get; set; }
            public string originalVatNumber { get; set; }
            public string vatNumber { get; set; } = "0";
            public ViesApproximate viesApproximate { get; set; }

            public List<string> rulesApplied { get; set; }
        }

        /// <summary>
        /// The match fields are nullable, so they stay null when the response leaves them out.
        /// </summary>
        public class ViesApproximate
        {
            public string name { get; set; }
            public string street { get; set; }
            public string postalCode { get; set; }
            public string city { get; set; }
            public string companyType { get; set; }

            public int? matchName { get; set; }
            public int? matchStreet { get; set; }
            public int? matchPostalCode { get; set; }
            public int? matchCity { get; set; }
            public int? matchCompanyType { get; set; }
        }

        /// <summary>
        /// One entry of the ControlTva table: country key, its prefix used in the URL, and the
        /// pattern the number must match.
        /// </summary>
        private class infoControlTva
        {
            public long NoPays { get; set; }
            public string CodePays { get; set; }
            public string ExpretionRegulier { get; set; }
        }

        #endregion
    }
}
