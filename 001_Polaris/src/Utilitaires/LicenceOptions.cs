using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AvForm;
using IOLicence;
using LienSGBDM;

namespace Polaris.Utilitaires
{
    /// <summary>
    /// Information on the licence in force: whether one is accepted, its number, the release it
    /// covers and each licence option, granted or not. Without an accepted licence (the case here)
    /// it tells the program runs unlicensed and every option is closed.
    /// </summary>
    public class LicenceOptions : VForm
    {
        private readonly VegaControl.VLabel vLabelEtat = new VegaControl.VLabel();
        private readonly ListView listOptions = new ListView();

        public LicenceOptions()
        {
            Text = LoadResources.LoadPack.Translate("Informations sur la licence");
            ClientSize = new Size(440, 300);
            StartPosition = FormStartPosition.CenterParent;
            vLabelEtat.SetBounds(12, 12, 416, 60);
            listOptions.SetBounds(12, 80, 416, 208);
            listOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listOptions.View = View.Details;
            listOptions.FullRowSelect = true;
            listOptions.Columns.Add(LoadResources.LoadPack.Translate("Option"), 260);
            listOptions.Columns.Add(LoadResources.LoadPack.Translate("Etat"), 140);
            Controls.Add(vLabelEtat);
            Controls.Add(listOptions);
            Afficher(SGBDM.Replicateur.CurrentLicence);
        }

        /// <summary>Shows the state of the licence given.</summary>
        public void Afficher(IOLicence.IOLicence licence)
        {
            if (licence == null || !licence.Valide)
                vLabelEtat.Text = LoadResources.LoadPack.Translate("Aucune licence valide : le programme fonctionne sans licence. Les fonctions soumises à une option de licence sont fermées.");
            else
                vLabelEtat.Text = LoadResources.LoadPack.StringFormat("Licence n° {0}, version {1}", licence.LicenceID, licence.ReleaseInt);
            listOptions.Items.Clear();
            foreach (IOLicenceOptions o in Enum.GetValues(typeof(IOLicenceOptions)))
            {
                bool ok = licence != null && licence.HaveOption(o);
                listOptions.Items.Add(new ListViewItem(new string[] { o.ToString(), ok ? LoadResources.LoadPack.Translate("Accordée") : LoadResources.LoadPack.Translate("Non accordée") }));
            }
        }

        /// <summary>The text the window shows (state, then one line per option).</summary>
        public string TexteAffiche
        {
            get
            {
                StringBuilder sb = new StringBuilder(vLabelEtat.Text);
                foreach (ListViewItem i in listOptions.Items)
                    sb.Append("\n").Append(i.SubItems[0].Text).Append(" : ").Append(i.SubItems[1].Text);
                return sb.ToString();
            }
        }
    }
}
