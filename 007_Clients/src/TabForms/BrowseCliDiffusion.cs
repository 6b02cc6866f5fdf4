using System.Collections.Generic;
using System.Linq;
using Listes;
using torbeZo;

namespace Clients.TabForms
{
    /// <summary>
    /// The mailing lists of a member (Liste), one row each: list name and whether he is on it.
    /// </summary>
    public partial class BrowseCliDiffusion : Browse.Browse
    {
        public List<MetierClient.Diffusion> Liste { get; set; } = new List<MetierClient.Diffusion>();

        /// <summary>Shows Liste (called on the window's thread).</summary>
        public void GeneListe()
        {
            if (InvokeRequired) { BeginInvoke(new System.Action(GeneListe)); return; }
            GeneListeNonThread();
        }

        /// <summary>Shows Liste at once.</summary>
        public void GeneListeNonThread()
        {
            if (Columns.Count == 0)
                Columns.AddRange(new BColumnHeader[] {
                    new Browse.BrowseColumnHeader { Text = LoadResources.LoadPack.Translate("Liste de diffusion"), Width = 250 },
                    new Browse.BrowseColumnHeader { Text = LoadResources.LoadPack.Translate("Abonné"), Width = 80 } });
            SetLignes((Liste ?? new List<MetierClient.Diffusion>()).Select(d =>
            {
                var l = new BListViewItem(2);
                l.data[0].donnee = d.Libelle;
                l.data[1].donnee = d.Abonne ? LoadResources.LoadPack.Translate("Oui") : LoadResources.LoadPack.Translate("Non");
                l.data[0].Tag = d;
                return l;
            }));
        }
    }
}
