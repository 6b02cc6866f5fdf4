/*
 * Holds the options of an automatic SMS mailing and carries out each run through an inner
 * MetierMailing. Mailing parameters are kept both in _MailingParams, which is serialized, and in
 * the inner mailing's _Params. The MailingParams setter and ForceNew push them inward, and ToXml
 * copies them back before serializing. Sauvegarde builds a day-and-month filter from the
 * expedition date, checks SMS credit, validates and saves the mailing, computes vouchers and, when
 * AutoSMS is set, sends the SMS campaign, reporting problems through Erreur and the log.
 */
using Filters;
using logger;
using norteRo.Metier.Client;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using Vega.PolarisMailing;
using ralrifen_Systeme.Utilitaire;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace norteRo.Utilitaire
{
    public class SMSAutoOptions : SerializableXml<SMSAutoOptions>, IMetierFiltreMailing
    {
        /// <summary>
        /// Does the actual mailing work; ForceNew swaps it for a new instance.
        /// </summary>
        private MetierMailing _MetierMailing = new MetierMailing();
        public MetierMailing.MailingParams MailingParams
        {
            get { return _MailingParams;  }
            // Also assigns the value to the inner mailing, so the next check or save uses it.
            set { _MailingParams = value; _MetierMailing._Params = value; }
        }

        /// <summary>
        /// Sauvegarde uses it to pick the filter: 0 clears the general filter, and 1 to 3 set the
        /// digit placed after jj and mm. Any other value leaves the filter as it was.
        /// </summary>
        public int TypeFiltre = 1;

        public bool AutoSMS = false;

        private MetierMailing.MailingParams _MailingParams = new MetierMailing.MailingParams();
        
        /// <summary>
        /// Days added to the expedition date before its day and month are put into the filter.
        /// </summary>
        public int NJourA = 0;

        private SendSMS _SendSMS;

        /// <summary>
        /// Reset at the start of Sauvegarde and set when the run stops on a problem or finds no
        /// client; the cron task reads it after each day.
        /// </summary>
        public bool Erreur;

        public SMSAutoOptions()
        {
            
        }

        /// <summary>
        /// Appends to the filter list of the inner mailing's parameters.
        /// </summary>
        public void AddFilters(bool Add, FilterComponent FilterComponent, IParamsValues ParamsValues)
        {
            GetMailingParams().Filters.Add(MetierMailing.MailingFilter.CreateMailingFilter(Add, FilterComponent, ParamsValues));
        }

        /// <summary>
        /// Vérifie les données de l'objet.
        /// </summary>
        /// <param name="ContexteMetier">Contexte Métier</param>
        [ErreurAttribut("3 La Monnais du bon n'est pas définie\r\n                         4 Le montant du bon est incorrecte \r\n                         5 aucune client de sélectionné")]
        public bool CheckData(ContexteMetier ContexteMetier, EventHandler<CMetier.CheckDataEventArgs> EvCheckData)
        {
            try
            {
                // The handler is attached only for the duration of this check and removed in
                // finally, so handlers do not pile up across calls.
                this.EvCheckData += EvCheckData;
                List<int> ListErr = null;
                return CheckData(ContexteMetier, out ListErr);
            }
            finally
            {
                this.EvCheckData -= EvCheckData;
            }
        }

        /// <summary>
        /// Error codes come from ListCheckData, and any exception there is wrapped. With a handler,
        /// each code is raised in turn, and the result is true when every handler call sets
        /// ForceValidation. Without one, the result is true only when there are no codes.
        /// </summary>
        public bool CheckData(ContexteMetier ContexteMetier, out List<int> ListErreur)
        {
            List<int> ListErreurs = new List<int>();
            ListErreur = ListErreurs;

            try
            {
                ListErreurs.AddRange(ListCheckData(ContexteMetier));
            }
            catch (Exception e)
            {
                throw new UEG_Exception(e, 16777379, LoadResources.LoadPack.Translate("Donnée incompatible avec l'objet"));
            }
            if (EvCheckData != null)
            {
                bool ForceValidation = true;
                foreach (int Err in ListErreurs)
                {
                    CMetier.CheckDataEventArgs EvCheckDataArgs = new CMetier.CheckDataEventArgs(Err);
                    EvCheckData(this, EvCheckDataArgs);
                    // Example: codes 3 and 5, where the handler forces 3 but not 5.
                    // ForceValidation ends false, and the result falls to Count == 0, which is
                    // false.
                    ForceValidation &= EvCheckDataArgs.ForceValidation;
                }
                if (ForceValidation) { return true; }
            }
            return (ListErreurs.Count == 0);
        }

        public override string ToXml()
        {
            // Copies the inner mailing's parameters back, so the serialized state includes changes
            // made through it.
            _MailingParams = _MetierMailing._Params;
            return base.ToXml();
        }

        /// <summary>
        /// Code 3 means no currency and code 4 a zero amount, both checked only when vouchers are
        /// generated. Code 5 means there are no filters and AllClient is off. Null parameters give
        /// an empty list.
        /// </summary>
        public List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> Erreurs = new List<int>();

            if (GetMailingParams() == null)
            {
                return Erreurs;
            }

            if (GetMailingParams().Bons != null && GetMailingParams().Bons.GenerationBon)
            {
                if (GetMailingParams().Bons.NoMonnaies == null)
                {
                    Erreurs.Add(3);

                }
            }
            if (GetMailingParams().Bons != null && GetMailingParams().Bons.GenerationBon)
            {
                if (GetMailingParams().Bons.Montant == 0)
                {
                    Erreurs.Add(4);
                }
            }
            if (GetMailingParams().AllClient == false && GetMailingParams().Filters.Count == 0)
            {
                Erreurs.Add(5);
            }

            return Erreurs;
        }

        public List<MetierMailing.InfoMailing> GetInfoMailing(ContexteMetier ContexteMetier, bool ReCalculSelection = false, DateTime? DateCloture = default(DateTime?))
        {
            return _MetierMailing.GetInfoMailing(ContexteMetier, ReCalculSelection: ReCalculSelection, DateCloture: DateCloture);
        }

        /// <summary>
        /// Retourne la liste des MailingFilter
        /// </summary>
        /// <returns></returns>
        public List<MetierMailing.MailingFilter> GetMailingFilters()
        {
            return _MetierMailing.GetMailingParams().Filters;
        }

        /// <summary>
        /// Retourne les paramètres du mailing
        /// </summary>
        /// <returns></returns>
        public MetierMailing.MailingParams GetMailingParams()
        {
            return _MetierMailing.GetMailingParams();
        }

        /// <summary>
        /// Enleve des filtres dans la liste
        /// </summary>
        /// <param name="MailingFilter"></param>
        public void RemoveFilters(MetierMailing.MailingFilter MailingFilter)
        {
            GetMailingParams().Filters.Remove(MailingFilter);
        }

        public bool SupportEnvoie => false;

        public void InitSMS(ContexteMetier ContexteMetier)
        {
            _MetierMailing.InitSMS(ContexteMetier);
        }

        public SendSMS SendSMS
        {
            get { return _SendSMS; }
        }

        public void Sauvegarde(ContexteMetier ContexteMetier, bool reload = false)
        {
            Erreur = false;
            _MetierMailing._Params = _MailingParams;
            List<MetierMailing.TypeEnvoi> metiers= new List<MetierMailing.TypeEnvoi>();
            metiers.AddRange(_MetierMailing.GetMailingParams().Methods);
           

            DateTime date = _MetierMailing.GetMailingDateExp().AddDays(NJourA);
            // {0} is kept as a literal so the second Format can place the digit there. Example:
            // Day 14, Month 3 and TypeFiltre 2 give (m.jj2 = 14 and m.mm2 = 3). Only day and month
            // are compared.
            string exp = string.Format("(m.jj{0} = {1} and m.mm{0} = {2})", "{0}", date.Day, date.Month);
            switch (TypeFiltre)
            {
                case 0:
                    _MetierMailing._Params.FiltreGeneral = null;
                    break;
                case 1:
                    _MetierMailing._Params.FiltreGeneral = string.Format(exp, 1);
                    break;
                case 2:
                    _MetierMailing._Params.FiltreGeneral = string.Format(exp, 2);
                    break;
                case 3:
                    _MetierMailing._Params.FiltreGeneral = string.Format(exp, 3);
                    break;
            }

                // Compter le nb de sms que l'on peut envoyer
                // avant de crer le campagne polaris 
                if (AutoSMS && metiers.Contains(MetierMailing.TypeEnvoi.SMS))
                {
                    // A message shorter than 8 characters stops the run with Erreur set.
                    if (_MetierMailing.GetMailingParams().SmsMessage.Length<8)
                    {
                        Erreur = true;
                       ContexteMetier.Logs.Warning("Le message SMS est trop petit");
                    return;
                    }
                    int nbClientSelectionnerSMS = _MetierMailing.NombreDeClientSelectionnerSMS(ContexteMetier);
                    // When no client can receive the SMS, the run returns without setting Erreur.
                    if (nbClientSelectionnerSMS == 0)
                    {
                        ContexteMetier.Logs.Warning("Aucun client ne peut recevoir de SMS sur cette selection de client");
                        return;
                    }
                    _MetierMailing.InitSMS(ContexteMetier);
                    int cumulSolde = _MetierMailing.GetSoldeSMS(ContexteMetier);
                    int sizeParSMS = MetierMailing.PointParSMS(_MetierMailing.GetMailingParams().SmsMessage, true);
                    // The credit needed is the points per SMS times the number of recipients.
                    // Example: 2 points and 40 clients need 80, so a balance of 70 stops the run
                    // with Erreur set.
                    if (sizeParSMS* nbClientSelectionnerSMS > cumulSolde)
                    {
                        Erreur = true;
                        ContexteMetier.Logs.Warning("Vous n'avez pas assez de crédits SMS pour tous les mailings, le programme n'envoie rien");
                        return;
                    }
                    // The warning is logged when twice the need is below the balance or the
                    // balance is under 100. With a need of 80, a balance of 170 logs it and a
                    // balance of 120 does not.
                    if (sizeParSMS * nbClientSelectionnerSMS * 2 < cumulSolde || cumulSolde < 100)
                    {
                        ContexteMetier.Logs.Warning("Votre crédit SMS est bas par rapport à votre consommation");
                    }
                }

                // Only code 5 sets Erreur here; other codes from the inner check do not stop the
                // run.
                _MetierMailing.CheckData(ContexteMetier, delegate (object sender, RepMetier.CMetier.CheckDataEventArgs e)
                {
                    if (e.Erreur == 5)
                    {
                        ContexteMetier.Logs.Warning("Aucun client sélectionné");
                        Erreur = true;
                    }
                });
                if (Erreur == true) return;
                _MetierMailing.Sauvegarde(ContexteMetier, true);
                // Sets Erreur and logs a warning, but the steps below still run.
                if (!_MetierMailing.IsFilePrimaryKey())
                {
                    Erreur = true;
                    ContexteMetier.Logs.Warning("Aucun client de sélectionné sur l'événement de date");
                }

                if (_MetierMailing.GetMailingParams().Bons.GenerationBon)
                {
                    _MetierMailing.CalculBons(ContexteMetier);
                }

               
                    if (AutoSMS && metiers.Contains(MetierMailing.TypeEnvoi.SMS))
                    {
                        // Sends the campaign with no expedition date and the automatic-send flag
                        // set.
                        _MetierMailing.SetEnvoiPublicPostage(ContexteMetier, _MetierMailing.GetMailingParams().SmsMessage, default(DateTime?), true);
                    }

        }

        public Campaign SetEnvoiPublicPostage(ContexteMetier ContexteMetier, string Corps, DateTime? ExpeditionDate = null, bool EnvoiAuto = false)
        {
            return _MetierMailing.SetEnvoiPublicPostage(ContexteMetier, Corps, ExpeditionDate, EnvoiAuto);
        }

        public void ForceNew()
        {
            // Gives each run a new inner mailing, while the serialized parameters are kept with
            // their general filter cleared.
            _MetierMailing = new MetierMailing();
            _MailingParams.FiltreGeneral = null;
            _MetierMailing._Params = _MailingParams;
            
        }

        public void SetMailingLibelle(string Libelle)
        {
            _MetierMailing.SetMailingLibelle(Libelle);
        }

        public void SetMailingDateExp(DateTime DateExp)
        {
            _MetierMailing.SetMailingDateExp(DateExp);
        }

        public DateTime GetMailingDateExp()
        {
            return _MetierMailing.GetMailingDateExp();
        }
        /// <summary>
        /// Raised by CheckData once for each error code, so a handler can force validation.
        /// </summary>
        public event EventHandler<RepMetier.CMetier.CheckDataEventArgs> EvCheckData;
    }
}
