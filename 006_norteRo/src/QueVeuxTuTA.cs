using System;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using TemplateObjet;

namespace norteRo
{
    /// <summary>
    /// The search of the sale screen run as a treatment in the background: the window of the
    /// search field stays blocked while the database is read, then the end handler receives the
    /// treatment, whose ContextReturnData is this search (its Informations, Action, ChampRecherche,
    /// the field it came from and the percentage typed with it).
    /// </summary>
    public class QueVeuxTuTA : QueVeuxTu
    {
        /// <summary>Percentage given with the search (applied to each result the cashier takes).</summary>
        public decimal P100 = 0;

        /// <summary>The field the search was typed in (errors are shown on it).</summary>
        public Control _Control;

        public void Rechercher(Control Control, TraitmentCompleteEventHandler Fin, string CEstMoiQueTuRecherche)
        {
            _Control = Control;
            Traitment traitment = new Traitment(LoadPack.Translate("Recherche"));
            traitment.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
            {
                using (ContexteFrontEnd contexte = new ContexteFrontEnd(Source))
                {
                    Rechercher(contexte, CEstMoiQueTuRecherche);
                }
                Source.ContextReturnData = this;
            };
            if (Fin != null)
                traitment.TraitmentComplete += Fin;
            traitment.BeginExecute(Control, this);
        }
    }
}
