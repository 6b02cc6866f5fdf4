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
    /// The member's cards as card objects (rows of the carte list: a new card given by
    /// ADDCarte or mcc is written with the member), the new codes of his cards (code + codecarte)
    /// and the mailing lists he joins (clidiffusionlien), all written by his Sauvegarde in the
    /// same transaction.
    /// </summary>
    public partial class MetierMembre
    {
        readonly List<MetierCarteClient> _CartesMetier = new List<MetierCarteClient>();
        readonly List<long> _DiffusionsAjoutees = new List<long>();
        MetierCarteClient _Mcc;

        /// <summary>The member's row (membre).</summary>
        protected TClassTable LigneMembre => _Membre;

        /// <summary>
        /// True: the save writes to the log the members that may be the one created (same name,
        /// mail or mobile, IsExistBase); the imports turn it off.
        /// </summary>
        public bool Warning = true;

        /// <summary>
        /// The card of a new member: written with him (it takes the card row made by SetNoTypeCarte,
        /// or a new one) with its counters and its code.
        /// </summary>
        public MetierCarteClient mcc
        {
            get { return _Mcc; }
            set
            {
                _Mcc = value;
                if (value != null) ADDCarte(value);
            }
        }

        /// <summary>
        /// Number of the live member whose live card has this code (a customer card code), else
        /// whose live card has this number; null when none.
        /// </summary>
        protected static long? NoMembreDuCode(ContexteMetier Contexte, string Code)
        {
            string code = (Code ?? "").Trim();
            if (code == "") return null;
            List<long> nos = Contexte.SqlList<long>(@"SELECT ca.no_membre FROM code AS co
JOIN codecarte AS cc ON (cc.no_code = co.no_code AND cc.quarantaine = 0)
JOIN carte AS ca ON (ca.no_carte = cc.no_carte AND ca.quarantaine = 0)
JOIN membre AS m ON (m.no_membre = ca.no_membre AND m.quarantaine = 0)
WHERE lower(co.code) = lower({0}) AND co.type = {1} AND co.quarantaine = 0 ORDER BY ca.no_carte DESC LIMIT 1", code, ConditionCode.CodeCarteClient);
            if (nos.Count == 0 && long.TryParse(code, out long n))
                nos = Contexte.SqlList<long>("SELECT ca.no_membre FROM carte AS ca JOIN membre AS m ON (m.no_membre = ca.no_membre AND m.quarantaine = 0) WHERE ca.no_carte = {0} AND ca.quarantaine = 0", n);
            return nos.Count == 0 ? (long?)null : nos[0];
        }

        /// <summary>Text of a check error code (the [ErreurAttribut] of ListCheckData).</summary>
        public string DescriptionError(int Code)
        {
            return GetMessageErreur(Code);
        }

        /// <summary>The member's live cards (not in quarantine), oldest first, as card objects.</summary>
        public List<MetierCarteClient> GetCartes()
        {
            var ret = new List<MetierCarteClient>();
            foreach (TClassTable ligne in _Cartes)
            {
                if (ligne.IsDeleted || (ligne["quarantaine"] != null && Convert.ToInt32(ligne["quarantaine"]) != 0)) continue;
                MetierCarteClient carte = _CartesMetier.FirstOrDefault(c => ReferenceEquals(c.Ligne, ligne));
                if (carte == null)
                {
                    carte = MetierCarteClient.SurLigne(ligne);
                    _CartesMetier.Add(carte);
                }
                ret.Add(carte);
            }
            return ret;
        }

        /// <summary>
        /// Gives the member a new card (a card object made apart): it becomes one of his card rows
        /// (the new row made by SetNoTypeCarte when no card object holds it yet) and is written
        /// with him. On a new member its kind is the member's card type.
        /// </summary>
        public void ADDCarte(MetierCarteClient Carte)
        {
            if (Carte == null || _CartesMetier.Contains(Carte)) return;
            TClassTable ligne = _Cartes.FirstOrDefault(l => l.IsCreation && !l.IsDeleted && !_CartesMetier.Any(c => ReferenceEquals(c.Ligne, l)))
                ?? _Cartes.AddNewClassTable();
            Carte.Attacher(ligne);
            _CartesMetier.Add(Carte);
            if (_Membre.IsCreation && _NoTypeCarte == null) _NoTypeCarte = Carte.GetCarteClientNoTypeCarte();
        }

        /// <summary>
        /// The member joins the mailing list of that number (clidiffusion) at the next save; nothing
        /// is written when he is on it already or when the list does not exist.
        /// </summary>
        public void AddListDiffusion(long No_CliDiffusion)
        {
            if (!_DiffusionsAjoutees.Contains(No_CliDiffusion)) _DiffusionsAjoutees.Add(No_CliDiffusion);
        }

        /// <summary>
        /// The code of the member's card (his new card, made without a kind when he has none yet).
        /// </summary>
        public void SetCodeBarre(string Code)
        {
            MetierCarteClient carte = _Mcc ?? GetCartes().LastOrDefault(c => c.Ligne.IsCreation);
            if (carte == null)
            {
                carte = new MetierCarteClient();
                carte.SetCarteClientDateEmit(DateTime.Now);
                ADDCarte(carte);
            }
            carte.SetCode(Code);
        }

        /// <summary>
        /// Errors of the codes of the cards: 15, a new code of a card is the code of another live
        /// card. A code that exists without a live card is taken again.
        /// </summary>
        List<int> ErreursCodesCartes(ContexteMetier Contexte)
        {
            var ret = new List<int>();
            foreach (MetierCarteClient carte in _CartesMetier)
                if (!carte.ResoudreCodes(Contexte) && !ret.Contains(15)) ret.Add(15);
            return ret;
        }

        /// <summary>
        /// Writes the member with his family rows, his cards, their new codes and the lists joined,
        /// in one transaction (CheckData first: CheckDataException when the data is not valid).
        /// </summary>
        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            if (Warning && _Membre.IsCreation)
            {
                bool homonyme = false;
                List<long> doublons = IsExistBase(ContexteMetier, ref homonyme);
                if (doublons.Count > 0)
                    ContexteMetier.Logs.Warning("Le client {0} {1} existe peut-être déjà : {2}", GetMembreNom(), GetMembrePrenom(), string.Join(", ", doublons));
            }
            // The lists that exist and that the member is not on yet.
            _DiffusionsAEcrire = _DiffusionsAjoutees.Count == 0 ? new List<long>() : ContexteMetier.SqlList<long>(
                "SELECT d.no_clidiffusion FROM clidiffusion AS d WHERE d.no_clidiffusion = ANY({0}) AND d.quarantaine = 0"
                + " AND NOT EXISTS (SELECT 1 FROM clidiffusionlien AS l WHERE l.no_clidiffusion = d.no_clidiffusion AND l.no_membre = {1} AND l.quarantaine = 0)"
                + " ORDER BY d.no_clidiffusion", _DiffusionsAjoutees.ToArray(), GetMembreNoMembre() ?? -1L);
            base.Sauvegarde(ContexteMetier, Reload);
            _DiffusionsAjoutees.Clear();
            _DiffusionsAEcrire = new List<long>();
            foreach (MetierCarteClient carte in _CartesMetier) carte.CodesEcrits();
        }

        List<long> _DiffusionsAEcrire = new List<long>();

        /// <summary>The writes of the member's rows, then the new codes of his cards and his new lists.</summary>
        public override Instructions GetInstructions()
        {
            Instructions ins = base.GetInstructions();
            foreach (MetierCarteClient carte in GetCartes())
                carte.InstructionsCodes(ins);
            foreach (long no in _DiffusionsAEcrire)
                ins.Add(new InsInsertMagic("clidiffusionlien", new MagicField("no_clidiffusionlien"),
                    new Field("no_clidiffusion", no), _Membre.GetMagicField("no_membre")));
            return ins;
        }
    }
}
