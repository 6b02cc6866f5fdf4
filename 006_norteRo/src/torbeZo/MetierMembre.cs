/*
 * Loads, checks and edits one loyalty-club member, held as a membre row with a child list of carte
 * rows that NewClass builds and CMetier reads and writes. LoadFromMembre, LoadCode and LoadMail
 * each find a member number and load that member, or return an empty member when nothing matches,
 * while CreateClient starts a new row to fill through the setters. Getters turn a null column into
 * "" or 0, so only the long? and decimal? getters can return null. Setters trim and normalise text
 * before storing it. ListCheckData collects every error code before a save, and IsExistBase lists
 * possible duplicates. On a new member, SetNoTypeCarte keeps _NoTypeCarte and the first new card
 * row in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace torbeZo
{
    /// <summary>
    /// A member of the loyalty club (table membre, in a client family familleclient). A member
    /// created with a card type gets his first card (table carte) in the same write.
    /// </summary>
    public partial class MetierMembre : CMetier
    {
        private class Ref_Membre : TRefTable
        {
            public Ref_Membre() : base("membre") { }
        }

        private class Ref_Carte : TRefTable
        {
            public Ref_Carte() : base("carte") { }
        }

        private TClassTable _Membre;
        /// <summary>
        /// Child rows of _Membre, filled by Load for an existing member, or by SetNoTypeCarte and
        /// ADDCarte for new cards.
        /// </summary>
        private TClassTables _Cartes;
        /// <summary>
        /// Set only while the member is new, by SetNoTypeCarte or by ADDCarte; GetNoTypeCarte
        /// returns it before it looks at the card rows.
        /// </summary>
        private long? _NoTypeCarte;
        // Birthday as read (day, month, year), to tell a change of an entered birthday.
        private int[] _AnniversaireLu = new int[3];

        /// <summary>
        /// False for an entry by hand: the duplicate and card rules apply. True for imports.
        /// </summary>
        public bool ForceInsertionImport;

        public MetierMembre()
        {
            TransactionClient = false;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // CreateClient writes into _Membre right after new, so these rows already exist once
            // the constructor returns. Only _Membre is returned, and the card list is reached
            // through it as its child.
            _Membre = new TClassTable(Parent, new Ref_Membre(), ContexteCMetier);
            _Cartes = new TClassTables(_Membre, new Ref_Carte(), ContexteCMetier);
            return new TClassTable[] { _Membre };
        }

        #region Chargement / création

        public static MetierMembre LoadFromMembre(ContexteMetier Contexte, long No_Membre)
        {
            var ret = new MetierMembre();
            // The number is a long, so the text joined into the filter holds only digits and a
            // sign.
            ret.Load(Contexte, new ChampWhere("membre", "membre.no_membre = " + No_Membre));
            // Taken after Load so IsModificationAnniversaire can compare against the stored
            // birthday. A member made by new or CreateClient keeps {0, 0, 0}, which the property
            // never treats as a change.
            ret._AnniversaireLu = new[] { ret.GetMembreJJ1(), ret.GetMembreMM1(), ret.GetMembreAA1() };
            return ret;
        }

        /// <summary>
        /// The member of the card that has this code (codecarte), else of the card of this number;
        /// an empty member (no number) when there is none.
        /// </summary>
        public static MetierMembre LoadCode(ContexteMetier Contexte, string Code)
        {
            // A blank or whitespace code gives null here, so the caller gets an empty member
            // rather than an error.
            long? no = NoMembreDuCode(Contexte, Code);
            return no == null ? new MetierMembre() : LoadFromMembre(Contexte, no.Value);
        }

        public static MetierMembre LoadMail(ContexteMetier Contexte, string Mail)
        {
            long? no = null;
            // The mail is trimmed and compared case-insensitively. When several live members share
            // a mail, the lowest member number wins.
            Contexte.SQLReader("SELECT no_membre FROM membre WHERE lower(mail) = lower({0}) AND quarantaine = 0 ORDER BY no_membre LIMIT 1", r =>
            {
                if (r.DataReader.Read()) no = r.DataReader.GetInt64(0);
            }, (Mail ?? "").Trim());
            return no == null ? new MetierMembre() : LoadFromMembre(Contexte, no.Value);
        }

        /// <summary>A new member (written by the next Sauvegarde).</summary>
        public static MetierMembre CreateClient(ContexteMetier Contexte)
        {
            var ret = new MetierMembre();
            // No family number is set, so ListCheckData reports error 9 until
            // SetMembreNoFamilleClient is called.
            ret._Membre["date_create"] = DateTime.Now;
            ret._Membre["sexe"] = (int)Sexe.NonDefini;
            return ret;
        }

        #endregion

        #region Contrôle

        [ErreurAttribut("1 : Le nom est vide")]
        [ErreurAttribut("2 : L'année de naissance est invalide")]
        [ErreurAttribut("3 : L'année de l'évènement 1 est invalide")]
        [ErreurAttribut("4 : L'année de l'évènement 2 est invalide")]
        [ErreurAttribut("5 : L'adresse mail est invalide")]
        [ErreurAttribut("6 : Le type de carte est absent")]
        [ErreurAttribut("7 : Le jour de naissance est invalide")]
        [ErreurAttribut("8 : Le mois de naissance est invalide")]
        [ErreurAttribut("9 : La famille du client est absente")]
        [ErreurAttribut("13 : Le téléphone portable est invalide")]
        [ErreurAttribut("14 : Le téléphone fixe est invalide")]
        [ErreurAttribut("15 : Le code de la carte est déjà celui d'une autre carte")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var ret = new List<int>();
            if (string.IsNullOrWhiteSpace(GetMembreNom())) ret.Add(1);
            if (!AnneeValide(GetMembreAA1())) ret.Add(2);
            if (!AnneeValide(GetMembreAA2())) ret.Add(3);
            if (!AnneeValide(GetMembreAA3())) ret.Add(4);
            string mail = GetMembreMail();
            if (mail != "" && !System.Text.RegularExpressions.Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) ret.Add(5);
            if (_Membre.IsCreation && !ForceInsertionImport && _NoTypeCarte == null) ret.Add(6);
            if (GetMembreJJ1() < 0 || GetMembreJJ1() > 31) ret.Add(7);
            if (GetMembreMM1() < 0 || GetMembreMM1() > 12) ret.Add(8);
            if (_Membre["no_familleclient"] == null) ret.Add(9);
            if (!TelValide(GetMembreTel1())) ret.Add(13);
            if (!TelValide(GetMembreTel2())) ret.Add(14);
            ret.AddRange(ErreursCodesCartes(ContexteMetier));
            return ret;
        }

        /// <summary>
        /// 0 means the year is unknown. Otherwise the year must run from 1850 to the current year,
        /// so 1849 and next year both fail.
        /// </summary>
        static bool AnneeValide(int a) => a == 0 || (a >= 1850 && a <= DateTime.Now.Year);

        /// <summary>
        /// An optional leading + followed by 6 to 15 digits, with no spaces: "+0123456789" passes,
        /// "01 23 45" fails, and "" passes as not entered.
        /// </summary>
        static bool TelValide(string t) => t == "" || System.Text.RegularExpressions.Regex.IsMatch(t, @"^\+?[0-9]{6,15}$");

        /// <summary>
        /// Members that may be the one being created: same name and first name (homonyms: Doublon
        /// is set, creating anyway needs an authorisation), or same mail or mobile phone.
        /// </summary>
        public List<long> IsExistBase(ContexteMetier Contexte, ref bool Doublon)
        {
            // One query returns each matching member with a flag that is true when the name and
            // first name match, both compared case-insensitively. The member's own number is
            // excluded, and -1 stands in for it while he has none. A blank mail or mobile switches
            // off that criterion. Doublon becomes true only when a returned row is a homonym, so a
            // match on mail alone lists the number but leaves Doublon false.
            var ret = new List<long>();
            bool homonyme = false;
            Contexte.SQLReader(@"SELECT no_membre, upper(COALESCE(nom, '')) = upper({0}) AND lower(COALESCE(prenom, '')) = lower({1})
FROM membre WHERE quarantaine = 0 AND (no_membre <> {4})
 AND ((upper(COALESCE(nom, '')) = upper({0}) AND lower(COALESCE(prenom, '')) = lower({1}))
   OR ({2} <> '' AND lower(COALESCE(mail, '')) = lower({2}))
   OR ({3} <> '' AND COALESCE(tel1, '') = {3}))
ORDER BY no_membre", r =>
            {
                while (r.DataReader.Read())
                {
                    ret.Add(r.DataReader.GetInt64(0));
                    if (r.DataReader.GetBoolean(1)) homonyme = true;
                }
            }, GetMembreNom().Trim(), GetMembrePrenom().Trim(), GetMembreMail().Trim(), GetMembreTel1().Trim(), GetMembreNoMembre() ?? -1L);
            Doublon = homonyme;
            return ret;
        }

        /// <summary>
        /// True when a birthday already entered (day and month) is being changed.
        /// </summary>
        public bool IsModificationAnniversaire =>
            !_Membre.IsCreation && _AnniversaireLu[0] != 0 && _AnniversaireLu[1] != 0
            && (GetMembreJJ1() != _AnniversaireLu[0] || GetMembreMM1() != _AnniversaireLu[1] || GetMembreAA1() != _AnniversaireLu[2]);

        #endregion

        /// <summary>The mailing lists, marked where the member is on them.</summary>
        public List<MetierClient.Diffusion> GetDiffusions(ContexteMetier Contexte)
        {
            return MetierClient.Diffusion.Load(Contexte, GetMembreNoMembre());
        }

        #region Accès

        /// <summary>
        /// A null column gives "" for text and 0 for numbers.
        /// </summary>
        string Texte(string c) => Convert.ToString(_Membre[c]) ?? "";
        int Entier(string c) => _Membre[c] == null ? 0 : Convert.ToInt32(_Membre[c]);
        /// <summary>
        /// Null becomes "" and spaces are trimmed. SetMembreNom then upper-cases and SetMembreMail
        /// lower-cases, so stored names and mails have one case, while SetMembreMemo keeps its text
        /// untrimmed.
        /// </summary>
        static string Nettoie(string s) => (s ?? "").Trim();

        public long? GetMembreNoMembre() => _Membre["no_membre"] == null ? (long?)null : Convert.ToInt64(_Membre["no_membre"]);
        public long? GetMembreNoFamilleClient() => _Membre["no_familleclient"] == null ? (long?)null : Convert.ToInt64(_Membre["no_familleclient"]);
        public string GetMembreIdent() => Texte("ident");
        public string GetMembreNom() => Texte("nom");
        public string GetMembrePrenom() => Texte("prenom");
        public string GetMembreTel1() => Texte("tel1");
        public string GetMembreTel2() => Texte("tel2");
        public string GetMembreMail() => Texte("mail");
        public string GetMembreMemo() => Texte("memo");
        public int GetMembreJJ1() => Entier("jj1");
        public int GetMembreJJ2() => Entier("jj2");
        public int GetMembreJJ3() => Entier("jj3");
        public int GetMembreMM1() => Entier("mm1");
        public int GetMembreMM2() => Entier("mm2");
        public int GetMembreMM3() => Entier("mm3");
        public int GetMembreAA1() => Entier("aa1");
        public int GetMembreAA2() => Entier("aa2");
        public int GetMembreAA3() => Entier("aa3");
        /// <summary>
        /// The criteria are stored as text, and anything that is not a whole number reads as 0.
        /// </summary>
        public int GetMembreCrit1() => int.TryParse(Texte("crit1"), out int c) ? c : 0;
        public int GetMembreCrit2() => int.TryParse(Texte("crit2"), out int c) ? c : 0;
        public int GetMembreCrit3() => int.TryParse(Texte("crit3"), out int c) ? c : 0;
        public decimal? GetCompteDepart() => _Membre["comptedepart"] == null ? (decimal?)null : Convert.ToDecimal(_Membre["comptedepart"]);
        public Sexe GetMembreSexe() => (Sexe)Entier("sexe");
        public int GetAge() => TemplateObjet.API.FormatDate.CalculAge(GetMembreJJ1(), GetMembreMM1(), GetMembreAA1());

        /// <summary>Card type of the member's newest card (or the one chosen for creation).</summary>
        public long? GetNoTypeCarte()
        {
            // The type chosen for creation wins. Otherwise the card with the highest no_carte
            // gives its type, and a row without a number ranks as 0. For example, cards 12 of type
            // 3 and 40 of type 5 give 5.
            if (_NoTypeCarte != null) return _NoTypeCarte;
            var c = _Cartes.Where(l => !l.IsDeleted && l["no_typecarte"] != null)
                .OrderByDescending(l => Convert.ToInt64(l["no_carte"] ?? 0L)).FirstOrDefault();
            return c == null ? (long?)null : Convert.ToInt64(c["no_typecarte"]);
        }

        public void SetMembreNoFamilleClient(long No) => _Membre["no_familleclient"] = No;
        public void SetMembreIdent(string s) => _Membre["ident"] = Nettoie(s);
        public void SetMembreNom(string s) => _Membre["nom"] = Nettoie(s).ToUpper();
        public void SetMembrePrenom(string s) => _Membre["prenom"] = Nettoie(s);
        public void SetMembreTel1(string s) => _Membre["tel1"] = Nettoie(s);
        public void SetMembreTel2(string s) => _Membre["tel2"] = Nettoie(s);
        public void SetMembreMail(string s) => _Membre["mail"] = Nettoie(s).ToLower();
        public void SetMembreMemo(string s) => _Membre["memo"] = s ?? "";
        public void SetMembreChef(bool b) => _Membre["chef"] = b;
        /// <summary>
        /// The setters take short and store int, so the ranges of ListCheckData apply to what
        /// Entier reads back.
        /// </summary>
        public void SetMembreJJ1(short v) => _Membre["jj1"] = (int)v;
        public void SetMembreJJ2(short v) => _Membre["jj2"] = (int)v;
        public void SetMembreJJ3(short v) => _Membre["jj3"] = (int)v;
        public void SetMembreMM1(short v) => _Membre["mm1"] = (int)v;
        public void SetMembreMM2(short v) => _Membre["mm2"] = (int)v;
        public void SetMembreMM3(short v) => _Membre["mm3"] = (int)v;
        public void SetMembreAA1(short v) => _Membre["aa1"] = (int)v;
        public void SetMembreAA2(short v) => _Membre["aa2"] = (int)v;
        public void SetMembreAA3(short v) => _Membre["aa3"] = (int)v;
        /// <summary>
        /// Written as text, which the GetMembreCrit getters parse back.
        /// </summary>
        public void SetMembreCrit1(short v) => _Membre["crit1"] = v.ToString();
        public void SetMembreCrit2(short v) => _Membre["crit2"] = v.ToString();
        public void SetMembreCrit3(short v) => _Membre["crit3"] = v.ToString();
        public void SetCompteDepart(decimal v) => _Membre["comptedepart"] = v;
        public void SetMembreSexe(Sexe s) => _Membre["sexe"] = (int)s;

        /// <summary>
        /// Card type of the member: on creation the first card (carte row) is made with it.
        /// </summary>
        public void SetNoTypeCarte(long? No)
        {
            // Has no effect on a member already stored. The first new, undeleted card row is
            // reused, so calling with 3 and then with 5 leaves one row of type 5. Null deletes
            // that pending row, and later ListCheckData reports error 6. ADDCarte later attaches a
            // card object to this row when no card object holds it yet.
            if (!_Membre.IsCreation) return;
            _NoTypeCarte = No;
            var carte = _Cartes.FirstOrDefault(l => l.IsCreation && !l.IsDeleted);
            if (No == null)
            {
                if (carte != null) _Cartes.Delete(carte);
                return;
            }
            if (carte == null)
            {
                carte = _Cartes.AddNewClassTable();
                carte["date_emit"] = DateTime.Now;
            }
            carte["no_typecarte"] = No.Value;
        }

        #endregion
    }
}
