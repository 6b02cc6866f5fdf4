/*
 * Shows a borderless startup window with the splash image, version and publisher lines, and the
 * name of the extension being loaded. Callers report progress through the PluginLoaded setter,
 * which pumps pending messages so the label repaints during loading. The contributor list is built
 * into a hidden label at construction and revealed with Ctrl+D.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LoadResources;

namespace Polaris
{
    public class SplashWindow : Form
    {
        /// <summary>
        /// Null when the image could not be loaded, in which case OnPaintBackground clears the
        /// window to white instead.
        /// </summary>
        Image _SplashImg;
        private System.ComponentModel.IContainer components = null;
        private VegaControl.VLabel labelEditor;
        private VegaControl.VLabel labelVersion;
        private VegaControl.VLabel labelThx;
        private VegaControl.VLabel labelThxList;
        private VegaControl.VLabel labelPlugin;
        private VegaControl.VLabel labelDevs;

        /// <summary>
        /// An empty string shows the generic startup message, and any other value is formatted into
        /// the loading message. Application.DoEvents runs queued messages, including paints, so the
        /// text updates while the caller keeps the UI thread busy.
        /// </summary>
        public string PluginLoaded { set { if (value == "") labelPlugin.Text = LoadResources.LoadPack.Translate("Démarrage du programme en cours..."); else labelPlugin.Text = LoadPack.StringFormat("Chargement de l'extension : \n«{0}»", value); Application.DoEvents(); } }

        // contributeurs, liste non exhaustive.
        public static string[] GetIntervenants()
        { 
            return new string[] {
"DÉVELOPPEMENT :",
"Marc LEFORT",
"Paul MERCIER",
"Hugo RENAUD",
"Louis GARNIER",
"GRAPHISMES :",
"Claire FAUVEL",
"Thomas BRUNEL",
"Antoine VERNET",
"QUALITÉ :",
"Sophie LAMBERT",
"Élise MOREAU"
            };
        }

        public SplashWindow()
        {
            InitializeComponent();
            // File may be not existing... ex: license precedent
            try
            {
                _SplashImg = LoadResources.LoadPack.GetImage("splash");
            }
            catch { }

            PluginLoaded = "";

            labelEditor.Text = LoadPack.StringFormat("{0} est développé, édité par la société {1} et distribué par Nordel Diffusion. Tous droits réservés, {2}.",
                LoadPack.ProductName, LoadPack.PublisherName, DateTime.Now.Year); 
            labelVersion.Text = LoadPack.StringFormat("Version {0} {1} Certificat {2}{3}",
                LoadPack.ProductVersionToString(), (LoadPack.Beta) ? "RC" : "", LoadPack.Categorie, LoadPack.Certificat);

            StringBuilder all = new StringBuilder();

            // Counts the names written since the last heading, to decide where ", " separators and
            // the extra blank line go.
            int CPT = 0;
    
            foreach (string s in GetIntervenants())
            {
                // A string ending in ':' is a heading, and every string must be non-empty for this
                // index to be valid. Example: "A :", "x", "y", "B :", "z" gives "\nA :\n
                // x, y\n\nB :\n            z.". The blank line before a heading appears only when
                // names followed the previous heading.
                if (s[s.Length - 1] == ':')
                {
                    all.Append("\n");
                    if (CPT != 0)
                        all.Append("\n");
                    CPT = 0;
                    all.Append(s);
                    all.Append("\n            ");
                }
                else
                {
                    if (CPT != 0)
                        all.Append(", ");
                    CPT++;
                    all.Append(s);
                }
            }
            all.Append(".");
            labelDevs.Visible = false;
            labelDevs.Text = all.ToString();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (_SplashImg != null)
                e.Graphics.DrawImage(_SplashImg, new Point(0, 0));
            else
                e.Graphics.Clear(Color.White);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws a one-pixel black frame on the outer edge; the -1 keeps the right and bottom
            // lines inside the window.
            e.Graphics.DrawRectangle(Pens.Black, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
        }


        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.D | Keys.Control))
                labelDevs.Visible = true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelDevs = new VegaControl.VLabel();
            this.labelPlugin = new VegaControl.VLabel();
            this.labelThxList = new VegaControl.VLabel();
            this.labelThx = new VegaControl.VLabel();
            this.labelVersion = new VegaControl.VLabel();
            this.labelEditor = new VegaControl.VLabel();
            this.SuspendLayout();
            // 
            // labelDevs
            // 
            this.labelDevs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDevs.BackColor = System.Drawing.Color.Transparent;
            this.labelDevs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDevs.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelDevs.Location = new System.Drawing.Point(16, 92);
            this.labelDevs.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDevs.Name = "labelDevs";
            this.labelDevs.Size = new System.Drawing.Size(543, 251);
            this.labelDevs.TabIndex = 8;
            this.labelDevs.UseWaitCursor = true;
            // 
            // labelPlugin
            // 
            this.labelPlugin.BackColor = System.Drawing.Color.Transparent;
            this.labelPlugin.ColorFix = true;
            this.labelPlugin.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPlugin.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelPlugin.Location = new System.Drawing.Point(320, 343);
            this.labelPlugin.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPlugin.Name = "labelPlugin";
            this.labelPlugin.Size = new System.Drawing.Size(307, 52);
            this.labelPlugin.TabIndex = 6;
            this.labelPlugin.Text = "Chargement plugin.";
            this.labelPlugin.UseWaitCursor = true;
            // 
            // labelThxList
            // 
            this.labelThxList.BackColor = System.Drawing.Color.Transparent;
            this.labelThxList.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelThxList.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelThxList.Location = new System.Drawing.Point(41, 58);
            this.labelThxList.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelThxList.Name = "labelThxList";
            this.labelThxList.Size = new System.Drawing.Size(320, 34);
            this.labelThxList.TabIndex = 5;
            this.labelThxList.Text = "PostgreSQL, NpgSQL, Tao/OpenGL, PDFReport, SharpZipLib, TortoiseSVN,  SSH.NET";
            this.labelThxList.UseWaitCursor = true;
            // 
            // labelThx
            // 
            this.labelThx.BackColor = System.Drawing.Color.Transparent;
            this.labelThx.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelThx.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelThx.Location = new System.Drawing.Point(17, 11);
            this.labelThx.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelThx.Name = "labelThx";
            this.labelThx.Size = new System.Drawing.Size(344, 36);
            this.labelThx.TabIndex = 4;
            this.labelThx.Text = "Nous utilisons les implémentations libres ou assimilées de technologies suivantes :";
            this.labelThx.UseWaitCursor = true;
            // 
            // labelVersion
            // 
            this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelVersion.BackColor = System.Drawing.Color.Transparent;
            this.labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelVersion.Location = new System.Drawing.Point(16, 405);
            this.labelVersion.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(420, 25);
            this.labelVersion.TabIndex = 3;
            this.labelVersion.Text = "Version 0.9.000.0000";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelVersion.UseWaitCursor = true;
            // 
            // labelEditor
            // 
            this.labelEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelEditor.BackColor = System.Drawing.Color.Transparent;
            this.labelEditor.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelEditor.Location = new System.Drawing.Point(16, 447);
            this.labelEditor.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelEditor.Name = "labelEditor";
            this.labelEditor.Size = new System.Drawing.Size(528, 37);
            this.labelEditor.TabIndex = 1;
            this.labelEditor.Text = "-";
            this.labelEditor.UseWaitCursor = true;
            // 
            // SplashWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(853, 492);
            this.ControlBox = false;
            this.Controls.Add(this.labelDevs);
            this.Controls.Add(this.labelPlugin);
            this.Controls.Add(this.labelThxList);
            this.Controls.Add(this.labelThx);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelEditor);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.UseWaitCursor = true;
            this.ResumeLayout(false);
        }
    }
}
