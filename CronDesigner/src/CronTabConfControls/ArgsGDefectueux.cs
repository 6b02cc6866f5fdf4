using System.Windows.Forms;
using LoadResources;
using norteRo.Utilitaire;
using RepGestionBase.Utilitaire.TacheCron;

namespace CronDesigner.CronTabConfControls
{
    /// <summary>
    /// Settings of the task "Gestion des défectueux": its arguments (ParametreDefectueux) hold no
    /// option; the panel says so and saves them as they are.
    /// </summary>
    public class ArgsGDefectueux : UserControl, ICronConfControl
    {
        ParametreDefectueux _Args = new ParametreDefectueux();

        public ArgsGDefectueux()
        {
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = LoadPack.Translate("Les retours défectueux sont traités selon le réglage de leur fournisseur (fiche fournisseur) ; cette tâche n'a pas d'autre réglage.") });
        }

        public void LoadFromString(string XML)
        {
            _Args = ParametreDefectueux.LoadFromXML(XML);
        }

        public string SaveToString()
        {
            return _Args.ToXml();
        }

        public void PostData(string NoProfil)
        {
        }
    }
}
