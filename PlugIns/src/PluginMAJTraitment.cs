using System;
using IOLicence;
using RepGestionBase.Utilitaire;

namespace PlugIns
{
    /// <summary>
    /// Un traitement de mise à jour offert par un plug-in, lancé par son nom avec une chaîne de
    /// paramètres (--maj NOM "args", ou par le code qui l'appelle).
    /// </summary>
    public partial class PluginMAJTraitment : PluginEntry
    {
        public readonly string Nom;

        public readonly Type TraitmentType;

        public PluginMAJTraitment(string Nom, Type TraitmentType, params CSTRights[] Rights)
            : base("", Nom, Rights)
        {
            this.Nom = Nom;
            this.TraitmentType = TraitmentType;
        }

        public MAJGeneric CreateTraitment()
        {
            return (MAJGeneric)Activator.CreateInstance(TraitmentType, true);
        }
    }
}
