/*
 * Edits the five duplicate criteria of the client merge task as check boxes. LoadFromString parses
 * a CronArgsFusion from XML and ticks each box from its matching flag, and SaveToString builds a
 * new CronArgsFusion from the boxes and returns it as XML, so the two calls round-trip the same
 * five flags. The boxes carry translated labels and are stacked top to bottom in a scrolling panel
 * that fills the control, and the read-only properties hand them to callers.
 */
using System.Windows.Forms;
using LoadResources;
using RepGestionBase.Utilitaire.TacheCron;
using torbeZo;

namespace CronDesigner.CronTabConfControls
{
    /// <summary>
    /// Settings of the task "Fusion de clients": which duplicates it merges (CronArgsFusion), one
    /// box per criterion.
    /// </summary>
    public class ArgsFusion : UserControl, ICronConfControl
    {
        /// <summary>
        /// Field initializers run at construction, so each label is translated once, when the
        /// control is built.
        /// </summary>
        readonly CheckBox _Email = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Clients de même e-mail") };
        readonly CheckBox _NomPrenonTel = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Clients de mêmes nom, prénom et téléphone") };
        readonly CheckBox _NomTel = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Clients de mêmes nom et téléphone") };
        readonly CheckBox _Tel1 = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Téléphone portable") };
        readonly CheckBox _Tel2 = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Téléphone fixe") };

        public ArgsFusion()
        {
            FlowLayoutPanel p = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            // This array order is the on-screen order, top to bottom.
            p.Controls.AddRange(new Control[] { _Email, _NomPrenonTel, _NomTel, _Tel1, _Tel2 });
            Controls.Add(p);
        }

        public CheckBox Email => _Email;
        public CheckBox NomPrenonTel => _NomPrenonTel;
        public CheckBox NomTel => _NomTel;
        public CheckBox Tel1 => _Tel1;
        public CheckBox Tel2 => _Tel2;

        public void LoadFromString(string XML)
        {
            CronArgsFusion a = CronArgsFusion.LoadFromXML(XML);
            _Email.Checked = a.Email;
            _NomPrenonTel.Checked = a.NomPrenonTel;
            _NomTel.Checked = a.NomTel;
            _Tel1.Checked = a.Tel1;
            _Tel2.Checked = a.Tel2;
        }

        public string SaveToString()
        {
            // A fresh object is filled from the boxes, so each saved flag is the box's state at
            // the moment of saving, whatever was loaded before.
            return new CronArgsFusion
            {
                Email = _Email.Checked,
                NomPrenonTel = _NomPrenonTel.Checked,
                NomTel = _NomTel.Checked,
                Tel1 = _Tel1.Checked,
                Tel2 = _Tel2.Checked,
            }.ToXml();
        }

        public void PostData(string NoProfil)
        {
        }
    }
}
