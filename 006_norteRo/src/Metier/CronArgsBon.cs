using ralrifen_Systeme;
using ralrifen_Systeme.Utilitaire;
using ManagedReports.Cron;
using LienSGBDM;
using norteRo.Metier.Mouvement;
using RepCommon;
using ManagedReports;
using System.Xml.Serialization;
using LoadResources;

namespace norteRo.Metier
{
    /// <summary>
    /// Cron arguments for printing goods-movement documents; the default type is supplier orders.
    /// </summary>
    public class CronArgsBon : TemplateObjet.SerializableXml<CronArgsBon>
    {

        public ParamMvtEdition Options;
        public CronArgsReport ReportOptions = new CronArgsReport();
        public MetierMvt.TypeRealMvt TypeMvt = MetierMvt.TypeRealMvt.CommandeFournisseur;

        /// <summary>
        /// Définit le format du rapport, toujours basé en PDF
        /// Il est également possible de configurer le format via des triggers propre
        /// au type d'edition (Reliquat|Annulation|Reception)
        /// </summary>
        public string FormatBon = "";
        public CronArgsBon()
        {
            // The {y}{m}{d}{h}{i} placeholders in the file name take date and time parts, so each
            // run gets a distinct name.
            ReportOptions.Name = LoadPack.ProductName + "-" + "Bons de mouvement".Translate() + "-{y}-{m}-{d}-{h}-{i}";
        }
        /// <summary>
        /// Kinds of document edition: the document itself, a reminder for outstanding items, a
        /// cancellation, or items already received.
        /// </summary>
        public enum TypeEditionBon
        {
            [System.ComponentModel.Description("Bon")]
            Bon = 0,
            [System.ComponentModel.Description("Relance")]
            Reliquats = 1,
            [System.ComponentModel.Description("Annulation")]
            Annulation = 2,
            [System.ComponentModel.Description("Déjà reçu")]
            Reception = 3
        }
    }
}
