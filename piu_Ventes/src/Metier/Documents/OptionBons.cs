using System.Collections.Generic;
using EditionsSpec.Etiquettes;
using norteRo.Metier.Mouvement;

namespace piu_Ventes.Metier.Documents
{
    /// <summary>
    /// What a print of price labels prints: the lines of documents (or articles for an inventory)
    /// and how many labels each, or the rows of the user's saved filter; the kind of documents,
    /// the layout forced, the brand, and the sort of the labels.
    /// </summary>
    public partial class OptionBons
    {
        public enum Modes
        {
            /// <summary>Labels of document lines (movements, orders, sales).</summary>
            Mouvement = 0,
            /// <summary>Labels of articles (Ligne: article numbers, one per label set).</summary>
            Inventaire = 1,
        }

        public Modes Mode = Modes.Mouvement;
        /// <summary>Kind of the documents whose lines are printed.</summary>
        public MetierMvt.TypeRealMvt TypeMvt;
        /// <summary>Line numbers (or article numbers); null: the rows of XmlFilter.</summary>
        public List<string> Ligne;
        /// <summary>Saved filter (XML) used when no line is given.</summary>
        public string XmlFilter = "";
        /// <summary>Labels per line (0: the quantity of the line).</summary>
        public int Qte;
        /// <summary>Layout forced for every label (etiquette key), "" for each model's own.</summary>
        public string PrintToEtqNo = "";
        /// <summary>Only the models of this layout (etiquette key), "" for all.</summary>
        public string No_Etiquette = "";
        /// <summary>Only the models of this brand, "" for all.</summary>
        public string NoFiltreMarque = "";
        /// <summary>Labels grouped by document and line, in size order.</summary>
        public bool Intercalaire;
        public List<PlancheEtiquettes.SortAttribute> SortingEtiquettesStock = new List<PlancheEtiquettes.SortAttribute>();
        public List<PlancheEtiquettes.SortAttribute> IntercalaireEtiquettesStock = new List<PlancheEtiquettes.SortAttribute>();
        /// <summary>Labels already read (LoadData), printed as they are.</summary>
        public List<InfoEtiquetteEltron> EtiquetteDataLoaded;
    }
}
