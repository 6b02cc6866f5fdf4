using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;
using ralrifen_Systeme.IMail;

namespace torbeZo
{
    public partial class MetierClient
    {
        /// <summary>
        /// The member of that number with the store of his client family
        /// (familleclient.no_magasin); the plug-ins given have nothing to add to this reading.
        /// </summary>
        public static MetierClient LoadFromClient(ContexteMetier Contexte, long No_Membre, List<PluginMetier> PluginMetiers)
        {
            MetierClient c = LoadFromClient(Contexte, No_Membre);
            Contexte.SQLReader("SELECT fc.no_magasin FROM membre AS m JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) WHERE m.no_membre = {0}", r =>
            {
                if (r.DataReader.Read() && !r.DataReader.IsDBNull(0)) c._Lu["no_magasin"] = r.DataReader.GetValue(0);
            }, No_Membre);
            return c;
        }

        /// <summary>Store of the member's client family (0: none).</summary>
        public long GetFamilleClientNoMagasin() => _Lu.TryGetValue("no_magasin", out object v) && v != null ? Convert.ToInt64(v) : 0L;

        /// <summary>
        /// Tells the member something: by e-mail (to membre.mail, subject Sujet, the text
        /// Message, the attachments given) and/or by SMS (to his mobile, tel2 else tel1, through
        /// the SMS provider of the licence's account). True when at least one of the ways asked
        /// reached him; the failures are in the log.
        /// </summary>
        public bool SendMessage(ContexteMetier Contexte, bool Email, bool SMS, string Sujet, string Message, List<UMessageAttachment> PiecesJointes = null)
        {
            bool envoye = false;
            if (Email && GetMembreMail() != "")
            {
                try
                {
                    var mail = new UMessage { Subject = Sujet ?? "", SmallBody = Message ?? "", BigBodyIsHTML = false };
                    mail.AddRecipient(GetMembreMail());
                    foreach (var pj in PiecesJointes ?? new List<UMessageAttachment>()) mail.AddAttachment(pj);
                    mail.Send(Contexte);
                    envoye = true;
                }
                catch (Exception ex)
                {
                    Contexte.Logs.Warning("Message au client {0} par e-mail : {1}", GetMembreNoMembre(), ex.Message);
                }
            }
            string tel = NumeroSMS(Contexte, GetMembreTel2() != "" ? GetMembreTel2() : GetMembreTel1());
            if (SMS && tel != "")
            {
                try
                {
                    var publipostage = new System.Text.StringBuilder("Portable\n").Append(tel);
                    new Vega.PolarisMailing.SendSMS(Contexte).SetEnvoiPublicPostage(Contexte, Sujet, Message, publipostage, DateTime.Now, true);
                    envoye = true;
                }
                catch (Exception ex)
                {
                    Contexte.Logs.Warning("Message au client {0} par SMS : {1}", GetMembreNoMembre(), ex.Message);
                }
            }
            return envoye;
        }

        /// <summary>
        /// A phone number in the international form the SMS provider takes: kept when it starts
        /// with '+', else its leading 0 replaced by the dialling code of the country of the store
        /// the program runs for (pays.indicatif; France +33, Belgium +32, Switzerland +41 by their
        /// codeiso when none is set). "" when there is no number.
        /// </summary>
        static string NumeroSMS(ContexteMetier Contexte, string Tel)
        {
            string tel = (Tel ?? "").Replace(" ", "").Replace(".", "").Trim();
            if (tel == "" || tel.StartsWith("+")) return tel;
            string codeiso = "", prefix = "";
            long.TryParse(Convert.ToString(Contexte.RepNoMagasin), out long noMagasin);
            Contexte.SQLReader("SELECT COALESCE(p.codeiso, ''), COALESCE(p.indicatif, '') FROM magasin AS m JOIN pays AS p ON (p.no_pays = m.no_pays) WHERE m.no_magasin = {0}", r =>
            {
                if (r.DataReader.Read()) { codeiso = r.DataReader.GetString(0).Trim().ToLower(); prefix = r.DataReader.GetString(1).Trim(); }
            }, noMagasin);
            if (prefix.Length > 0 && prefix[0] != '+') prefix = "+" + prefix;
            if (prefix == "") prefix = codeiso == "fr-be" ? "+32" : codeiso == "fr-ch" ? "+41" : "+33";
            return prefix + tel.Substring(1);
        }
    }
}
