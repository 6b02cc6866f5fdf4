/*
 * Loads, edits, validates and saves one brand ("marque") record with its contacts and its links to
 * suppliers ("fournisseur"), and exposes read-only SQL projections of brands for the RFID and Web
 * Connect feeds. Every accessor, mutator and adder works through the single _Marque row tree,
 * which NewClass builds; the Ref_* classes decide which child table sets that tree carries.
 * ListCheckData collects numeric error codes, including those of each contact through
 * MetierContactMarque. Sauvegarde can first create a supplier from the brand's own fields when
 * ForceFournisseur is set on a new brand. The nested IAutoSql classes load paged results
 * independently of any instance.
 */
using logger;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL.AutoSql;
using RepMetier;
using System;
using System.Collections.Generic;
using static norteRo.Metier.BaseSetup.MetierMarque;
using System.Threading.Tasks;
using WebServiceCore.SQL;
using PagedResult_WebConnect = WebServiceCore.SQL.PagedResult<norteRo.Metier.BaseSetup.MetierMarque.WebConnectMarque>;
using PagedResult_WebConnectComplete = WebServiceCore.SQL.PagedResult<norteRo.Metier.BaseSetup.MetierMarque.WebConnectMarqueComplete>;
using System.ComponentModel;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Business object for one brand row; TransactionClient and RepPriorities are set once in the
    /// constructor, and the row layout comes from Ref_Marque.
    /// </summary>
    public class MetierMarque : CMetier
    {
        /// <summary>
        /// Root row of the brand; assigned by NewClass and read by every accessor, mutator, adder
        /// and delete below.
        /// </summary>
        TClassTable _Marque;
        bool _ForceFournisseur = false; // Si on n'a pas de fournisseur, on force : le nom de la marque sera utilisé pour créer le compte
        public bool ForceFournisseur { get => _ForceFournisseur; set => _ForceFournisseur = value; }
        /// <summary>
        /// Supplier row created by AddFournisseur during a save; stays null until then, so only an
        /// instance that created the supplier itself can later refresh it.
        /// </summary>
        TClassTable _FournisseurAuto = null;
        /// <summary>
        /// When true, ListCheckData skips the supplier requirement (code 3) and the protected check
        /// (code 4).
        /// </summary>
        protected internal bool _Importation = false;

        public MetierMarque(List<PluginMetier> PluginMetiers = null) : base(PluginMetiers)
        {
            TransactionClient = false;
            RepPriorities = Constantes.RepPriorities.Default;
        }

        /// <summary>
        /// Registers the brand row as the only root table; the child sets contactmarque,
        /// lienfourmarque and lien come from Ref_Marque's construction handler.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Marque = new TClassTable(Parent, new Ref_Marque(), ContexteCMetier);
            return new TClassTable[] { _Marque };
        }

        #region Accesseurs
        public string GetMarqueNom() => (string)_Marque["nom"];
        public string GetMarqueAdresse1() => (string)_Marque["adresse1"];
        public string GetMarqueAdresse2() => (string)_Marque["adresse2"];
        public string GetMarqueAdresse3() => (string)_Marque["adresse3"];
        public string GetMarqueCodePostal() => (string)_Marque["code_postal"];
        public string GetMarqueVille() => (string)_Marque["ville"];
        public string GetMarqueTel1() => (string)_Marque["tel1"];
        public string GetMarqueTel2() => (string)_Marque["tel2"];
        public string GetMarqueFax() => (string)_Marque["fax"];
        public string GetMarqueMailSC() => (string)_Marque["mail_sc"];
        public string GetMarqueMailSL() => (string)_Marque["mail_sl"];
        public string GetMarqueMailSU() => (string)_Marque["mail_su"];
        /// <summary>
        /// A null country is read as 0, which ListCheckData reports as error 2.
        /// </summary>
        public long GetMarqueNoPays() => _Marque["no_pays"] != null ? (long)_Marque["no_pays"] : 0;
        public long GetMarqueNoMarque() => _Marque["no_marque"] != null ? (long)_Marque["no_marque"] : 0;
        /// <summary>
        /// Returned as object because the column may hold null; SetMarqueNoFournisseur accepts only
        /// null or a long.
        /// </summary>
        public object GetMarqueNoFournisseur() => _Marque["no_fournisseur"];
        /// <summary>
        /// A null flag counts as not protected.
        /// </summary>
        public bool GetMarqueProtected() => _Marque["protected"] != null ? (bool)_Marque["protected"] : false;
        public string GetMarqueTag() => (string)_Marque["tag"];
        public string GetMarqueTagMeta() => (string)_Marque["tagmeta"];


        /// <summary>
        /// Contact getters look the contact up by its MagicNumber in the contactmarque set on every
        /// call; they read the row whether or not it is in quarantine.
        /// </summary>
        public string GetContactMarqueNom(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["nom"];
        public string GetContactMarquePrenom(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["prenom"];
        public string GetContactMarqueAdresse1(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["adresse1"];
        public string GetContactMarqueAdresse2(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["adresse2"];
        public string GetContactMarqueAdresse3(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["adresse3"];
        public string GetContactMarqueCodePostal(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["code_postal"];
        public string GetContactMarqueVille(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["ville"];
        public string GetContactMarqueTel1(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["tel1"];
        public string GetContactMarqueTel2(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["tel2"];
        public string GetContactMarqueTel3(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["tel3"];
        public string GetContactMarqueFax(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["fax"];
        public string GetContactMarqueMail1(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["mail1"];
        public string GetContactMarqueMail2(MagicNumber MagicContactMarque) => (string)_Marque.GetTables("contactmarque")[MagicContactMarque]["mail2"];
        /// <summary>
        /// Unlike GetMarqueNoPays there is no null fallback here, so a contact row with a null
        /// no_pays cannot be unboxed to long.
        /// </summary>
        public long GetContactMarqueNoPays(MagicNumber MagicContactMarque) => (long)_Marque.GetTables("contactmarque")[MagicContactMarque]["no_pays"];
        #endregion

        #region CheckData
        // 1 : Le nom de la marque n'est pas défini
        // 2 : Le pays de la marque n'est pas défini
        [ErreurAttribut("1 : Le nom de la marque n'est pas défini\r\n                         2 : Le pays de la marque n'est pas défini\r\n                         3 : La marque ne contient aucun fournisseur\r\n                         4 : Le fournisseur est protégée\r\n                         101 : Le nom du contacte n'est pas défini\r\n                         102 : Le pays du contacte n'est pas défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Codes gathered in order: 1 and 2 for the brand, 3 for missing suppliers, then each
            // contact's own codes (101, 102 per the attribute), then 4 for protection.
            List<int> ListErreurs = new List<int>();

            // Both empty and null names count as missing.
            if (GetMarqueNom() == "" || GetMarqueNom() == null) ListErreurs.Add(1);
            // Zero means the country was never set; GetMarqueNoPays reads a missing one as 0.
            if (GetMarqueNoPays() == 0) ListErreurs.Add(2);

            // Importation bypasses the supplier requirement entirely.
            if (!_Importation)
            {
                // A new brand with ForceFournisseur is exempt because Sauvegarde will create its
                // supplier. Example: new brand with force on gives !true || !true = false, check
                // skipped; an existing brand with force on gives !false = true, check applied.
                if (!_Marque.IsCreation || !_ForceFournisseur)
                {
                    // Either a writable link (lien) or a read-only link (lienfourmarque) satisfies
                    // the requirement; both empty adds code 3.
                    if (_Marque.GetTables("lien").Count == 0 &&
                    _Marque.GetTables("lienfourmarque").Count == 0) ListErreurs.Add(3);
                }
            }

            // GetContactMarque deletes quarantined contact rows as it lists, so validating also
            // drops those contacts from the brand.
            foreach (var ContactMarque in GetContactMarque())
            {
                var Metier = this.CreateMetierContactMarque(ContactMarque.MagicRef);
                ListErreurs.AddRange(Metier.ListCheckData(ContexteMetier));
            }

            // A protected brand fails validation unless it is being imported.
            if (GetMarqueProtected() && !_Importation) ListErreurs.Add(4);

            return ListErreurs;
        }
        #endregion

        #region Mutateurs
        /// <summary>
        /// Brand text is normalized before storing: name, postcode, town, mails and tags are
        /// trimmed and lower-cased, addresses only trimmed, phone and fax trimmed then passed
        /// through StringSQL.PhoneNumberToSQL.
        /// </summary>
        public void SetMarqueNom(string Nom) => _Marque["nom"] = NotNull(Nom).Trim().ToLower();
        public void SetMarqueAdresse1(string Adresse1) => _Marque["adresse1"] = NotNull(Adresse1).Trim();
        public void SetMarqueAdresse2(string Adresse2) => _Marque["adresse2"] = NotNull(Adresse2).Trim();
        public void SetMarqueAdresse3(string Adresse3) => _Marque["adresse3"] = NotNull(Adresse3).Trim();
        public void SetMarqueCodePostal(string Code_Postal) => _Marque["code_postal"] = NotNull(Code_Postal).Trim().ToLower();
        public void SetMarqueVille(string Ville) => _Marque["ville"] = NotNull(Ville).Trim().ToLower();
        public void SetMarqueTel1(string Tel1) => _Marque["tel1"] = StringSQL.PhoneNumberToSQL(NotNull(Tel1).Trim());
        public void SetMarqueTel2(string Tel2) => _Marque["tel2"] = StringSQL.PhoneNumberToSQL(NotNull(Tel2).Trim());
        public void SetMarqueFax(string Fax) => _Marque["fax"] = StringSQL.PhoneNumberToSQL(NotNull(Fax).Trim());
        public void SetMarqueMailSC(string Mail_SC) => _Marque["mail_sc"] = NotNull(Mail_SC).Trim().ToLower();
        public void SetMarqueMailSL(string Mail_SL) => _Marque["mail_sl"] = NotNull(Mail_SL).Trim().ToLower();
        public void SetMarqueMailSU(string Mail_SU) => _Marque["mail_su"] = NotNull(Mail_SU).Trim().ToLower();
        /// <summary>
        /// Called with no argument, it stores the same fixed default country number as
        /// SetContactMarqueNoPays.
        /// </summary>
        public void SetMarqueNoPays(long No_Pays = 1949696L) => _Marque["no_pays"] = No_Pays;

        public void SetMarqueNoMarque(long No_Marque) => _Marque["no_marque"] = No_Marque;

        /// <summary>
        /// Rejects any boxed type other than long, so passing an int such as 5 throws; pass 5L or
        /// null.
        /// </summary>
        public void SetMarqueNoFournisseur(object No_Fournisseur)
        { // Long possible
            if (No_Fournisseur == null || No_Fournisseur is long)
                _Marque["no_fournisseur"] = No_Fournisseur;
            else
                throw new UEG_Exception(ErreurException.Metier, LoadPack.Translate("La valeur de no_fournisseur ne peut être qu'un long ou null"));
        }

        /// <summary>
        /// Tag and tagmeta are the keys LoadFromTag and LoadFromTagMeta compare against, so they
        /// are stored lower-cased and trimmed.
        /// </summary>
        public void SetMarqueTag(string Tag) => _Marque["tag"] = NotNull(Tag).ToLower().Trim();

        public void SetMarqueTagMeta(string tagmeta) => _Marque["tagmeta"] = NotNull(tagmeta).ToLower().Trim();

        public void SetMarqueProtected(bool proteger) => _Marque["protected"] = proteger;


        /// <summary>
        /// Contact setters call Trim directly on the argument, so callers must pass non-null
        /// strings; the normalization otherwise matches the brand setters.
        /// </summary>
        public void SetContactMarqueNom(MagicNumber MagicContactMarque, string Nom) => _Marque.GetTables("contactmarque")[MagicContactMarque]["nom"] = Nom.Trim().ToLower();
        public void SetContactMarquePrenom(MagicNumber MagicContactMarque, string Prenom) => _Marque.GetTables("contactmarque")[MagicContactMarque]["prenom"] = Prenom.Trim().ToLower();
        public void SetContactMarqueAdresse1(MagicNumber MagicContactMarque, string Adresse1) => _Marque.GetTables("contactmarque")[MagicContactMarque]["adresse1"] = Adresse1.Trim();
        public void SetContactMarqueAdresse2(MagicNumber MagicContactMarque, string Adresse2) => _Marque.GetTables("contactmarque")[MagicContactMarque]["adresse2"] = Adresse2.Trim();
        public void SetContactMarqueAdresse3(MagicNumber MagicContactMarque, string Adresse3) => _Marque.GetTables("contactmarque")[MagicContactMarque]["adresse3"] = Adresse3.Trim();
        public void SetContactMarqueCodePostal(MagicNumber MagicContactMarque, string Code_Postal) => _Marque.GetTables("contactmarque")[MagicContactMarque]["code_postal"] = Code_Postal.Trim().ToLower();
        public void SetContactMarqueVille(MagicNumber MagicContactMarque, string Ville) => _Marque.GetTables("contactmarque")[MagicContactMarque]["ville"] = Ville.Trim().ToLower();
        public void SetContactMarqueTel1(MagicNumber MagicContactMarque, string Tel1) => _Marque.GetTables("contactmarque")[MagicContactMarque]["tel1"] = StringSQL.PhoneNumberToSQL(Tel1.Trim());
        public void SetContactMarqueTel2(MagicNumber MagicContactMarque, string Tel2) => _Marque.GetTables("contactmarque")[MagicContactMarque]["tel2"] = StringSQL.PhoneNumberToSQL(Tel2.Trim());
        public void SetContactMarqueTel3(MagicNumber MagicContactMarque, string Tel3) => _Marque.GetTables("contactmarque")[MagicContactMarque]["tel3"] = StringSQL.PhoneNumberToSQL(Tel3.Trim());
        public void SetContactMarqueFax(MagicNumber MagicContactMarque, string Fax) => _Marque.GetTables("contactmarque")[MagicContactMarque]["fax"] = StringSQL.PhoneNumberToSQL(Fax.Trim());
        public void SetContactMarqueMail1(MagicNumber MagicContactMarque, string Mail1) => _Marque.GetTables("contactmarque")[MagicContactMarque]["mail1"] = Mail1.Trim().ToLower();
        public void SetContactMarqueMail2(MagicNumber MagicContactMarque, string Mail2) => _Marque.GetTables("contactmarque")[MagicContactMarque]["mail2"] = Mail2.Trim().ToLower();
        /// <summary>
        /// Same default country number as SetMarqueNoPays when no argument is given.
        /// </summary>
        public void SetContactMarqueNoPays(MagicNumber MagicContactMarque, long No_Pays = 1949696L) => _Marque.GetTables("contactmarque")[MagicContactMarque]["no_pays"] = No_Pays;
        #endregion

        #region Adders
        /// <summary>
        /// Adds a link row in the read-only lienfourmarque set and returns its MagicNumber, which
        /// DeleteFournisseur(MagicNumber) accepts.
        /// </summary>
        public MagicNumber AddFournisseur(long No_Fournisseur)
        {
            var table = _Marque.GetTables("lienfourmarque").AddNewClassTable();
            table["no_fournisseur"] = No_Fournisseur;
            return table.MagicNumber;
        }

        /// <summary>
        /// Returns the MagicNumber of an empty new contact row; fill it through the
        /// SetContactMarque* methods using that number.
        /// </summary>
        public MagicNumber AddContactMarque()
        {
            return _Marque.GetTables("contactmarque").AddNewClassTable().MagicNumber;
        }

        /// <summary>
        /// Wraps the existing contact row; ListCheckData uses it to run the contact's own checks.
        /// </summary>
        public MetierContactMarque CreateMetierContactMarque(MagicNumber MagicContactMarque)
        {
            return new MetierContactMarque(_Marque.GetTables("contactmarque")[MagicContactMarque], null);
        }
        #endregion

        #region Delete
        public void DeleteContactMarque(MagicNumber MagicContactMarque)
        {
            _Marque.GetTables("contactmarque").Delete(MagicContactMarque);
        }

        /// <summary>
        /// Removes only the first link whose no_fournisseur equals the argument; if none matches,
        /// nothing is deleted.
        /// </summary>
        public void DeleteFournisseur(long No_Fournisseur)
        {
            MagicNumber Magic = null;
            // The matching row is only remembered during the loop and deleted after it, so the set
            // is not changed while it is being enumerated.
            foreach (var table in _Marque.GetTables("lienfourmarque"))
            {
                if ((long)table["no_fournisseur"] == No_Fournisseur)
                {
                    Magic = table.MagicNumber;
                    break;
                }
            }
            if (Magic != null) _Marque.GetTables("lienfourmarque").Delete(Magic);
        }

        public void DeleteFournisseur(MagicNumber MagicFournisseur)
        {
            _Marque.GetTables("lienfourmarque").Delete(MagicFournisseur);
        }
        #endregion

        #region Load
        /// <summary>
        /// Non-numeric input becomes NULL in the filter, e.g. "12a" yields marque.no_marque = NULL,
        /// which matches no row; the instance is returned either way, unlike the tag loaders.
        /// </summary>
        public static MetierMarque LoadFromMarque(ContexteMetier Contexte, string No_Marque, List<PluginMetier> PluginMetiers)
        {
            MetierMarque Marque = new MetierMarque(PluginMetiers);

            string NoMarqueSql = long.TryParse(No_Marque, out long NoMarque) ? NoMarque.ToString() : "NULL";
            Marque.Load(Contexte, new ChampWhere("marque", $"marque.no_marque = {NoMarqueSql}"));

            return Marque;
        }
        /// <summary>
        /// Single quotes in the tag are doubled before embedding, e.g. o'neil becomes 'o''neil'.
        /// Returns null when the load leaves the object in creation state.
        /// </summary>
        public static MetierMarque LoadFromTag(ContexteMetier Contexte, string Tag)
        {
            MetierMarque Marque = new MetierMarque();
            Marque.Load(Contexte, new ChampWhere("marque", $"marque.tag = '{Tag?.Replace("'", "''")}'"));
            if (Marque.IsCreation())
                return null;
            else
                return Marque;
        }
        /// <summary>
        /// Same lookup as LoadFromTag, on the tagmeta column.
        /// </summary>
        public static MetierMarque LoadFromTagMeta(ContexteMetier Contexte, string tagmeta)
        {
            MetierMarque Marque = new MetierMarque();
            Marque.Load(Contexte, new ChampWhere("marque", $"marque.tagmeta = '{tagmeta?.Replace("'", "''")}'"));
            if (Marque.IsCreation())
                return null;
            else
                return Marque;
        }
        #endregion

        /// <summary>
        /// Read-only view of one contact row, returned by GetContactMarque; MagicRef gives back the
        /// row key for the MagicNumber-based methods.
        /// </summary>
        public class ContactMarque : AutoMetierData, IContact
        {
            TClassTable _ContactMarque = null;
            public MagicNumber MagicRef => _ContactMarque.MagicNumber;
            internal ContactMarque(TClassTable ContactMarque) : base(ContactMarque)
            {
                _ContactMarque = ContactMarque;
            }

            #region Accesseurs
            public string Nom => (string)_ContactMarque["nom"];
            public string Prenom => (string)_ContactMarque["prenom"];
            public string Adresse1 => (string)_ContactMarque["adresse1"];
            public string Adresse2 => (string)_ContactMarque["adresse2"];
            public string Adresse3 => (string)_ContactMarque["adresse3"];
            public string Code_Postal => (string)_ContactMarque["code_postal"];
            public string Ville => (string)_ContactMarque["ville"];
            /// <summary>
            /// Country and province come from the child pays table of the contact, not from the
            /// contact row itself.
            /// </summary>
            public string Pays => (string)_ContactMarque.GetTable("pays")["pays"];
            public string Province => (string)_ContactMarque.GetTable("pays")["province"];
            public string Tel1 => (string)_ContactMarque["tel1"];
            public string Tel2 => (string)_ContactMarque["tel2"];
            public string Tel3 => (string)_ContactMarque["tel3"];
            public string Fax => (string)_ContactMarque["fax"];
            public string Mail1 => (string)_ContactMarque["mail1"];
            public string Mail2 => (string)_ContactMarque["mail2"];
            public TypeQuarantaine Quarantaine => (TypeQuarantaine)_ContactMarque["quarantaine"];
            #endregion
        }
        /// <summary>
        /// Lists only contacts whose quarantaine is Non; any other contact met in A_Afficher is
        /// deleted from the set as a side effect.
        /// </summary>
        public List<ContactMarque> GetContactMarque()
        {
            List<ContactMarque> List_Contact = new List<ContactMarque>();
            var Contacts = _Marque.GetTables("contactmarque");
            foreach (var Contact in Contacts.A_Afficher)
            {
                if ((TypeQuarantaine)Contact["quarantaine"] == TypeQuarantaine.Non)
                    List_Contact.Add(new ContactMarque(Contact));
                else
                    Contact.Delete();
            }
            return List_Contact;
        }

        /// <summary>
        /// Wraps the row directly, without the quarantine filter or deletion done by the list
        /// overload.
        /// </summary>
        public ContactMarque GetContactMarque(MagicNumber MagicContactMarque)
        {
            return new ContactMarque(_Marque.GetTables("contactmarque")[MagicContactMarque]);
        }

        /// <summary>
        /// Reads no_fournisseur from the read-only lienfourmarque set only and returns each value
        /// as text.
        /// </summary>
        public List<string> GetFournisseur()
        {
            var ListFou = new List<string>();

            foreach (var table in _Marque.GetTables("lienfourmarque"))
            {
                ListFou.Add(((object)table["no_fournisseur"]).ToString());
            }

            return ListFou;
        }

        #region Sauvegarde
        // Override Sauvegarde pour créer automatiquement un fournisseur correspondant
        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload)
        {
            // Only a new brand with ForceFournisseur gets a supplier created before the base save.
            if (_Marque.IsCreation && _ForceFournisseur)
                this.AddFournisseur();

            // The base save runs after the supplier row is added, so the new supplier is saved
            // together with the brand.
            base.Sauvegarde(ContexteMetier, Reload);
        }

        /// <summary>
        /// Works on the writable lien set. When it is empty it creates a link row, takes its
        /// fournisseur child, copies the brand fields into it and links it by no_marque; when it
        /// already has rows it only refreshes the supplier this instance created earlier, and does
        /// nothing if there is none.
        /// </summary>
        void AddFournisseur()
        {
            var TablesFou = _Marque.GetTables("lien");
            if (TablesFou.Count == 0)
            {
                var TableFou = TablesFou.AddNewClassTable();
                _FournisseurAuto = TableFou.GetTable("fournisseur");

                _AffectFournisseurAuto();

                _FournisseurAuto.SetChampDonnee("no_marque", _Marque.GetChampDonnee("no_marque"));
            }
            else
            {
                // Dans le cas où on est en modification, on met à jour le fournisseur
                if (_FournisseurAuto != null) _AffectFournisseurAuto();
            }
        }

        /// <summary>
        /// Copies the brand's current name, address, phones, mails and country into the supplier;
        /// the accounting and client codes are always set to empty strings.
        /// </summary>
        void _AffectFournisseurAuto()
        {
            _FournisseurAuto["nom"] = GetMarqueNom();
            _FournisseurAuto["adresse1"] = GetMarqueAdresse1();
            _FournisseurAuto["adresse2"] = GetMarqueAdresse2();
            _FournisseurAuto["adresse3"] = GetMarqueAdresse3();
            _FournisseurAuto["code_postal"] = GetMarqueCodePostal();
            _FournisseurAuto["ville"] = GetMarqueVille();
            _FournisseurAuto["tel1"] = GetMarqueTel1();
            _FournisseurAuto["tel2"] = GetMarqueTel2();
            _FournisseurAuto["fax"] = GetMarqueFax();
            _FournisseurAuto["mail_sc"] = GetMarqueMailSC();
            _FournisseurAuto["mail_sl"] = GetMarqueMailSL();
            _FournisseurAuto["mail_su"] = GetMarqueMailSU();
            _FournisseurAuto["no_pays"] = GetMarqueNoPays();
            _FournisseurAuto["code_compta"] = "";
            _FournisseurAuto["code_client"] = "";
        }
        #endregion

        #region RefTable
        /// <summary>
        /// Table description for marque; its construction handler attaches the contact set and both
        /// views of lienfourmarque to each brand row.
        /// </summary>
        class Ref_Marque : TRefTable
        {
            public Ref_Marque() : base("marque")
            {
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new MetierContactMarque.Ref_ContactMarque());
                    new TClassTables(e.Parent, new Ref_LienFourMarqueR());
                    new TClassTables(e.Parent, new Ref_LienFourMarqueW());
                    // quarantaine is forced to Read on the brand row.
                    e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
                };
            }
        }

        /// <summary>
        /// Read-only view of the supplier links, reached as "lienfourmarque"; used by
        /// AddFournisseur(long), GetFournisseur, both DeleteFournisseur overloads and
        /// ListCheckData.
        /// </summary>
        class Ref_LienFourMarqueR : TRefTable
        {
            public Ref_LienFourMarqueR() : base("lienfourmarque")
            {
                TypeInsWrite = TypeInsWrite.Read;

                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new Ref_FournisseurR());
                };
            }
        }

        /// <summary>
        /// Supplier seen through a read-only link, under the name "fou". Every column is forced to
        /// Read, then no_fournisseur alone is forced back to Write; the single override follows
        /// ForceAll, so it is the one column that differs.
        /// </summary>
        class Ref_FournisseurR : TRefTable
        {
            public Ref_FournisseurR() : base("fournisseur", "fou")
            {
                TypeRW = TypeRW.Write;

                EvConstruction += (sender, e) =>
                {
                    e.Parent.Comportement.ForceAll(TypeRW.Read);
                    e.Parent.Comportement.Force(TypeRW.Write, "no_fournisseur");
                };
            }
        }

        /// <summary>
        /// Second view of the same lienfourmarque table, registered under "lien", ReadWrite; the
        /// private AddFournisseur and ListCheckData use it to create and detect auto-created
        /// suppliers.
        /// </summary>
        class Ref_LienFourMarqueW : TRefTable
        {
            public Ref_LienFourMarqueW() : base("lienfourmarque", "lien")
            {
                TypeInsWrite = TypeInsWrite.Read;
                TypeRW = TypeRW.ReadWrite;

                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new Ref_FournisseurW());
                };
            }
        }

        /// <summary>
        /// Supplier under a writable link; all columns stay ReadWrite except quarantaine, forced to
        /// Read.
        /// </summary>
        class Ref_FournisseurW : TRefTable
        {
            public Ref_FournisseurW() : base("fournisseur")
            {
                TypeRW = TypeRW.ReadWrite;

                EvConstruction += (sender, e) =>
                {
                    e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
                };
            }
        }
        #endregion

        #region ApiRFID
        /// <summary>
        /// Flat projection of a brand for the RFID API; each field's SQL expression and description
        /// come from its AutoSqlAttribute.
        /// </summary>
        [Description("Marque de produits")]
        public class ApiRFIDMarque : IAutoSql
        {
            [AutoSqlAttribute("{marque}.no_marque", "Numéro d'identification de la marque (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{marque}.nom", "Nom de la marque")]
            public string Nom;
            [AutoSqlAttribute("{marque}.t_lastmodif", "Date de la dernière modification de cette marque")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{marque}.quarantaine", "Vrai si la marque n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;
            /// <summary>
            /// Collects the supplier numbers from lienfourmarque into a bigint array; a brand
            /// without links gets a NULL aggregate rather than an empty array.
            /// </summary>
            [AutoSqlAttribute("(SELECT array_agg(lfm.no_fournisseur)::bigint[] FROM lienfourmarque as lfm WHERe lfm.no_marque = {marque}.no_marque)", "Liste des fournisseurs vendant cette marque")]
            public long[] NoFournisseurs;

            /// <summary>
            /// The query starts from marque alone with alias m; filtering by brand number,
            /// last-modification date and paging is left to WebConnectItem.LoadAsync.
            /// </summary>
            public static Task<PagedResult<ApiRFIDMarque>> LoadAsync(ContexteMetier ctx, string filtreNoMarque, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                var table = $"marque m";
                return WebConnectItem.LoadAsync<ApiRFIDMarque>(ctx, table, filtreNoMarque, depuisDerniereModification, pager);
            }
        }
        #endregion

        #region Web Connect
        /// <summary>
        /// Brand projection for Web Connect, with values that a site-specific si_marque row can
        /// override.
        /// </summary>
        [Description("Marque de produits")]
        public class WebConnectMarque : IAutoSql
        {
            [AutoSqlAttribute("{marque}.no_marque", "Numéro d'identification de la marque (unique)", PK = true)]
            public long No;
            /// <summary>
            /// Uses the site label when it is non-empty, otherwise the brand name; e.g. libelle ''
            /// becomes NULL through NULLIF, so nom is used.
            /// </summary>
            [AutoSqlAttribute("COALESCE(NULLIF({si_marque}.libelle, ''), {marque}.nom)", "Nom de la marque")]
            public string Nom;
            [AutoSqlAttribute("@@photo({si_marque}.no_sequencephoto)", "Identifiant de la photo principale")]
            public long? MainPhoto;
            /// <summary>
            /// Takes the later of the brand and site-row dates; PostgreSQL GREATEST ignores NULLs,
            /// so a brand without a site row keeps its own date.
            /// </summary>
            [AutoSqlAttribute("GREATEST({marque}.t_lastmodif, {si_marque}.t_lastmodif)", "Date de la dernière modification de cette marque")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{marque}.quarantaine", "Vrai si la marque n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;

            /// <summary>
            /// The LEFT JOIN keeps brands that have no si_marque row for the site; a null noSite is
            /// sent as site 0.
            /// </summary>
            public static Task<PagedResult_WebConnect> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoMarque, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                var table = $"marque m LEFT JOIN si_marque sm ON (sm.no_marque = m.no_marque AND sm.no_si_site = {noSite ?? 0})";
                return WebConnectItem.LoadAsync<WebConnectMarque>(ctx, table, filtreNoMarque, depuisDerniereModification, pager);
            }
        }

        /// <summary>
        /// Adds the site description and all photo identifiers to the base Web Connect fields.
        /// </summary>
        [Description("Marque de produits avec informations étendues")]
        public class WebConnectMarqueComplete : WebConnectMarque
        {
            [AutoSqlAttribute("{si_marque}.description", "Description de la marque")]
            public string Description;
            [AutoSqlAttribute("@@photos({si_marque}.no_sequencephoto)", "Identifiant des photos associées")]
            public long[] Photos;

            /// <summary>
            /// Hides the base LoadAsync with the same join so the paged result is typed with the
            /// extended fields.
            /// </summary>
            public static new Task<PagedResult_WebConnectComplete> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoMarque, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                var table = $"marque m LEFT JOIN si_marque sm ON (sm.no_marque = m.no_marque AND sm.no_si_site = {noSite ?? 0})";
                return WebConnectItem.LoadAsync<WebConnectMarqueComplete>(ctx, table, filtreNoMarque, depuisDerniereModification, pager);
            }
        }
        #endregion
    }
}
