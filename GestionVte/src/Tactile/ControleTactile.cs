using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace GestionVte.Tactile
{
    /// <summary>
    /// Shows a touch keypad (ToucheTactiles) beside the sale. Its keys never take the focus: a
    /// key types its text into the control of the window that has it (the sale entry), as the
    /// keyboard would (see Frappe).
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
            Frappe(cible, b.Touche.Texte);
        }

        const int WM_KEYDOWN = 0x100;

        /// <summary>
        /// Types a key's text into the control as the keyboard would: characters are inserted at
        /// the caret of a text box; "~" or "{ENTER}" press Enter, "{F5}", "{TAB}"... the key named
        /// (a Keys name), which goes first through the window's command keys (ProcessCmdKey), then
        /// to the control (KeyDown).
        /// </summary>
        public static void Frappe(Control Cible, string Texte)
        {
            for (int i = 0; i < Texte.Length; i++)
            {
                char c = Texte[i];
                Keys touche = Keys.None;
                if (c == '~')
                    touche = Keys.Enter;
                else if (c == '{')
                {
                    int fin = Texte.IndexOf('}', i + 1);
                    if (fin > i + 1)
                    {
                        string nom = Texte.Substring(i + 1, fin - i - 1);
                        i = fin;
                        if (nom.Length == 1)
                        {
                            Insere(Cible, nom);
                            continue;
                        }
                        if (!Enum.TryParse(nom, true, out touche))
                            continue;
                    }
                }
                if (touche == Keys.None)
                {
                    Insere(Cible, c.ToString());
                    continue;
                }
                Message m = Message.Create(Cible.Handle, WM_KEYDOWN, (IntPtr)(int)touche, IntPtr.Zero);
                if (Cible.PreProcessMessage(ref m))
                    continue;
                var args = new KeyEventArgs(touche);
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Cible, new object[] { args });
            }
        }

        static void Insere(Control Cible, string Texte)
        {
            var t = Cible as TextBoxBase;
            if (t != null && !t.ReadOnly)
                t.SelectedText = Texte;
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
