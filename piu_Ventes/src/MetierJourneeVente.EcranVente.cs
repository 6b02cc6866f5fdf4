using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using norteRo;
using norteRo.Metier.Vente;
using RepCommon;
using RepGestionBase;
using TemplateObjet.ParamsControl.TypeParametre;

namespace piu_Ventes
{
    /// <summary>
    /// What the sale screen asks of the sales day besides the engine's: its date and
    /// currency, the store's town and the order cheques are made out to, the services of the
    /// till, the log of the rights unlocked, a debit found by its number or copied, the lines
    /// queued for the debit being rung up, and the ticket to cancel at the next debit.
    /// </summary>
    public partial class MetierJourneeVente
    {
        /// <summary>Date of the day (null: none).</summary>
        public DateTime? DateVte => _DateVte == DateTime.MinValue ? (DateTime?)null : _DateVte;

        /// <summary>The store's currency (null: none).</summary>
        public long? GetNoMonnaies() => _No_Monnaies;

        /// <summary>Code of a ticket the next debit cancels at once (set by the return of a ticket; null: none).</summary>
        public string AutoDebitAnnuleCodeTicket { get; set; }

        /// <summary>Town of the day's store (written on the cheques).</summary>
        public string GetVilleMagasin()
        {
            return Convert.ToString(_Contexte?.SqlList<string>("SELECT COALESCE(ville, '') FROM magasin WHERE no_magasin = {0}", _No_Magasin).FirstOrDefault() ?? "");
        }

        /// <summary>Order the cheques are made out to: the store's company's (societe.ordrecheque), else its name.</summary>
        public string GetOrdreCheque()
        {
            return _Contexte?.SqlList<string>("SELECT COALESCE(NULLIF(s.ordrecheque, ''), s.nom, '') FROM magasin AS m JOIN societe AS s ON(s.no_societe = m.no_societe) WHERE m.no_magasin = {0}", _No_Magasin).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// The log of a right unlocked on the day's till (VBVerrouNext fills who unlocked what);
        /// its lines name the store, the till and the day.
        /// </summary>
        public RepMetier.MsgLog.UMsgLogCSTRights GetUMsgLogEntVte()
        {
            return new RepMetier.MsgLog.UMsgLogCSTRights(new logger.ULog(string.Format("Magasin {0} Caisse {1} Journée {2:yyyyMMdd}", _CodeMagasin, _Caisse, _DateVte)));
        }

        /// <summary>What the search plug-ins of the till receive: the sales day.</summary>
        public List<QueVeuxTu.ParamPlugRecherche> ReturnParamPlug()
        {
            return new List<QueVeuxTu.ParamPlugRecherche> { new QueVeuxTu.ParamPlugRecherche { TypeName = typeof(MetierJourneeVente).FullName, Params = this } };
        }

        MetierTicketService.GestionVente _Services;

        /// <summary>The services of the till (ticket services), read once.</summary>
        public MetierTicketService.GestionVente GetServices()
        {
            if (_Services == null && _Contexte != null)
            {
                var s = new MetierTicketService.GestionVente();
                s.Load(_Contexte);
                _Services = s;
            }
            return _Services;
        }

        /// <summary>The kind of payment that takes back the gift cheques (null: none).</summary>
        public Reglement GetReglementChequeCadeau()
        {
            if (_Contexte == null) return null;
            long? no = null;
            _Contexte.SQLReader("SELECT no_reglement, COALESCE(flag, 0) FROM reglement WHERE quarantaine = 0 ORDER BY no_reglement", data =>
            {
                var r = data.DataReader;
                while (no == null && r.Read())
                    if (MetierBon.GetTypeBonRetour((ComportementReglement)r.GetInt32(1)) == TType_Bon.BonAchat)
                        no = Convert.ToInt64(r.GetValue(0));
            });
            return no == null ? null : GetReglement(no.Value);
        }

        /// <summary>
        /// The debit of the day numbered Demande (n_debit), taken up again; null when the day has
        /// none.
        /// </summary>
        public MetierDebit LoadNDebit(ContexteMetier ContexteMetier, long Demande)
        {
            long? no = ContexteMetier.SqlList<long?>("SELECT no_ligvte FROM ligvte WHERE no_entvte = {0} AND n_debit = {1} AND quarantaine = 0 ORDER BY no_ligvte DESC LIMIT 1", _No_EntVte, Demande).FirstOrDefault();
            return no == null ? null : LoadDebit(ContexteMetier, no.Value);
        }

        /// <summary>
        /// A saved ticket taken up (Clone false), or copied into a new debit of its own day
        /// (Clone true: same lines, prices and customer, not saved, marked as a copy). Libelle
        /// (when given) becomes the note of the debit.
        /// </summary>
        public MetierDebit LoadCloneDebit(ContexteMetier ContexteMetier, long No_LigVte, bool Clone, string Libelle)
        {
            var source = MetierDebit.LoadFromLigVte(ContexteMetier, No_LigVte);
            if (!Clone)
            {
                source.Reprise(this, ContexteMetier);
                if (!string.IsNullOrEmpty(Libelle)) source.SetLigVteLibelle(Libelle);
                return source;
            }
            var jour = source.MetierJourneeVente.GetEntVteNoEntVte() == _No_EntVte ? this : source.MetierJourneeVente;
            source.Reprise(jour, ContexteMetier);
            var copie = MetierDebit.Nouveau(jour, jour.CalculMaxDebit(ContexteMetier), source.GetCaissier());
            copie.IsClone = true;
            foreach (var d in source.GetDetVtes())
            {
                var l = copie.AddDetail(ContexteMetier, d.No_CritMod, d.No_LibTaille, d.Code, d.QT_Vte < 0 ? QueVeuxTu.TAction.Retour : QueVeuxTu.TAction.VENDRE, Math.Abs(d.QT_Vte), d.PV);
                l.Statut = d.Statut;
                l.PVT = d.PVT;
                l.RemiseArtTTC = d.RemiseArtTTC;
            }
            if (source.MetierCarteClient != null) copie.SetCarte(ContexteMetier, source.MetierCarteClient.No_Carte);
            copie.SetLigVteLibelle(string.IsNullOrEmpty(Libelle) ? source.GetLigVteLibelle() : Libelle);
            return copie;
        }

        event EventHandler<AddVenteEventArgs> _FileAddDetVte;

        /// <summary>Who rings up the lines queued for the debit being rung up (the sale screen).</summary>
        public void AddFiledeAddDetVte(EventHandler<AddVenteEventArgs> Traitement)
        {
            _FileAddDetVte += Traitement;
        }

        /// <summary>Queues a line for the debit given: the sale screen rings it up (false: no screen listens).</summary>
        public bool FileAddDetVte(MetierDebit Debit, AddVenteEventArgs Ligne)
        {
            var h = _FileAddDetVte;
            if (h == null) return false;
            h(Debit, Ligne);
            return true;
        }

        /// <summary>The environment the day was read in (its server and web API): the links of the till's services.</summary>
        public RepEnvironment GetRepGestionBase() => _Contexte?.RepEnvironment ?? RepEnvironment.Current;

        /// <summary>Number of the till of the day.</summary>
        public long GetEntVteNoCaisse() => _Caisse;

        /// <summary>Copies of the sale receipt the till prints (user parameter ParamsNombreCopieTicketVente; at least 1).</summary>
        public int GetEntVteNombreCopieTicketVente() => Math.Max(1, Parametre.CurrentUser.Params?.GetInt32("ParamsNombreCopieTicketVente") ?? 1);

        /// <summary>Name of the day's store.</summary>
        public string GetNomMagasin() => _Contexte?.SqlList<string>("SELECT COALESCE(nom, '') FROM magasin WHERE no_magasin = {0}", _No_Magasin).FirstOrDefault() ?? "";

        /// <summary>Name of the company of the day's store.</summary>
        public string GetNomSociete() => _Contexte?.SqlList<string>("SELECT COALESCE(s.nom, '') FROM magasin AS m JOIN societe AS s ON(s.no_societe = m.no_societe) WHERE m.no_magasin = {0}", _No_Magasin).FirstOrDefault() ?? "";
    }
}
