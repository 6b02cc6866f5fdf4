using System;

namespace RepMetier
{
    /// <summary>
    /// Même rôle que ErreurAttribut (écrit [Erreur(...)]).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public partial class ErreurAttribute : ErreurAttribut
    {
        public ErreurAttribute(string Texte) : base(Texte) { }
    }
}
