using System.Collections.Generic;
using RepGestionBase;

namespace RepMetier
{
    /// <summary>
    /// Extension d'un objet métier apportée par un plug-in : tables en plus, contrôles en plus.
    /// </summary>
    public abstract partial class PluginMetier
    {
        /// <summary>
        /// Appelé après la création de l'arbre des lignes de l'objet.
        /// </summary>
        public virtual void NewClass(CMetier Metier, TClassTable[] ClassTables) { }

        /// <summary>
        /// Codes d'erreur en plus de ceux de l'objet.
        /// </summary>
        public virtual List<int> ListCheckData(CMetier Metier, ContexteMetier ContexteMetier) => new List<int>();

        /// <summary>
        /// Appelé avant le contrôle et l'écriture.
        /// </summary>
        public virtual void AvantSauvegarde(CMetier Metier, ContexteMetier ContexteMetier) { }
    }
}
