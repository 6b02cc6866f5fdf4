using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace torbeZo
{
    /// <summary>
    /// The card as the till shows it: its counters (since the last gift: n_article,
    /// n_passage, vente, montant_cadeaux; in all: total_*), validity, its kind (MetierTypeCarteClient),
    /// its codes, and its member with the member family's address, external references, mailing
    /// lists and other cards. The receipt printer (009) and the sale screen's panel (015) read it.
    /// </summary>
    public partial class MetierCarteClient
    {
        /// <summary>Channels of the mailing lists (clidiffusion.canal), as flags.</summary>
        [Flags]
        public enum eOptin : long
        {
            Mail = 1,
            Sms = 2,
            /// <summary>The list of the members whose data was erased (GDPR).</summary>
            erased = 4,
        }

        /// <summary>An external reference of the member (cachemembre: prefix of the system, key).</summary>
        public class CacheMembre
        {
            public string Prefix = "";
            public string Cle = "";
        }

        /// <summary>A code (barcode) of the card.</summary>
        public class CodeCarte
        {
            public long No_Code;
            public string Code = "";
        }

        /// <summary>
        /// A gift the card can give (its cost in points, negative: given automatically): a discount
        /// of an amount or a percentage, now or as a voucher (cheque), or an article (Libelle).
        /// An empty one cancels the voucher applied.
        /// </summary>
        public class InfoCadeaux
        {
            public int Point;
            public decimal? Montant;
            public decimal? Pourcentage;
            public bool cheque;
            public string Libelle = "";

            public string ToJSON() => JsonConvert.SerializeObject(this);
            public static InfoCadeaux FromJSON(string Json) => JsonConvert.DeserializeObject<InfoCadeaux>(Json);
        }

        class AutreCarte
        {
            public long No_Carte;
            public long? No_TypeCarte;
            public DateTime? DateValidite;
        }

        readonly Dictionary<string, object> _Adresse = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        List<CacheMembre> _CacheMembres = new List<CacheMembre>();
        List<CodeCarte> _Codes = new List<CodeCarte>();
        List<AutreCarte> _AutresCartes = new List<AutreCarte>();
        List<int> _Canaux = new List<int>();

        /// <summary>The kind of the card (read with the card by LoadFromCarte).</summary>
        public MetierTypeCarteClient MetierTypeCarteClient { get; private set; }

        /// <summary>Rank of the card among its member's cards, newest first (0: his newest card).</summary>
        public int CarteIndex { get; private set; }

        /// <summary>
        /// Reads a card (not in quarantine) with its member, kind, codes and the member's family
        /// address, external references, lists and other cards; null when it does not exist.
        /// </summary>
        public static MetierCarteClient LoadFromCarte(ContexteMetier Contexte, long No_Carte)
        {
            var m = new MetierCarteClient();
            m.Load(Contexte, new ChampWhere("carte", "carte.no_carte = " + No_Carte + " AND carte.quarantaine = 0"));
            if (m._Carte == null || m._Carte.IsCreation) return null;
            m.ChargerInfos(Contexte);
            return m;
        }

        void ChargerInfos(ContexteMetier Contexte)
        {
            long? typ = Long(_Carte["no_typecarte"]);
            if (typ != null) MetierTypeCarteClient = MetierTypeCarteClient.LoadFromTypeCarte(Contexte, typ.Value);
            Contexte.SQLReader("SELECT co.no_code, COALESCE(co.code, '') FROM codecarte AS cc JOIN code AS co ON(co.no_code = cc.no_code) WHERE cc.no_carte = {0} AND cc.quarantaine = 0 ORDER BY cc.no_codecarte",
                d => { while (d.DataReader.Read()) _Codes.Add(new CodeCarte { No_Code = d.DataReader.GetInt64(0), Code = d.DataReader.GetString(1) }); }, No_Carte);
            if (No_Membre == null) return;
            Contexte.SQLReader("SELECT a.adresse1, a.adresse2, a.adresse3, a.code_postal, a.ville, a.tel1, a.fax, p.libelle AS pays, p.province, fc.date_create "
                + "FROM membre AS m LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) LEFT JOIN adresses AS a ON(a.no_adresses = fc.no_adresses) "
                + "LEFT JOIN pays AS p ON(p.no_pays = a.no_pays) WHERE m.no_membre = {0}", d =>
                {
                    if (!d.DataReader.Read()) return;
                    for (int i = 0; i < d.DataReader.FieldCount; i++)
                        _Adresse[d.DataReader.GetName(i)] = d.DataReader.IsDBNull(i) ? null : d.DataReader.GetValue(i);
                }, No_Membre.Value);
            Contexte.SQLReader("SELECT COALESCE(prefix, ''), COALESCE(cle, '') FROM cachemembre WHERE no_membre = {0} AND quarantaine = 0 ORDER BY no_cachemembre",
                d => { while (d.DataReader.Read()) _CacheMembres.Add(new CacheMembre { Prefix = d.DataReader.GetString(0), Cle = d.DataReader.GetString(1) }); }, No_Membre.Value);
            Contexte.SQLReader("SELECT no_carte, no_typecarte, date_validite FROM carte WHERE no_membre = {0} AND quarantaine = 0 ORDER BY no_carte DESC", d =>
            {
                while (d.DataReader.Read())
                    _AutresCartes.Add(new AutreCarte
                    {
                        No_Carte = d.DataReader.GetInt64(0),
                        No_TypeCarte = d.DataReader.IsDBNull(1) ? (long?)null : d.DataReader.GetInt64(1),
                        DateValidite = d.DataReader.IsDBNull(2) ? (DateTime?)null : Convert.ToDateTime(d.DataReader.GetValue(2)),
                    });
            }, No_Membre.Value);
            CarteIndex = Math.Max(0, _AutresCartes.FindIndex(c => c.No_Carte == No_Carte));
            _Canaux = Contexte.SqlList<int>("SELECT DISTINCT COALESCE(d.canal, 0) FROM clidiffusionlien AS l JOIN clidiffusion AS d ON(d.no_clidiffusion = l.no_clidiffusion) "
                + "WHERE l.no_membre = {0} AND l.quarantaine = 0 AND d.quarantaine = 0", No_Membre.Value);
        }

        static long? Long(object v) => v == null || v is DBNull ? (long?)null : Convert.ToInt64(v);
        static int Int(object v) => v == null || v is DBNull ? 0 : Convert.ToInt32(v);
        static decimal Dec(object v) => v == null || v is DBNull ? 0m : Convert.ToDecimal(v);
        static DateTime? Date(object v) => v == null || v is DBNull ? (DateTime?)null : Convert.ToDateTime(v);
        static string Txt(object v) => v == null || v is DBNull ? "" : Convert.ToString(v);

        TClassTable Membre => _Carte?.GetTable("membre");
        object M(string Colonne) => Membre != null && Membre.ContainsKey(Colonne) ? Membre[Colonne] : null;
        object C(string Colonne) => _Carte != null && _Carte.ContainsKey(Colonne) ? _Carte[Colonne] : null;
        object A(string Colonne) => _Adresse.TryGetValue(Colonne, out object v) ? v : null;

        #region Carte
        public long No_Carte => Long(C("no_carte")) ?? 0;
        public long? No_Membre => Long(C("no_membre"));
        public DateTime? DateValidite => Date(C("date_validite"));
        public decimal Points => Dec(C("n_point"));
        public int Passages => Int(C("total_passage"));
        public decimal TotalVente => Dec(C("total_vente"));
        public decimal MontantCadeaux => Dec(C("montant_cadeaux"));

        public long? GetCarteClientNoMembre() => No_Membre;
        public DateTime? GetMetaCarteDateValidite() => DateValidite;
        public int GetMetaCarteNArticle() => Int(C("n_article"));
        public int GetMetaCarteNPassage() => Int(C("n_passage"));
        public decimal GetMetaCarteVente() => Dec(C("vente"));
        public decimal GetCarteMetaCarteMontantCadeaux() => MontantCadeaux;
        public int GetCarteClientTotalArticle() => Int(C("total_article"));
        public int GetCarteClientTotalPassage() => Passages;
        public decimal GetCarteClientTotalVente() => TotalVente;
        public DateTime? GetCarteClientDatePassage() => Date(C("date_passage"));
        public decimal GetCarteClientPRemise() => Dec(C("p_rem"));
        public DateTime GetCarteClientDateEmit() => Date(C("date_emit")) ?? DateTime.MinValue;
        public List<CodeCarte> GetCodes() => new List<CodeCarte>(_Codes);

        /// <summary>A card without an end date, or whose end date is not before the day, is valid.</summary>
        public bool IsValide(DateTime Jour) => DateValidite == null || DateValidite.Value.Date >= Jour.Date;

        /// <summary>
        /// The member still holds another card, of another kind, valid on the day (his card was
        /// changed for a card of another kind while the old one runs on).
        /// </summary>
        public bool GetIsIndexChange(DateTime Jour)
        {
            long? typ = Long(C("no_typecarte"));
            return _AutresCartes.Any(c => c.No_Carte != No_Carte && c.No_TypeCarte != typ && (c.DateValidite == null || c.DateValidite.Value.Date >= Jour.Date));
        }
        #endregion

        #region Membre
        public bool IsMembre() => No_Membre != null;
        public string GetMembreIdent() => Txt(M("ident"));
        public string GetMembreNom() => Txt(M("nom"));
        public string GetMembrePrenom() => Txt(M("prenom"));
        public string GetMembreRaisonSocial() => Txt(M("raisonsociale"));
        public string GetMembreMail1() => Txt(M("mail"));
        public string GetMembreTel1() => Txt(M("tel1"));
        public string GetMembreTel2() => Txt(M("tel2"));
        public string GetMembreMemo() => Txt(M("memo"));
        public int GetMembreJJ1() => Int(M("jj1"));
        public int GetMembreMM1() => Int(M("mm1"));
        public int GetMembreAA1() => Int(M("aa1"));
        public int GetMembreJJ2() => Int(M("jj2"));
        public int GetMembreMM2() => Int(M("mm2"));
        public int GetMembreAA2() => Int(M("aa2"));
        public int GetMembreJJ3() => Int(M("jj3"));
        public int GetMembreMM3() => Int(M("mm3"));
        public int GetMembreAA3() => Int(M("aa3"));
        public Sexe GetMembreSexe() => (Sexe)Int(M("sexe"));
        /// <summary>Criteria of the member (numbers of their values, 0: none).</summary>
        public long GetMembreCrit1() => long.TryParse(Txt(M("crit1")), out long v) ? v : 0;
        public long GetMembreCrit2() => long.TryParse(Txt(M("crit2")), out long v) ? v : 0;
        public long GetMembreCrit3() => long.TryParse(Txt(M("crit3")), out long v) ? v : 0;
        /// <summary>Creation date of the member's family.</summary>
        public DateTime GetMembreDateCreation() => Date(A("date_create")) ?? DateTime.MinValue;
        public string GetMembreAdresse1() => Txt(A("adresse1"));
        public string GetMembreAdresse2() => Txt(A("adresse2"));
        public string GetMembreAdresse3() => Txt(A("adresse3"));
        public string GetMembreCodePostal() => Txt(A("code_postal"));
        public string GetMembreVille() => Txt(A("ville"));
        public string GetMembrePays() => Txt(A("pays"));
        public string GetMembreProvince() => Txt(A("province"));
        public string GetAdresseTel1() => Txt(A("tel1"));
        public string GetAdresseFax() => Txt(A("fax"));
        public List<CacheMembre> GetCacheMembre() => new List<CacheMembre>(_CacheMembres);

        /// <summary>
        /// The member is on a live mailing list of one of the channels given (Tous: of every
        /// channel given).
        /// </summary>
        public bool IsListeDiffusion(long Canaux, bool Tous)
        {
            var voulus = Enum.GetValues(typeof(eOptin)).Cast<eOptin>().Where(c => (Canaux & (long)c) != 0).ToList();
            if (voulus.Count == 0) return false;
            return Tous ? voulus.All(c => _Canaux.Contains((int)c)) : voulus.Any(c => _Canaux.Contains((int)c));
        }
        #endregion
    }
}
