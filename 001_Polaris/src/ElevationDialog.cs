/*
 * Asks the user to restart the program with administrator rights. The button starts a new instance
 * of the same executable through the "runas" verb, passing the caller's argument. The dialog
 * closes with OK only when that start succeeds. Both constructors draw the elevation shield on the
 * button via a Win32 message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Polaris
{
    public class ElevationDialog : AvForm.VForm
    {
        /// <summary>
        /// Argument string handed to the restarted process, set once by either constructor.
        /// </summary>
        private String _Arg;
        private System.ComponentModel.IContainer components = null;
        private VegaControl.VLabel vLabelReason;
        private System.Windows.Forms.Button buttonElevate;

        public ElevationDialog(String ArgAfterElevate)
        {
            InitializeComponent();
            _Arg = ArgAfterElevate;

            SetButtonShield(buttonElevate, true);
        }

        /// <summary>
        /// Behaves like the one-argument constructor, but also replaces the label's default text
        /// with Reason.
        /// </summary>
        public ElevationDialog(String ArgAfterElevate, string Reason)
        {
            InitializeComponent();
            _Arg = ArgAfterElevate;
            vLabelReason.Text = Reason;
            SetButtonShield(buttonElevate, true);
        }

      [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends the message only on NT-platform Windows with major version 6 or later, and does
        /// nothing elsewhere. Reading btn.Handle creates the button's window handle if it does not
        /// exist yet.
        /// </summary>
        public static void SetButtonShield(Button btn, bool showShield)
        {
            // https://stackoverflow.com/questions/30424504/how-do-i-show-the-shield-on-a-button-which-being-clicked-require-administrator-p
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
                SendMessage(new HandleRef(btn, btn.Handle), 0x160C, IntPtr.Zero, showShield ? new IntPtr(1) : IntPtr.Zero);
        }

        private void buttonElevate_Click(object sender, EventArgs e)
        {
            // The "runas" verb needs UseShellExecute to raise the UAC prompt. " multiopen" is
            // always appended after _Arg. If the prompt is refused, Process.Start throws and the
            // dialog stays open.
            try
            {
                Process.Start(new ProcessStartInfo(Application.ExecutablePath, _Arg + " multiopen")
                {
                    ErrorDialogParentHandle = this.Handle,
                    UseShellExecute = true,
                    Verb = "runas"
                });
            }
            catch (Win32Exception)
            {
                return;
            }
            // Reached only when Process.Start did not throw. Setting DialogResult closes the
            // dialog when it is shown modally.
            DialogResult = DialogResult.OK;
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
            this.vLabelReason = new VegaControl.VLabel();
            this.buttonElevate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // vLabelReason
            // 
            this.vLabelReason.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelReason.Location = new System.Drawing.Point(12, 9);
            this.vLabelReason.Name = "vLabelReason";
            this.vLabelReason.Size = new System.Drawing.Size(310, 81);
            this.vLabelReason.TabIndex = 1;
            this.vLabelReason.Text = "Polaris doit se relancer pour effectuer une opération de maintenance";
            this.vToolTip.SetToolTip(this.vLabelReason, "");
            // 
            // buttonElevate
            // 
            this.buttonElevate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonElevate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonElevate.Location = new System.Drawing.Point(110, 93);
            this.buttonElevate.Name = "buttonElevate";
            this.buttonElevate.Size = new System.Drawing.Size(121, 23);
            this.buttonElevate.TabIndex = 2;
            this.buttonElevate.Text = "Redémarrer";
            this.vToolTip.SetToolTip(this.buttonElevate, "");
            this.buttonElevate.UseVisualStyleBackColor = true;
            this.buttonElevate.Click += new System.EventHandler(this.buttonElevate_Click);
            // 
            // ElevationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 128);
            this.ControlBox = false;
            this.Controls.Add(this.buttonElevate);
            this.Controls.Add(this.vLabelReason);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(350, 167);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(350, 167);
            this.Name = "ElevationDialog";
            this.Text = "Polaris doit se relancer";
            this.vToolTip.SetToolTip(this, "");
            this.ResumeLayout(false);
        }
    }
}
