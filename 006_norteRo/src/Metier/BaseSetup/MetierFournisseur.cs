/*
 * Loads, edits and saves one supplier record and its contacts and brand links, and bulk-imports
 * suppliers and brands from a central source. NewClass builds the root row through
 * Ref_Fournisseur, whose construction hook attaches the contact collection, a read-side and a
 * write-side brand-link collection, and starting column values. The Get/Set accessors read and
 * write that row, and most string setters trim, lowercase or phone-format their input. On save, a
 * new supplier with ForceMarque set gets a brand copied from its own fields. After the save and
 * before commit, a supplier flagged through SetPaZero has its articles' purchase prices zeroed
 * through replication jobs, batched per store. The nested Fournisseur class reads changed
 * suppliers with their brands, and its Importation method writes them into local brand and
 * supplier records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using RepCommon;
using RepMetier;
using RepGestionBase;
using RepGestionSQL.AutoSql;
using LoadResources;
using ralrifen_Systeme;
using logger;
using MagicNumber = RepGestionBase.Replication.MagicNumber;


namespace norteRo.Metier.BaseSetup
{
    public class MetierFournisseur : CMetier
    {
        #region Variable
        /// <summary>
        /// Root row of the supplier tree; NewClass sets it, so every accessor needs NewClass to
        /// have run before it is called.
        /// </summary>
        private TClassTable _Fournisseur;
        /// <summary>
        /// Read by Sauvegarde: when true and the supplier is new, a brand is created from the
        /// supplier's own fields before saving.
        /// </summary>
        private bool _ForceMarque;
        /// <summary>
        /// Brand row created by the private AddMarque; kept so that a later call refreshes its
        /// fields instead of adding a second brand.
        /// </summary>
        private TClassTable _MarqueAuto;
        /// <summary>
        /// When true, ListCheckData skips the missing-brand check (code 3) and the protected check
        /// (code 4); Importation sets it on the records it writes.
        /// </summary>
        protected bool _Importation;
        #endregion

        #region Accesseur
        /// <summary>
        /// Only takes effect in Sauvegarde, and only while the supplier row is still being created.
        /// </summary>
        public bool ForceMarque
        {
            get
            {
                return _ForceMarque;
            }
            set
            {
                _ForceMarque = value;
            }
        }
        #endregion


        /// <summary>
        /// Column mapping for paged web reads: each field's AutoSql attribute gives the SQL
        /// expression, with {fournisseur} standing for the supplier table alias.
        /// </summary>
        [Description("Fournisseur")]
        public class ApiRFIDFournisseur : IAutoSql
        {
            [AutoSqlAttribute("{fournisseur}.no_fournisseur", "Numéro d'identification du fournisseur (unique)", PK = true)]
            public long No;

            [AutoSqlAttribute("{fournisseur}.nom", "Nom du fournisseur")]
            public string Nom;

            [AutoSqlAttribute("{fournisseur}.t_lastmodif", "Date de la dernière modification de ce fournisseur")]
            public System.DateTime DerniereModification;

            [AutoSqlAttribute("{fournisseur}.quarantaine", "Vrai si le fournisseur n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;
            /// <summary>
            /// Brand numbers come from a correlated subquery that aggregates the supplier's link
            /// rows into a bigint array; a supplier with no links gets NULL from array_agg rather
            /// than an empty array.
            /// </summary>
            [AutoSqlAttribute("(SELECT array_agg(lfm.no_marque)::bigint[] FROM lienfourmarque as lfm WHERe lfm.no_fournisseur = {fournisseur}.no_fournisseur)", "Liste des marques vendues par ce fournisseur")]
            public long[] NoMarques;

            /// <summary>
            /// Hands the table with alias f, the supplier-number filter, the optional since-date
            /// and the pager to WebConnectItem.LoadAsync, which builds the query from the
            /// attributes above.
            /// </summary>
            public static Task<WebServiceCore.SQL.PagedResult<ApiRFIDFournisseur>> LoadAsync(ContexteMetier ctx, string filtreNoFournisseur, DateTime? depuisDerniereModification = null, WebServiceCore.SQL.PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<ApiRFIDFournisseur>(ctx, $"fournisseur f", filtreNoFournisseur, depuisDerniereModification, pager);
            }
        }

        #region Constructeur/Distructeur
        /// <summary>
        /// Client-side transaction with reception replication priority; the handler below runs
        /// after the save and before commit.
        /// </summary>
        public MetierFournisseur(List<RepMetier.PluginMetier> PluginMetiers = null) : base(PluginMetiers)
        {
            TransactionClient = true;
            RepPriorities = RepCommon.Constantes.RepPriorities.Reception;
            // Runs only when the pazero column is true, which SetPaZero sets. It looks up every
            // article reached through the supplier's brand links whose pa, pa_hc or pamp is not
            // zero, and queues a mass update that sets those three prices to zero.
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                // A null pazero is read as false, so suppliers never flagged through SetPaZero
                // skip the whole block.
                if (_Fournisseur["pazero"] != null && (bool)_Fournisseur["pazero"])
                {

                    List<string> liste;
                    long oldmagasin = 0;
                    liste = new List<string>();
                    // Rows are ordered by store and then by critmod, so all the articles of one
                    // store arrive together. The batching below depends on that order, because
                    // each replication job targets a single store number.
                    e.ContexteMetier.SQLReader($"SELECT no_article, no_magasin\r\n" +
                                                $"FROM modele\r\n" +
                                                $"LEFT JOIN lienfourmarque USING(no_marque)\r\n" +
                                                $"LEFT JOIN critmod USING(no_modele)\r\n" +
                                                $"LEFT JOIN article USING(no_critmod) \r\n" +
                                                $"WHERE (pa <> 0 or pa_hc <> 0 or pamp <> 0) and no_fournisseur = {GetFournisseurNoFournisseur()} ORDER BY no_magasin, no_critmod", data =>
                    {
                        // Flushes the current batch when the store changes. Example: 3 articles
                        // for store 5, then 2 for store 7. At the first store-7 row the list holds
                        // 3 entries and oldmagasin is 5, so 3 articles are sent to store 5 and the
                        // list restarts; the final 2 are sent after the reader ends.
                        if (liste.Count > 0)
                            if (oldmagasin != 0 && oldmagasin != data.DataReader.GetInt64(1))
                            {
                                RepGestionBase.Replication.Instructions I = new();
                                RepGestionBase.Replication.InstructionUpdateMasse IUM =
                                    new("article",
                                        new RepGestionBase.Replication.Field[] {
                                                                            new RepGestionBase.Replication.Field("pa", 0),
                                                                            new RepGestionBase.Replication.Field("pa_hc", 0),
                                                                            new RepGestionBase.Replication.Field("pamp", 0) }
                                        , liste);
                                I.Add(IUM);
                                e.ContexteMetier.SendToReplicateur(I, RepCommon.Constantes.RepPriorities.DecompteProd, RepCommon.Constantes.JobTypes.Replication, new string[] { oldmagasin.ToString() });
                                liste = new List<string>();
                            }
                        // The article goes into the batch for its store, and that store becomes
                        // the one later rows are compared against.
                        liste.Add(data.DataReader.GetString(0));
                        oldmagasin = data.DataReader.GetInt64(1);
                        // Caps a batch at 1000 article numbers. After a cap flush the list is
                        // empty, so the next row skips the store-change test above and simply
                        // starts the new batch.
                        if (liste.Count >= 1000)
                        {
                            RepGestionBase.Replication.Instructions I = new();
                            RepGestionBase.Replication.InstructionUpdateMasse IUM =
                                    new("article",
                                        new RepGestionBase.Replication.Field[] {
                                                                            new RepGestionBase.Replication.Field("pa", 0),
                                                                            new RepGestionBase.Replication.Field("pa_hc", 0),
                                                                            new RepGestionBase.Replication.Field("pamp", 0) }
                                        , liste);

                            I.Add(IUM);
                            e.ContexteMetier.SendToReplicateur(I, RepCommon.Constantes.RepPriorities.DecompteProd, RepCommon.Constantes.JobTypes.Replication, new string[] { oldmagasin.ToString() });
                            liste = new List<string>();
                        }
                    });
                    // Sends what is left after the last row, to the store of that last row; no job
                    // is sent when the query returned nothing.
                    if (liste.Count > 0)
                    {
                        RepGestionBase.Replication.Instructions I = new();
                        RepGestionBase.Replication.InstructionUpdateMasse IUM =
                            new("article",
                                        new RepGestionBase.Replication.Field[] {
                                                                            new RepGestionBase.Replication.Field("pa", 0),
                                                                            new RepGestionBase.Replication.Field("pa_hc", 0),
                                                                            new RepGestionBase.Replication.Field("pamp", 0) }
                                , liste);
                        I.Add(IUM);
                        e.ContexteMetier.SendToReplicateur(I, RepCommon.Constantes.RepPriorities.DecompteProd, RepCommon.Constantes.JobTypes.Replication, new string[] { oldmagasin.ToString() });
                        liste = new List<string>();
                    }
                }
            };
        }
        #endregion

        #region Redefinition
        /// <summary>
        /// Retourne la liste des classes
        /// </summary>
        /// <param name="Parent">Parent de cette classe (metier_Fournisseur)</param>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // The instance keeps the root row so the accessors can reach it; the returned array
            // holds only this one root table.
            _Fournisseur = new TClassTable(Parent, new Ref_Fournisseur(), ContexteCMetier);
            return new TClassTable[] { _Fournisseur };
        }
        #endregion

        #region Accesseur
        #region ReadValue
        /// <summary>
        /// Retourne le GLN du fournisseur
        /// </summary>
        public string GLN { get => (string)_Fournisseur["gln"]; set => _Fournisseur["gln"] = value.Trim(); }
        /// <summary>
        /// Trim is called on the value directly, so neither SIRET nor GLN accepts null.
        /// </summary>
        public string SIRET { get => (string)_Fournisseur["siret"]; set => _Fournisseur["siret"] = value.Trim(); }
        /// <summary>
        /// Unboxes the stored value as decimal; Ref_Fournisseur gives coef_pa a starting value of
        /// 1m.
        /// </summary>
        public decimal CoefPa { get => (decimal)_Fournisseur["coef_pa"]; set => _Fournisseur["coef_pa"] = value; }
        /// <summary>
        /// Retourne le nom du fournisseur
        /// </summary>
        public string GetFournisseurNom()
        {
            return (string)_Fournisseur["nom"];
        }

        /// <summary>
        /// Retourne la premiere ligne de l'adresse du fournisseur
        /// </summary>
        public string GetFournisseurAdresse1()
        {
            return (string)_Fournisseur["adresse1"];
        }

        /// <summary>
        /// Retourne la deuxieme ligne de l'adresse du fournisseur
        /// </summary>
        public string GetFournisseurAdresse2()
        {
            return (string)_Fournisseur["adresse2"];
        }

        /// <summary>
        /// Retourne la troisieme ligne de l'adresse du fournisseur
        /// </summary>
        public string GetFournisseurAdresse3()
        {
            return (string)_Fournisseur["adresse3"];
        }

        /// <summary>
        /// Retourne le code postal du fournisseur
        /// </summary>
        public string GetFournisseurCodePostal()
        {
            return (string)_Fournisseur["code_postal"];
        }

        /// <summary>
        /// Retourne la ville du fournisseur
        /// </summary>
        public string GetFournisseurVille()
        {
            return (string)_Fournisseur["ville"];
        }

        /// <summary>
        /// Retourne le premier téléphone du fournisseur
        /// </summary>
        public string GetFournisseurTel1()
        {
            return (string)_Fournisseur["tel1"];
        }

        /// <summary>
        /// Retourne le deuxieme téléphone du fournisseur
        /// </summary>
        public string GetFournisseurTel2()
        {
            return (string)_Fournisseur["tel2"];
        }

        /// <summary>
        /// Retourne le numéro de fax du fournisseur
        /// </summary>
        public string GetFournisseurFax()
        {
            return (string)_Fournisseur["fax"];
        }

        /// <summary>
        /// Retourne le mail de l'exploiatation du fournisseur
        /// </summary>
        public string GetFournisseurMailSC()
        {
            return (string)_Fournisseur["mail_sc"];
        }

        /// <summary>
        /// Retourne le mail de la logistique du fournisseur
        /// </summary>
        public string GetFournisseurMailSL()
        {
            return (string)_Fournisseur["mail_sl"];
        }

        /// <summary>
        /// Retourne le mail de l'administration du fournisseur
        /// </summary>
        public string GetFournisseurMailSU()
        {
            return (string)_Fournisseur["mail_su"];
        }

        /// <summary>
        /// A missing country gives 0, which ListCheckData reports as error 2.
        /// </summary>
        public long GetFournisseurNoPays()
        {
            return _Fournisseur["no_pays"] != null ? (long)_Fournisseur["no_pays"] : 0;
        }

        /// <summary>
        /// Retourne le numéro du fournisseur
        /// </summary>
        public long GetFournisseurNoFournisseur()
        {
            // A supplier not yet numbered gives 0. The pazero query inserts this value into its
            // SQL.
            object Obj = _Fournisseur["no_fournisseur"];
            if (Obj == null)
                return 0;
            return (long)Obj;
        }

        /// <summary>
        /// Retourne le no de la marque du fournisseur si la liste contient plusieurs marques ou pas de marque retour null
        /// </summary>
        public object GetFournisseurNoMarque()
        {
            return _Fournisseur["no_marque"];
        }

        /// <summary>
        /// Uses as string, so a null or non-string value gives null instead of throwing; the column
        /// name paiment_lib is kept as it stands.
        /// </summary>
        public string GetFournisseurLibPaiement()
        {
            return _Fournisseur["paiment_lib"] as string;
        }
        public string GetFournisseurDefCustomBon()
        {
            return _Fournisseur["bon_cde_def_uid"] as string;
        }

        public decimal GetFournisseurMulti()
        {
            return (decimal)_Fournisseur["mult"];
        }

        public decimal GetFournisseurFranco()
        {
            return (decimal)_Fournisseur["franco"];
        }

        public string GetFournisseurCodeCompta()
        {
            return (string)_Fournisseur["code_compta"];
        }

        public string GetFournisseurCodeClient()
        {
            return (string)_Fournisseur["code_client"];
        }

        /// <summary>
        /// A null column maps to 0, which is GDefectueux.Aucune.
        /// </summary>
        public GDefectueux GetFournisseurGDefectueux()
        {
            return (GDefectueux)(_Fournisseur["gdefectueux"] ?? 0);
        }

        /// <summary>
        /// A null protected value counts as not protected.
        /// </summary>
        public bool GetFournisseurProtected()
        {
            return (_Fournisseur["protected"] != null && (bool)_Fournisseur["protected"]);
        }

        public string GetFournisseurTagMeta()
        {
            return (string)_Fournisseur["tagmeta"];
        }

        public string GetFournisseurTag()
        {
            return (string)_Fournisseur["tag"];
        }
        /// <summary>
        /// Each contact accessor finds the contact row by its magic number in the
        /// contactfournisseur collection and casts the column, so an unknown magic number fails in
        /// the collection lookup.
        /// </summary>
        public string GetContactFournisseurNom(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["nom"];
        }

        public string GetContactFournisseurPrenom(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["prenom"];
        }

        public string GetContactFournisseurAdresse1(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["adresse1"];
        }

        public string GetContactFournisseurAdresse2(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["adresse2"];
        }

        public string GetContactFournisseurAdresse3(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["adresse3"];
        }

        public string GetContactFournisseurCodePostal(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["code_postal"];
        }

        public string GetContactFournisseurVille(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["ville"];
        }

        public string GetContactFournisseurTel1(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["tel1"];
        }

        public string GetContactFournisseurTel2(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["tel2"];
        }

        public string GetContactFournisseurTel3(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["tel3"];
        }

        public string GetContactFournisseurFax(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["fax"];
        }

        public string GetContactFournisseurMail1(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["mail1"];
        }

        public string GetContactFournisseurMail2(MagicNumber MagicContactFournisseur)
        {
            return (string)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["mail2"];
        }

        /// <summary>
        /// Unboxes directly as long, so a contact whose no_pays is null throws here instead of
        /// returning 0 as the supplier getter does.
        /// </summary>
        public long GetContactFournisseurNoPays(MagicNumber MagicContactFournisseur)
        {
            return (long)_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["no_pays"];
        }

        /// <summary>
        /// Walks only the displayed contact rows. Any contact whose quarantine state is not Aucune
        /// is deleted from the collection as a side effect, so callers such as ListCheckData also
        /// remove those contacts.
        /// </summary>
        public List<ContactFournisseur> GetContactFournisseur()
        {
            List<ContactFournisseur> Liste = new();
            foreach (TClassTable Table in _Fournisseur.GetTables("contactfournisseur").A_Afficher)
                if ((TypeQuarantaine)Table["quarantaine"] == TypeQuarantaine.Aucune)
                    Liste.Add(new ContactFournisseur(Table));
                else
                    Table.Delete();
            return Liste;
        }

        /// <summary>
        /// Wraps the row without checking its quarantine state, unlike the list overload above.
        /// </summary>
        public ContactFournisseur GetContactFournisseur(MagicNumber MagicContactFournisseur)
        {
            return new ContactFournisseur(_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]);
        }
        #endregion

        #region WriteValue
        /// <summary>
        /// Stored as a plain bool; IsAffiliationActiver compares this value with the previous one.
        /// </summary>
        public void SetFournisseurAffiliation(bool Affiliation)
        {
            _Fournisseur["affiliation"] = Affiliation;
        }
        /// <summary>
        /// NotNull is applied before Trim, so null input gives a stored value instead of an
        /// exception; the name is also lowercased.
        /// </summary>
        public void SetFournisseurNom(string Nom)
        {
            _Fournisseur["nom"] = NotNull(Nom).Trim().ToLower();
        }

        public void SetFournisseurLibPaiement(string paiementlib)
        {
            _Fournisseur["paiment_lib"] = NotNull(paiementlib).Trim();
        }
        /// <summary>
        /// Null is stored as an empty string, and any other value is trimmed.
        /// </summary>
        public void SetFournisseurDefCustomBon(string bonDef)
        {
            if (bonDef != null)
                _Fournisseur["bon_cde_def_uid"] = bonDef.Trim();
            else
                _Fournisseur["bon_cde_def_uid"] = "";
        }
        public void SetFournisseurAdresse1(string Adresse1)
        {
            _Fournisseur["adresse1"] = NotNull(Adresse1).Trim();
        }

        public void SetFournisseurAdresse2(string Adresse2)
        {
            _Fournisseur["adresse2"] = NotNull(Adresse2).Trim();
        }

        public void SetFournisseurAdresse3(string Adresse3)
        {
            _Fournisseur["adresse3"] = NotNull(Adresse3).Trim();
        }

        public void SetFournisseurCodePostal(string Code_Postal)
        {
            _Fournisseur["code_postal"] = NotNull(Code_Postal).Trim().ToLower();
        }

        public void SetFournisseurVille(string Ville)
        {
            _Fournisseur["ville"] = NotNull(Ville).Trim().ToLower();
        }

        /// <summary>
        /// Phone values are trimmed, then passed through StringSQL.PhoneNumberToSQL before being
        /// stored.
        /// </summary>
        public void SetFournisseurTel1(string Tel1)
        {
            _Fournisseur["tel1"] = StringSQL.PhoneNumberToSQL(NotNull(Tel1).Trim());
        }

        public void SetFournisseurTel2(string Tel2)
        {
            _Fournisseur["tel2"] = StringSQL.PhoneNumberToSQL(NotNull(Tel2).Trim());
        }

        public void SetFournisseurFax(string Fax)
        {
            _Fournisseur["fax"] = StringSQL.PhoneNumberToSQL(NotNull(Fax).Trim());
        }

        public void SetFournisseurMailSC(string Mail_SC)
        {
            _Fournisseur["mail_sc"] = NotNull(Mail_SC).Trim().ToLower();
        }

        public void SetFournisseurMailSL(string Mail_SL)
        {
            _Fournisseur["mail_sl"] = NotNull(Mail_SL).Trim().ToLower();
        }

        public void SetFournisseurMailSU(string Mail_SU)
        {
            _Fournisseur["mail_su"] = NotNull(Mail_SU).Trim().ToLower();
        }

        /// <summary>
        /// Calling it with no argument stores the default country number 1949696, which Importation
        /// also uses as its fallback.
        /// </summary>
        public void SetFournisseurNoPays(long No_Pays = 1949696)
        {
            _Fournisseur["no_pays"] = No_Pays;
        }

        /// <summary>
        /// Accepts only null or a boxed long. A boxed int such as 5 fails the is-long test and
        /// raises the UEG_Exception, so callers must pass 5L.
        /// </summary>
        public void SetFournisseurNoMarque(object No_Marque)
        {
            if (No_Marque == null || No_Marque is long)
                _Fournisseur["no_marque"] = No_Marque;
            else
                throw new UEG_Exception(0x0100_00A2, LoadPack.Translate("La valeur de no_marque ne peut être qu'un long ou null"));
        }

        public void SetFournisseurNoFournisseur(long No_Fournisseur)
        {
            _Fournisseur["no_fournisseur"] = No_Fournisseur;
        }

        public void SetFournisseurMulti(decimal Multi)
        {
            _Fournisseur["mult"] = Multi;
        }

        public void SetFournisseurCodeCompta(string Code_Compta)
        {
            _Fournisseur["code_compta"] = NotNull(Code_Compta).Trim().ToLower();
        }

        public void SetFournisseurCodeClient(string Code_Client)
        {
            _Fournisseur["code_client"] = NotNull(Code_Client).Trim().ToLower();
        }

        public void SetFournisseurFranco(decimal Franco)
        {
            _Fournisseur["franco"] = Franco;
        }


        /// <summary>
        /// The enum is stored as its int value, for example RetourFour as 2.
        /// </summary>
        public void SetFournisseurGDefectueux(GDefectueux GDefecteux)
        {
            _Fournisseur["gdefectueux"] = (int)GDefecteux;
        }


        public void SetFournisseurTag(string Tag)
        {
            _Fournisseur["tag"] = NotNull(Tag).ToLower().Trim();
        }


        public void SetFournisseurTagMeta(string tagmeta)
        {
            _Fournisseur["tagmeta"] = NotNull(tagmeta).ToLower().Trim();
        }


        public void SetFournisseurProtected(bool proteger)
        {
            _Fournisseur["protected"] = proteger;
        }

        /// <summary>
        /// Sets pazero, which the after-save handler in the constructor checks to zero the purchase
        /// prices of the supplier's articles.
        /// </summary>
        public void SetPaZero()
        {
            _Fournisseur["pazero"] = true;
        }

        /// <summary>
        /// Contact setters call Trim on the argument directly, so unlike the supplier setters they
        /// require a non-null value.
        /// </summary>
        public void SetContactFournisseurNom(MagicNumber MagicContactFournisseur, string Nom)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["nom"] = Nom.Trim().ToLower();
        }

        public void SetContactFournisseurPrenom(MagicNumber MagicContactFournisseur, string Prenom)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["prenom"] = Prenom.Trim().ToLower();
        }

        public void SetContactFournisseurAdresse1(MagicNumber MagicContactFournisseur, string Adresse1)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["adresse1"] = Adresse1.Trim();
        }

        public void SetContactFournisseurAdresse2(MagicNumber MagicContactFournisseur, string Adresse2)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["adresse2"] = Adresse2.Trim();
        }

        public void SetContactFournisseurAdresse3(MagicNumber MagicContactFournisseur, string Adresse3)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["adresse3"] = Adresse3.Trim();
        }

        public void SetContactFournisseurCodePostal(MagicNumber MagicContactFournisseur, string Code_Postal)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["code_postal"] = Code_Postal.Trim().ToLower();
        }

        public void SetContactFournisseurVille(MagicNumber MagicContactFournisseur, string Ville)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["ville"] = Ville.Trim().ToLower();
        }

        public void SetContactFournisseurTel1(MagicNumber MagicContactFournisseur, string Tel1)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["tel1"] = StringSQL.PhoneNumberToSQL(Tel1.Trim());
        }

        public void SetContactFournisseurTel2(MagicNumber MagicContactFournisseur, string Tel2)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["tel2"] = StringSQL.PhoneNumberToSQL(Tel2.Trim());
        }

        public void SetContactFournisseurTel3(MagicNumber MagicContactFournisseur, string Tel3)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["tel3"] = StringSQL.PhoneNumberToSQL(Tel3.Trim());
        }

        public void SetContactFournisseurFax(MagicNumber MagicContactFournisseur, string Fax)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["fax"] = StringSQL.PhoneNumberToSQL(Fax.Trim());
        }

        public void SetContactFournisseurMail1(MagicNumber MagicContactFournisseur, string Mail1)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["mail1"] = Mail1.Trim().ToLower();
        }

        public void SetContactFournisseurMail2(MagicNumber MagicContactFournisseur, string Mail2)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["mail2"] = Mail2.Trim().ToLower();
        }

        /// <summary>
        /// Same default country number as SetFournisseurNoPays.
        /// </summary>
        public void SetContactFournisseurNoPays(MagicNumber MagicContactFournisseur, long No_Pays = 1949696)
        {
            _Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]["no_pays"] = No_Pays;
        }
        #endregion
        #endregion

        #region Methode
        /// <summary>
        /// Brand numbers are returned as strings, read from the displayed rows of the
        /// lienfourmarque collection.
        /// </summary>
        public List<string> GetMarques()
        {
            List<string> Marques = new();
            foreach (TClassTable Marque in _Fournisseur.GetTables("lienfourmarque").A_Afficher)
                Marques.Add(Marque["no_marque"].ToString());
            return Marques;
        }

        /// <summary>
        /// Unboxes directly, so a null affiliation column throws; Ref_Fournisseur gives it a
        /// starting value of false.
        /// </summary>
        public bool GetFournisseurAffiliation()
        {
            return (bool)_Fournisseur["affiliation"];
        }

        /// <summary>
        /// Permet d'ajouter une marque au fournisseur
        /// </summary>
        /// <param name="No_Marque">Numéro de la marque</param>
        public MagicNumber AddMarque(long No_Marque)
        {
            // A brand the supplier already links gives its link; only a new brand adds a link row.
            foreach (TClassTable Lien in _Fournisseur.GetTables("lienfourmarque"))
                if ((long)Lien["no_marque"] == No_Marque) return Lien.MagicNumber;
            // Only the brand number is set on the new link row; the supplier side of the link is
            // left to the TClassTable framework through the parent row.
            TClassTable Table = _Fournisseur.GetTables("lienfourmarque").AddNewClassTable();
            Table["no_marque"] = No_Marque;
            return Table.MagicNumber;
        }

        /// <summary>
        /// Returns the new contact's magic number, which every contact accessor and setter uses as
        /// its key.
        /// </summary>
        public MagicNumber AddContactFournisseur()
        {
            return _Fournisseur.GetTables("contactfournisseur").AddNewClassTable().MagicNumber;
        }

        /// <summary>
        /// Deletes by magic number; GetContactFournisseur also deletes quarantined contacts on its
        /// own.
        /// </summary>
        public void DeleteContactFournisseur(MagicNumber MagicContactFournisseur)
        {
            _Fournisseur.GetTables("contactfournisseur").Delete(MagicContactFournisseur);
        }

        /// <summary>
        /// Supprime la marque souhaité a partir du numéro de la marque un fois la sauvegarde effectuée la marque sera suprimé le fournisseur soit aussi
        /// </summary>
        public void DeleteMarque(long No_Marque)
        {
            // Stops at the first link with that brand number; if none matches, nothing is deleted.
            MagicNumber MagicMarque = null;
            foreach (TClassTable MarqueTable in _Fournisseur.GetTables("lienfourmarque"))
                if ((long)MarqueTable["no_marque"] == No_Marque)
                {
                    MagicMarque = MarqueTable.MagicNumber;
                    break;
                }
            if (MagicMarque != null)
                _Fournisseur.GetTables("lienfourmarque").Delete(MagicMarque);
        }

        /// <summary>
        /// Supprime la marque souhaité a partir de son magic_number un fois la sauvegarde effectuée la marque sera suprimé le fournisseur soit aussi
        /// </summary>
        public void DeleteMarque(MagicNumber MagicMarque)
        {
            _Fournisseur.GetTables("lienfourmarque").Delete(MagicMarque);
        }

        /// <summary>
        /// Builds a contact business object over the same row, so its changes and checks apply to
        /// this supplier's contact.
        /// </summary>
        public MetierContactFournisseur CreateMetierContactFournisseur(MagicNumber MagicContactFournisseur)
        {
            return new MetierContactFournisseur(_Fournisseur.GetTables("contactfournisseur")[MagicContactFournisseur]);
        }

        /// <summary>
        /// Charge un fournisseur a partir de son numéro de fournisseur
        /// </summary>
        public static MetierFournisseur LoadFromFournisseur(RepGestionBase.ContexteMetier Contexte, string No_Fournisseur, List<RepMetier.PluginMetier> PluginMetiers)
        {
            MetierFournisseur Resultat = new(PluginMetiers);
            // Single quotes in the number are doubled so the value stays inside the SQL string
            // literal. Unlike the tag loaders, this returns the object even when no supplier
            // matched.
            Resultat.Load(Contexte, new RepMetier.ChampWhere("fournisseur", $"fournisseur.no_fournisseur = '{No_Fournisseur?.Replace("'", "''")}'"));
            return Resultat;
        }


        public static MetierFournisseur LoadFromTagMeta(RepGestionBase.ContexteMetier Contexte, string tagmeta)
        {
            MetierFournisseur Resultat = new(null);
            Resultat.Load(Contexte, new RepMetier.ChampWhere("fournisseur", $"fournisseur.tagmeta = '{tagmeta?.Replace("'", "''")}'"));
            // IsCreation after Load means no row matched, and the method then returns null;
            // Importation relies on that null to create a new supplier.
            if (Resultat.IsCreation())
                return null;
            return Resultat;
        }


        public static MetierFournisseur LoadFromTag(RepGestionBase.ContexteMetier Contexte, string Tag)
        {
            MetierFournisseur Resultat = new(null);
            Resultat.Load(Contexte, new RepMetier.ChampWhere("fournisseur", $"fournisseur.tag = '{Tag?.Replace("'", "''")}'"));
            if (Resultat.IsCreation())
                return null;
            return Resultat;
        }

        /// <summary>
        /// Permet de sauvegarder le fournisseur si aucune marque a été ajouté au fournisseur on force la création d'une nouvelle marque
        /// </summary>
        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            // Runs only for a new supplier with ForceMarque set, so the brand and its link are in
            // place before the base save builds its instructions.
            if (_Fournisseur.IsCreation && _ForceMarque)
                AddMarque();
            base.Sauvegarde(ContexteMetier, Reload);
        }

        /// <summary>
        /// Permet de verifier si le fournisseur est valide pour la création
        /// </summary>
        [ErreurAttribut(@"1 : Le nom du fournisseur n'est pas défini
                         2 : Le pays du fournisseur n'est pas défini
                         3 : Le fournisseur n'a pas de marque
                         4 : Le fournisseur est protégée
                         101 : Le nom du contacte n'est pas défini
                         102 : Le pays du contacte n'est pas défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> Resultat = new();
            // Null and empty names both give code 1; a name made only of spaces is stored empty by
            // SetFournisseurNom, so it also gives code 1.
            if (GetFournisseurNom() == "" || GetFournisseurNom() == null)
                Resultat.Add(1);
            // A null country also gives 0 here, so it is reported as code 2.
            if (GetFournisseurNoPays() == 0)
                Resultat.Add(2);
            // Code 3 applies only to an existing supplier outside import with no rows in either
            // link collection. A new supplier is never rejected here, which leaves room for the
            // brand that ForceMarque creates during save.
            if (!_Importation && !_Fournisseur.IsCreation && _Fournisseur.GetTables("lien").Count == 0 && _Fournisseur.GetTables("lienfourmarque").Count == 0)
                Resultat.Add(3);

            // Each kept contact is checked by its own business object, and its codes (101 and 102
            // by the attribute above) are added to this list.
            List<ContactFournisseur> ListeContactFournisseur = GetContactFournisseur();
            foreach (ContactFournisseur ContactFournisseur in ListeContactFournisseur)
            {
                MetierContactFournisseur Metier_ContactFournisseur = CreateMetierContactFournisseur(ContactFournisseur.MagicRef);
                Resultat.AddRange(Metier_ContactFournisseur.ListCheckData(ContexteMetier));
            }
            // A protected supplier fails the check unless it is being imported, which is what lets
            // Importation save the records it marks protected.
            if (GetFournisseurProtected() && !_Importation)
            {
                Resultat.Add(4);
            }
            return Resultat;
        }
        /// <summary>
        /// Dans la passerelle est-ce que si l'affiliation est activé
        /// </summary>
        public bool IsAffiliationActiver()
        {
            // True only when an existing supplier moves affiliation from false to true in this
            // edit. A new supplier, or one already affiliated before, returns false.
            if (IsModification() && !(bool)_Fournisseur.GetOldValue("affiliation") && GetFournisseurAffiliation())
                return true;
            return false;
        }

        /// <summary>
        /// Creates at most one automatic brand. With no write-side link yet, it adds a link row and
        /// fills its brand child from the supplier. If a link already exists and a brand was
        /// created earlier, it only copies the supplier fields to it again.
        /// </summary>
        private void AddMarque()
        {
            // Uses the write-side link collection, found under the name lien, which is also what
            // ListCheckData counts for code 3.
            TClassTables Marques = _Fournisseur.GetTables("lien");
            if (Marques.Count == 0)
            {
                TClassTable Marque = Marques.AddNewClassTable();
                // The link row's marque child is the brand row that will be inserted; it is kept
                // in _MarqueAuto for later refreshes.
                _MarqueAuto = Marque.GetTable("marque");
                _AffectMarqueAuto();
                // When the supplier has no brand number yet, a hook on instruction building adds
                // an update of the supplier row, located by its magic number, with the no_marque
                // field of the new brand's insert instruction. The supplier then points at the
                // brand created in the same save.
                if (_Fournisseur["no_marque"] == null)
                    _Fournisseur.EvConstructionInstructions += (sender, e) =>
                    {
                        e.Instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("fournisseur",
                            new RepGestionBase.Replication.Field[] { _MarqueAuto.Instruction.Fields.ReturnObject("no_marque") },
                            _Fournisseur.MagicNumber));
                    };
            }
            else if (_MarqueAuto != null)
                _AffectMarqueAuto();
        }
        /// <summary>
        /// Copies the supplier's name, address lines, postal code, city, phones, fax, mail
        /// addresses and country onto the automatic brand, so that brand mirrors the supplier's
        /// values at the time of the call.
        /// </summary>
        private void _AffectMarqueAuto()
        {
            _MarqueAuto["nom"] = GetFournisseurNom();
            _MarqueAuto["adresse1"] = GetFournisseurAdresse1();
            _MarqueAuto["adresse2"] = GetFournisseurAdresse2();
            _MarqueAuto["adresse3"] = GetFournisseurAdresse3();
            _MarqueAuto["code_postal"] = GetFournisseurCodePostal();
            _MarqueAuto["ville"] = GetFournisseurVille();
            _MarqueAuto["tel1"] = GetFournisseurTel1();
            _MarqueAuto["tel2"] = GetFournisseurTel2();
            _MarqueAuto["fax"] = GetFournisseurFax();
            _MarqueAuto["mail_sc"] = GetFournisseurMailSC();
            _MarqueAuto["mail_sl"] = GetFournisseurMailSL();
            _MarqueAuto["mail_su"] = GetFournisseurMailSU();
            _MarqueAuto["no_pays"] = GetFournisseurNoPays();
        }

        #endregion

        /// <summary>
        /// Plain transfer object for suppliers and their brands, filled by Load and consumed by
        /// Importation.
        /// </summary>
        [Description("Fournisseur des produits")]
        public class Fournisseur
        {
            public class Marque
            {
                [Description("Clé primaire de la marque")]
                public long? NoMarque;

                [Description("Nom de la marque")]
                public string Nom;

                [Description("Adresse 1")]
                public string Adresse1;
                
                [Description("Adresse 2")]
                public string Adresse2;

                [Description("Adresse 3")]
                public string Adresse3;

                [Description("Code postal")]
                public string CodePostal;

                [Description("Ville")]
                public string Ville;

                [Description("Clé primaire de du pays, (Attention ne supporte que les pays par défaut du programme)")]
                public long? NoPays;

                [Description("Téléphone 1")]
                public string Tel1;

                [Description("Téléphone 2")]
                public string Tel2;

                [Description("Fax")]
                public string Fax;

                [Description("Etat de quarantaine")]
                public bool? Quarantaine;

                [Description("Date en UTC de la dernière modification")]
                public DateTime? LastModif;
            }

            [Description("Clé primaire du fournisseur")]
            public long? NoFournisseur;

            [Description("Nom du fournisseur")]
            public string Nom;

            [Description("Adresse 1")]
            public string Adresse1;

            [Description("Adresse 2")]
            public string Adresse2;

            [Description("Adresse 3")]
            public string Adresse3;

            [Description("Code postal")]
            public string CodePostal;

            [Description("Ville")]
            public string Ville;

            [Description("Clé primaire de du pays, (Attention ne supporte que les pays par défaut du programme)")]
            public long? NoPays;

            [Description("Téléphone 1")]
            public string Tel1;

            [Description("Téléphone 2")]
            public string Tel2;

            [Description("Fax")]
            public string Fax;

            [Description("Etat de quarantaine")]
            public bool? Quarantaine;

            [Description("Date en UTC de la dernière modification")]
            public DateTime? LastModif;

            [Description("Liste des marques")]
            public List<Marque> Marques = new();

            /// <summary>
            /// Returns suppliers whose own row or any linked brand changed at or after the given
            /// date. Each supplier is returned once and holds one Marque entry per linked brand.
            /// The m.no_marque is not null filter leaves out suppliers without brands.
            /// </summary>
            public static List<Fournisseur> Load(ContexteMetier ContexteMetier, DateTime? DateModif = default)
            {
                // With no date, 1900-01-01 is used, so every supplier that has a brand is
                // returned.
                if (DateModif == null)
                    DateModif = new DateTime(1900, 01, 01);
                List<Fournisseur> Fournisseurs = new();
                Fournisseur Fournisseur = new();
                // Both timestamps are truncated to whole seconds before being compared, and
                // quarantaine is turned into a boolean with != 0. The ORDER BY groups all of one
                // supplier's rows together, which the grouping in the callback depends on.
                ContexteMetier.SQLReader($@"SELECT f.no_fournisseur, f.nom, f.adresse1, f.adresse2, f.adresse3, f.code_postal, f.ville, f.no_pays, f.tel1, f.tel2, f.fax, f.quarantaine != 0, f.t_lastmodif,
                  m.no_marque, m.nom, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, m.no_pays, m.tel1, m.tel2, m.fax, m.quarantaine != 0, m.t_lastmodif
FROM  fournisseur as f
LEFT JOIN lienfourmarque as lf USING(no_fournisseur)
LEFT JOIN marque as m on(lf.no_marque = m.no_marque)
WHERE (date_trunc('seconds', f.t_lastmodif) >= '{StringSQL.FormatSQLDateTime((DateTime)DateModif)}' or date_trunc('seconds', m.t_lastmodif) >= '{StringSQL.FormatSQLDateTime((DateTime)DateModif)}')  and m.no_marque is not null
ORDER BY no_fournisseur", data =>
 {
     int Index = 0;
     // The first row always starts a supplier, because the starting object has a null number.
     // Later rows start a new supplier only when the number changes; otherwise Index skips the 13
     // supplier columns to reach the brand columns. Example: rows (10,A),(10,B),(11,C) give
     // supplier 10 with brands A and B, and supplier 11 with brand C.
     if (Fournisseur.NoFournisseur != data.DataReader.GetInt64(0))
     {
         Fournisseur = new();
         Fournisseur.NoFournisseur = data.DataReader.GetInt64(Index++);
         Fournisseur.Nom = data.DataReader.GetString(Index++);
         Fournisseur.Adresse1 = data.DataReader.GetString(Index++);
         Fournisseur.Adresse2 = data.DataReader.GetString(Index++);
         Fournisseur.Adresse3 = data.DataReader.GetString(Index++);
         Fournisseur.CodePostal = data.DataReader.GetString(Index++);
         Fournisseur.Ville = data.DataReader.GetString(Index++);
         Fournisseur.NoPays = data.DataReader.GetInt64(Index++);
         Fournisseur.Tel1 = data.DataReader.GetString(Index++);
         Fournisseur.Tel2 = data.DataReader.GetString(Index++);
         Fournisseur.Fax = data.DataReader.GetString(Index++);
         Fournisseur.Quarantaine = data.DataReader.GetBoolean(Index++);
         Fournisseur.LastModif = data.DataReader.GetDateTime(Index++);

         Fournisseurs.Add(Fournisseur);
     }
     else
         Index += 13;

     // Column 13 onward holds the brand, read in the same order as the supplier block, and the
     // brand is added to whichever supplier is current.
     Fournisseur.Marque Marque = new();
     Marque.NoMarque = data.DataReader.GetInt64(Index++);
     Marque.Nom = data.DataReader.GetString(Index++);
     Marque.Adresse1 = data.DataReader.GetString(Index++);
     Marque.Adresse2 = data.DataReader.GetString(Index++);
     Marque.Adresse3 = data.DataReader.GetString(Index++);
     Marque.CodePostal = data.DataReader.GetString(Index++);
     Marque.Ville = data.DataReader.GetString(Index++);
     Marque.NoPays = data.DataReader.GetInt64(Index++);
     Marque.Tel1 = data.DataReader.GetString(Index++);
     Marque.Tel2 = data.DataReader.GetString(Index++);
     Marque.Fax = data.DataReader.GetString(Index++);
     Marque.Quarantaine = data.DataReader.GetBoolean(Index++);
     Marque.LastModif = data.DataReader.GetDateTime(Index++);

     Fournisseur.Marques.Add(Marque);
 });
                return Fournisseurs;
            }

            /// <summary>
            /// Imports each supplier's brands first, then the supplier, linking it to the brands
            /// that saved. Failures are logged and do not stop the loop. The result is true when
            /// any brand or supplier save threw, and false when all succeeded.
            /// </summary>
            public static bool Importation(ContexteMetier ContexteMetier, List<Fournisseur> fournisseurs, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur)
            {
                bool Erreur = false;
                logger.ULog Log = ContexteMetier.Logs;
                Log.Info("Importation des fournisseurs : " + fournisseurs.Count.ToString());
                foreach (Fournisseur Fournisseur in fournisseurs)
                {
                    List<long> Marques = new();
                    foreach (Fournisseur.Marque Marque in Fournisseur.Marques)
                    {
                        // Checks that the brand's country exists locally. The number is inserted
                        // into the query with string.Format, and a missing number is formatted as
                        // an empty value.
                        RepGestionBase.ContexteMetier ContexteMetier2 = ContexteMetier;
                        string CmdSQL = "SELECT no_pays FROM pays WHERE no_pays = '{0}'";
                        long? NoPays = Marque.NoPays;
                        string str;
                        if (!NoPays.HasValue)
                        {
                            NoPays = Marque.NoPays;
                            str = null;
                        }
                        else
                            str = NoPays.GetValueOrDefault().ToString();
                        long? NoPays1 = (long?)ContexteMetier2.SQLReader(string.Format(CmdSQL, str));
                        // An unknown country is logged as a warning and replaced by the default
                        // country number, so a bad country never blocks the import.
                        if (!NoPays1.HasValue)
                        {
                            logger.ULog Log1 = ContexteMetier.Logs;
                            string error = "Le Pays n'a pas été trouvé : {0}";
                            object[] objArray = new object[1];
                            int index = 0;
                            NoPays = Marque.NoPays;
                            string str1;
                            if (!NoPays.HasValue)
                            {
                                NoPays = Marque.NoPays;
                                str1 = null;
                            }
                            else
                                str1 = NoPays.GetValueOrDefault().ToString();
                            objArray[index] = str1;
                            Log1.Warning(error, objArray);
                            NoPays1 = 1949696;
                        }
                        // Brands are matched by a tag that MetaCentral builds from the remote
                        // brand number and the licence ID of the server. With no match, a new
                        // brand is created and given that tag so later imports find it.
                        MetierMarque MetierMarque = MetierMarque.LoadFromTagMeta(ContexteMetier, MetaCentral.GetTag(Marque.NoMarque, EtatServeur.ServeurLicenceID));
                        if (MetierMarque == null)
                        {
                            MetierMarque = new MetierMarque();
                            MetierMarque.SetMarqueTagMeta(MetaCentral.GetTag(Marque.NoMarque, EtatServeur.ServeurLicenceID));
                        }
                        // Imported names carry the behaviour prefix of the server state; the brand
                        // is marked protected and flagged as an import.
                        MetierMarque.SetMarqueNom(EtatServeur.MetaComportement.Prefix + Marque.Nom);
                        MetierMarque.SetMarqueAdresse1(Marque.Adresse1);
                        MetierMarque.SetMarqueAdresse2(Marque.Adresse2);
                        MetierMarque.SetMarqueAdresse3(Marque.Adresse3);
                        MetierMarque.SetMarqueCodePostal(Marque.CodePostal);
                        MetierMarque.SetMarqueVille(Marque.Ville);
                        MetierMarque.SetMarqueTel1(Marque.Tel1);
                        MetierMarque.SetMarqueTel2(Marque.Tel2);
                        MetierMarque.SetMarqueFax(Marque.Fax);
                        MetierMarque.SetMarqueNoPays(NoPays1.Value);
                        MetierMarque.SetMarqueProtected(true);
                        MetierMarque._Importation = true;
                        try
                        {
                            logger.ULog Log1 = ContexteMetier.Logs;
                            string info = "Importation de marque : ";
                            NoPays = Marque.NoMarque;
                            string str1;
                            if (!NoPays.HasValue)
                            {
                                str1 = null;
                            }
                            else
                                str1 = NoPays.GetValueOrDefault().ToString();
                            Log1.Info(info + str1);
                            // Saved with Reload set before GetMarqueNoMarque reads the brand
                            // number to link. A brand whose save throws is only logged, so the
                            // supplier is saved without it.
                            MetierMarque.Sauvegarde(ContexteMetier, true);
                            Marques.Add(MetierMarque.GetMarqueNoMarque());
                            continue;
                        }
                        catch (Exception ex)
                        {
                            ContexteMetier.Logs.Error(ex);
                            Erreur = true;
                            continue;
                        }
                    }
                    // Same tag scheme as the brands, this time built from the remote supplier
                    // number. A null result means the supplier is new here.
                    MetierFournisseur MetierFournisseur = LoadFromTagMeta(ContexteMetier, MetaCentral.GetTag(Fournisseur.NoFournisseur, EtatServeur.ServeurLicenceID));

                    RepGestionBase.ContexteMetier ContexteMetier1 = ContexteMetier;
                    string CmdSQL1 = "SELECT no_pays FROM pays WHERE no_pays = '{0}'";
                    long? noPays = Fournisseur.NoPays;
                    string str2;
                    if (!noPays.HasValue)
                    {
                        noPays = Fournisseur.NoPays;
                        str2 = null;
                    }
                    else
                        str2 = noPays.GetValueOrDefault().ToString();
                    // Same country check and fallback to 1949696 as for the brands, applied to the
                    // supplier's own country.
                    long? NoPays2 = (long?)ContexteMetier1.SQLReader(string.Format(CmdSQL1, str2));
                    if (!NoPays2.HasValue)
                    {
                        logger.ULog Log1 = ContexteMetier.Logs;
                        string error = "Le Pays n'a pas été trouvé : {0}";
                        object[] objArray = new object[1];
                        int index = 0;
                        noPays = Fournisseur.NoPays;
                        string str1;
                        if (!noPays.HasValue)
                        {
                            noPays = Fournisseur.NoPays;
                            str1 = null;
                        }
                        else
                            str1 = noPays.GetValueOrDefault().ToString();
                        objArray[index] = str1;
                        Log1.Warning(error, objArray);
                        NoPays2 = 1949696;
                    }
                    // A new supplier is given its MetaCentral tag, so the next import finds it
                    // through LoadFromTagMeta instead of creating a duplicate.
                    if (MetierFournisseur == null)
                    {
                        MetierFournisseur = new MetierFournisseur();
                        MetierFournisseur.SetFournisseurTagMeta(MetaCentral.GetTag(Fournisseur.NoFournisseur, EtatServeur.ServeurLicenceID));
                    }

                    MetierFournisseur.SetFournisseurNom(EtatServeur.MetaComportement.Prefix + Fournisseur.Nom);
                    MetierFournisseur.SetFournisseurAdresse1(Fournisseur.Adresse1);
                    MetierFournisseur.SetFournisseurAdresse2(Fournisseur.Adresse2);
                    MetierFournisseur.SetFournisseurAdresse3(Fournisseur.Adresse3);
                    MetierFournisseur.SetFournisseurCodePostal(Fournisseur.CodePostal);
                    MetierFournisseur.SetFournisseurVille(Fournisseur.Ville);
                    MetierFournisseur.SetFournisseurTel1(Fournisseur.Tel1);
                    MetierFournisseur.SetFournisseurTel2(Fournisseur.Tel2);
                    MetierFournisseur.SetFournisseurFax(Fournisseur.Fax);
                    MetierFournisseur.SetFournisseurNoPays(NoPays2.Value);
                    MetierFournisseur.SetFournisseurProtected(true);
                    // The import flag is needed because the supplier was just marked protected:
                    // without it ListCheckData would report code 4, and code 3 for an existing
                    // supplier with no links.
                    MetierFournisseur._Importation = true;

                    // AddMarque returns the existing link when the brand is already linked, so a
                    // repeated import adds no duplicate links. Links that exist locally but are
                    // missing from the import are not removed.
                    foreach (long NoMarque in Marques)
                        MetierFournisseur.AddMarque(NoMarque);

                    try
                    {
                        logger.ULog Log1 = ContexteMetier.Logs;
                        string info = "Importation du fournisseur : ";
                        noPays = Fournisseur.NoFournisseur;
                        string str1;
                        if (!noPays.HasValue)
                        {
                            str1 = null;
                        }
                        else
                            str1 = noPays.GetValueOrDefault().ToString();
                        Log1.Info(info + str1);
                        // A failed supplier save is logged and sets the error flag, and the loop
                        // moves on to the next supplier.
                        MetierFournisseur.Sauvegarde(ContexteMetier);
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                        Erreur = true;
                    }
                }
                // True means at least one brand or supplier save threw during this run.
                return Erreur;
            }
        }

        /// <summary>
        /// How defective goods are handled for the supplier. The setter stores the int value and a
        /// null column reads back as Aucune.
        /// </summary>
        public enum GDefectueux
        {
            [Description("Aucune gestion des défectueux")]
            Aucune = 0,
            [Description("Bon de destruction des défectueux")]
            Ajutement = 1,
            [Description("Retour fournisseur des défectueux")]
            RetourFour = 2
        }

        #region ClassInterne
        /// <summary>
        /// Read-only view over one contact row. GetContactFournisseur builds one per kept contact,
        /// and MagicRef is the key the supplier's contact methods take.
        /// </summary>
        public class ContactFournisseur : MetierData, IContact
        {
            private TClassTable _ContactFournisseur;

            public MagicNumber MagicRef
            {
                get
                {
                    return _ContactFournisseur.MagicNumber;
                }
            }

            /// <summary>
            /// Holds the row it is given and passes it to MetierData, so reads go through the same
            /// row as the supplier's contact collection.
            /// </summary>
            internal ContactFournisseur(TClassTable ContactMarque) : base(ContactMarque)
            {
                _ContactFournisseur = ContactMarque;
            }

            #region Accesseur
            #region ReadValue
            public string Nom
            {
                get
                {
                    return (string)_ContactFournisseur["nom"];
                }
            }

            public string Prenom
            {
                get
                {
                    return (string)_ContactFournisseur["prenom"];
                }
            }

            public string Adresse1
            {
                get
                {
                    return (string)_ContactFournisseur["adresse1"];
                }
            }

            public string Adresse2
            {
                get
                {
                    return (string)_ContactFournisseur["adresse2"];
                }
            }

            public string Adresse3
            {
                get
                {
                    return (string)_ContactFournisseur["adresse3"];
                }
            }

            public string Code_Postal
            {
                get
                {
                    return (string)_ContactFournisseur["code_postal"];
                }
            }

            public string Ville
            {
                get
                {
                    return (string)_ContactFournisseur["ville"];
                }
            }

            /// <summary>
            /// Country name and province come from the contact's pays child table rather than from
            /// the contact row.
            /// </summary>
            public string Pays
            {
                get
                {
                    return (string)_ContactFournisseur.GetTable("pays")["pays"];
                }
            }

            public string Province
            {
                get
                {
                    return (string)_ContactFournisseur.GetTable("pays")["province"];
                }
            }

            public string Tel1
            {
                get
                {
                    return (string)_ContactFournisseur["tel1"];
                }
            }

            public string Tel2
            {
                get
                {
                    return (string)_ContactFournisseur["tel2"];
                }
            }

            public string Tel3
            {
                get
                {
                    return (string)_ContactFournisseur["tel3"];
                }
            }

            public string Fax
            {
                get
                {
                    return (string)_ContactFournisseur["fax"];
                }
            }

            public string Mail1
            {
                get
                {
                    return (string)_ContactFournisseur["mail1"];
                }
            }

            public string Mail2
            {
                get
                {
                    return (string)_ContactFournisseur["mail2"];
                }
            }
            /// <summary>
            /// Unboxes directly to the enum, so the quarantaine column must hold a value.
            /// </summary>
            public TypeQuarantaine Quarantaine { get => (TypeQuarantaine)_ContactFournisseur["quarantaine"]; }

            #endregion
            #endregion
        }
        #endregion

        #region Reference
        /// <summary>
        /// Ref de Fournisseur
        /// </summary>
        private class Ref_Fournisseur : TRefTable
        {
            /// <summary>
            /// The construction hook attaches three collections to each supplier row: contacts,
            /// read-side brand links and write-side brand links. It then sets starting column
            /// values, for example mult 2, franco 0 and coef_pa 1, and forbids access to
            /// quarantaine.
            /// </summary>
            public Ref_Fournisseur() : base("fournisseur")
            {
                base.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    new TClassTables(e.Parent, new MetierContactFournisseur.Ref_ContactFournisseur());
                    new TClassTables(e.Parent, new Ref_LienFourMarqueR());
                    new TClassTables(e.Parent, new Ref_LienFourMarqueW());

                    e.Parent.SetLecture("mult", (decimal)2);
                    // Supplier rows managed here never read or write quarantaine; contacts still
                    // carry their own quarantine column, which GetContactFournisseur checks.
                    e.Parent.Comportement.Force(TypeRW.Forbidden, "quarantaine");
                    e.Parent.SetLecture("franco", 0m);
                    e.Parent.SetLecture("code_compta", "");
                    e.Parent.SetLecture("code_client", "");
                    e.Parent.SetLecture("gdefecteux", 1);
                    e.Parent.SetLecture("affiliation", false);
                    e.Parent.SetLecture("gln", "");
                    e.Parent.SetLecture("siret", "");
                    e.Parent.SetLecture("coef_pa", 1m);
                };
            }
        }
        /// <summary>
        /// Ref de LienFourMarque en lecture
        /// </summary>
        private class Ref_LienFourMarqueR : TRefTable
        {
            /// <summary>
            /// Read-side links: TypeInsWrite is Forbidden, and each link reaches its brand through
            /// Ref_MarqueR, which exposes only no_marque.
            /// </summary>
            public Ref_LienFourMarqueR() : base("lienfourmarque")
            {
                TypeInsWrite = TypeInsWrite.Forbidden;
                base.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    new TClassTable(e.Parent, new Ref_MarqueR());
                };
            }
        }
        /// <summary>
        /// Ref de Marque quotée + MagicNumber en lecture
        /// </summary>
        private class Ref_MarqueR : TRefTable
        {
            /// <summary>
            /// The brand is joined under the alias mar and opened for reading. Its hook then
            /// forbids every column and re-allows only no_marque, which is all GetMarques and
            /// AddMarque read.
            /// </summary>
            public Ref_MarqueR() : base("marque", "mar")
            {
                TypeRW = TypeRW.Read;
                base.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    e.Parent.Comportement.ForceAll(TypeRW.Forbidden);
                    e.Parent.Comportement.Force(TypeRW.Read, "no_marque");
                };
            }
        }
        /// <summary>
        /// Ref de LienFourMarque en ecriture
        /// </summary>
        private class Ref_LienFourMarqueW : TRefTable
        {
            /// <summary>
            /// Write-side links, reached under the name lien: each has a writable marque child,
            /// where the private AddMarque creates the automatic brand.
            /// </summary>
            public Ref_LienFourMarqueW() : base("lienfourmarque", "lien")
            {
                TypeInsWrite = TypeInsWrite.Forbidden;
                TypeRW = TypeRW.Write;
                base.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    new TClassTable(e.Parent, new Ref_MarqueW());
                };
            }
        }
        /// <summary>
        /// Ref de Marque quotée + MagicNumber en ecriture
        /// </summary>
        private class Ref_MarqueW : TRefTable
        {
            /// <summary>
            /// Brand rows written through the links can set every column except quarantaine, which
            /// stays forbidden as on the supplier row.
            /// </summary>
            public Ref_MarqueW() : base("marque")
            {
                TypeRW = TypeRW.Write;
                base.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    e.Parent.Comportement.Force(TypeRW.Forbidden, "quarantaine");
                };
            }
        }
        #endregion
    }
}
