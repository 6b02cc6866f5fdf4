using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IOLicence;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using VReport.Etiquette;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Métier de gestion des étiquettes
    /// </summary>
    public class MetierEtiquettes : RepMetier.CMetier
    {
        #region Membres

        /// <summary>
        /// Classe table des informations de l'étiquette
        /// </summary>
        private RepMetier.TClassTable _Etiquettes;

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur
        /// </summary>
        public MetierEtiquettes() : base()
        {
            TransactionClient = false;
            RepPriorities = RepCommon.Constantes.RepPriorities.P1;
        }

        #endregion

        #region CMetier

        /// <summary>
        /// Création des classes tables
        /// </summary>
        /// <param name="Parent">Classe parent</param>
        /// <param name="ContexteCMetier">Contexte du métier</param>
        /// <returns>Tableau des classes tables</returns>
        protected override RepMetier.TClassTable[] NewClass(RepMetier.TClassTable Parent, RepMetier.CMetier.ContexteCMetier ContexteCMetier)
        {
            // The table object is kept in a field because every getter and setter reads and writes
            // its fields by column name.
            _Etiquettes = new RepMetier.TClassTable(Parent, new Ref_Etiquettes(), ContexteCMetier);
            return new RepMetier.TClassTable[]
            {
                _Etiquettes
            };
        }

        #endregion

        #region Getteurs & Setteurs

        /// <summary>
        /// Récupère le libellé de l'étiquette
        /// </summary>
        /// <returns>Libellé de l'étiquette</returns>
        public string GetEtiquettesLibelle()
        {
            return (string)_Etiquettes["libelle"];
        }

        /// <summary>
        /// Récupère le xml de définition de l'étiquette
        /// </summary>
        /// <returns>Le xml de l'étiquette</returns>
        public string GetEtiquettesXmlDef()
        {
            return (string)_Etiquettes["xml_def"];
        }

        /// <summary>
        /// Récupère la réduction de l'étiquette
        /// </summary>
        /// <returns>Réduction de l'étiquette</returns>
        public double GetEtiquettesReduction()
        {
            return Convert.ToDouble(_Etiquettes["reduction"]);
        }

        /// <summary>
        /// Récupère le début d'edition de l'etiquette
        /// </summary>
        /// <returns>Le début d'édition de l'étiquette</returns>
        public double GetEtiquettesDebutEdition()
        {
            // As with reduction, a null start offset reads as 0.
            return Convert.ToDouble(_Etiquettes["debut_edition"]);
        }

        /// <summary>
        /// Récupère le décalage de l'étiquette
        /// </summary>
        /// <returns>Le décalage de l'étiquette</returns>
        public double GetEtiquettesDecalage()
        {
            // As with reduction, a null shift reads as 0.
            return Convert.ToDouble(_Etiquettes["decalage"]);
        }

        /// <summary>
        /// Récupère le type de l'étiquette
        /// </summary>
        public RepCommon.TypeEtiquette GetEtiquettesTypeEtiquette()
        {
            return (RepCommon.TypeEtiquette)_Etiquettes["typeetiquette"];
        }

        /// <summary>
        /// Récupère l'imprimante par défaut
        /// </summary>
        /// <returns>Nom de l'imprimante par défaut</returns>
        public string GetEtiquettesImprimanteDefaut()
        {
            return (string)_Etiquettes["defaultprinter"];
        }

        /// <summary>
        /// Récupère le papier par défaut
        /// </summary>
        /// <returns>Nom du papier par défaut</returns>
        public string GetEtiquettesPapierDefaut()
        {
            return (string)_Etiquettes["defaultpaper"];
        }

        /// <summary>
        /// Met à jour le xml de l'étiquette
        /// </summary>
        /// <param name="xml">Contenu XML</param>
        public void SetEtiquettesXmlDef(string xml)
        {
            // A null layout is stored as an empty string rather than null, and any value is
            // trimmed.
            if (xml == null)
                xml = "";
            _Etiquettes["xml_def"] = xml.Trim();
        }

        /// <summary>
        /// Met à jour le libellé de l'étiquette
        /// </summary>
        /// <param name="Libelle">Libellé à enregistrer</param>
        public void SetEtiquettesLibelle(string Libelle)
        {
            // Names are stored trimmed and lowercased, so "  Colis A " becomes "colis a". Import
            // relies on this form to find existing templates. A null name throws here.
            _Etiquettes["libelle"] = Libelle.Trim().ToLower();
        }

        /// <summary>
        /// Met à jour la réduction de l'étiquette
        /// </summary>
        /// <param name="Reduction">Réduction à enregistrer</param>
        public void SetEtiquettesReduction(double Reduction)
        {
            _Etiquettes["reduction"] = Convert.ToDouble(Reduction);
        }

        /// <summary>
        /// Met à jour le début d'édition de l'étiquette
        /// </summary>
        /// <param name="Debut_Edition">Début d'édition à enregistrer</param>
        public void SetEtiquettesDebutEdition(double Debut_Edition)
        {
            _Etiquettes["debut_edition"] = Convert.ToDouble(Debut_Edition);
        }

        /// <summary>
        /// Met à jour le décalage de l'étiquette
        /// </summary>
        /// <param name="Decalage">Décalage à enregistrer</param>
        public void SetEtiquettesDecalage(double Decalage)
        {
            _Etiquettes["decalage"] = Convert.ToDouble(Decalage);
        }

        /// <summary>
        /// Met à jour le type de l'étiquette
        /// </summary>
        /// <param name="TypeEtiquette">Type d'étiquette à enregistrer</param>
        public void SetEtiquettesTypeEtiquette(RepCommon.TypeEtiquette TypeEtiquette)
        {
            // The kind is stored as its integer value, and GetEtiquettesTypeEtiquette casts the
            // stored value straight back to the enum.
            _Etiquettes["typeetiquette"] = (int)TypeEtiquette;
        }

        /// <summary>
        /// Met à jour l'imprimante par défaut
        /// </summary>
        /// <param name="printerName">Nom de l'imprimante</param>
        public void SetEtiquettesImprimanteDefaut(string printerName)
        {
            _Etiquettes["defaultprinter"] = printerName;
        }

        /// <summary>
        /// Met à jour le papier par défaut
        /// </summary>
        /// <param name="paperName">Nom du papier</param>
        public void SetEtiquettesPapierDefaut(string paperName)
        {
            _Etiquettes["defaultpaper"] = paperName;
        }

        #endregion

        #region Chargement

        /// <summary>
        /// Charge une étiquette à partir de son numéro
        /// </summary>
        /// <param name="Contexte">Contexte d'exécution</param>
        /// <param name="No_Etiquettes">Numéro de l'étiquette</param>
        /// <returns>Métier de l'étiquette</returns>
        public static MetierEtiquettes LoadFromEtiquettes(RepGestionBase.ContexteMetier Contexte, string No_Etiquettes)
        {
            // The text is parsed as a plain integer in invariant culture, so only a whole number
            // can reach the filter; anything else throws before any load is attempted.
            long numero = long.Parse(No_Etiquettes, NumberStyles.Integer, CultureInfo.InvariantCulture);
            MetierEtiquettes m = new MetierEtiquettes();
            m.Load(Contexte, new RepMetier.ChampWhere("etiquette", string.Format(CultureInfo.InvariantCulture, "etiquette.no_etiquette = {0}", numero), "", ""));
            return m;
        }

        /// <summary>
        /// Charge une étiquette à partir de son numéro
        /// </summary>
        /// <param name="Contexte">Contexte d'exécution</param>
        /// <param name="No_Etiquettes">Numéro de l'étiquette</param>
        /// <returns>Métier de l'étiquette</returns>
        public static MetierEtiquettes LoadFromEtiquettes(RepGestionBase.ContexteMetier Contexte, long No_Etiquettes)
        {
            MetierEtiquettes m = new MetierEtiquettes();
            // The number is formatted with the current culture, unlike the string overload, which
            // uses invariant culture.
            m.Load(Contexte, new RepMetier.ChampWhere("etiquette", string.Format("etiquette.no_etiquette = {0}", No_Etiquettes), "", ""));
            return m;
        }

        #endregion

        #region Vérifications données

        /// <summary>
        /// Vérifie les données
        /// </summary>
        /// <param name="ContexteMetier">Contexte d'exécution</param>
        /// <returns>Liste des codes d'erreur</returns>
        [RepMetier.ErreurAttribut("1 : Nom du type d'étiquette non défini")]
        public override System.Collections.Generic.List<int> ListCheckData(RepGestionBase.ContexteMetier ContexteMetier)
        {
            List<int> lst = new List<int>();
            // An empty string and a null name both count as missing. A name of spaces only is
            // already stored as empty by SetEtiquettesLibelle, so it is caught here as well.
            if (GetEtiquettesLibelle() == "" || GetEtiquettesLibelle() == null)
                lst.Add(1);
            return lst;
        }

        #endregion


        #region Fonctions Importation/Exportation

        /// <summary>
        /// Importation des données
        /// </summary>
        /// <param name="ContexteMetier">Contexte d'exécution</param>
        /// <param name="sr_read">Stream des données</param>
        public static void Importation(RepGestionBase.ContexteMetier ContexteMetier, Stream sr_read)
        {
            // The stream must hold a signed archive in the standard format; every template it
            // lists is created or updated in turn, with one save per template.
            VReport.Etiquette.EtiquettesExportFormat ef = IOLicence.Distribution.DistributionFile<VReport.Etiquette.EtiquettesExportFormat>.ImportFromStdAuthArchiveXml(sr_read);
            foreach (VReport.Etiquette.EtiquetteExportFormat eef in ef.Data.Etiquettes)
            {
                MetierEtiquettes m = new MetierEtiquettes();
                // A template counts as existing when its stored name matches the imported name
                // lowercased; this matches because SetEtiquettesLibelle always stores names
                // trimmed and lowercased. The name is escaped with AddSlash before being placed in
                // the quoted literal.
                long? No_Etiquette = (long?)ContexteMetier.SQLReader($"SELECT no_etiquette from etiquette WHERE libelle = '{RepCommon.StringSQL.AddSlash(eef.Libelle.ToLower())}'");
                // With no match, the fresh instance created above is kept and saving it creates a
                // new template; with a match it is replaced by the loaded one so the save updates
                // that row.
                if (No_Etiquette.HasValue)
                    m = MetierEtiquettes.LoadFromEtiquettes(ContexteMetier, No_Etiquette.Value);
                m.SetEtiquettesLibelle(eef.Libelle);
                m.SetEtiquettesReduction(eef.Reduction);
                m.SetEtiquettesDebutEdition(eef.DebutEdition);
                m.SetEtiquettesDecalage(eef.Decalage);
                // Only name, reduction, start offset, shift and layout come from the archive; on
                // an existing template the kind, default printer and default paper keep their
                // stored values, and on a new one they are never set here.
                m.SetEtiquettesXmlDef(((TemplateObjet.SerializableXml<VReport.Etiquette.Etiquettes>)eef.Format).ToXml());
                m.Sauvegarde(ContexteMetier, false);
            }
        }

        #endregion

        #region Classe Table

        /// <summary>
        /// Référence de la table des étiquettes
        /// </summary>
        private class Ref_Etiquettes : RepMetier.TRefTable
        {
            /// <summary>
            /// Contructeur
            /// </summary>
            public Ref_Etiquettes() : base("etiquette")
            {
                EvConstruction += (sender, e) =>
                {
                    // Every load of this table forces the "quarantaine" behaviour through
                    // TypeRW.quarantaine.
                    e.Parent.Comportement.Force(RepCommon.TypeRW.quarantaine, "quarantaine");
                };
            }
        }

        #endregion
    }
}
