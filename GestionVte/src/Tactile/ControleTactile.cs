using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace GestionVte.Tactile
{
    /// <summary>
    /// Shows a touch keypad (ToucheTactiles) beside the sale. Its keys never take the focus: a
    /// key types its text into the control of the window that has it (the sale entry), as the
    /// keyboard would.
    /// </summary>
    public class ControleTactile : UserControl
    {
        /// <summary>A key button that leaves the focus where it is.</summary>
        class BoutonTouche : Button
        {
            public readonly ToucheTactiles.Touche Touche;

            public BoutonTouche(ToucheTactiles.Touche Touche)
            {
                this.Touche = Touche;
                SetStyle(ControlStyles.Selectable, false);
                TabStop = false;
            }
        }

        public ControleTactile()
        {
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
        }

        /// <summary>
        /// Lays the keys out on a grid of Taille pixels and sizes the control to them. Droite: the
        /// keypad right of the sale (its width is what counts), else the one below (its height).
        /// No key or a null keypad gives an empty control.
        /// </summary>
        public void Build(ToucheTactiles Touches, int Taille, bool Droite)
        {
            if (Taille <= 0)
                Taille = 60;
            SuspendLayout();
            try
            {
                while (Controls.Count > 0)
                {
                    Control c = Controls[0];
                    Controls.RemoveAt(0);
                    c.Dispose();
                }
                if (Touches != null)
                {
                    foreach (ToucheTactiles.Touche t in Touches)
                    {
                        var b = new BoutonTouche(t);
                        b.Text = (t.Libelle ?? "").Replace("|", "\n");
                        b.Location = new Point(t.Colonne * Taille, t.Ligne * Taille);
                        b.Size = new Size(Math.Max(1, t.Largeur) * Taille, Math.Max(1, t.Hauteur) * Taille);
                        if (t.Couleur != 0)
                            b.BackColor = Color.FromArgb(t.Couleur);
                        b.Click += Touche_Click;
                        Controls.Add(b);
                    }
                    Size = new Size(Touches.NombreColonnes * Taille, Touches.NombreLignes * Taille);
                }
                else
                {
                    Size = new Size(0, 0);
                }
                Dock = DockStyle.None;
            }
            finally
            {
                ResumeLayout();
            }
        }

        void Touche_Click(object sender, EventArgs e)
        {
            var b = sender as BoutonTouche;
            if (b == null || string.IsNullOrEmpty(b.Touche.Texte))
                return;
            Control cible = ControleActif(FindForm());
            if (cible == null)
                return;
            cible.Focus();
            SendKeys.SendWait(b.Touche.Texte);
        }

        /// <summary>The innermost control having the focus in the window (null: none).</summary>
        static Control ControleActif(Form Fenetre)
        {
            if (Fenetre == null)
                return null;
            Control c = Fenetre.ActiveControl;
            while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null)
                c = ((ContainerControl)c).ActiveControl;
            return c;
        }
    }
}
