/*
 * Imports customer records from a line-based source in two passes, building member and family
 * objects from them. Import receives one line at a time and reads each mapped column through small
 * converters that fall back to defaults on inactive or unparsable input. It stores a Client record
 * in _Clients, keyed by the line's code or, when there is none, by a running counter, and the
 * first record for any key is kept. Init must run first, because it creates _Clients and the
 * country and card-type caches that Import reads. When no line has failed and the extractor is
 * graphical, Fin calls Enregistrement, which groups the records into families, writes each group
 * head as a MetierClient and the other members as MetierMembre rows linked to that head, then
 * sends a control file to the replicator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using IOLicence;
using LoadResources;
using torbeZo;
using mellaNia.Common;
using mellaNia.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace mellaNia.Importateur
{
    /// <summary>
    /// Holds state shared across calls. The caches and the record dictionary are rebuilt in Init,
    /// while _Cpt2 keeps counting for as long as the instance lives.
    /// </summary>
    public class IClient : Extracteur
    {
        /// <summary>
        /// One parsed input line, kept in memory until Enregistrement; it derives from
        /// SerializableJSON, and Enregistrement logs it with ToJSON when it cannot be imported.
        /// </summary>
        private class Client : SerializableJSON<Client>
        {
            /// <summary>
            /// Civility text, lower-cased; _Sex falls back on it when the sex column gives no
            /// answer.
            /// </summary>
            public string Ident = "";

            public string Nom = "";

            public string Prenom = "";

            /// <summary>
            /// Hex MD5 hash of the trimmed input, or empty when the column is inactive;
            /// Enregistrement moves it to a local, clears this field and writes the hash only for a
            /// newly created head.
            /// </summary>
            public string MotDePasse = "";

            public string Tel1 = "";

            public string Tel2 = "";

            /// <summary>
            /// Filled from the phone column of the address table, not the member table, and saved
            /// with SetAdressesTel1.
            /// </summary>
            public string Tel3 = "";

            public string Fax = "";

            public string Adresse1 = "";

            public string Adresse2 = "";

            public string Adresse3 = "";

            public string Code_Postal = "";

            public string Ville = "";

            public string No_Pays = "16384";

            /// <summary>
            /// The three day, month and year triples hold 0 when a column is absent or out of
            /// range; they are narrowed with Convert.ToInt16 when saved.
            /// </summary>
            public int JJ1;

            public int MM1;

            public int AA1;

            public int JJ2;

            public int MM2;

            public int AA2;

            public int JJ3;

            public int MM3;

            public int AA3;

            public int Crit1;

            public int Crit2;

            public int Crit3;

            public string Memo = "";

            public string No_Magasin = "16384";

            public string Mail = "";

            public DateTime Date_Create;

            public Sexe Sexe;

            public string No_TypeCarte = "16384";

            public DateTime Date_Emit;

            public int N_Article;

            public int N_Passage;

            public int N_Point;

            public decimal Vente;

            public decimal Montant_Cadeaux;

            public int Total_Article;

            public int Total_Passage;

            public decimal Total_Vente;

            public string Magasin = "";

            /// <summary>
            /// Null when the column is inactive or cannot be parsed, unlike the other dates, which
            /// fall back to the current time.
            /// </summary>
            public DateTime? Date_Validite;

            public decimal P_Rem;

            /// <summary>
            /// Card code of the line; Import uses it as is for the dictionary key, and only
            /// Enregistrement trims it, strips its leading zeros and lower-cases it.
            /// </summary>
            public string Code = "";

            public decimal CompteDeb;

            public string raisonsociale = "";

            public string tva_intra = "";

            public string code_naf = "";

            public string siret = "";

            /// <summary>
            /// Distribution list flags, read through _ld; each true flag adds one list id to the
            /// saved object.
            /// </summary>
            public bool ld_SMS;

            public bool ld_Email;

            public bool ld_adresse;

            public bool ld_tel;

            /// <summary>
            /// The imported value only steers the sort in Enregistrement, which then recomputes it
            /// so that each named group ends with exactly one head.
            /// </summary>
            public bool chef = true;

            /// <summary>
            /// Lower-cased family group name; an empty name means the record forms its own family.
            /// </summary>
            public string groupeFamille = "";

            /// <summary>
            /// Rank among the lines that reached the end of Import, used as the last sort key so
            /// that equally ranked members keep file order.
            /// </summary>
            public int cpt;
        }

        /// <summary>
        /// Cache from trimmed, lower-cased country text to no_pays, including unknown texts mapped
        /// to the default, so each distinct text is queried and warned about only once.
        /// </summary>
        private Dictionary<string, string> _DicPays;

        /// <summary>
        /// Card type label to no_typecarte, filled once in Init; the keys are the labels exactly as
        /// the query returned them.
        /// </summary>
        private Dictionary<string, string> _DicCarte;

        /// <summary>
        /// en-GB culture used by the integer conversions in _Jour, _Mois and _Annee; it is assigned
        /// at the start of each Import call.
        /// </summary>
        private IFormatProvider _Format;

        /// <summary>
        /// Records gathered by Import and written by Enregistrement; it is created in Init, so Init
        /// must run before any line is imported.
        /// </summary>
        private Dictionary<string, Client> _Clients;

        /// <summary>
        /// Fallback key counter for lines without a code; the constructor sets it to 0.
        /// </summary>
        private int _Cpt;

        /// <summary>
        /// Counts every line that reaches the end of Import, dropped duplicates included, to fill
        /// Client.cpt.
        /// </summary>
        private int _Cpt2;

        /// <summary>
        /// Store number used for every line when the store column is inactive.
        /// </summary>
        private string _No_Magasin = "16384";

        public override TImp TypeImport => TImp.Client;

        /// <summary>
        /// Keeps the caller's store number for lines without an active store column; the other base
        /// arguments are fixed.
        /// </summary>
        public IClient(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, string No_Param_Referencier, string No_Magasin)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, "", false, "")
        {
            _No_Magasin = No_Magasin;
            _Cpt = 0;
        }

        /// <summary>
        /// Turns one line into a Client and adds it to _Clients. A line is dropped when both name
        /// and first name are empty or when its store cannot be resolved.
        /// </summary>
        protected override void Import(ProgressTraitment Source, int Cpt, string Ligne)
        {
            // A business context is made for each line; _Pays uses it for its SQL lookup, its log
            // and the default country.
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);
            string iD = Gencod(Ligne);
            InfoTable tableMagasin = _IExtracteur.InfoTables.ReturnObject("ref_magasin");
            DescriptionChamp champCodeMagasin = tableMagasin.Champs.ReturnObject("code_magasin");
            InfoTable tableMembre = _IExtracteur.InfoTables.ReturnObject("membre");
            InfoTable tableAdresses = _IExtracteur.InfoTables.ReturnObject("adresses");
            InfoTable tableCode = _IExtracteur.InfoTables.ReturnObject("code");
            DescriptionChamp champNom = tableMembre.Champs.ReturnObject("nom");
            DescriptionChamp champPrenom = tableMembre.Champs.ReturnObject("prenom");
            DescriptionChamp champIdent = tableMembre.Champs.ReturnObject("ident");
            DescriptionChamp champTel1 = tableMembre.Champs.ReturnObject("tel1");
            DescriptionChamp champTel2 = tableMembre.Champs.ReturnObject("tel2");
            DescriptionChamp champMail = tableMembre.Champs.ReturnObject("mail");
            DescriptionChamp champRaisonSociale = tableMembre.Champs.ReturnObject("raisonsociale");
            DescriptionChamp champTvaIntra = tableMembre.Champs.ReturnObject("tva_intra");
            DescriptionChamp champCodeNaf = tableMembre.Champs.ReturnObject("code_naf");
            DescriptionChamp champSiret = tableMembre.Champs.ReturnObject("siret");
            DescriptionChamp champAdresse1 = tableAdresses.Champs.ReturnObject("adresse1");
            DescriptionChamp champAdresse2 = tableAdresses.Champs.ReturnObject("adresse2");
            DescriptionChamp champAdresse3 = tableAdresses.Champs.ReturnObject("adresse3");
            DescriptionChamp champCodePostal = tableAdresses.Champs.ReturnObject("code_postal");
            tableMembre.Champs.ReturnObject("motdepasse");
            DescriptionChamp champVille = tableAdresses.Champs.ReturnObject("ville");
            DescriptionChamp champTelAdresse = tableAdresses.Champs.ReturnObject("tel1");
            DescriptionChamp champFax = tableAdresses.Champs.ReturnObject("fax");
            tableCode.Champs.ReturnObject("code");
            // Must be set before _Jour, _Mois and _Annee run below, since they convert with it.
            _Format = new CultureInfo("en-GB", useUserOverride: true);
            Client client = new Client();
            // The ident falls back to the IdentDefaut user setting when its column is inactive;
            // lower-casing it here is what lets _Sex match 'mme' or 'mr'.
            client.Ident = _Champ(ChampDImportation.Ident, champIdent, _UserParams.GetString("IdentDefaut")).ToLower();
            client.Nom = _Champ(ChampDImportation.NomClient, champNom).ToLower();
            client.Prenom = _Champ(ChampDImportation.PrenomClient, champPrenom).ToLower();
            // A line with both names empty is left before any counter moves, so it takes neither a
            // key nor a cpt value.
            if (client.Nom == "" && client.Prenom == "")
            {
                return;
            }
            // The password is not truncated and is stored only as the hex MD5 of its trimmed UTF-8
            // bytes.
            InfoChamp infoChamp = _InfoImportation[ChampDImportation.MotDePasse];
            if (infoChamp.Actif)
            {
                client.MotDePasse = Md5Hash.HexaHash(Encoding.UTF8.GetBytes(infoChamp.Champ.Trim()));
            }
            client.Tel1 = _Tel(ChampDImportation.Tel1, champTel1);
            client.Tel2 = _Tel(ChampDImportation.Tel2, champTel2);
            client.Mail = _Champ(ChampDImportation.email, champMail);
            client.raisonsociale = _Champ(ChampDImportation.raisonsociale, champRaisonSociale);
            client.tva_intra = _Champ(ChampDImportation.tva_intra, champTvaIntra);
            client.code_naf = _Champ(ChampDImportation.code_naf, champCodeNaf);
            client.siret = _Champ(ChampDImportation.siret, champSiret);
            client.Tel3 = _Tel(ChampDImportation.Tel3, champTelAdresse);
            client.Fax = _Tel(ChampDImportation.Fax, champFax);
            client.Adresse1 = _Champ(ChampDImportation.Adresse1, champAdresse1);
            client.Adresse2 = _Champ(ChampDImportation.Adresse2, champAdresse2);
            client.Adresse3 = _Champ(ChampDImportation.Adresse3, champAdresse3);
            client.Code_Postal = _Champ(ChampDImportation.CodePostal, champCodePostal);
            client.Ville = _Champ(ChampDImportation.Ville, champVille);
            // May run a database query, whose answer is cached in _DicPays.
            client.No_Pays = _Pays(ContexteMetier, ChampDImportation.Pays);
            // The SexeDefaut setting is cast to Sexe and used when neither the column nor the
            // ident settles the sex.
            client.Sexe = _Sex(client.Ident, (Sexe)_UserParams.GetValue("SexeDefaut"));
            client.JJ1 = _Jour(ChampDImportation.Jour1);
            client.MM1 = _Mois(ChampDImportation.Mois1);
            client.AA1 = _Annee(ChampDImportation.Annee1);
            client.JJ2 = _Jour(ChampDImportation.Jour2);
            client.MM2 = _Mois(ChampDImportation.Mois2);
            client.AA2 = _Annee(ChampDImportation.Annee2);
            client.JJ3 = _Jour(ChampDImportation.Jour3);
            client.MM3 = _Mois(ChampDImportation.Mois3);
            client.AA3 = _Annee(ChampDImportation.Annee3);
            client.Crit1 = _Int(ChampDImportation.Critere1);
            client.Crit2 = _Int(ChampDImportation.Critere2);
            client.Crit3 = _Int(ChampDImportation.Critere3);
            client.Memo = _Text(ChampDImportation.Memo);
            // Receives the store key from _CalculNo by ref, but it is overwritten below by the
            // record key.
            string cle = "";
            InfoChamp infoMagasin = _InfoImportation[ChampDImportation.Magasin];
            if (infoMagasin.Actif)
            {
                // When MagasinPolaris is False, the code is truncated to the column size and
                // resolved through _CalculNo with its own caches and error text. An empty result
                // means an unknown store: the pending replicator instructions are sent and cleared
                // before the line is dropped.
                if (_InfoImportation[OptionImportion.MagasinPolaris].TBool == TBool.False)
                {
                    client.No_Magasin = _CalculNo(Source, _ALaBonneTaille(infoMagasin.Champ, champCodeMagasin), _ErrMagasin, _RMagasin, ref _OpenMagasin, ref client.Magasin, "ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref cle);
                    if (client.No_Magasin == "")
                    {
                        _IExtracteur.SendToReplicateur(Source, _Instructions);
                        _Instructions.Clear();
                        return;
                    }
                }
                else
                {
                    // The other path resolves the store with NoMagasin and drops the line on an
                    // empty result without sending anything.
                    client.No_Magasin = NoMagasin(Source, _ALaBonneTaille(infoMagasin.Champ, champCodeMagasin));
                    if (client.No_Magasin == "")
                    {
                        return;
                    }
                }
            }
            else
            {
                // Inactive store column: the store number given to the constructor applies.
                client.No_Magasin = _No_Magasin;
            }
            // A missing creation date becomes the current date and time, through _Date.
            client.Date_Create = _Date(ChampDImportation.DateCreation_Client);
            client.No_TypeCarte = _TypeCarte(ChampDImportation.TypeCarte);
            client.Date_Emit = _Date(ChampDImportation.DateCreation_Carte);
            client.N_Article = _Int(ChampDImportation.NArticle);
            client.N_Passage = _Int(ChampDImportation.NPassage);
            client.N_Point = _Int(ChampDImportation.NPoint);
            client.Vente = _Decimal(ChampDImportation.Vente);
            client.CompteDeb = _Decimal(ChampDImportation.CompteDeb);
            client.Montant_Cadeaux = _Decimal(ChampDImportation.MontantCadeaux);
            client.Total_Article = _Int(ChampDImportation.TArticle);
            client.Total_Passage = _Int(ChampDImportation.TPassage);
            client.Total_Vente = _Decimal(ChampDImportation.TVente);
            client.Date_Validite = _DateNull(ChampDImportation.DateValidite_Carte);
            client.P_Rem = _Decimal(ChampDImportation.PRem);
            client.ld_adresse = _ld(ChampDImportation.ld_adresse);
            client.ld_Email = _ld(ChampDImportation.ld_Email);
            client.ld_SMS = _ld(ChampDImportation.ld_SMS);
            client.ld_tel = _ld(ChampDImportation.ld_tel);
            client.Code = iD;
            // Called with no column description, so the group name is trimmed and lower-cased but
            // not truncated; an inactive column gives an empty group.
            client.groupeFamille = _Champ(ChampDImportation.GroupeFamilleClient, null).ToLower();
            // An inactive head column reads as false, yet Enregistrement still makes the first
            // record of each group its head.
            client.chef = _ld(ChampDImportation.ChefClient);
            client.cpt = _Cpt2++;
            // Example: codes 'A1', '', 'A1', '' give the keys 'A1', '0', 'A1', '1', and the third
            // line is ignored because the first record for a key wins.
            if (client.Code != "")
            {
                cle = client.Code;
            }
            else
            {
                cle = _Cpt++.ToString();
            }
            if (!_Clients.ContainsKey(cle))
            {
                _Clients.Add(cle, client);
            }
        }

        /// <summary>
        /// Reads a yes/no column. Empty, '0', 'false', 'n', 'non' and 'no' (trimmed, any case) are
        /// false, and any other text is true, so 'oui', '1' or 'x' all count as yes. An inactive
        /// column is false.
        /// </summary>
        private bool _ld(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (infoChamp.Actif)
            {
                string text = infoChamp.Champ.Trim().ToLower();
                if (text == "" || text == "0" || text == "false" || text == "n" || text == "non" || text == "no")
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a card type label to its number through _DicCarte. An inactive column or an unknown
        /// label gives the ParamsCarteDefaut setting. The key is trimmed and lower-cased, and it
        /// must equal a label exactly as loaded in Init.
        /// </summary>
        private string _TypeCarte(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return _UserParams.GetString("ParamsCarteDefaut");
            }
            string key = infoChamp.Champ.Trim().ToLower();
            if (_DicCarte.ContainsKey(key))
            {
                return _DicCarte[key];
            }
            return _UserParams.GetString("ParamsCarteDefaut");
        }

        /// <summary>
        /// Any exception from ChampNumeric is swallowed, so bad text and an inactive column both
        /// read as 0.
        /// </summary>
        private decimal _Decimal(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return 0m;
            }
            try
            {
                return infoChamp.ChampNumeric;
            }
            catch
            {
                return 0m;
            }
        }

        /// <summary>
        /// Parses with DeFormatDate according to the TypeDate option and keeps only the date part;
        /// inactive or unparsable input gives DateTime.Now, time of day included.
        /// </summary>
        private DateTime _Date(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return DateTime.Now;
            }
            try
            {
                DateTime dateTime = DeFormatDate(infoChamp.Champ, OptionImportion.TypeDate);
                return dateTime.Date;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Same parse as _Date, but absent or bad input yields null instead of the current time.
        /// </summary>
        private DateTime? _DateNull(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            DateTime? result;
            if (!infoChamp.Actif)
            {
                result = null;
                return result;
            }
            try
            {
                DateTime dateTime = DeFormatDate(infoChamp.Champ, OptionImportion.TypeDate);
                result = dateTime.Date;
            }
            catch
            {
                DateTime? dateVide = null;
                result = dateVide;
            }
            return result;
        }

        /// <summary>
        /// Cuts the text to the column size Taille. Example: with Taille 5, 'ABCDEFG' becomes
        /// 'ABCDE' and 'AB' stays 'AB'.
        /// </summary>
        private string _ALaBonneTaille(string Donnne, DescriptionChamp DChamp)
        {
            return Donnne.Substring(0, Math.Min(Convert.ToInt32(DChamp.Taille), Donnne.Length));
        }

        /// <summary>
        /// An inactive column gives the lower-cased default. With a column description, the trimmed
        /// text is truncated and keeps its case; without one, it is trimmed and lower-cased but not
        /// truncated. Callers lower-case the result themselves where they need it.
        /// </summary>
        private string _Champ(ChampDImportation Position, DescriptionChamp DChamp, string defaut = "")
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return defaut.ToLower();
            }
            if (DChamp != null)
            {
                return _ALaBonneTaille(infoChamp.Champ.Trim(), DChamp);
            }
            return infoChamp.Champ.Trim().ToLower();
        }

        /// <summary>
        /// Keeps only the digits and '+' signs, in order. Example: '+33 (0)6 12' becomes '+330612';
        /// text with none of these gives an empty string.
        /// </summary>
        public string FiltreTel(string Tel)
        {
            string text = "";
            string source = Tel;
            foreach (char c in source)
            {
                if ((c >= '0' && c <= '9') || c == '+')
                {
                    text += c;
                }
            }
            return text;
        }

        /// <summary>
        /// Resolves a country text to no_pays, with the default country for an inactive column. The
        /// cache is checked first. Otherwise the text is split into a country and an optional
        /// province, single quotes are doubled for the SQL literals, and the pays table is queried
        /// comparing both values through polaris_unaccent.
        /// </summary>
        private string _Pays(ContexteMetier ContexteMetier, ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return ContexteMetier.UserParams.LocalComportement.PaysDefaut;
            }
            string text = infoChamp.Champ.Trim().ToLower();
            if (_DicPays.ContainsKey(text))
            {
                return _DicPays[text];
            }
            // Splits on comma, pipe, hyphen or semicolon. Example: 'France - Bretagne' gives pays
            // 'france' and province 'bretagne'; 'France' alone is compared with an empty province.
            string[] array = text.ToLower().Split(',', '|', '-', ';');
            string pays = array[0].Trim().Replace("'", "''");
            string province = "";
            if (array.Length > 1)
            {
                province = array[1].Trim().Replace("'", "''");
            }
            // Only the first row found enters the cache, and only its no_pays column is read.
            ContexteMetier.SQLReader($"SELECT DISTINCT polaris_unaccent(pays), no_pays FROM pays WHERE polaris_unaccent(pays) = polaris_unaccent('{pays}') and polaris_unaccent(province) = polaris_unaccent('{province}') ", delegate (SQLReaderResult data)
            {
                if (!_DicPays.ContainsKey(text))
                {
                    _DicPays.Add(text, data.DataReader.GetString(1));
                }
            });
            if (_DicPays.ContainsKey(text))
            {
                return _DicPays[text];
            }
            // An unknown text is logged once and cached as the default country, so later lines
            // with the same text neither query nor warn again.
            ContexteMetier.Logs.Warning(string.Format("Pays {0} inconnu, il est remplacé par le pays par défaut", text));
            _DicPays.Add(text, ContexteMetier.UserParams.LocalComportement.PaysDefaut);
            return ContexteMetier.UserParams.LocalComportement.PaysDefaut;
        }

        /// <summary>
        /// Trimmed text with its case and length kept; used for Memo.
        /// </summary>
        private string _Text(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return "";
            }
            return infoChamp.Champ.Trim();
        }

        /// <summary>
        /// Like _Decimal: an inactive column or any exception from ChampInt gives 0.
        /// </summary>
        private int _Int(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return 0;
            }
            try
            {
                return infoChamp.ChampInt;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Trims, filters with FiltreTel, then truncates to the column size, so only the kept
        /// characters count toward it. Example: with Taille 4, '06 12 34' gives '0612'.
        /// </summary>
        private string _Tel(ChampDImportation Position, DescriptionChamp DChamp)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return "";
            }
            return _ALaBonneTaille(FiltreTel(infoChamp.Champ.Trim()), DChamp);
        }

        /// <summary>
        /// Recognised French words in the sex column win. Any other text, or an inactive column,
        /// sets Champ to empty on the shared InfoChamp for the Sexe column, and the ident then
        /// decides.
        /// </summary>
        private Sexe _Sex(string Ident, Sexe defaut = Sexe.Indetermine)
        {
            InfoChamp infoChamp = _InfoImportation[ChampDImportation.Sexe];
            if (infoChamp.Actif)
            {
                switch (infoChamp.Champ.Trim().ToLower())
                {
                    case "femme":
                    case "fille":
                    case "femmes":
                    case "filles":
                    case "f":
                        return Sexe.Femme;
                    case "homme":
                    case "hommes":
                    case "garçon":
                    case "garcon":
                    case "garçons":
                    case "garcons":
                    case "g":
                    case "h":
                        return Sexe.Homme;
                    default:
                        infoChamp.Champ = "";
                        break;
                }
            }
            else
            {
                infoChamp.Champ = "";
            }
            if (infoChamp.Champ == "")
            {
                // Matched exactly: 'mme' and 'mell' mean woman, 'mr' and 'm.' mean man, anything
                // else gives the default. Import lower-cases the ident before this point.
                switch (Ident)
                {
                    case "mme":
                    case "mell":
                        return Sexe.Femme;
                    case "mr":
                    case "m.":
                        return Sexe.Homme;
                    default:
                        return defaut;
                }
            }
            return defaut;
        }

        /// <summary>
        /// Commas become dots, then the text is converted to an integer with _Format. A value from
        /// 1 to 31 is returned, and any other whole number gives 0 without trying a date. Only when
        /// the conversion throws, for example on '15/03/2020', is the text parsed as a full date
        /// with FormatDate.GetDate and its day taken; a second failure gives 0.
        /// </summary>
        private int _Jour(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return 0;
            }
            string value = infoChamp.Champ.Trim().Replace(',', '.');
            try
            {
                int num = Convert.ToInt32(value, _Format);
                if (num >= 1 && num <= 31)
                {
                    return num;
                }
            }
            catch
            {
                try
                {
                    return TemplateObjet.API.FormatDate.GetDate(value).Day;
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same steps as _Jour, with a 1 to 12 range and the month of a parsed date as the
        /// fallback; '13' gives 0.
        /// </summary>
        private int _Mois(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return 0;
            }
            string value = infoChamp.Champ.Trim().Replace(',', '.');
            try
            {
                int num = Convert.ToInt32(value, _Format);
                if (num >= 1 && num <= 12)
                {
                    return num;
                }
            }
            catch
            {
                try
                {
                    return TemplateObjet.API.FormatDate.GetDate(value).Month;
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Whole numbers map as follows: 0 stays 0, 1900 and above are kept, values below 100 get
        /// 1900 added (85 gives 1985, 5 gives 1905), and 100 to 1899 give 0. Text that is not an
        /// integer falls back to the year from FormatDate.GetDate, or to 0.
        /// </summary>
        private int _Annee(ChampDImportation Position)
        {
            InfoChamp infoChamp = _InfoImportation[Position];
            if (!infoChamp.Actif)
            {
                return 0;
            }
            string value = infoChamp.Champ.Trim().Replace(',', '.');
            try
            {
                int num = Convert.ToInt32(value, _Format);
                if (num == 0)
                {
                    return 0;
                }
                if (num >= 1900)
                {
                    return num;
                }
                if (num < 100)
                {
                    return num + 1900;
                }
            }
            catch
            {
                try
                {
                    return TemplateObjet.API.FormatDate.GetDate(value).Year;
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Resets the progress display, empties the country cache and the record dictionary, and
        /// loads every card type so that _TypeCarte needs no query. It must run before any Import
        /// call.
        /// </summary>
        protected override void Init(ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des clients"), LoadPack.Translate("Traitement du fichier"), autoincrement: false));
            Source.Stats.Invalidate();
            IExtracteur.Message(LoadPack.Translate("Traitement des clients"));
            _DicPays = new Dictionary<string, string>();
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);
            _DicCarte = new Dictionary<string, string>();
            ContexteMetier.SQLReader("SELECT DISTINCT libelle, no_typecarte  FROM typecarte", delegate (SQLReaderResult data)
            {
                // When labels are duplicated, the first row read wins.
                if (!_DicCarte.ContainsKey(data.DataReader.GetString(0)))
                {
                    _DicCarte.Add(data.DataReader.GetString(0), data.DataReader.GetString(1));
                }
            });
            _Clients = new Dictionary<string, Client>();
        }

        /// <summary>
        /// If any error was counted, further processing is stopped and Enregistrement is not called
        /// here; otherwise records are written here only in graphical mode.
        /// </summary>
        protected override void Fin(ProgressTraitment Source)
        {
            if (CptError != 0)
            {
                _ToBeContinue = false;
            }
            else if (_IExtracteur.Graphique)
            {
                Enregistrement(Source);
            }
        }

        /// <summary>
        /// Writes the gathered records. Each group head is matched or created as a MetierClient
        /// with address and card data, and the members after it are matched or created as
        /// MetierMembre rows linked to the head's family number. Validation errors and save
        /// exceptions are logged for each record, and the loop goes on.
        /// </summary>
        public override void Enregistrement(ProgressTraitment Source)
        {
            ContexteMetier Ctx = IExtracteur.CreateContexteMetier();
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des clients"), LoadPack.Translate("Ecriture dans la base"), autoincrement: true));
            Source.Stats.ChangeToStep(0, _Clients.Count);
            Source.Stats.Invalidate();
            List<Client> list = _Clients.Values.ToList();
            // Sorts only when the group column is active; otherwise every group is empty and every
            // record becomes a head. Example: (b, head false, cpt 1), (a, head false, cpt 3), (a,
            // head true, cpt 5) sort to (a, true, 5), (a, false, 3), (b, false, 1). Heads come
            // first because false sorts before true and the comparison is negated.
            if (_InfoImportation[ChampDImportation.GroupeFamilleClient].Actif)
            {
                list.Sort(delegate (Client x, Client y)
                {
                    int num = x.groupeFamille.CompareTo(y.groupeFamille);
                    if (num == 0)
                    {
                        num = 0 - x.chef.CompareTo(y.chef);
                        if (num == 0)
                        {
                            num = x.cpt.CompareTo(y.cpt);
                        }
                    }
                    return num;
                });
            }
            // Recomputes the heads. A record without a group is its own head, the first record of
            // each new group name becomes head, and the rest become members. Relies on the sort
            // keeping each group together; in the example above, b becomes a head.
            string text = "";
            foreach (Client item in list)
            {
                if (item.groupeFamille == "")
                {
                    item.chef = true;
                }
                else if (text != item.groupeFamille)
                {
                    text = item.groupeFamille;
                    item.chef = true;
                }
                else
                {
                    item.chef = false;
                }
            }
            IExtracteur.CreateContexteMetier(Source);
            // Kept across iterations, so each member is linked to the head handled most recently.
            MetierClient metierClient = null;
            foreach (Client client in list)
            {
                // The hash moves to a local and the record field is cleared; the hash is applied
                // only when a new head is created.
                string motDePasse = client.MotDePasse;
                client.MotDePasse = "";
                // Example: ' 00123AB ' becomes '123ab'; an all-zero code becomes empty and is
                // treated as no code.
                client.Code = client.Code.Trim().TrimStart('0').ToLower();
                Source.Stats.CurrentNbMade++;
                if (client.chef)
                {
                    // Lookup order for a head: by card code, then by mail. A load without a member
                    // number counts as not found, and only then is a new client created.
                    metierClient = null;
                    if (client.Code != "" && metierClient == null)
                    {
                        metierClient = MetierClient.LoadCode(Ctx, client.Code);
                        if (!metierClient.GetMembreNoMembre().HasValue)
                        {
                            metierClient = null;
                        }
                    }
                    if (client.Mail != "" && metierClient == null)
                    {
                        metierClient = MetierClient.LoadMail(Ctx, client.Mail);
                        if (!metierClient.GetMembreNoMembre().HasValue)
                        {
                            metierClient = null;
                        }
                    }
                    if (metierClient == null)
                    {
                        metierClient = MetierClient.CreateClient(Ctx);
                    }
                    metierClient.SetMembreChef(client.chef);
                    metierClient.SetMembreNom(client.Nom);
                    metierClient.SetMembrePrenom(client.Prenom);
                    metierClient.SetMembreIdent(client.Ident);
                    metierClient.SetMembreSexe(client.Sexe);
                    metierClient.SetMembreMemo(client.Memo);
                    metierClient.SetMembreJJ1(Convert.ToInt16(client.JJ1));
                    metierClient.SetMembreMM1(Convert.ToInt16(client.MM1));
                    metierClient.SetMembreAA1(Convert.ToInt16(client.AA1));
                    metierClient.SetMembreJJ2(Convert.ToInt16(client.JJ2));
                    metierClient.SetMembreMM2(Convert.ToInt16(client.MM2));
                    metierClient.SetMembreAA2(Convert.ToInt16(client.AA2));
                    metierClient.SetMembreJJ3(Convert.ToInt16(client.JJ3));
                    metierClient.SetMembreMM3(Convert.ToInt16(client.MM3));
                    metierClient.SetMembreAA3(Convert.ToInt16(client.AA3));
                    metierClient.SetMembreCrit1(Convert.ToInt16(client.Crit1));
                    metierClient.SetMembreCrit2(Convert.ToInt16(client.Crit2));
                    metierClient.SetMembreCrit3(Convert.ToInt16(client.Crit3));
                    metierClient.SetMembreTel1(client.Tel1);
                    metierClient.SetMembreTel2(client.Tel2);
                    metierClient.SetAdressesTel1(client.Tel3);
                    metierClient.SetAdressesFax(client.Fax);
                    // With NoModifEmail true, the mail is set only on a new client; otherwise any
                    // non-empty mail overwrites the stored one. An empty mail never clears it.
                    if ((TBool)_InfoImportation[OptionImportion.NoModifEmail].Donnee == TBool.True)
                    {
                        if (!metierClient.GetMembreNoMembre().HasValue && client.Mail != "")
                        {
                            metierClient.SetMembreMail(client.Mail);
                        }
                    }
                    else if (client.Mail != "")
                    {
                        metierClient.SetMembreMail(client.Mail);
                    }
                    metierClient.SetMembreRaisonSocial(client.raisonsociale);
                    metierClient.SetMembreTVAIntra(client.tva_intra);
                    metierClient.SetMembreNAF(client.code_naf);
                    metierClient.SetMembreSIRET(client.siret);
                    metierClient.SetAdressesAdresse1(client.Adresse1);
                    metierClient.SetAdressesAdresse2(client.Adresse2);
                    metierClient.SetAdressesAdresse3(client.Adresse3);
                    metierClient.SetAdressesCodePostal(client.Code_Postal);
                    metierClient.SetAdressesVille(client.Ville);
                    metierClient.SetCompteDepart(client.CompteDeb);
                    metierClient.SetAdressesNoPays(Convert.ToInt64(client.No_Pays));
                    metierClient.SetFamilleClientDateCreate(client.Date_Create);
                    // No member number means a new client: the store, the password when one was
                    // given, and a new card carrying every imported counter are set.
                    if (!metierClient.GetMembreNoMembre().HasValue)
                    {
                        metierClient.SetFamilleClientNoMagasin(Convert.ToInt64(client.No_Magasin));
                        if (motDePasse != "")
                        {
                            metierClient.SetMembreMotDePasse(motDePasse);
                        }
                        MetierCarteClient nouvelleCarte = new MetierCarteClient();
                        nouvelleCarte.SetCarteClientNoTypeCarte(Ctx, Convert.ToInt64(client.No_TypeCarte));
                        nouvelleCarte.SetCarteClientDateEmit(client.Date_Emit);
                        nouvelleCarte.SetCarteClientDateValidite(client.Date_Validite);
                        if (client.Code != "")
                        {
                            nouvelleCarte.SetCode(client.Code);
                        }
                        nouvelleCarte.SetCarteClientNPoint(client.N_Point);
                        nouvelleCarte.SetCarteClientNArticle(client.N_Article);
                        nouvelleCarte.SetCarteClientVente(client.Vente);
                        nouvelleCarte.SetCarteClientMontantCadeaux(client.Montant_Cadeaux);
                        nouvelleCarte.SetCarteClientNPassage(client.N_Passage);
                        nouvelleCarte.SetCarteClientTotalArticle(client.Total_Article);
                        nouvelleCarte.SetCarteClientTotalPassage(client.Total_Passage);
                        nouvelleCarte.SetCarteClientTotalVente(client.Total_Vente);
                        nouvelleCarte.SetCarteClientPRemise(client.P_Rem);
                        metierClient.ADDCarte(nouvelleCarte);
                    }
                    else
                    {
                        // For an existing client, the first of its cards with the imported type is
                        // updated. Its validity is cleared, and a card without a number also takes
                        // the family creation date as emit date, plus the type and the code. Only
                        // the point count is copied; the other counters are left unchanged.
                        MetierCarteClient carteExistante = RechercheCarte(metierClient, Convert.ToInt64(client.No_TypeCarte));
                        if (carteExistante == null)
                        {
                            Ctx.Logs.Warning("Carte non trouvé pour le client : {0}", client.ToJSON());
                        }
                        else
                        {
                            carteExistante.SetCarteClientDateValidite(null);
                            if (!carteExistante.GetCarteClientNoCarte().HasValue)
                            {
                                carteExistante.SetCarteClientDateEmit(metierClient.GetFamilleClientDateCreate());
                                carteExistante.SetCarteClientNoTypeCarte(Ctx, Convert.ToInt64(client.No_TypeCarte));
                                if (client.Code != "")
                                {
                                    carteExistante.SetCode(client.Code);
                                }
                            }
                            else if (client.Code != "")
                            {
                                carteExistante.SetCode(client.Code);
                            }
                            carteExistante.SetCarteClientNPoint(client.N_Point);
                        }
                    }
                    // CheckData fills erreurs, which is then read as a list. The distribution
                    // lists are added before the check, and on any error the record and each error
                    // description are logged and nothing is saved.
                    List<int> erreurs = null;
                    metierClient.CheckData(Ctx, ref erreurs);
                    if (client.ld_adresse)
                    {
                        metierClient.AddListDiffusion(16384L);
                    }
                    if (client.ld_Email)
                    {
                        metierClient.AddListDiffusion(32768L);
                    }
                    if (client.ld_SMS)
                    {
                        metierClient.AddListDiffusion(49152L);
                    }
                    if (client.ld_tel)
                    {
                        metierClient.AddListDiffusion(81920L);
                    }
                    if (erreurs.Count > 0)
                    {
                        Ctx.Logs.Warning("Impossible d'importer : {0}", client.ToJSON());
                        foreach (int erreur in erreurs)
                        {
                            Ctx.Logs.Warning(metierClient.DescriptionError(erreur));
                        }
                        continue;
                    }
                    try
                    {
                        // Warning is turned off before Sauvegarde; an exception is logged with the
                        // record and the loop moves on to the next record.
                        metierClient.Warning = false;
                        metierClient.Sauvegarde(Ctx);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Ctx.Logs.Warning(ex, "Erreur sur : {0}", client.ToJSON());
                        continue;
                    }
                }
                // Members are written only when a head object exists and IsCreation() is false for
                // it; otherwise the member is counted in the progress but nothing is written.
                if (metierClient != null && !metierClient.IsCreation())
                {
                    MetierMembre metierMembre = null;
                    // Same lookup order as for heads, through MetierMembre; address, fax, company
                    // fields and password are not set on members.
                    if (client.Code != "" && metierMembre == null)
                    {
                        metierMembre = MetierMembre.LoadCode(Ctx, client.Code);
                        if (!metierMembre.GetMembreNoMembre().HasValue)
                        {
                            metierMembre = null;
                        }
                    }
                    if (client.Mail != "" && metierMembre == null)
                    {
                        metierMembre = MetierMembre.LoadMail(Ctx, client.Mail);
                        if (!metierMembre.GetMembreNoMembre().HasValue)
                        {
                            metierMembre = null;
                        }
                    }
                    if (metierMembre == null)
                    {
                        metierMembre = MetierMembre.CreateClient(Ctx);
                    }
                    metierMembre.SetMembreChef(client.chef);
                    metierMembre.SetMembreNom(client.Nom);
                    metierMembre.SetMembrePrenom(client.Prenom);
                    metierMembre.SetMembreIdent(client.Ident);
                    metierMembre.SetMembreSexe(client.Sexe);
                    metierMembre.SetMembreMemo(client.Memo);
                    metierMembre.SetMembreJJ1(Convert.ToInt16(client.JJ1));
                    metierMembre.SetMembreMM1(Convert.ToInt16(client.MM1));
                    metierMembre.SetMembreAA1(Convert.ToInt16(client.AA1));
                    metierMembre.SetMembreJJ2(Convert.ToInt16(client.JJ2));
                    metierMembre.SetMembreMM2(Convert.ToInt16(client.MM2));
                    metierMembre.SetMembreAA2(Convert.ToInt16(client.AA2));
                    metierMembre.SetMembreJJ3(Convert.ToInt16(client.JJ3));
                    metierMembre.SetMembreMM3(Convert.ToInt16(client.MM3));
                    metierMembre.SetMembreAA3(Convert.ToInt16(client.AA3));
                    metierMembre.SetMembreCrit1(Convert.ToInt16(client.Crit1));
                    metierMembre.SetMembreCrit2(Convert.ToInt16(client.Crit2));
                    metierMembre.SetMembreCrit3(Convert.ToInt16(client.Crit3));
                    metierMembre.SetMembreTel1(client.Tel1);
                    metierMembre.SetMembreTel2(client.Tel2);
                    if ((TBool)_InfoImportation[OptionImportion.NoModifEmail].Donnee == TBool.True)
                    {
                        if (!metierMembre.GetMembreNoMembre().HasValue && client.Mail != "")
                        {
                            metierMembre.SetMembreMail(client.Mail);
                        }
                    }
                    else if (client.Mail != "")
                    {
                        metierMembre.SetMembreMail(client.Mail);
                    }
                    metierMembre.SetCompteDepart(client.CompteDeb);
                    // Links the member to the head's family number, or to 0 when the head has
                    // none.
                    metierMembre.SetMembreNoFamilleClient(metierClient.GetFamilleClientNoFamilleClient() ?? 0);
                    // A new member gets the card type and a new card filled from every counter,
                    // assigned to mcc rather than added with ADDCarte.
                    if (!metierMembre.GetMembreNoMembre().HasValue)
                    {
                        metierMembre.SetNoTypeCarte(Convert.ToInt64(client.No_TypeCarte));
                        MetierCarteClient nouvelleCarteMembre = new MetierCarteClient();
                        nouvelleCarteMembre.SetCarteClientNoTypeCarte(Ctx, Convert.ToInt64(client.No_TypeCarte));
                        nouvelleCarteMembre.SetCarteClientDateEmit(client.Date_Emit);
                        nouvelleCarteMembre.SetCarteClientDateValidite(client.Date_Validite);
                        if (client.Code != "")
                        {
                            nouvelleCarteMembre.SetCode(client.Code);
                        }
                        nouvelleCarteMembre.SetCarteClientNPoint(client.N_Point);
                        nouvelleCarteMembre.SetCarteClientNArticle(client.N_Article);
                        nouvelleCarteMembre.SetCarteClientVente(client.Vente);
                        nouvelleCarteMembre.SetCarteClientMontantCadeaux(client.Montant_Cadeaux);
                        nouvelleCarteMembre.SetCarteClientNPassage(client.N_Passage);
                        nouvelleCarteMembre.SetCarteClientTotalArticle(client.Total_Article);
                        nouvelleCarteMembre.SetCarteClientTotalPassage(client.Total_Passage);
                        nouvelleCarteMembre.SetCarteClientTotalVente(client.Total_Vente);
                        nouvelleCarteMembre.SetCarteClientPRemise(client.P_Rem);
                        metierMembre.mcc = nouvelleCarteMembre;
                    }
                    else
                    {
                        // An existing member's card is loaded from the database by member number
                        // and card type; the update then matches the head's, using the head's
                        // family creation date as emit date.
                        MetierCarteClient carteMembre = RechercheCarte(Ctx, metierMembre.GetMembreNoMembre().GetValueOrDefault(), Convert.ToInt64(client.No_TypeCarte));
                        if (carteMembre == null)
                        {
                            Ctx.Logs.Warning("Carte non trouvé pour le membre : {0}", client.ToJSON());
                        }
                        else
                        {
                            carteMembre.SetCarteClientDateValidite(null);
                            if (!carteMembre.GetCarteClientNoCarte().HasValue)
                            {
                                carteMembre.SetCarteClientDateEmit(metierClient.GetFamilleClientDateCreate());
                                carteMembre.SetCarteClientNoTypeCarte(Ctx, Convert.ToInt64(client.No_TypeCarte));
                                if (client.Code != "")
                                {
                                    carteMembre.SetCode(client.Code);
                                }
                            }
                            else if (client.Code != "")
                            {
                                carteMembre.SetCode(client.Code);
                            }
                            carteMembre.SetCarteClientNPoint(client.N_Point);
                        }
                    }
                    List<int> erreursMembre = null;
                    metierMembre.CheckData(Ctx, ref erreursMembre);
                    if (client.ld_adresse)
                    {
                        metierMembre.AddListDiffusion(16384L);
                    }
                    if (client.ld_Email)
                    {
                        metierMembre.AddListDiffusion(32768L);
                    }
                    if (client.ld_SMS)
                    {
                        metierMembre.AddListDiffusion(49152L);
                    }
                    if (client.ld_tel)
                    {
                        metierMembre.AddListDiffusion(81920L);
                    }
                    if (erreursMembre.Count > 0)
                    {
                        Ctx.Logs.Warning("Impossible d'importer : {0}", client.ToJSON());
                        foreach (int erreurMembre in erreursMembre)
                        {
                            Ctx.Logs.Warning(metierMembre.DescriptionError(erreurMembre));
                        }
                        continue;
                    }
                    try
                    {
                        metierMembre.Warning = false;
                        // ForceInsertionImport is set only for members, before saving.
                        metierMembre.ForceInsertionImport = true;
                        metierMembre.Sauvegarde(Ctx);
                        continue;
                    }
                    catch (Exception ex2)
                    {
                        Ctx.Logs.Warning(ex2, "Erreur sur : {0}", client.ToJSON());
                        continue;
                    }
                }
            }
            // After all the records, the control file from AddControlFile is sent to the
            // replicator, whatever happened to the individual records.
            _IExtracteur.SendToReplicateur(Source, AddControlFile());
        }

        /// <summary>
        /// Returns the first of the client's loaded cards with the given type, or null.
        /// </summary>
        private MetierCarteClient RechercheCarte(MetierClient tMembre, long no_typecarte)
        {
            foreach (MetierCarteClient carte in tMembre.GetCartes())
            {
                if (carte.GetCarteClientNoTypeCarte() == no_typecarte)
                {
                    return carte;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads a member's card by member number and card type through
        /// MetierCarteClient.LoadFromCarteClient2.
        /// </summary>
        private MetierCarteClient RechercheCarte(ContexteMetier ctx, long no_membre, long no_typecarte)
        {
            return MetierCarteClient.LoadFromCarteClient2(ctx, no_membre, no_typecarte);
        }
    }
}
