/*
 * Edits the four options of the temporal average cost recalculation task as check boxes.
 * LoadFromString parses a ParametrePATemporel from XML and ticks each box from its field, and
 * SaveToString builds a new ParametrePATemporel from the boxes and returns it as XML. The boxes
 * carry translated labels and sit top to bottom in a scrolling panel filling the control, and the
 * read-only properties expose them so other code can read or set them.
 */
using System.Windows.Forms;
using LoadResources;
using norteRo.Utilitaire;
using RepGestionBase.Utilitaire.TacheCron;

namespace CronDesigner.CronTabConfControls
{
    /// <summary>
    /// Settings of the task "Recalcul PAMP temporel": the options of the calculation
    /// (ParametrePATemporel), one box each.
    /// </summary>
    public class ArgsPaTemporel : UserControl, ICronConfControl
    {
        /// <summary>
        /// Field initializers run at construction, so each label is translated once, when the
        /// control is built.
        /// </summary>
        readonly CheckBox _RecalculRF = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Recalculer les prix de revient") };
        readonly CheckBox _TransfertFull = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Recalculer tous les transferts") };
        readonly CheckBox _FinExercice = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Modifier les lignes d'avant le début de l'exercice") };
        readonly CheckBox _DoubleMonnaies = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Calcul en double monnaie") };

        public ArgsPaTemporel()
        {
            FlowLayoutPanel p = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            // This array order is the on-screen order, top to bottom.
            p.Controls.AddRange(new Control[] { _RecalculRF, _TransfertFull, _FinExercice, _DoubleMonnaies });
            Controls.Add(p);
        }

        public CheckBox RecalculRF => _RecalculRF;
        public CheckBox TransfertFull => _TransfertFull;
        public CheckBox FinExercice => _FinExercice;
        public CheckBox DoubleMonnaies => _DoubleMonnaies;

        public void LoadFromString(string XML)
        {
            // Box and field names differ, for example _TransfertFull maps to
            // reclaculTransfertFull; keep this mapping and the one in SaveToString matched pair by
            // pair.
            ParametrePATemporel a = ParametrePATemporel.LoadFromXML(XML);
            _RecalculRF.Checked = a.recalculRF;
            _TransfertFull.Checked = a.reclaculTransfertFull;
            _FinExercice.Checked = a.modifFinExercice;
            _DoubleMonnaies.Checked = a.calDoublemonnaies;
        }

        public string SaveToString()
        {
            // A fresh object is filled from the boxes, so each saved option is the box's state at
            // the moment of saving.
            return new ParametrePATemporel
            {
                recalculRF = _RecalculRF.Checked,
                reclaculTransfertFull = _TransfertFull.Checked,
                modifFinExercice = _FinExercice.Checked,
                calDoublemonnaies = _DoubleMonnaies.Checked,
            }.ToXml();
        }

        public void PostData(string NoProfil)
        {
        }
    }
}
