using System;
using System.Windows.Forms;
using AvForm;
using GestionVte.Tactile;
using VegaControl;

namespace Ventes
{
    /// <summary>
    /// The sale window as its controller (OVentesNF525) drives it: the controls the controller
    /// wires and fills (lines and payments of the debit, search box, cashier, debit number,
    /// touch keypads, photos), the values it reads and writes, and the phase changes.
    /// StandardVentesNF525 is the window.
    /// </summary>
    public interface IVentesNF525
    {
        /// <summary>The window itself (owner of the dialogs, database actions).</summary>
        VForm GetForm();

        /// <summary>Gives the window its controller (before the sale starts).</summary>
        void SetOVentes(OVentesNF525 OVentes);

        string Titre { set; }

        bool IsDisposed { get; }

        /// <summary>Lines of the debit.</summary>
        BDetailVente ListDetvte { get; }

        /// <summary>Payments of the debit.</summary>
        BReglementVente ListReglement { get; }

        /// <summary>Box where articles, payments, cards and customers are typed or scanned.</summary>
        VTextBox ControlRecherche { get; }

        /// <summary>Note of the debit.</summary>
        VTextBox ControlNote { get; }

        /// <summary>Button listing the debits to pick one by its number.</summary>
        Control RechercheParListeDebit { get; }

        /// <summary>Cashier of the debit.</summary>
        AvTextBox.AvAbstractRecherche ControlCaissier { get; }

        /// <summary>Number of the debit.</summary>
        ControlCode ControlNDebit { get; }

        ControleTactile TactileBas { get; }

        ControleTactile TactileDroite { get; }

        SplitContainer SplitContainerDroite { get; }

        SplitContainer SplitContainerBas { get; }

        /// <summary>Photos of the article of the selected line.</summary>
        SqlPhotosCollection.Diaporama Diaporama { get; }

        string Note { get; set; }

        string ValeurRecherche { get; set; }

        /// <summary>Number of the cashier chosen ("" when none).</summary>
        string ValeurCaissier { get; set; }

        long ValeurNDebit { get; set; }

        /// <summary>Page of information on the debit (customer, card, payments).</summary>
        string InfoHtml { set; }

        /// <summary>Amount shown in large (total, change due).</summary>
        string TotalDebit { set; }

        /// <summary>Kind of ticket printed at the end of the debit (0: none, 1: ticket, 2: invoice...).</summary>
        int Ticket { get; set; }

        /// <summary>Whether the photos of the lines are shown.</summary>
        bool Photo { get; }

        /// <summary>A new debit starts (called just after MaxNDebit is known).</summary>
        void InitNewDebit(long MaxNDebit);

        void SelectAllRecherche();

        /// <summary>The window shows what the phase of the sale allows.</summary>
        void ChangementDePhase(PhaseDeVente PhaseDeVente);

        /// <summary>Name of the operation in progress shown with the title.</summary>
        void ModifierNomOperationEnCours(string Nom);

        /// <summary>Frames a change of everything shown (0: start, 2: end).</summary>
        void Initialisation(int Etape);

        /// <summary>Keys of the window before its controls: the controller handles its shortcuts.</summary>
        event EventHandler<EventArgProcessCmdKey> EventProcessCmdKey;
    }
}
