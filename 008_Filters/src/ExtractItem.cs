using System;

namespace Filters
{
    /// <summary>
    ///     Indicateur d'état d'un item de filtrage
    /// </summary>
    [Flags]
    public enum ExtractItemState
    {
        Selected = 1,
        NotExists = 2
    }

    /// <summary>
    ///     Etat de sélection globale d'un élément de l'arbre
    /// </summary>
    public enum ExtractMode
    {
        //Tout est sélectioné
        Full,

        //Rien n'est sélectionné
        None,

        // Au moins un est sélectionné
        OnlyOne
    }
}
