/*
 * Contract for a mailing business object that manages its parameters and a list of filters, which
 * can be added from a filter component with parameter values or removed. It computes target
 * information, validates through a check handler, initialises SMS, saves with an optional reload
 * and creates a postal campaign. It also exposes the mailing title, dispatch date, SMS sender and
 * a sending-support flag.
 */
using RepGestionBase;
using System;
using System.Collections.Generic;
using Filters;
using static norteRo.Metier.Client.MetierMailing;
using RepMetier;
using Vega.PolarisMailing;
using TemplateObjet.ParamsControl;
using ralrifen_Systeme.Utilitaire;

namespace norteRo.Metier.Client
{
    public interface IMetierFiltreMailing
    {
        MailingParams GetMailingParams();
        List<MailingFilter> GetMailingFilters();
        void RemoveFilters(MailingFilter MailingFilter);
        void AddFilters(bool Add, FilterComponent FilterComponent, IParamsValues ParamsValues);

        /// <summary>
        /// `ReCalculSelection` asks for the selection to be recomputed, and `DateCloture`
        /// optionally bounds the computation by a closing date.
        /// </summary>
        List<InfoMailing> GetInfoMailing(ContexteMetier ContexteMetier, bool ReCalculSelection = false, DateTime? DateCloture = null);

        bool CheckData(ContexteMetier ContexteMetier, EventHandler<CMetier.CheckDataEventArgs> EvCheckData);

        void InitSMS(ContexteMetier ContexteMetier);
        void Sauvegarde(ContexteMetier ContexteMetier, bool reload = false);

        /// <summary>
        /// Builds a campaign from the body text, with an optional dispatch date and an
        /// automatic-send switch.
        /// </summary>
        Vega.PolarisMailing.Campaign SetEnvoiPublicPostage(ContexteMetier ContexteMetier, string Corps, DateTime? ExpeditionDate = null, bool EnvoiAuto = false);

        void SetMailingLibelle( string Libelle );

        DateTime GetMailingDateExp();
        void SetMailingDateExp( DateTime DateExp );

        SendSMS SendSMS { get; }

        bool SupportEnvoie { get; }
    }
}
