using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace piu_ClientApi.ExternalApi
{
    /// <summary>
    /// Client of the Silicon Salad service (the customers' return vouchers): the codes of the
    /// vouchers a sale gave back are posted to it, with the account's login and password (Basic).
    /// Address, login and password: user parameters ParamsSiliconSaladAdresseServeur,
    /// ParamSiliconSaladLogin, ParamSiliconSaladPW. Stand-in: stubs/siliconsalad_server.py.
    /// </summary>
    public class SiliconSaladApi
    {
        readonly string _Adresse;
        readonly string _Login;
        readonly string _MotDePasse;

        public SiliconSaladApi(string Adresse, string Login, string MotDePasse)
        {
            _Adresse = (Adresse ?? "").Trim().TrimEnd('/');
            _Login = Login ?? "";
            _MotDePasse = MotDePasse ?? "";
        }

        /// <summary>POST /api/customers {"codes":[...]}; an error of the service (or no address) throws.</summary>
        public void Customers(string[] Codes)
        {
            if (_Adresse == "")
                throw new InvalidOperationException("Silicon Salad : aucune adresse de serveur");
            if (Codes == null || Codes.Length == 0)
                return;
            var req = (HttpWebRequest)WebRequest.Create(_Adresse + "/api/customers");
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Timeout = 30000;
            req.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_Login + ":" + _MotDePasse));
            byte[] corps = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { codes = Codes }));
            req.ContentLength = corps.Length;
            using (Stream s = req.GetRequestStream())
                s.Write(corps, 0, corps.Length);
            using (var rep = (HttpWebResponse)req.GetResponse())
            using (var lecteur = new StreamReader(rep.GetResponseStream(), Encoding.UTF8))
                lecteur.ReadToEnd();
        }
    }
}
