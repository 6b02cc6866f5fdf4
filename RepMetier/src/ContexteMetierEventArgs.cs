using System;
using RepGestionBase;

namespace RepMetier
{
    /// <summary>
    /// Arguments d'un événement d'objet métier qui se passe dans un contexte.
    /// </summary>
    public partial class ContexteMetierEventArgs : EventArgs
    {
        public readonly ContexteMetier ContexteMetier;
        public readonly CMetier Metier;

        public ContexteMetierEventArgs(ContexteMetier ContexteMetier, CMetier Metier)
        {
            this.ContexteMetier = ContexteMetier;
            this.Metier = Metier;
        }
    }
}
