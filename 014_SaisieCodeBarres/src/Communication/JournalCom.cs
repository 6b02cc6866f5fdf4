/*
 * Shows a list of strings in a single-column list view whose header reads Data and is 200 pixels
 * wide. The constructor builds that column and registers a per-row callback, through which each
 * string of the bound list is written into its row.
 */
using Listes;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SaisieCodeBarres.Communication
{
    /// <summary>
    /// Typed on string, so each row of the view stands for one string of the underlying list.
    /// </summary>
    class JournalCom : BrowseMem<string>
    {
        BColumnHeader bColumnHeader1;
        public JournalCom()
        {
            // bColumnHeader1
            this.bColumnHeader1 = new BColumnHeader();
            this.Columns.AddRange(new BColumnHeader[] {
            this.bColumnHeader1});
            this.bColumnHeader1.AutoTrie = false;
            this.bColumnHeader1.ColFont = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeader1.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.ListView = this;
            this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.PosIndex = 0;
            this.bColumnHeader1.Text = "Data";
            this.bColumnHeader1.Width = 200;

            // Every row is filled through this handler, which receives the whole list, the string
            // for the row and the row item.
            AppelLigneParLigne += new TAppelLigneParLigne(_AppelLigneParLigne);
        }

        /// <summary>
        /// Copies the row's string unchanged into both the first and the second data cell of the
        /// row.
        /// </summary>
        void _AppelLigneParLigne(List<string> Liste, string DonneeDansListe, BListViewItem Ligne)
        {
            Ligne.data[0].donnee = DonneeDansListe;
            Ligne.data[1].donnee = DonneeDansListe;
        }
    }
}
