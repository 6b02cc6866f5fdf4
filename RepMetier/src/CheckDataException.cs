using System;
using System.Collections.Generic;
using System.Linq;

namespace RepMetier
{
    /// <summary>
    /// Levée par la sauvegarde quand les données ont des erreurs (ListCheckData) : rien n'est écrit.
    /// </summary>
    public partial class CheckDataException : Exception
    {
        public readonly CMetier Metier;
        public readonly List<int> Erreurs;

        public CheckDataException(CMetier Metier, List<int> Erreurs)
            : base("Données invalides (" + Metier.GetType().Name + ") : " + string.Join(", ", Erreurs.Select(e => e + " " + Metier.GetMessageErreur(e))))
        {
            this.Metier = Metier;
            this.Erreurs = Erreurs;
        }
    }
}
