using System;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Comportements du poste déduits des paramètres (valeurs par défaut des saisies, tailles...).
    /// </summary>
    public partial class LocalComportement
    {
        /// <summary>
        /// Usage d'une catégorie, d'une déclinaison ou d'une tarification.
        /// </summary>
        public enum TypeUtilisation
        {
            AUCUNE,
            LIVRAISON,
            OBLIGATOIRE,
            VENTE,
            INVALIDE = -1,
        }

        /// <summary>
        /// Type d'une propriété libre.
        /// </summary>
        public enum TypePropriete
        {
            TEXT,
            NUMERIQUE,
            DATE,
            BOOLEEN,
            LISTE,
            // Further types the filters of 008 know (comment, decimal and whole numbers).
            tpCommentaire,
            tpDecimaux,
            tpEntiers,
            // Values computed from a formula (calculated, or a running number) of the model import (012).
            Calculate,
            Chrono,
        }

        protected readonly IParamsValues _Params;

        public LocalComportement(IParamsValues Params)
        {
            _Params = Params;
        }

        string S(string Name) => _Params.GetString(Name) ?? "";

        /// <summary>
        /// Nombre de décimales des montants.
        /// </summary>
        public int TailleDecimal => Valeur("ParamsTailleDecimal", 2);

        /// <summary>
        /// Nombre maximal de tailles d'une grille.
        /// </summary>
        public int NombreMaxTaille => Valeur("ParamsNombreMaxTaille", 30);

        public string TaxeDefault => S("ParamTaxeDefault");
        public bool ForceTaxe => _Params.GetBool("ParamForceTaxe");
        public string EtiquetteDefault => S("ParamEtiquetteDefault");
        public bool ForceEtiquette => _Params.GetBool("ParamForceEtiquette");
        public int TailleDefaut => Valeur("ParamsTailleDefaut", 60);
        public string CollectionDefaut => S("CollectionDefaut");
        public string MonnaieDefaut => S("MonnaieDefaut");
        public string PaysDefaut => S("PaysDefaut");
        public string SocieteDefaut => S("SocieteDefaut");
        public string DepotDefaut => S("DepotDefaut");
        public int JourDebutSemaine => Valeur("JourDebutSemaine", 1);
        public bool AutoCollection => _Params.GetBool("AutoCollection");

        int Valeur(string Name, int Defaut)
        {
            string s = S(Name);
            return int.TryParse(s, out int n) ? n : Defaut;
        }
    }
}
