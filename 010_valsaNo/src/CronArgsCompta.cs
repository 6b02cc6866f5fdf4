/*
 * Holds the accounting export settings as an XML-serializable object; the journal exporters read
 * from it the store list, the date range, the output format, the number and date formatting, and
 * the label templates.
 */
using LoadResources;
using NetworkLayer.Utilitaires;
using RepCommon;
using System;
using System.Collections.Generic;
using TemplateObjet;

namespace valsaNo
{
    public class CronArgsCompta : SerializableXml<CronArgsCompta>
    {
        public VNWURL URL = new VNWURL();
        public int NbJours = 10;
        /// <summary>
        /// DateDeb and DateFin start at the current moment; the fee query only applies them as a
        /// range when ForceExport is set.
        /// </summary>
        public DateTime DateDeb = DateTime.Now;
        public DateTime DateFin = DateTime.Now;
        public bool ForceExport;
        public bool UTF8;
        public List<string> ListeMagasin = new List<string>();
        public List<JournauxCompta> ListJournaux = new List<JournauxCompta>();
        public string EmailAddress = "";
        public string EmailSubject = "";
        public string FormatDate = DateDefaut();
        public static string DateDefaut()
        { return "yyyy-MM-dd"; }
        public bool Entete = true;
        public string Monnaies = "E";
        public string Decimal = ".";
        public bool IncludeFCJRegl;
        public string Extension = "csv";
        /// <summary>
        /// The angle-bracket tokens are replaced by ExportJournal's label builders; any other text
        /// stays as written.
        /// </summary>
        public string ScriptLibelleVte = "<Magasin>, <Caisse>, <Debit>";
        public string ScriptLibelleBon = "<Magasin>, <Collection> et <Bon>";
        public bool EntVte;
        public string FileName = "";
        public FormatCompta Format;
    }
}
