using System.Windows.Forms;

namespace Listes
{
    public partial class BrowseMem<T>
    {
        /// <summary>Action buttons of the list placed elsewhere on the form (none for a log list).</summary>
        public Control BClone { get; set; }
        public Control BCreer { get; set; }
        public Control BModifier { get; set; }
        public Control BSelect { get; set; }
        public Control BSupprimer { get; set; }

        /// <summary>Name of the entry form the buttons open.</summary>
        public string TypeFormSaisie { get; set; } = "";

        /// <summary>The entry form opens as a floating window.</summary>
        public bool FenetrePop { get; set; }

        /// <summary>The list shows personal data (its exports are logged).</summary>
        public bool isRGPD { get; set; }

        /// <summary>Refills the list from Liste now, in the calling thread.</summary>
        public void GeneListeNonThread()
        {
            Remplir();
        }
    }
}
