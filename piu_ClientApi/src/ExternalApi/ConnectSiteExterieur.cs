using System;
using norteRo.Metier.Vente;
using RepGestionBase;

namespace piu_ClientApi.ExternalApi
{
    /// <summary>
    /// The link of a sale window with the outside site a sale was taken on (a sale integrated from
    /// another domain): how many receipts the site asks for, and the service ticket the sale
    /// carries with its options (weighings to notify...).
    /// </summary>
    public class ConnectSiteExterieur
    {
        /// <summary>What the outside site asks of the receipt.</summary>
        public class InfoTicket
        {
            int _NumberOfCopy = 1;

            /// <summary>Copies of the receipt (at least 1).</summary>
            public int NumberOfCopy { get { return Math.Max(1, _NumberOfCopy); } set { _NumberOfCopy = value; } }
        }

        readonly InfoTicket _InfoTicket;
        readonly long? _No_TS_Params;
        readonly MetierTicketService.cInfoService _InfoService;

        public ConnectSiteExterieur(InfoTicket InfoTicket, long? No_TS_Params, MetierTicketService.cInfoService InfoService)
        {
            _InfoTicket = InfoTicket ?? new InfoTicket();
            _No_TS_Params = No_TS_Params;
            _InfoService = InfoService ?? new MetierTicketService.cInfoService();
        }

        public InfoTicket GetInfoTicket() => _InfoTicket;

        /// <summary>The options of the service ticket the site sent.</summary>
        public MetierTicketService.cInfoService GetInfoService() => _InfoService;

        /// <summary>The service of the sale (ts_params), or the plain receipt when the site named none.</summary>
        public MetierTicketService GetTicketService(ContexteMetier ContexteMetier)
        {
            if (_No_TS_Params == null)
                return new MetierTicketService(true, "", "", false);
            return MetierTicketService.LoadFromTicketService(ContexteMetier, _No_TS_Params.Value.ToString());
        }
    }
}
