using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using RepGestionBase;

namespace norteRo.Metier
{
    /// <summary>
    /// The tasks between stores (task, MetierTask) seen from a window: once the window shows, a
    /// balloon tells how many tasks of the store of the replicator are still to process.
    /// </summary>
    public static class ITask
    {
        public static void InsertMessageBubble(Form Fenetre)
        {
            Fenetre.Shown += delegate
            {
                long magasin = SGBDM.Replicateur?.CurrentToken?.NoMagasin ?? 0;
                int n = 0;
                SGBDM.Action(Fenetre, c => n = NombreATraiter(c, magasin));
                if (n > 0)
                    new ToolTip { IsBalloon = true, ToolTipTitle = LoadPack.Translate("Tâches") }
                        .Show(LoadPack.StringFormat("{0} tâche(s) à traiter pour le magasin", n), Fenetre, 20, 20, 8000);
            };
        }

        /// <summary>Tasks of the store not processed yet (and not in quarantine).</summary>
        public static int NombreATraiter(ContexteMetier Contexte, long No_Magasin)
        {
            return (int)Contexte.SqlList<long>("SELECT count(*) FROM task WHERE no_magasin = {0} AND NOT COALESCE(traite, false) AND quarantaine = 0", No_Magasin).Single();
        }
    }
}
