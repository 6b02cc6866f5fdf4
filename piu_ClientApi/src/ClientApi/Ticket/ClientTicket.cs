using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ApiPolaris.Ticket;
using Newtonsoft.Json;

namespace piu_ClientApi.ClientApi.Ticket
{
    /// <summary>
    /// Client of the route /api/Ticket of the program's web API (the dematerialised receipt): the
    /// base is the route's address (SGBDM.Replicateur.WebAPI.WebServiceURI + "/api/Ticket"), the
    /// session token goes in the header "Session". The stand-in of the API: stubs/webticket_server.py.
    /// </summary>
    public class ClientTicket
    {
        readonly string _Url;
        string _Session = "";

        public ClientTicket(string Url)
        {
            _Url = (Url ?? "").TrimEnd('/');
        }

        public void SetSessionToken(string Session)
        {
            _Session = Session ?? "";
        }

        /// <summary>
        /// POST /api/Ticket/TicketActif: offers the receipt for download (the first call) and
        /// tells whether the customer fetched it (each later call). Cancelled by the token.
        /// </summary>
        public ApiPolaris.Ticket.Ticket.TicketInfo TicketPostTicketActif(ApiPolaris.Ticket.Ticket.TicketInfo Ticket, CancellationToken Annulation = default(CancellationToken), object Etat = null)
        {
            Annulation.ThrowIfCancellationRequested();
            var req = (HttpWebRequest)WebRequest.Create(_Url + "/TicketActif");
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Timeout = 15000;
            if (_Session != "") req.Headers["Session"] = _Session;
            byte[] b = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Ticket));
            using (Annulation.Register(() => req.Abort()))
            {
                using (var s = req.GetRequestStream()) s.Write(b, 0, b.Length);
                using (var rep = (HttpWebResponse)req.GetResponse())
                using (var r = new StreamReader(rep.GetResponseStream(), Encoding.UTF8))
                    return JsonConvert.DeserializeObject<ApiPolaris.Ticket.Ticket.TicketInfo>(r.ReadToEnd());
            }
        }
    }
}
