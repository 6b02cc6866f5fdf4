using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace torbeZo
{
    /// <summary>
    /// A card being made or changed with its member (MetierMembre.ADDCarte, mcc,
    /// GetCartes): its values and its new codes (code of kind ConditionCode.CodeCarteClient,
    /// linked by codecarte), written by the member's save.
    /// </summary>
    public partial class MetierCarteClient
    {
        /// <summary>A new code of the card: the code row already in the base (No_Code) or one to insert.</summary>
        internal class CodeNouveau
        {
            public string Code;
            public long? No_Code;
            public bool DejaLie;
            /// <summary>Key of the code row inserted (allotted by the save).</summary>
            public MagicNumber Magic;
        }

        readonly List<CodeNouveau> _CodesNouveaux = new List<CodeNouveau>();

        /// <summary>The card row (of the card object, or of the member's cards once attached).</summary>
        internal TClassTable Ligne => _Carte;

        /// <summary>A card object on a row of a member's cards.</summary>
        internal static MetierCarteClient SurLigne(TClassTable Ligne)
        {
            var m = new MetierCarteClient();
            m._Carte = Ligne;
            return m;
        }

        /// <summary>
        /// The card becomes the row Ligne (of the member's cards): the values given so far are
        /// carried over, and the next changes go to that row.
        /// </summary>
        internal void Attacher(TClassTable Ligne)
        {
            if (ReferenceEquals(Ligne, _Carte)) return;
            foreach (string colonne in _Carte.Colonnes.ToList())
            {
                if (string.Equals(colonne, "no_carte", StringComparison.OrdinalIgnoreCase) || string.Equals(colonne, "no_membre", StringComparison.OrdinalIgnoreCase)) continue;
                object v = _Carte[colonne];
                if (v != null || Ligne.ContainsKey(colonne)) Ligne[colonne] = v;
            }
            _Carte = Ligne;
        }

        /// <summary>The live card of the member of that kind, newest first (null: none).</summary>
        public static MetierCarteClient LoadFromCarteClient2(ContexteMetier Contexte, long No_Membre, long No_TypeCarte)
        {
            return LoadFromCarteClient(Contexte, null, No_Membre, null, No_TypeCarte, null).FirstOrDefault();
        }

        public long? GetCarteClientNoCarte() => Long(C("no_carte"));
        public long? GetCarteClientNoTypeCarte() => Long(C("no_typecarte"));
        public int GetCarteClientNPoint() => Int(C("n_point"));

        /// <summary>The kind of the card (its options read with it).</summary>
        public void SetCarteClientNoTypeCarte(ContexteMetier Contexte, long No_TypeCarte)
        {
            _Carte["no_typecarte"] = No_TypeCarte;
            MetierTypeCarteClient = MetierTypeCarteClient.LoadFromTypeCarte(Contexte, No_TypeCarte);
        }

        public void SetCarteClientDateEmit(DateTime Date) => _Carte["date_emit"] = Date;
        /// <summary>End of the card's validity (null: no end).</summary>
        public void SetCarteClientDateValidite(DateTime? Date) => _Carte["date_validite"] = Date;
        public void SetCarteClientNPoint(int Points) => _Carte["n_point"] = Points;
        public void SetCarteClientNArticle(int N) => _Carte["n_article"] = N;
        public void SetCarteClientNPassage(int N) => _Carte["n_passage"] = N;
        public void SetCarteClientVente(decimal Montant) => _Carte["vente"] = Montant;
        public void SetCarteClientMontantCadeaux(decimal Montant) => _Carte["montant_cadeaux"] = Montant;
        public void SetCarteClientTotalArticle(int N) => _Carte["total_article"] = N;
        public void SetCarteClientTotalPassage(int N) => _Carte["total_passage"] = N;
        public void SetCarteClientTotalVente(decimal Montant) => _Carte["total_vente"] = Montant;
        public void SetCarteClientPRemise(decimal Pourcentage) => _Carte["p_rem"] = Pourcentage;

        /// <summary>
        /// A code (barcode) of the card, added to its codes at the next save of its member unless
        /// the card has it already.
        /// </summary>
        public void SetCode(string Code)
        {
            string code = (Code ?? "").Trim();
            if (code == "") return;
            if (_Codes.Any(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase))) return;
            if (_CodesNouveaux.Any(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase))) return;
            _CodesNouveaux.Add(new CodeNouveau { Code = code });
        }

        /// <summary>
        /// Finds in the base the new codes of the card: a code row of a customer card that exists is
        /// taken again (nothing new when this card has it already). False when a new code is the
        /// code of another live card.
        /// </summary>
        internal bool ResoudreCodes(ContexteMetier Contexte)
        {
            bool ok = true;
            long noCarte = GetCarteClientNoCarte() ?? -1L;
            foreach (CodeNouveau c in _CodesNouveaux)
            {
                c.No_Code = null;
                c.DejaLie = false;
                Contexte.SQLReader(@"SELECT co.no_code,
  EXISTS (SELECT 1 FROM codecarte AS cc JOIN carte AS ca ON (ca.no_carte = cc.no_carte) WHERE cc.no_code = co.no_code AND cc.quarantaine = 0 AND ca.quarantaine = 0 AND ca.no_carte = {2}),
  EXISTS (SELECT 1 FROM codecarte AS cc JOIN carte AS ca ON (ca.no_carte = cc.no_carte) WHERE cc.no_code = co.no_code AND cc.quarantaine = 0 AND ca.quarantaine = 0 AND ca.no_carte <> {2})
FROM code AS co WHERE lower(co.code) = lower({0}) AND co.type = {1} AND co.quarantaine = 0 ORDER BY co.no_code LIMIT 1", r =>
                {
                    if (!r.DataReader.Read()) return;
                    c.No_Code = r.DataReader.GetInt64(0);
                    c.DejaLie = r.DataReader.GetBoolean(1);
                    if (r.DataReader.GetBoolean(2)) ok = false;
                }, c.Code, ConditionCode.CodeCarteClient, noCarte);
            }
            return ok;
        }

        /// <summary>
        /// The inserts of the new codes (code row when new, codecarte link to this card); a new card
        /// given no code gets its number as its code.
        /// </summary>
        internal void InstructionsCodes(Instructions Ins)
        {
            if (_Carte.IsCreation && _Codes.Count == 0 && _CodesNouveaux.Count == 0) _CodesNouveaux.Add(new CodeNouveau());
            foreach (CodeNouveau c in _CodesNouveaux)
            {
                if (c.DejaLie) continue;
                MagicField noCode;
                if (c.No_Code != null)
                    noCode = new MagicField("no_code", c.No_Code.Value);
                else
                {
                    c.Magic = new MagicNumber();
                    Ins.Add(new InsInsertMagic("code", new MagicField("no_code", c.Magic), new Field("code", (object)c.Code ?? _Carte.GetMagicField("no_carte")), new Field("type", ConditionCode.CodeCarteClient)));
                    noCode = new MagicField("no_code", c.Magic);
                }
                Ins.Add(new InsInsertMagic("codecarte", new MagicField("no_codecarte"), _Carte.GetMagicField("no_carte"), noCode));
            }
        }

        /// <summary>After the save: the new codes are codes of the card.</summary>
        internal void CodesEcrits()
        {
            foreach (CodeNouveau c in _CodesNouveaux)
                _Codes.Add(new CodeCarte { No_Code = c.No_Code ?? c.Magic?.ValeurLong ?? 0, Code = c.Code ?? GetCarteClientNoCarte().ToString() });
            _CodesNouveaux.Clear();
        }
    }
}
