using System;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Les valeurs des paramètres vues par un utilisateur sur un poste (valeur du poste, sinon du
    /// magasin, sinon globale, sinon valeur par défaut).
    /// </summary>
    public partial interface IParamsValues
    {
        object GetValue(string Name);
        string GetString(string Name);
        bool GetBool(string Name);
        int GetInt(string Name);
        decimal GetDecimal(string Name);

        /// <summary>
        /// Comportements déduits des paramètres.
        /// </summary>
        LocalComportement LocalComportement { get; }

        /// <summary>
        /// Numéro du profil de l'utilisateur.
        /// </summary>
        string No_Profil { get; }

        string Username { get; }

        /// <summary>
        /// Instant de la dernière lecture des valeurs.
        /// </summary>
        DateTime ValidityDate { get; }

        /// <summary>
        /// Filtres de session de l'utilisateur (XML).
        /// </summary>
        string XmlFilter { get; }
    }
}
