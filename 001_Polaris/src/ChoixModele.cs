using System;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using PlugIns;
using SelectionUniversel;

namespace Polaris
{
    /// <summary>
    /// The start of a model action (PluginSelectModele) from the main menu: the model list of the
    /// model screens (AvListeRecherCriteres); "Ouvrir" opens the action on the model chosen.
    /// </summary>
    public class ChoixModele : Form
    {
        public readonly AvListeRecherCriteres ListeModeles = new AvListeRecherCriteres { Dock = DockStyle.Fill };
        readonly Button _Ouvrir = new Button { Text = LoadPack.Translate("Ouvrir"), Dock = DockStyle.Bottom };
        readonly PluginSelectModele _Action;

        public ChoixModele(PluginSelectModele Action)
        {
            _Action = Action;
            Text = Action.Label;
            ClientSize = new Size(360, 480);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(ListeModeles);
            Controls.Add(_Ouvrir);
            _Ouvrir.Click += (s, e) => Ouvrir();
            Load += (s, e) => ListeModeles.Rechercher("");
        }

        /// <summary>Opens the action on the model chosen (nothing without a model); this window closes.</summary>
        public Form Ouvrir()
        {
            if (ListeModeles.Choix == "") return null;
            Form f = _Action.Open(Owner, ListeModeles.Choix);
            Close();
            return f;
        }
    }
}
