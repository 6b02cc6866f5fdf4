using System;

namespace AvSaisie.Lieur
{
    /// <summary>A form that shows the stock card of a model (opened from another screen).</summary>
    public interface IFicheStock
    {
        void SelectModele(string No_Critmod);
        void Show();
    }

    /// <summary>
    /// Binder between plug-ins: the assembly that holds a card form registers how to create it;
    /// the screens of other assemblies open it through here without referencing that assembly.
    /// </summary>
    public static partial class FormLierFiche
    {
        /// <summary>Creator of the stock card form, registered by the plug-in that offers it.</summary>
        public static Func<IFicheStock> FicheStock { get; set; }

        /// <summary>A new stock card form; fails when no plug-in loaded registered one.</summary>
        public static IFicheStock CreateFicheStock()
        {
            if (FicheStock == null)
                throw new InvalidOperationException("Aucune fiche stock n'est enregistrée.");
            return FicheStock();
        }
    }
}
