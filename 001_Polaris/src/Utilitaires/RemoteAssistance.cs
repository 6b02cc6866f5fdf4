using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AvForm;

namespace Polaris.Utilitaires
{
    /// <summary>
    /// Remote assistance: starts Windows Remote Assistance (msra.exe of the system folder) so that
    /// the user invites the support ("/novice"). The menu entry only exists where msra.exe does.
    /// </summary>
    public class RemoteAssistance : VForm
    {
        private readonly VegaControl.VLabel vLabel = new VegaControl.VLabel();
        private readonly VegaControl.VButton vButtonDemande = new VegaControl.VButton();

        public RemoteAssistance()
        {
            Text = LoadResources.LoadPack.Translate("Assistance à distance");
            ClientSize = new Size(360, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            vLabel.SetBounds(12, 12, 336, 40);
            vLabel.Text = LoadResources.LoadPack.Translate("Invitez le support à prendre la main sur ce poste.");
            vButtonDemande.SetBounds(110, 60, 140, 26);
            vButtonDemande.Text = LoadResources.LoadPack.Translate("Demander de l'aide");
            vButtonDemande.Click += delegate { Demarrer(); Close(); };
            Controls.Add(vLabel);
            Controls.Add(vButtonDemande);
        }

        /// <summary>Path of msra.exe in the system folder.</summary>
        public static string CheminMsra
        {
            get
            {
                string p = Environment.GetFolderPath(Environment.SpecialFolder.System).TrimEnd(Path.DirectorySeparatorChar);
                return p + Path.DirectorySeparatorChar + "msra.exe";
            }
        }

        /// <summary>Starts msra.exe asking for help.</summary>
        public static Process Demarrer()
        {
            if (!File.Exists(CheminMsra))
                throw new FileNotFoundException(LoadResources.LoadPack.Translate("L'assistance à distance de Windows (msra.exe) est absente de ce poste"), CheminMsra);
            return Process.Start(new ProcessStartInfo(CheminMsra, "/novice") { UseShellExecute = false });
        }
    }
}
