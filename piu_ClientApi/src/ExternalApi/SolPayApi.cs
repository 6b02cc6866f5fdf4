using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using piu_Ventes;
using RepGestionBase;

namespace piu_ClientApi.ExternalApi
{
    /// <summary>
    /// Client of the tax-free (détaxe) service of the till (SolPay, POSSoft API). At the end of a
    /// sale carrying a tax-free payment, AddDetaxe sends the sale (store, till, day, debit number,
    /// lines with their VAT) and gets back the request number and the conditions and modes of
    /// refund the service offers for it; FinaliseDetaxe confirms the condition and mode the
    /// customer chose, with the amount refunded at the till, and gets the link of the tax-free
    /// form. The address of the service: setting SolPayURL (appSettings of Polaris.exe.config),
    /// overridden by env POLARIS_SOLPAY_URL (the stand-in stubs/taxfree_server.py).
    /// </summary>
    public static class SolPayApi
    {
        /// <summary>Answer of the service to a new tax-free request: the conditions of refund, each with its modes.</summary>
        public class POSSoftBeginRequestDetaxResult
        {
            public string RequestId = "";
            public List<Condition> Conditions = new List<Condition>();

            public class Condition
            {
                public long Id;
                public string Libelle = "";
                public List<Mode> Modes = new List<Mode>();
            }

            public class Mode
            {
                /// <summary>"shop": refunded at the till; other modes ("card", "bank"...) later by the service.</summary>
                public string Id = "";
                public string Libelle = "";
                /// <summary>Amount refunded to the customer (the VAT less the service's fee).</summary>
                public decimal? RefundAmount;
            }

            /// <summary>The condition and mode chosen for a payment.</summary>
            public class ConditionMode
            {
                public long IdCondition;
                public string IdMode = "";
                public decimal? RefundAmount;

                public ConditionMode(Condition c, Mode m)
                {
                    IdCondition = c.Id;
                    IdMode = m.Id;
                    RefundAmount = m.RefundAmount;
                }
            }
        }

        public static string URL
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("POLARIS_SOLPAY_URL");
                if (string.IsNullOrEmpty(v))
                {
                    try { v = ConfigurationManager.AppSettings["SolPayURL"]; } catch (ConfigurationErrorsException) { v = null; }
                }
                return (string.IsNullOrEmpty(v) ? "http://127.0.0.1:8771" : v).TrimEnd('/');
            }
        }

        static string Poster(string Url, object Corps)
        {
            var req = (HttpWebRequest)WebRequest.Create(Url);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Timeout = 30000;
            byte[] b = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Corps));
            using (var s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            try
            {
                using (var rep = (HttpWebResponse)req.GetResponse())
                using (var r = new StreamReader(rep.GetResponseStream(), Encoding.UTF8))
                    return r.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse h)
            {
                using (var r = new StreamReader(h.GetResponseStream(), Encoding.UTF8))
                    throw new InvalidOperationException("Détaxe : " + (int)h.StatusCode + " " + r.ReadToEnd(), ex);
            }
        }

        class ReponseDebut
        {
            public string requestId = "";
            public List<ReponseCondition> conditions = new List<ReponseCondition>();
        }

        class ReponseCondition
        {
            public long id;
            public string label = "";
            public List<ReponseMode> modes = new List<ReponseMode>();
        }

        class ReponseMode
        {
            public string id = "";
            public string label = "";
            public decimal? refundAmount;
        }

        /// <summary>
        /// Asks a tax-free request for the saved sale: the request number (empty and Result null
        /// when the service declines the sale, e.g. under the minimum purchase).
        /// </summary>
        public static string AddDetaxe(ContexteMetier ContexteMetier, MetierDebit MetierDebit, out POSSoftBeginRequestDetaxResult Result)
        {
            Result = null;
            var j = MetierDebit.MetierJourneeVente;
            var vente = new
            {
                store = j.GetCodeMagasin(),
                till = j.GetEntVteCaisse(),
                date = j.GetEntVteDateVte().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ticket = MetierDebit.GetLigVteNDebit(),
                saleId = MetierDebit.GetLigVteNoLigVte(),
                total = MetierDebit.GetTotalDetail(),
                lines = MetierDebit.GetDetVtes().Select(d => new { code = d.Code, label = d.Libelle, qty = d.QT_Vte, amount = d.PVT, vatRate = d.TauxTva, vat = d.PVT - d.PVTHT }).ToList(),
            };
            var rep = JsonConvert.DeserializeObject<ReponseDebut>(Poster(URL + "/detax/begin", vente));
            if (rep == null || string.IsNullOrEmpty(rep.requestId) || rep.conditions == null || rep.conditions.Count == 0)
                return "";
            Result = new POSSoftBeginRequestDetaxResult
            {
                RequestId = rep.requestId,
                Conditions = rep.conditions.Select(c => new POSSoftBeginRequestDetaxResult.Condition
                {
                    Id = c.id,
                    Libelle = c.label ?? "",
                    Modes = (c.modes ?? new List<ReponseMode>()).Select(m => new POSSoftBeginRequestDetaxResult.Mode { Id = m.id ?? "", Libelle = m.label ?? "", RefundAmount = m.refundAmount }).ToList(),
                }).ToList(),
            };
            return rep.requestId;
        }

        class ReponseFin
        {
            public string url = "";
        }

        /// <summary>
        /// Confirms the request with the condition and mode chosen and the amount the till
        /// refunded (the payment's amount); gives the link of the tax-free form.
        /// </summary>
        public static string FinaliseDetaxe(ContexteMetier ContexteMetier, MetierDebit MetierDebit, string RequestId, MetierDebit.ModReg ModReg, string IdCondition, string IdMode)
        {
            if (string.IsNullOrEmpty(RequestId)) return "";
            var rep = JsonConvert.DeserializeObject<ReponseFin>(Poster(URL + "/detax/" + Uri.EscapeDataString(RequestId) + "/finalise",
                new { condition = IdCondition, mode = IdMode, refunded = ModReg?.Rg ?? 0m, saleId = MetierDebit.GetLigVteNoLigVte() }));
            return rep?.url ?? "";
        }
    }
}
