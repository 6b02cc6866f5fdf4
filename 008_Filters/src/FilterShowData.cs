using System;
using System.Collections.Generic;
using System.ComponentModel;
using LoadResources;
using RepClient;
using RepGestionSQL;
using System.Globalization;
using TemplateObjet.ParamsControl;

namespace Filters
{
    /// <summary>
    /// variables descriptives d'une les filtres appliqués à l'ensemble des données divisé en deux catégories: sinformations sur le filtreur (code et description du filtreur) et où faire apparaitre ce texte
    /// utilisé pour afficher un petit popup à côté des analyses pour expliquer quels données de l'analyse sont exclus de l'analyse courante
    /// </summary>
    public class FilterShowData : IComparable
    {
        public readonly string Category; //catégorie de classement pour les filtreurs
        public readonly string List; //Liste descriptive des différents filtrages opérés sur les donnée

        public FilterShowData(string Category, string List)
        {
            this.Category = Category;
            this.List = List;
        }

        /// <summary>
        /// Uses the current culture of LoadPack, so the notice follows the user's language at the
        /// moment of the call.
        /// </summary>
        public static FilterShowData NoFilter()
        {
            return NoFilter(LoadPack.CurrentCulture);
        }

        public static FilterShowData NoFilter(CultureInfo Culture)
        {
            // The trailing period is added after translation so that translated strings never need
            // to carry it.
            return new FilterShowData(LoadPack.Translate(Culture, "Aucun"), LoadPack.Translate(Culture, "aucun filtre de données n'est positionné pour cette analyse (hormis ceux du profil, si existants)") + ".");
        }


        /// <summary>
        /// Orders by Category only; any other object compares as equal (0) instead of throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is FilterShowData)
                return (Category.CompareTo((obj as FilterShowData).Category));
            return (0);
        }
    }
}
