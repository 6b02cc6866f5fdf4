using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using RepGestionBase;

namespace norteRo.Metier
{
    /// <summary>
    /// Number of colour lines/sizes (article) whose stock is negative in the store of the
    /// replicator, shown on a button of a window (its text gets the number in brackets).
    /// </summary>
    public static class INegatifPlugin
    {
        public static void CountNegatif(Form Fenetre, ToolStripItem Bouton)
        {
            long magasin = SGBDM.Replicateur?.CurrentToken?.NoMagasin ?? 0;
            int n = 0;
            SGBDM.Action(Fenetre, c => n = NombreNegatifs(c, magasin));
            string texte = Bouton.Text ?? "";
            int i = texte.LastIndexOf(" (", StringComparison.Ordinal);
            if (i >= 0 && texte.EndsWith(")")) texte = texte.Substring(0, i);
            Bouton.Text = n > 0 ? texte + " (" + n + ")" : texte;
        }

        public static int NombreNegatifs(ContexteMetier Contexte, long No_Magasin)
        {
            return (int)Contexte.SqlList<long>("SELECT count(*) FROM article WHERE no_magasin = {0} AND stock < 0 AND quarantaine = 0", No_Magasin).Single();
        }
    }
}
