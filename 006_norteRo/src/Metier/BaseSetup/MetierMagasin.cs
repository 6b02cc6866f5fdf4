/*
 * Manages one store record (the magasin table) and also provides read-only store lists and web
 * query projections. MetierMagasin wraps a single row held in _Magasin. Typed getters and
 * normalising setters read and write that row, static factories load, create or clone a store, and
 * handlers registered in the constructor run around load and save. Those handlers link the store
 * parameters, load the country, write NF525 audit entries and renumber the display order.
 * ListCheckData validates the row before a save, and cMagasin adds revision-entity instructions to
 * the write when identity fields change. The nested Ref_ classes describe how the magasin,
 * magasinphoto and sequencephoto tables are read and written, the Api and WebConnect classes map
 * columns for paged web queries, and Magasins caches the stores it reads, indexed by code and by
 * number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using IOLicence;
using logger;
using LoadResources;
using ralrifen_Systeme.Parametre;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using RepMetier;
using static TemplateObjet.API.FormatDate;
using TemplateObjet.ParamsControl;
using WebServiceCore.SQL;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Works on one store row at a time: the row object is created in NewClass and kept in
    /// _Magasin, so the getters and setters below all read or write that single row, while the base
    /// class drives load, save and checks through the overrides.
    /// </summary>
    public class MetierMagasin : CMetier
    {
        #region Variables privées pour la classe MetierMagasin connue par le métier
        /// <summary>
        /// The store row. It is assigned in NewClass and read by the accessors and by the load and
        /// save handlers, so it must exist before any of them runs.
        /// </summary>
        private TClassTable _Magasin;
        /// <summary>
        /// Stays null unless the constructor received both a licence and a parameter set, which is
        /// why each use below checks it for null first.
        /// </summary>
        private MetierParametre _MetierParametre = null;
        private IOLicence.IOLicence _Licence;
        private ParamsSet _Set;
        /// <summary>
        /// The country object, reloaded after each load from the store's no_pays. IsAlgerie reads
        /// it and returns false while it is null, for example before any load.
        /// </summary>
        private ralrifen_Systeme.MetierPays _MetierPays = null;


        /// <summary>
        /// May return null; see _MetierParametre.
        /// </summary>
        public MetierParametre MetierParametre
        {
            get
            {
                return _MetierParametre;
            }
        }
        #endregion

        #region Constructeurs
        /// <summary>
        /// Private shortcut that passes a null plugin list to the public constructor.
        /// </summary>
        private MetierMagasin(IOLicence.IOLicence Licence, ParamsSet Set) : this(null, Licence, Set)
        {
        }

        /// <summary>
        /// Licence and set are optional. When both are given, a parameter object scoped to this
        /// store is built and its plugin is added; otherwise the store works without parameters.
        /// </summary>
        public MetierMagasin(List<PluginMetier> PluginMetiers = null, IOLicence.IOLicence Licence = null, ParamsSet Set = null) : base(PluginMetiers, false)
        {
            TransactionClient = true;
            RepPriorities = RepPriorities.NORMAL;
            SegmentationMagasin = false;
            _Licence = Licence;
            _Set = Set;
            if ((Set != null) && (Licence != null))
            {
                // The parameter object starts with empty profile and store numbers. The after-load
                // handler below fills No_Magasin once the row's number is known, and cloning
                // clears it again.
                _MetierParametre = new MetierParametre(Licence, Set, new MetierParametre.ParamLocationParam(ParamLocation.Location), "", "", false);
                _MetierParametre.No_Profil = "";
                _MetierParametre.No_Magasin = "";
                this.AddPlugin(_MetierParametre.CreatePluginMetier("magasin"));
            }
            NewMetier();
            // After a load, ties the parameter object to the loaded store number, converted to a
            // string.
            EvApresLoad += (sender, e) => { if (_MetierParametre != null) _MetierParametre.No_Magasin = Convert.ToString(_Magasin["no_magasin"]); };
            // Shared by the before-save and after-save handlers: they hold the exterieur and
            // enpvht values from before the save so that the after-save handler can audit a
            // change. They are captured once per instance. When no old value is recorded, they
            // keep what they held after the previous save, which is false at first.
            bool extold = false;
            bool enpvhtold = false;
            // Reloads the country from no_pays on every load, so IsAlgerie reflects the stored
            // country.
            EvApresLoad += (sender, e) => { _MetierPays = ralrifen_Systeme.MetierPays.LoadFromPays(e.ContexteMetier, GetMagasinNoPays()); };
            EvAvantSauvegarde += (sender, e) =>
            {
                // Captures the pre-save values. The null test avoids unboxing an old value that
                // was never recorded.
                if (_Magasin.GetOldValue("exterieur") != null) extold = (bool)_Magasin.GetOldValue("exterieur");
                if (_Magasin.GetOldValue("enpvht") != null) enpvhtold = (bool)_Magasin.GetOldValue("enpvht");
                // IsCanada runs before every save, so iscanada is stored with the row. For a store
                // whose country is in its list, enpvht is forced to true before the row is
                // written.
                IsCanada();
            };
            EvApresSauvegarde += (sender, e) =>
            {
                // A change of exterieur or enpvht is written as an NF525 parameter-change audit
                // entry. The entry is labelled with the store code and carries the old and new
                // values as strings. Example: a store with code 12 switched to exterieur logs the
                // label for store 12 with False then True.
                if (extold != GetMagasinExterieur()) e.ContexteMetier.Logs.NF525.Audit270_ModificationParametre(LoadPack.StringFormat("Magasin {0} de vente extérieur", GetMagasinCodeMagasin()), extold.ToString(), GetMagasinExterieur().ToString());
                if (enpvhtold != GetMagasinEnPvht()) e.ContexteMetier.Logs.NF525.Audit270_ModificationParametre(LoadPack.StringFormat("Magasin {0} de vente en PVHT", GetMagasinCodeMagasin()), enpvhtold.ToString(), GetMagasinEnPvht().ToString());
            };
            // Runs after the row is written but before commit.
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                // Applies when IsPrimaryKey is false, the same condition under which
                // SetMagasinCodeMagasin accepts a code. The existing stores are renumbered by
                // their current ordermagasin, and this row, addressed by its magic field, is
                // placed last; see SetOrderMagasin.
                if (_Magasin.IsPrimaryKey == false)
                    SetOrderMagasin(e.ContexteMetier, e.ContexteMetier.SqlList<long>("SELECT no_magasin FROM magasin ORDER BY ordermagasin"), _Magasin.GetMagicField("no_magasin"));
                // Moving the store to another company is recorded as an NF525 audit entry.
                if (_Magasin.GetIsModifDonnee("no_societe"))
                {
                    e.ContexteMetier.Logs.NF525.Audit128_Changementassujett("Changement de société du magasin");
                }
                // A country change is audited with the new country number.
                if (_Magasin.GetIsModifDonnee("no_pays"))
                {
                    e.ContexteMetier.Logs.NF525.AuditFonctionEditeur(FonctionEditeurAuditNF525.F_170, GetMagasinNoPays().ToString());
                }

            };
        }

        /// <summary>
        /// Permet de savoir si on est Canada
        /// </summary>
        /// <returns></returns>
        public bool IsCanada()
        {
            // The stored iscanada flag acts as a cache. Once it is non-null it is returned as is,
            // so a later change of no_pays does not recompute it here.
            bool isCanada = false;
            if (_Magasin["iscanada"] == null)
            {
                // Stores false first, so the flag is set even when the country is not in the list.
                _Magasin["iscanada"] = isCanada;
                // The list is compared with GetMagasinNoPays, whose unboxing cast throws if
                // no_pays is null.
                if (new List<long> { 589824L, 638976L, 655360L, 720896L, 704512L, 688128L, 606208L, 671744L, 573440L, 737280L, 622592L, 4096000L, 4112384L }.Contains(GetMagasinNoPays()))
                {
                    isCanada = true;
                    _Magasin["iscanada"] = isCanada;
                    // A store detected as Canadian is switched to enpvht. Because this runs before
                    // save, the value is written with the row and the after-save audit sees the
                    // change from false to true.
                    SetMagasinEnPvht(true);
                }
            }
            else
            {
                isCanada = (bool)_Magasin["iscanada"];
            }
            return isCanada;
        }

        public bool IsAlgerie()
        {
            // Returns false until a country has been loaded by the after-load handler. This is the
            // case, for example, on a store from CreateMetierMagasin, which sets no_pays without
            // loading.
            if (_MetierPays == null) return false;
            // A match on any one of five identifiers is enough: the internal country number, the
            // culture code, the numeric ISO 3166 code, or the two- or three-letter ISO code.
            return _MetierPays.GetNoPays() == 65536L
                || _MetierPays.GetPaysCodeISO() == "ar-DZ"
                || _MetierPays.GetPaysCodeISO3166n1() == Convert.ToInt16("12")
                || _MetierPays.GetPaysCodeISO3166a2() == "dz"
                || _MetierPays.GetPaysCodeISO3166a3() == "dza";
        }

        /// <summary>
        /// Called by the base class to build the row objects. It also stores the row in _Magasin,
        /// which all accessors depend on, and returns it as the single table of this business
        /// object.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Magasin = new cMagasin(Parent, ContexteCMetier);
            return new TClassTable[] { _Magasin };
        }
        #endregion

        #region Variables publiques et retournants les variables de la classe MetierMagasin vers le métier
        /// <summary>
        /// Trimmed on write, so a null value throws. ListCheckData compares it with the company's
        /// SIRET.
        /// </summary>
        public string Siret
        {
            get { return (string)_Magasin["siret"]; }
            set { _Magasin["siret"] = value.Trim(); }
        }

        /// <summary>
        /// Uses Convert.ToInt16, so a null code reads as 0 instead of throwing. The unboxing casts
        /// in the getters below behave differently: they throw when the field is null or holds
        /// another type.
        /// </summary>
        public short GetMagasinCodeMagasin()
        {
            return Convert.ToInt16(_Magasin["code_magasin"]);
        }
        public short GetMagasinOrderMagasin()
        {
            return Convert.ToInt16(_Magasin["ordermagasin"]);
        }
        public bool GetMagasinExterieur()
        {
            return (bool)_Magasin["exterieur"];
        }
        public bool GetMagasinEnPvht()
        {
            return (bool)_Magasin["enpvht"];
        }
        public long GetMagasinNoRevEntiter()
        {
            return (long)_Magasin["no_rev_entite"];
        }
        /// <summary>
        /// Nullable: null means the store has no depot store. IsNoMagasinDepot tests the same
        /// field.
        /// </summary>
        public long? GetMagasinNoMagasinDepot()
        {
            return (long?)_Magasin["code_depot"];
        }
        public long GetMagasinNoSociete()
        {
            return (long)_Magasin["no_societe"];
        }
        public string GetMagasinNom()
        {
            return (string)_Magasin["nom"];
        }
        public string GetMagasinSociete()
        {
            return (string)_Magasin["t_nomsociete"];
        }
        public string GetMagasinAdresse1()
        {
            return (string)_Magasin["adresse1"];
        }
        public string GetMagasinAdresse2()
        {
            return (string)_Magasin["adresse2"];
        }
        public string GetMagasinAdresse3()
        {
            return (string)_Magasin["adresse3"];
        }
        public string GetMagasinCodePostal()
        {
            return (string)_Magasin["code_postal"];
        }
        public string GetMagasinVille()
        {
            return (string)_Magasin["ville"];
        }
        public string GetMagasinTel1()
        {
            return (string)_Magasin["tel1"];
        }

        public string GetMagasinTel2()
        {
            return (string)_Magasin["tel2"];
        }

        public string GetMagasinTel3()
        {
            return (string)_Magasin["tel3"];
        }

        public string GetMagasinFax()
        {
            return (string)_Magasin["fax"];
        }
        public string GetMagasinMail1()
        {
            return (string)_Magasin["mail1"];
        }
        public string GetMagasinWeb1()
        {
            return (string)_Magasin["web1"];
        }
        public long GetMagasinNoPays()
        {
            return (long)_Magasin["no_pays"];
        }
        public long GetMagasinNoMonnaies()
        {
            return (long)_Magasin["no_monnaies"];
        }
        /// <summary>
        /// Returned as object because the secondary currency is optional: the field holds either
        /// null or a boxed long, as SetMagasinNoMonnaiesSD enforces.
        /// </summary>
        public Object GetMagasinNoMonnaiesSD()
        {
            return (_Magasin["no_double_monnaie"]);
        }
        /// <summary>
        /// Enum getters unbox the stored value directly into the enum; the matching setters store
        /// the enum as int.
        /// </summary>
        public MagasinSituationsGeo GetMagasinSituationGeo()
        {
            return (MagasinSituationsGeo)_Magasin["situationgeo"];
        }
        public long GetMagasinNoMagasin()
        {
            return (long)_Magasin["no_magasin"];
        }
        /// <summary>
        /// Uses 'as', so a missing or non-string value gives null.
        /// </summary>
        public string GetMagasinLibFacturation()
        {
            return (_Magasin["fact_lib"] as string);
        }

        public JourBase GetMagasinJourOuverture()
        {
            return (JourBase)_Magasin["jourouverture"];
        }

        public MagasinTailles GetMagasinTaille()
        {
            return (MagasinTailles)_Magasin["taille"];
        }

        public MagasinAttributes GetMagasinAttrs()
        {
            return (MagasinAttributes)_Magasin["attrs"];
        }

        /// <summary>
        /// Looks up the first photo row of the requested type and returns its sequence, which may
        /// itself be null. A missing row, or a first matching row marked for deletion, gives 0
        /// instead.
        /// </summary>
        public long? GetMagasinPhoto(LogoMagasin LogoMagasin)
        {
            TClassTables Tables = (TClassTables)_Magasin.GetTables("magasinphoto");

            foreach (TClassTable T in Tables)
            {
                if ((LogoMagasin)T["type"] == LogoMagasin)
                {
                    if (T.A_Supprimer) break;

                    return (long?)T["no_sequencephoto"];
                }
            }
            return 0;
        }
        public string GetMagasinCodeFederal()
        {
            return ((string)_Magasin["codefederal"]);
        }

        public string GetMagasinCodeProvinciale()
        {
            return ((string)_Magasin["codeprovinciale"]);
        }
        #endregion

        #region Champs call et set de la table magasin
        /// <summary>
        /// SetLongitude - Permet de modifier la longitude du magasin
        /// </summary>
        public string Longitude
        {
            set
            {
                _Magasin["longitude"] = value;
            }
            get
            {
                return (string)_Magasin["longitude"];
            }
        }
        /// <summary>
        /// SetLatitude - Permet de modifier la latitude du magasin
        /// </summary>
        public string Latitude
        {
            set
            {
                _Magasin["latitude"] = value;
            }
            get
            {
                return (string)_Magasin["latitude"];
            }
        }
        /// <summary>
        /// SetDimanche_hd - Permet de modifier l'heure de début de la journée du dimanche.
        /// </summary>
        public string Dimanche_hd
        {
            set
            {
                // The opening hours are plain strings, stored as given with no trimming or format
                // check. The Horaires column of the web classes concatenates them as start-end for
                // each open day.
                _Magasin["dimanche_hd"] = value;
            }
            get
            {
                return (string)_Magasin["dimanche_hd"];            
            }
        }
        /// <summary>
        /// SetDimanche_hf - Permet de modifier l'heure de fin de la journée du dimanche.
        /// </summary>
        public string Dimanche_hf
        {
            set
            {
                _Magasin["dimanche_hf"] = value;
            }
            get
            {
                return (string)_Magasin["dimanche_hf"];
            }
        }
        /// <summary>
        /// SetSamedi_hd - Permet de modifier l'heure de début de la journée du samedi.
        /// </summary>
        public string Samedi_hd
        {
            set
            {
                _Magasin["samedi_hd"] = value;
            }
            get
            {
                return (string)_Magasin["samedi_hd"];
            }
        }
        /// <summary>
        /// SetSamedi_hf - Permet de modifier l'heure de fin de la journée du samedi.
        /// </summary>
        public string Samedi_hf
        {
            set
            {
                _Magasin["samedi_hf"] = value;
            }
            get
            {
                return (string)_Magasin["samedi_hf"];
            }
        }
        /// <summary>
        /// SetVendredi_hd - Permet de modifier l'heure de début de la journée du vendredi.
        /// </summary>
        public string Vendredi_hd
        {
            set
            {
                _Magasin["vendredi_hd"] = value;
            }
            get
            {
                return (string)_Magasin["vendredi_hd"];
            }
        }
        /// <summary>
        /// SetVendredi_hf - Permet de modifier l'heure de fin de la journée du vendredi.
        /// </summary>
        public string Vendredi_hf
        {
            set
            {
                _Magasin["vendredi_hf"] = value;
            }
            get
            {
                return (string)_Magasin["vendredi_hf"];
            }
        }
        /// <summary>
        /// SetJeudi_hd - Permet de modifier l'heure de début de la journée du jeudi.
        /// </summary>
        public string Jeudi_hd
        {
            set
            {
                _Magasin["jeudi_hd"] = value;
            }
            get
            {
                return (string)_Magasin["jeudi_hd"];
            }
        }
        /// <summary>
        /// SetJeudi_hf - Permet de modifier l'heure de fin de la journée du jeudi.
        /// </summary>
        public string Jeudi_hf
        {
            set
            {
                _Magasin["jeudi_hf"] = value;
            }
            get
            {
                return (string)_Magasin["jeudi_hf"];
            }
        }
        /// <summary>
        /// SetMercredi_hd - Permet de modifier l'heure de début de la journée du mercredi.
        /// </summary>
        public string Mercredi_hd
        {
            set
            {
                _Magasin["mercredi_hd"] = value;
            }
            get
            {
                return (string)_Magasin["mercredi_hd"];
            }
        }
        /// <summary>
        /// SetMercredi_hf - Permet de modifier l'heure de fin de la journée du mercredi.
        /// </summary>
        public string Mercredi_hf
        {
            set
            {
                _Magasin["mercredi_hf"] = value;
            }
            get
            {
                return (string)_Magasin["mercredi_hf"];
            }
        }
        /// <summary>
        /// SetMardi_hd - Permet de modifier l'heure de début de la journée du mardi.
        /// </summary>
        public string Mardi_hd
        {
            set
            {
                _Magasin["mardi_hd"] = value;
            }
            get
            {
                return (string)_Magasin["mardi_hd"];
            }
        }
        /// <summary>
        /// SetMardi_hf - Permet de modifier l'heure de fin de la journée du mardi.
        /// </summary>
        public string Mardi_hf
        {
            set
            {
                _Magasin["mardi_hf"] = value;
            }
            get
            {
                return (string)_Magasin["mardi_hf"];
            }
        }
        /// <summary>
        /// SetLundi_hd - Permet de modifier l'heure de début de la journée du lundi.
        /// </summary>
        public string Lundi_hd
        {
            set
            {
                _Magasin["lundi_hd"] = value;
            }
            get
            {
                return (string)_Magasin["lundi_hd"];
            }
        }
        /// <summary>
        /// SetLundi_hf - Permet de modifier l'heure de fin de la journée du lundi.
        /// </summary>
        public string Lundi_hf
        {
            set
            {
                _Magasin["lundi_hf"] = value;
            }
            get
            {
                return (string)_Magasin["lundi_hf"];
            }
        }

        /// <summary>
        /// Trims before storing, so a null argument throws. The same holds for every setter below
        /// that calls Trim.
        /// </summary>
        public void SetMagasinCodeFederal(string codefederal)
        {
            _Magasin["codefederal"] = codefederal.Trim();
        }

        public void SetMagasinCodeProvinciale(string codeprovinciale)
        {
            _Magasin["codeprovinciale"] = codeprovinciale.Trim();
        }

        /// <summary>
        /// Besides direct calls, IsCanada sets this to true for Canadian stores before each save.
        /// </summary>
        public void SetMagasinEnPvht(bool EnPvht)
        {
            _Magasin["enpvht"] = EnPvht;
        }

        public void SetMagasinExterieur(bool Exterieur)
        {
            _Magasin["exterieur"] = Exterieur;
        }

        /// <summary>
        /// Writes only when IsPrimaryKey is false; otherwise the call does nothing and raises no
        /// error. A valid code also becomes the display order, which the before-commit handler
        /// later renumbers.
        /// </summary>
        public void SetMagasinCodeMagasin(short CodeMagasin)
        {
            if (_Magasin.IsPrimaryKey == false)
            {
                // Inclusive range check: 0 and 10000 are accepted and 10001 throws. A short allows
                // values up to 32767, so the bound is enforced only here.
                if (CodeMagasin >= 0 && CodeMagasin <= 10000)
                {
                    _Magasin["code_magasin"] = CodeMagasin;
                    SetMagasinOrderMagasin(CodeMagasin);
                }
                else
                {
                    throw new UEG_Exception((int)TypeErreur.DonneeInvalide, LoadPack.StringFormat("La valeur de code_magasin ne peut être : {0}. Elle doit être comprise entre 0 et 10 000", CodeMagasin));
                }
            }
        }

        public void SetMagasinOrderMagasin(short ordermagasin)
        {
            _Magasin["ordermagasin"] = ordermagasin;
        }

        /// <summary>
        /// Accepts only null or a boxed long. Passing an int such as 5 throws even though the
        /// number itself is valid, so callers convert with Convert.ToInt64 first, as
        /// CreateMetierMagasin does.
        /// </summary>
        public void SetMagasinNoMagasinDepot(object No_Magasin)
        {
            if (No_Magasin == null || No_Magasin is long)
            {
                _Magasin["code_depot"] = No_Magasin;
            }
            else
                throw new UEG_Exception((int)TypeErreur.DonneeInvalide, LoadPack.Translate("La valeur de no_magasin ne peut être qu'un long ou null"));
        }

        /// <summary>
        /// Unlike the depot and secondary currency setters, this one does no type check, yet
        /// GetMagasinNoSociete later unboxes the value as long.
        /// </summary>
        public void SetMagasinNoSociete(object No_Societe)
        {
            _Magasin["no_societe"] = No_Societe;
        }

        /// <summary>
        /// Name, postcode, town, web address and mail are also lowercased, so reads return the
        /// lowercase form.
        /// </summary>
        public void SetMagasinNom(string Nom)
        {
            _Magasin["nom"] = Nom.Trim().ToLower();
        }

        public void SetMagasinAdresse1(string Adresse1)
        {
            _Magasin["adresse1"] = Adresse1.Trim();
        }

        public void SetMagasinAdresse2(string Adresse2)
        {
            _Magasin["adresse2"] = Adresse2.Trim();
        }

        public void SetMagasinAdresse3(string Adresse3)
        {
            _Magasin["adresse3"] = Adresse3.Trim();
        }

        public void SetMagasinCodePostal(string Code_Postal)
        {
            _Magasin["code_postal"] = Code_Postal.Trim().ToLower();
        }

        public void SetMagasinVille(string Ville)
        {
            _Magasin["ville"] = Ville.Trim().ToLower();
        }

        /// <summary>
        /// Phone and fax numbers are trimmed and then passed through StringSQL.PhoneNumberToSQL
        /// before they are stored.
        /// </summary>
        public void SetMagasinTel1(string Tel1)
        {
            _Magasin["tel1"] = StringSQL.PhoneNumberToSQL(Tel1.Trim());
        }

        public void SetMagasinTel2(string Tel2)
        {
            _Magasin["tel2"] = StringSQL.PhoneNumberToSQL(Tel2.Trim());
        }

        public void SetMagasinTel3(string Tel3)
        {
            _Magasin["tel3"] = StringSQL.PhoneNumberToSQL(Tel3.Trim());
        }

        public void SetMagasinFax(string Fax)
        {
            _Magasin["fax"] = StringSQL.PhoneNumberToSQL(Fax.Trim());
        }

        public void SetMagasinWeb1(string Web1)
        {
            _Magasin["web1"] = Web1.Trim().ToLower();
        }

        public void SetMagasinMail1(string Mail1)
        {
            _Magasin["mail1"] = Mail1.Trim().ToLower();
        }

        /// <summary>
        /// Called without an argument, stores the default country number.
        /// </summary>
        public void SetMagasinNoPays(long No_Pays = 1949696L)
        {
            _Magasin["no_pays"] = No_Pays;
        }

        public void SetMagasinNoMonnaies(long No_Monnaies)
        {
            _Magasin["no_monnaies"] = No_Monnaies;
        }
        
        /// <summary>
        /// Same rule as SetMagasinNoMagasinDepot: null clears the secondary currency and any
        /// non-long value throws.
        /// </summary>
        public void SetMagasinNoMonnaiesSD(Object No_Monnaies)
        {
            if (No_Monnaies == null || No_Monnaies is long)
            {
                
                _Magasin["no_double_monnaie"] = No_Monnaies;
            }
            else
                throw new UEG_Exception((int)TypeErreur.DonneeInvalide, LoadPack.Translate("La valeur de No_Monnaies ne peut être qu'un long ou null"));
        }
        
        public void SetMagasinSituationGeo(MagasinSituationsGeo MagasinSituationsGeo)
        {
            _Magasin["situationgeo"] = (int)MagasinSituationsGeo;
        }

        public void SetMagasinJourOuverture(JourBase Jour)
        {
            _Magasin["jourouverture"] = (int)Jour;
        }

        public void SetMagasinTaille(MagasinTailles MagasinTailles)
        {
            _Magasin["taille"] = (int)MagasinTailles;
        }

        public void SetMagasinAttrs(MagasinAttributes MagasinAttributes)
        {
            _Magasin["attrs"] = (int)MagasinAttributes;
        }

        /// <summary>
        /// Keeps the photo row of one type in step with the given sequence. An existing row is
        /// deleted for a null or 0 sequence, otherwise restored and updated. A new row is added
        /// only when no row of that type exists.
        /// </summary>
        public void SetMagasinPhoto(LogoMagasin LogoMagasin, long? No_SequencePhoto)
        {
            bool Trouve = false;
            TClassTables Tables = (TClassTables)_Magasin.GetTables("magasinphoto");

            foreach (TClassTable T in Tables)
            {
                if ((LogoMagasin)T["type"] == LogoMagasin)
                {
                    Trouve = true;

                    // Null and 0 both mean no photo.
                    if (No_SequencePhoto == null || No_SequencePhoto == 0)
                    {
                        T.Delete();
                    }
                    else
                    {
                        // Restore undoes a pending delete, so setting a photo after clearing it in
                        // the same edit reuses the row instead of adding a second one.
                        T.Restore();
                        T["no_sequencephoto"] = No_SequencePhoto;
                    }

                    // Only the first row of the type is handled, which matches GetMagasinPhoto
                    // reading only the first.
                    break;
                }
            }

            if (Trouve == false)
            {
                // A null or zero sequence is skipped here, so no row is added when none exists
                // yet.
                if (No_SequencePhoto != null && No_SequencePhoto != 0)
                {
                    // The type is stored as int, matching the cast used when it is read back.
                    TClassTable TClass = Tables.AddNewClassTable();
                    TClass["type"] = (int)LogoMagasin;
                    TClass["no_sequencephoto"] = No_SequencePhoto;
                }
            }
        }

        public void SetMagasinLibFacturation(string FactLib)
        {
            _Magasin["fact_lib"] = FactLib.Trim();
        }

        /// <summary>
        /// True when a depot store is set; this tells a null depot from a set one.
        /// </summary>
        public bool IsNoMagasinDepot()
        {
            return _Magasin["code_depot"] != null;
        }
        public bool IsNoMonnaiesSD()
        {
            return _Magasin["no_double_monnaie"] != null;
        }

        /// <summary>
        /// Unlike SetMagasinPhoto, marks every row of the given type for deletion, not just the
        /// first.
        /// </summary>
        public void DeleteMagasinPhoto(LogoMagasin LogoMagasin)
        {
            foreach (TClassTable T in (TClassTables)_Magasin.GetTables("magasinphoto"))
            {
                if ((LogoMagasin)T["type"] == LogoMagasin)
                {
                    T.Delete();
                }
            }
        }


        /// <summary>
        /// Charge les informations concernant le code magasin
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_Magasin"></param>
        /// <param name="PluginMetiers"></param>
        /// <param name="Licence"></param>
        /// <param name="Set"></param>
        /// <returns></returns>
        public static MetierMagasin LoadFromMagasin(ContexteMetier Contexte, string No_Magasin, List<PluginMetier> PluginMetiers = null, IOLicence.IOLicence Licence = null, ParamsSet Set = null)
        {
            // Convert.ToInt64 throws on a non-numeric string, so the filter built by the long
            // overload always holds a number.
            return LoadFromMagasin(Contexte, Convert.ToInt64(No_Magasin), PluginMetiers, Licence, Set);
        }

        /// <summary>
        /// Charge les informations concernant le code magasin
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_Magasin"></param>
        /// <param name="PluginMetiers"></param>
        /// <param name="Licence"></param>
        /// <param name="Set"></param>
        /// <returns></returns>
        public static MetierMagasin LoadFromMagasin(ContexteMetier Contexte, long No_Magasin, List<PluginMetier> PluginMetiers = null, IOLicence.IOLicence Licence = null, ParamsSet Set = null)
        {
            // Creates a new instance on each call, so the load handlers run against this
            // instance's own row and parameter object.
            MetierMagasin GestionStock = new MetierMagasin(PluginMetiers, Licence, Set);
            // Loads by no_magasin. The after-load handlers then set the parameter store number and
            // the country.
            GestionStock.Load(Contexte, new ChampWhere[] { new ChampWhere("magasin", $"magasin.no_magasin = {No_Magasin}", "", "") });
            return GestionStock;
        }

        /// <summary>
        /// Builds a store with the next free code and the user's default country, currency, company
        /// and depot. This method issues no write; the row stays unsaved until the caller saves it.
        /// </summary>
        public static MetierMagasin CreateMetierMagasin(ContexteMetier Contexte, List<PluginMetier> PluginMetiers = null, IOLicence.IOLicence Licence = null, ParamsSet Set = null)
        {
            MetierMagasin metier = new MetierMagasin(PluginMetiers, Licence, Set);

            // COALESCE makes an empty table yield 0, so the first store gets code 1. With a
            // highest code of 41, the new store gets 42.
            SQLDirectReader reader = new SQLDirectReader(Contexte.Pool, TypeQuery.SYNC, "SELECT COALESCE(MAX(code_magasin), 0) FROM magasin");
            reader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                // Goes through SetMagasinCodeMagasin, which also sets the display order. It throws
                // once the highest code is 10000, because 10001 is out of range.
                metier.SetMagasinCodeMagasin((short)(Convert.ToInt16((object)SqlDataResult.ScalarResult) + 1));
            };
            reader.Execute(Contexte.ProgressTraitment);

            // The defaults come from the user's local behaviour settings and are converted to
            // long, which SetMagasinNoMagasinDepot requires.
            metier.SetMagasinNoPays(Convert.ToInt64(Contexte.UserParams.LocalComportement.PaysDefaut));
            metier.SetMagasinNoMonnaies(Convert.ToInt64(Contexte.UserParams.LocalComportement.MonnaieDefaut));
            metier.SetMagasinNoSociete(Convert.ToInt64(Contexte.UserParams.LocalComportement.SocieteDefaut));
            metier.SetMagasinNoMagasinDepot(Convert.ToInt64(Contexte.UserParams.LocalComportement.DepotDefaut));
            // New stores start with JourBase.OUVERT as their opening days.
            metier.SetMagasinJourOuverture(JourBase.OUVERT);

            return metier;
        }

        /// <summary>
        /// Loads an existing store, blanks its name, address and contact fields, turns it into a
        /// new record with CloneNew and gives it the next free code. Fields not blanked here, such
        /// as country, currency and company, are left as loaded.
        /// </summary>
        public static MetierMagasin CloneFromMagasin(ContexteMetier Contexte, string No_Magasin, List<PluginMetier> PluginMetiers = null, IOLicence.IOLicence Licence = null, ParamsSet Set = null)
        {
            MetierMagasin metier = new MetierMagasin(PluginMetiers, Licence, Set);
            long noMagasin = Convert.ToInt64(No_Magasin);
            metier.Load(Contexte, new ChampWhere[] { new ChampWhere("magasin", $"magasin.no_magasin = {noMagasin}", "", "") });
            // Clears the store number that the after-load handler set, so the clone's parameters
            // are not tied to the source store.
            if (metier._MetierParametre != null)
                metier._MetierParametre.No_Magasin = "";
            metier.SetMagasinAdresse1("");
            metier.SetMagasinAdresse2("");
            metier.SetMagasinAdresse3("");
            metier.SetMagasinCodePostal("");
            metier.SetMagasinFax("");
            metier.SetMagasinMail1("");
            // The name becomes empty, so ListCheckData reports error 1 until the caller gives the
            // clone a name.
            metier.SetMagasinNom("");
            metier.SetMagasinTel1("");
            metier.SetMagasinTel2("");
            metier.SetMagasinTel3("");
            metier.SetMagasinVille("");
            metier.SetMagasinWeb1("");

            // The code is assigned only after CloneNew. SetMagasinCodeMagasin writes only when
            // IsPrimaryKey is false, so this step depends on the state CloneNew leaves.
            metier.CloneNew();

            // Same next-code query as CreateMetierMagasin: the source's code is replaced by the
            // highest existing code plus one.
            SQLDirectReader reader = new SQLDirectReader(Contexte.Pool, TypeQuery.SYNC, "SELECT COALESCE(MAX(code_magasin), 0) FROM magasin");
            reader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                metier.SetMagasinCodeMagasin((short)(Convert.ToInt16((object)SqlDataResult.ScalarResult) + 1));
            };
            reader.Execute(Contexte.ProgressTraitment);
            return metier;
        }


        /// <summary>
		/// définie l'ordre d'affichage des magasins
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="Magasins"></param>
		/// <param name="MagicField"></param>
		public static void SetOrderMagasin(ContexteMetier ContexteMetier, List<long> Magasins, MagicField MagicField = null)
        {
            // Rewrites ordermagasin as consecutive numbers from 0, in list order. Example: stores
            // 7, 3 and 9 get orders 0, 1 and 2, and a MagicField row gets order 3, after all the
            // listed stores.
            Instructions instructions = new Instructions();
            int ordre = 0;
            foreach (long no_magasin in Magasins)
            {
                instructions.Add(new InsUpdateMagic("magasin",
                                                     new Field[] { new Field("ordermagasin", ordre++) },
                                                     no_magasin));
            }

            // A row addressed by magic field, not yet known by its number, is placed after the
            // listed stores.
            if (MagicField != null)
            {
                instructions.Add(new InsUpdateMagic("magasin",
                                                     new Field[] { new Field("ordermagasin", ordre) },
                                                     MagicField));
            }

            // The updates are sent to the replicator with normal priority; they are not written
            // through the row object.
            ContexteMetier.SendToReplicateur(instructions, RepPriorities.NORMAL);
        }

        /// <summary>
        /// InstructionDelete: Permet de générer une instruction pour supprimer le magasin ( Quarantaine )
        /// </summary>
        /// <param name="No_Metier"></param>
        /// <param name="Quarantaine"></param>
        /// <returns></returns>
        public override Instructions InstructionDelete(string No_Metier, TypeQuarantaine Quarantaine)
        {
            // Quarantines the store and also, by a no_magasin condition, its rows in
            // params_magasin and params_magasin_profil, all with the same quarantine type.
            Instructions instructions = new Instructions();
            instructions.Add(new MagasinQuarantaine(No_Metier, Quarantaine));
            instructions.Add(new InstQuanrantaineWithCondition("params_magasin", "no_magasin = {0}", Quarantaine, new Field("no_magasin", No_Metier)));
            instructions.Add(new InstQuanrantaineWithCondition("params_magasin_profil", "no_magasin = {0}", Quarantaine, new Field("no_magasin", No_Metier)));

            return instructions;
        }

        public override void CloneNew()
        {
            base.CloneNew();
            // After the base clone, drops the link between the parameter object and the source
            // store number.
            if (_MetierParametre != null)
                _MetierParametre.No_Magasin = "";
        }

        /// <summary>
        /// Returns a date counted from now in open days. ouverture is a bitmask with bit 0 for
        /// Sunday through bit 6 for Saturday, following DayOfWeek; these are the same bits the
        /// Horaires SQL tests.
        /// </summary>
        public static DateTime NextOpenDay(JourBase ouverture, int nbDays)
        {
            DateTime next = DateTime.Now;

            // With JAMAIS the mask is ignored and nbDays calendar days are added.
            if (ouverture == JourBase.JAMAIS)
                return next.AddDays(nbDays);

            // Each pass tests the current day and then moves one day on, so the result is the day
            // after the nbDays-th open day, counting today. Example: open Monday to Friday (mask
            // 62), now a Friday, nbDays 2. Friday counts as 1, Saturday and Sunday do not count,
            // Monday counts as 2, and the result is Tuesday. An nbDays of 0 or less returns now.
            int i = 0;
            while (i < nbDays)
            {
                // 1 << DayOfWeek gives 1 for Sunday and 2 for Monday, up to 64 for Saturday.
                if (((int)ouverture & (1 << (int)next.DayOfWeek)) > 0)
                {
                    i++;
                }
                next = next.AddDays(1);
            }

            // The time of day from DateTime.Now is kept.
            return next;
        }

        /// <summary>
        /// Renvoi le jour correspondant au jour d'ouverture du magasin a partir d'aujourd'hui
        /// </summary>
        /// <param name="nbDays">nb de jour, remplace si magasin est ouvert7/7</param>
        /// <returns></returns>
        public DateTime NextOpenDay(int nbDays)
        {
            // Uses the opening days of the loaded row.
            return NextOpenDay(GetMagasinJourOuverture(), nbDays);
        }

        public static DateTime NextOpenDay(ContexteMetier ctx, string no_magasin, int nbDays)
        {
            // JAMAIS is the fallback when no row matches, which turns the result into plain
            // calendar days.
            JourBase ouverture = JourBase.JAMAIS;
            // Converting to long keeps the query text numeric; a non-numeric string throws.
            long noMagasin = Convert.ToInt64(no_magasin);

            new SQLDirectReader(ctx.Pool, $"SELECT jourouverture FROM magasin WHERE no_magasin = {noMagasin}")
                .OnData((reader, result) =>
                {
                    while (result.DataReader.Read())
                    {
                        reader.CancelCheck();
                        // The column is read as int and cast to JourBase.
                        ouverture = (JourBase)result.DataReader.GetInt32(0);
                    }
                })
                .Execute(ctx.ProgressTraitment);

            return NextOpenDay(ouverture, nbDays);
        }


        /// <summary>
        /// ListCheckData - Permet de contrôler la cohérence des données avant la sauvagarde des données
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns></returns>
        [ErreurAttribut("1 : Nom du magasin non défini\r\n                         2 : Monnaies secondaire non définie\r\n                         3 : Monnaies principale non définie\r\n                         4 : Pays non défini\r\n                         5 : Société non défini\r\n                         6 : Dépôt non défini\r\n                         7 : Un magasin ne peut pas être son propre dépôt\r\n                         8 : Siret non valible")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Returns codes that match the ErreurAttribut list. Several codes can be reported at
            // once, and an empty list means no problem was found.
            List<int> ListError = new List<int>();
            // Both null and empty names give error 1.
            if (GetMagasinNom() == "" || GetMagasinNom() == null)
                ListError.Add(1);
            // The secondary currency is optional: null passes, and only a set value of 0 gives
            // error 2.
            if (GetMagasinNoMonnaiesSD() != null && ((long)GetMagasinNoMonnaiesSD()) == 0)
                ListError.Add(2);
            if (GetMagasinNoMonnaies() == 0)
                ListError.Add(3);
            if (GetMagasinNoPays() == 0)
                ListError.Add(4);
            // A company number of 0 gives error 5; otherwise the company is loaded so the SIRET
            // can be checked.
            if (GetMagasinNoSociete() == 0)
            {
                ListError.Add(5);
            }
            else
            {
                MetierSociete Societe = MetierSociete.LoadFromSocietes(ContexteMetier, GetMagasinNoSociete().ToString());
                // A non-empty SIRET must contain the company's SIRET as a substring, or error 8 is
                // added. Error 8 is also raised when the company cannot be loaded. A null or empty
                // SIRET skips this check.
                if (Siret != null && Siret != "")
                    if (Societe == null || Siret.Contains(Societe.GetSocietesSiret()) == false)
                        ListError.Add(8);
            }
            // The depot is optional: null skips both checks, and a depot of 0 gives error 6.
            if (GetMagasinNoMagasinDepot() != null)
            {
                if (GetMagasinNoMagasinDepot() == 0)
                    ListError.Add(6);
                // The self-depot check, which gives error 7, is skipped while the store is being
                // created.
                if (IsCreation() == false)
                {
                    if (GetMagasinNoMagasinDepot() == GetMagasinNoMagasin())
                        ListError.Add(7);
                }
            }
            return ListError;
        }

        #endregion

        //// Définition des APIS exposées

        [System.ComponentModel.Description("Magasin")]
        public class ApiRFIDMagasin : IAutoSql
        {
            /// <summary>
            /// Numéro du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.no_magasin", "Numéro d'identification du magasin (unique)", PK = true)] public long No;
            /// <summary>
            /// Code du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.code_magasin", "Code du magasin (unique mais mutable)")] public int Code;
            /// <summary>
            /// Libellé du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.nom", "Enseigne")] public string Nom;
            /// <summary>
            /// Veille du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.ville", "Ville")] public string Ville;
            /// <summary>
            /// Nom de la société du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.t_nomsociete", "Société")] public string Societe;
            /// <summary>
            /// Ordre d'affichage du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.ordermagasin", "Ordre d'affichage du magasin")] public int Ordre;
            /// <summary>
            /// Code de la monnaie du magasin
            /// </summary>
            [AutoSqlAttribute("{monnaies}.code_int", "Code international de la monnaie du magasin")] public string CodeMonnaie;
            /// <summary>
            /// Code de la monnaie du magasin en alphanumérique
            /// </summary>
            [AutoSqlAttribute("UPPER({monnaies}.code_int_a)", "Code international alphanumérique de la monnaie du magasin")] public string CodeMonnaieA;
            /// <summary>
            /// Nom de la monnaie du magasin
            /// </summary>
            [AutoSqlAttribute("{monnaies}.nom", "Nom de la monnaie du magasin")] public string NomMonnaie;
            /// <summary>
            /// Symbole de la monnaie du magasin
            /// </summary>
            [AutoSqlAttribute("{monnaies}.symbole", "Symbole de la monnaie du magasin")] public string SymboleMonnaie;

            /// <summary>
            /// Dernière modification
            /// </summary>
            [AutoSqlAttribute("{magasin}.t_lastmodif", "Date de la dernière modification de ce magasin")] public DateTime DerniereModification;
            /// <summary>
            /// Quarantaine ?
            /// </summary>
            [AutoSqlAttribute("{magasin}.quarantaine", "Vrai si le magasin n'est plus utilisé et sera supprimé à terme")] public bool Quarantaine;

            /// <summary>
            /// Chaine formatée pour l'affichage
            /// </summary>
            [Description("Chaine de répresentation du magasin")]
            public string ChaineMagasin;

            /// <summary>
            /// Loads a page of stores with their currency. ChaineMagasin has no SQL column, so it
            /// is filled in memory after the query by formatting the code, name, town and company,
            /// then trimmed.
            /// </summary>
            public static async Task<PagedResult<ApiRFIDMagasin>> LoadAsync(ContexteMetier ctx, string filtreNoMagasin, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                // The LEFT JOIN keeps stores with no matching currency row; their currency columns
                // then come back null.
                var magasins = await WebConnectItem.LoadAsync<ApiRFIDMagasin>(ctx, $"magasin m LEFT JOIN monnaies d ON (d.no_monnaies = m.no_monnaies)",
                    filtreNoMagasin, depuisDerniereModification, pager);

                foreach(ApiRFIDMagasin mag in magasins.Items)
                {
                    mag.ChaineMagasin = ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.Code, mag.Nom, mag.Ville, mag.Societe).Trim();
                }

                return magasins;
            }
        }

        /// <summary>
        /// Horaires is built in SQL from the jourouverture bitmask: 1 Sunday, 2 Monday, 4 Tuesday,
        /// 8 Wednesday, 16 Thursday, 32 Friday, 64 Saturday. A clear bit prints the day as closed;
        /// a set bit prints start-end, with missing times shown as empty text. Example: mask 62
        /// shows Sunday and Saturday closed and the five weekdays with their hours.
        /// </summary>
        [System.ComponentModel.Description("Magasin avec informations étendues")]
        public class ApiRFIDMagasinComplet : ApiRFIDMagasin
        {
            /// <summary>
            /// Tel du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.tel1", "Téléphone du magasin")] public string Telephone;
            /// <summary>
            /// Mail du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.mail1", "Mail du magasin")] public string Mail;
            /// <summary>
            /// Horaire d'ouverture
            /// </summary>
            [AutoSqlAttribute("'Dimanche : ' || CASE WHEN ({magasin}.jourouverture & 1) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.dimanche_hd, '') || '-' ||  COALESCE({magasin}.dimanche_hf, '') END\r\n" +
                "|| ', Lundi : ' || CASE WHEN ({magasin}.jourouverture & 2) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.lundi_hd, '') || '-' ||  COALESCE({magasin}.lundi_hf, '') END\r\n" +
                "|| ', Mardi : ' || CASE WHEN ({magasin}.jourouverture & 4) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.mardi_hd, '') || '-' ||  COALESCE({magasin}.mardi_hf, '') END\r\n" +
                "|| ', Mercredi : ' || CASE WHEN ({magasin}.jourouverture & 8) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.mercredi_hd, '') || '-' ||  COALESCE({magasin}.mercredi_hf, '') END\r\n" +
                "|| ', Jeudi : ' || CASE WHEN ({magasin}.jourouverture & 16) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.jeudi_hd, '') || '-' ||  COALESCE({magasin}.jeudi_hf, '') END\r\n" +
                "|| ', Vendredi : ' || CASE WHEN ({magasin}.jourouverture & 32) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.vendredi_hd, '') || '-' ||  COALESCE({magasin}.vendredi_hf, '') END\r\n" +
                "|| ', Samedi : ' || CASE WHEN ({magasin}.jourouverture & 64) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.samedi_hd, '') || '-' ||  COALESCE({magasin}.samedi_hf, '') END", "Horaires du magasin")] public string Horaires;
            /// <summary>
            /// Longitude
            /// </summary>
            [AutoSqlAttribute("{magasin}.longitude", "Longitude")] public string Longitude;
            /// <summary>
            /// Latitude
            /// </summary>
            [AutoSqlAttribute("{magasin}.latitude", "Latitude")] public string Latitude;

            /// <summary>
            /// Same query and formatting as ApiRFIDMagasin.LoadAsync, but returns the extended
            /// type.
            /// </summary>
            public static async Task<PagedResult<ApiRFIDMagasinComplet>> LoadAsync(ContexteMetier ctx, string filtreNoMagasin, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                var magasins = await WebConnectItem.LoadAsync<ApiRFIDMagasinComplet>(ctx, $"magasin m LEFT JOIN monnaies d ON (d.no_monnaies = m.no_monnaies)",
                    filtreNoMagasin, depuisDerniereModification, pager);

                foreach (ApiRFIDMagasinComplet mag in magasins.Items)
                {
                    mag.ChaineMagasin = ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.Code, mag.Nom, mag.Ville, mag.Societe).Trim();
                }

                return magasins;
            }
        }


        /// <summary>
        /// Web variant that can overlay site-specific data from si_magasin for one site.
        /// </summary>
        [System.ComponentModel.Description("Magasin")]
        public class WebConnectMagasin : IAutoSql
        {
            [AutoSqlAttribute("{magasin}.no_magasin", "Numéro d'identification du magasin (unique)", PK = true)] public long No;

            [AutoSqlAttribute("{magasin}.code_magasin", "Code du magasin (unique mais mutable)")] public int Code;

            /// <summary>
            /// NULLIF turns an empty site label into NULL, so COALESCE falls back to the store
            /// name. A store with no site row also gets its own name.
            /// </summary>
            [AutoSqlAttribute("COALESCE(NULLIF({si_magasin}.libelle, ''), {magasin}.nom)", "Enseigne")] public string Nom;

            [AutoSqlAttribute("{magasin}.ville", "Ville")] public string Ville;

            [AutoSqlAttribute("{magasin}.t_nomsociete", "Société")] public string Societe;

            [AutoSqlAttribute("{magasin}.ordermagasin", "Ordre d'affichage du magasin")] public int Ordre;

            [AutoSqlAttribute("{monnaies}.code_int", "Code international de la monnaie du magasin")] public string CodeMonnaie;

            [AutoSqlAttribute("UPPER({monnaies}.code_int_a)", "Code international alphanumérique de la monnaie du magasin")] public string CodeMonnaieA;

            [AutoSqlAttribute("{monnaies}.nom", "Nom de la monnaie du magasin")] public string NomMonnaie;

            [AutoSqlAttribute("{monnaies}.symbole", "Symbole de la monnaie du magasin")] public string SymboleMonnaie;

            [AutoSqlAttribute("@@photo({si_magasin}.no_sequencephoto)", "Identifiant de la photo principale")] public long? MainPhoto;

            /// <summary>
            /// Takes the later of the store and site modification times, so an edit to either one
            /// counts as a change when filtering by last modification.
            /// </summary>
            [AutoSqlAttribute("GREATEST({magasin}.t_lastmodif, {si_magasin}.t_lastmodif)", "Date de la dernière modification de ce magasin")] public DateTime DerniereModification;

            [AutoSqlAttribute("{magasin}.quarantaine", "Vrai si le magasin n'est plus utilisé et sera supprimé à terme")] public bool Quarantaine;

            /// <summary>
            /// Chaine formatée pour l'affichage
            /// </summary>
            [Description("Chaine de répresentation du magasin")]
            public string ChaineMagasin;

            /// <summary>
            /// A null noSite is treated as site 0 in the join.
            /// </summary>
            public static async Task<PagedResult<WebConnectMagasin>> LoadAsync(ContexteMetier ctx,
                long? noSite, string filtreNoMagasin,
                DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                // The site condition sits in the ON clause, so stores with no row for that site
                // are still returned, with their si_magasin columns null.
                var magasins = await WebConnectItem.LoadAsync<WebConnectMagasin>(ctx,
                    $"magasin m" +
                    $" LEFT JOIN si_magasin sm ON (sm.no_magasin = m.no_magasin AND sm.no_si_site = {noSite ?? 0})" +
                    $" LEFT JOIN monnaies d ON (d.no_monnaies = m.no_monnaies)",
                    filtreNoMagasin, depuisDerniereModification, pager);

                foreach (WebConnectMagasin mag in magasins.Items)
                {
                    mag.ChaineMagasin = ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.Code, mag.Nom, mag.Ville, mag.Societe).Trim();
                }

                return magasins;
            }
        }

        /// <summary>
        /// Adds contact details, hours, position, the site description, the full address, country
        /// fields and all site photos.
        /// </summary>
        [System.ComponentModel.Description("Magasin avec informations étendues")]
        public class WebConnectMagasinComplet : WebConnectMagasin
        {
            /// <summary>
            /// Tel du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.tel1", "Téléphone du magasin")] public string Telephone;

            /// <summary>
            /// Mail du magasin
            /// </summary>
            [AutoSqlAttribute("{magasin}.mail1", "Mail du magasin")] public string Mail;

            /// <summary>
            /// Horaire d'ouverture
            /// </summary>
            [AutoSqlAttribute("'Dimanche : ' || CASE WHEN ({magasin}.jourouverture & 1) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.dimanche_hd, '') || '-' ||  COALESCE({magasin}.dimanche_hf, '') END\r\n" +
                "|| ', Lundi : ' || CASE WHEN ({magasin}.jourouverture & 2) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.lundi_hd, '') || '-' ||  COALESCE({magasin}.lundi_hf, '') END\r\n" +
                "|| ', Mardi : ' || CASE WHEN ({magasin}.jourouverture & 4) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.mardi_hd, '') || '-' ||  COALESCE({magasin}.mardi_hf, '') END\r\n" +
                "|| ', Mercredi : ' || CASE WHEN ({magasin}.jourouverture & 8) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.mercredi_hd, '') || '-' ||  COALESCE({magasin}.mercredi_hf, '') END\r\n" +
                "|| ', Jeudi : ' || CASE WHEN ({magasin}.jourouverture & 16) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.jeudi_hd, '') || '-' ||  COALESCE({magasin}.jeudi_hf, '') END\r\n" +
                "|| ', Vendredi : ' || CASE WHEN ({magasin}.jourouverture & 32) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.vendredi_hd, '') || '-' ||  COALESCE({magasin}.vendredi_hf, '') END\r\n" +
                "|| ', Samedi : ' || CASE WHEN ({magasin}.jourouverture & 64) = 0 THEN 'Fermé' ELSE COALESCE({magasin}.samedi_hd, '') || '-' ||  COALESCE({magasin}.samedi_hf, '') END", "Horaires du magasin")] public string Horaires;

            /// <summary>
            /// Longitude
            /// </summary>
            [AutoSqlAttribute("{magasin}.longitude", "Longitude")] public string Longitude;

            /// <summary>
            /// Latitude
            /// </summary>
            [AutoSqlAttribute("{magasin}.latitude", "Latitude")] public string Latitude;

            /// <summary>
            /// Description du magasin
            /// </summary>
            [AutoSqlAttribute("{si_magasin}.description", "Description du magasin")] public string Description;

            /// <summary>
            /// Adresses
            /// </summary>
            [AutoSqlAttribute("{magasin}.adresse1", "Ligne d'adressse 1")] public string Adresse1;
            /// <summary>
            /// Adresses
            /// </summary>
            [AutoSqlAttribute("{magasin}.adresse2", "Ligne d'adressse 2")] public string Adresse2;
            /// <summary>
            /// Adresses
            /// </summary>
            [AutoSqlAttribute("{magasin}.adresse3", "Ligne d'adressse 3")] public string Adresse3;
            /// <summary>
            /// Code postal
            /// </summary>
            [AutoSqlAttribute("{magasin}.code_postal", "Code postal")] public string CodePostal;

            /// <summary>
            /// Code pays
            /// </summary>
            [AutoSqlAttribute("{pays}.pays", "Pays")] public string pays;
            /// <summary>
            /// Code pays
            /// </summary>
            [AutoSqlAttribute("{pays}.province", "Province")] public string province;
            /// <summary>
            /// Code pays
            /// </summary>
            [AutoSqlAttribute("{pays}.codeiso", "Code iso")] public string codeiso;
            /// <summary>
            /// Code pays
            /// </summary>
            [AutoSqlAttribute("{pays}.ue", "Pays de UE")] public bool UE;

            /// <summary>
            /// Photos
            /// </summary>
            [AutoSqlAttribute("@@photos({si_magasin}.no_sequencephoto)", "Identifiant des photos associées")] public long[] Photos;

            /// <summary>
            /// Declared new, so it hides the base LoadAsync: the extended fields are loaded only
            /// when the method is called on this type.
            /// </summary>
            public static new async Task<PagedResult<WebConnectMagasinComplet>> LoadAsync(ContexteMetier ctx,
                long? noSite, string filtreNoMagasin,
                DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                // Adds a LEFT JOIN on pays by no_pays, so the country columns come back null when
                // the store's country has no row.
                var magasins = await WebConnectItem.LoadAsync<WebConnectMagasinComplet>(ctx,
                    $"magasin m" +
                    $" LEFT JOIN si_magasin sm ON (sm.no_magasin = m.no_magasin AND sm.no_si_site = {noSite ?? 0})" +
                    $" LEFT JOIN monnaies d ON (d.no_monnaies = m.no_monnaies)" +
                    $" LEFT JOIN pays as p USING(no_pays)",
                    filtreNoMagasin, depuisDerniereModification, pager);

                foreach (WebConnectMagasinComplet mag in magasins.Items)
                {
                    mag.ChaineMagasin = ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.Code, mag.Nom, mag.Ville, mag.Societe).Trim();
                }

                return magasins;
            }
        }

        //// Définition des drivers

        private class Ref_Magasin : TRefTable
        {
            /// <summary>
            /// Driver for the magasin table, used by cMagasin.
            /// </summary>
            public Ref_Magasin() : base("magasin")
            {
                TypeInsWrite = TypeInsWrite.BOTH;
                EvConstruction += (sender, e) =>
                {
                    // Each store row gets a child collection of magasinphoto rows.
                    // GetMagasinPhoto, SetMagasinPhoto and DeleteMagasinPhoto reach it through
                    // GetTables("magasinphoto").
                    new TClassTables(e.Parent, new Ref_MagasinPhoto());
                    e.Parent.Comportement.Force(TypeRW.WRITE, "quarantaine");
                    e.Parent.SetLecture("exterieur", false);
                };
            }

            /// <summary>
            /// Chooses the store-specific instruction. A new row gets an insert. Otherwise it gets
            /// an update, addressed by the magic number while the internal number is still null, or
            /// by the internal number as a string once it is set.
            /// </summary>
            public override Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
            {
                if (obj.IsCreation) return new InstInsertMagasin(fields);

                if (obj[obj.Comportement.NomNo_Interne] == null)
                    return new InstUpdateMagasin(fields, MagicNumber.CreateMagic(obj.GetMagicField(obj.Comportement.NomNo_Interne).MagicID));

                return new InstUpdateMagasin(fields, Convert.ToString(obj[obj.Comportement.NomNo_Interne]));
            }
        }

        private class Ref_MagasinPhoto : TRefTable
        {
            public Ref_MagasinPhoto() : base("magasinphoto")
            {
                TypeInsWrite = TypeInsWrite.INSERT;
                EvConstruction += (sender, e) => 
                {
                    // Each photo row carries a sequencephoto child row.
                    new TClassTable(e.Parent, new Ref_SequencePhoto());
                };
            }
        }

        private class Ref_SequencePhoto : TRefTable
        {
            public Ref_SequencePhoto() : base("sequencephoto")
            {
                // The table is declared as read. On construction, every column is forced to write
                // except no_sequencephoto, which stays read.
                TypeRW = TypeRW.READ;
                EvConstruction += (sender, e) =>
                {
                    e.Parent.Comportement.ForceAll(TypeRW.WRITE);
                    e.Parent.Comportement.Force(TypeRW.READ, "no_sequencephoto");
                };
            }
        }

        /// <summary>
        /// Contient les métier. C'est l'instance qui reçoit tous les événements
        /// </summary>
        private class cMagasin : TClassTable
        {
            /// <summary>
            /// Row class for a store, built by NewClass with the Ref_Magasin driver.
            /// </summary>
            public cMagasin(TClassTable Parent, ContexteCMetier ContexteCMetier) : base(Parent, new Ref_Magasin(), ContexteCMetier)
            {
            }

            /// <summary>
            /// Permet de générer une instruction d'écriture
            /// </summary>
            /// <param name="Fields"></param>
            /// <param name="Pos"></param>
            /// <param name="ErreurStop"></param>
            /// <returns></returns>
            protected override List<Instruction> ConstructionWrite(Fields Fields, ref int Pos, bool ErreurStop)
            {
                List<Instruction> Instructions = new List<Instruction>();

                // The base instructions come first, so the revision entries follow the row write.
                Instructions.AddRange(base.ConstructionWrite(Fields, ref Pos, ErreurStop));
                
                // A change to any of the listed identity fields adds a revision entry for the
                // store, keyed by the no_magasin field returned by the write. Example: changing
                // only tel2 or the opening hours adds none, while changing ville adds one.
                if (GetIsModifDonnee("no_pays", "adresse1", "adresse2", "adresse3", "code_postal", "ville", "tel1", "fax", "mail1", "nom", "no_monnaies", "no_societe", "codefederal", "codeprovinciale", "siret"))
                    Instructions.Add(new InsRevEntite(Fields.ReturnObject("no_magasin")));
                // A company or currency change also adds a revision entry for the company, so
                // changing no_monnaies produces both entries. The unboxing cast requires
                // no_societe to be set.
                if (GetIsModifDonnee("no_societe", "no_monnaies"))
                    Instructions.Add(new InsRevEntite(new Field("no_societe", (long)base["no_societe"])));

                return Instructions;
            }
        }

        /// <summary>
        /// La classe magasin de départ extraite du précédent métier.
        /// Les méthodes sont non static pour pouvoir avoir plusieurs versions de cette classe simultanément si nécessaire
        /// </summary>
        public class Magasins
        {
            /// <summary>
            /// The list and both indexes hold the same Magasin objects, filled together in
            /// _LoadMagasins.
            /// </summary>
            List<Magasin> _ListMagasins = new List<Magasin>();
            Dictionary<int, Magasin> _DicCodeMag = new Dictionary<int, Magasin>();
            Dictionary<long, Magasin> _DicNoMag = new Dictionary<long, Magasin>();

            /// <summary>
            /// Private, so instances come only from LoadMagasins, which fills them.
            /// </summary>
            private Magasins() { }

            /// <summary>
            /// Stocke la liste des magasins
            /// </summary>
            /// <param name="ContexteMetier"></param>
            /// <returns></returns>
            private void _LoadMagasins(ContexteMetier ContexteMetier)
            {
                // Reads the magasin rows through the read-only Ref_MagasinAll driver, using a new
                // empty context.
                TClassTable Magasins = new TClassTables(null, new Ref_MagasinAll(), new ContexteCMetier());
                Magasins.Read(ContexteMetier);
                foreach (TClassTable Mag in Magasins)
                {
                    Magasin LeMagasin = new Magasin(Mag);
                    _ListMagasins.Add(LeMagasin);
                    // Dictionary.Add throws on a duplicate key, so two rows with the same
                    // code_magasin or no_magasin stop the load with an exception.
                    _DicCodeMag.Add(LeMagasin.CodeMagasin, LeMagasin);
                    _DicNoMag.Add(LeMagasin.No_Magasin, LeMagasin);
                }
            }

            /// <summary>
            /// Retourne un magasin en fonction du code magasin
            /// </summary>
            /// <param name="code"></param>
            /// <returns></returns>
            public Magasin GetCodeMagasin(int code)
            {
                // A missing code returns null instead of throwing.
                if (_DicCodeMag.ContainsKey(code)) return _DicCodeMag[code];
                return null;
            }

            /// <summary>
            /// Retourne un magasin en fonction du no_magasin
            /// </summary>
            /// <param name="no_magasin"></param>
            /// <returns></returns>
            public Magasin GetMagasin(long no_magasin)
            {
                if (_DicNoMag.ContainsKey(no_magasin)) return _DicNoMag[no_magasin];
                return null;
            }

            /// <summary>
            /// Stocke la liste des magasins
            /// </summary>
            /// <param name="ContexteMetier"></param>
            /// <returns></returns>
            public List<Magasin> GetMagasins()
            {
                // Returns the internal list itself. Changes a caller makes to it also change this
                // object's contents, but not the two indexes.
                return _ListMagasins;
            }

            public static Magasins LoadMagasins(ContexteMetier ContexteMetier)
            {
                Magasins Magasins = new Magasins();
                Magasins._LoadMagasins(ContexteMetier);
                return Magasins;
            }

            #region Class Magasin
            /// <summary>
            /// Les informations des magasins
            /// </summary>
            public class Magasin : MetierData
            {
                /// <summary>
                /// The row this entry wraps; it is also passed to the MetierData base.
                /// </summary>
                private TClassTable _Magasin;

                /// <summary>
                /// Le code magasin
                /// </summary>
                public short CodeMagasin
                {
                    get
                    {
                        // The unboxing casts in these properties throw if the stored value is null
                        // or not of the cast type.
                        return (short)_Magasin["code_magasin"];
                    }
                }

                /// <summary>
                /// L'ordre magasin
                /// </summary>
                public short OrderMagasin
                {
                    get
                    {
                        return (short)_Magasin["ordermagasin"];
                    }
                }

                /// <summary>
                /// Le numéro magasin
                /// </summary>
                public long No_Magasin
                {
                    get
                    {
                        return (long)_Magasin["no_magasin"];
                    }
                }

                /// <summary>
                /// La ville du magasin
                /// </summary>
                public string Ville
                {
                    get
                    {
                        return (string)_Magasin["ville"];
                    }
                }

                /// <summary>
                /// Le nom du magasin
                /// </summary>
                public string Nom
                {
                    get
                    {
                        return (string)_Magasin["nom"];
                    }
                }

                /// <summary>
                /// Le nom de la société du magasin
                /// </summary>
                public string NomSociete
                {
                    get
                    {
                        return (string)_Magasin["t_nomsociete"];
                    }
                }

                /// <summary>
                /// Le symbole de la monnaie du magasin
                /// </summary>
                public string Symbole
                {
                    get
                    {
                        return (string)_Magasin["t_symbole"];
                    }
                }

                /// <summary>
                /// Stocke le libellés des magasins
                /// </summary>
                public Object[] Libelle
                {
                    get
                    {
                        // Display columns in a fixed order: order, code, name, town, company.
                        return new object[]
                        {
                            OrderMagasin,
                            CodeMagasin,
                            Nom,
                            Ville,
                            NomSociete
                        };
                    }
                }

                /// <summary>
                /// Renseigne si les magasin est encaissement des CB en HT ou non
                /// </summary>
                public bool enpvht
                {
                    get
                    {
                        return (bool)_Magasin["enpvht"];
                    }
                }

                internal Magasin(TClassTable Magasin) : base(Magasin)
                {
                    _Magasin = Magasin;
                }
            }
            #endregion

            #region Classes Drivers

            #region Ref Magasins
            /// <summary>
            /// Le driver utilisé lors du Load
            /// </summary>
            private class Ref_MagasinAll : TRefTable
            {
                public Ref_MagasinAll() : base("magasin")
                {
                    // Read-only driver with no extra construction settings.
                    TypeRW = TypeRW.READ;
                    EvConstruction += (sender, e) =>
                    {
                    };
                }
            }
            #endregion
            #endregion
        }
    }
}
