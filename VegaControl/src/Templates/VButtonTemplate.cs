/*
 * Setting ButtonTemplate stores the choice, then gives the button a translated caption and the
 * DialogResult that a dialog returns when the button is clicked.
 */
using System.Windows.Forms;

namespace VegaControl.Templates
{
    /// <summary>
    /// A usual dialog button: ButtonTemplate sets its text and its dialog result (OK: "OK"/OK,
    /// Cancel: "Annuler"/Cancel, Fermer: "Fermer"/Cancel).
    /// </summary>
    public partial class VButtonTemplate : VButton
    {
        private VButtonTemplateType _ButtonTemplate;

        public VButtonTemplateType ButtonTemplate
        {
            get { return _ButtonTemplate; }
            set
            {
                // Aucun matches no case, so only the stored value changes and the button keeps its
                // current text and dialog result. Ok equals OK, so both take the OK branch.
                _ButtonTemplate = value;
                switch (value)
                {
                    case VButtonTemplateType.OK:
                        Text = LoadResources.LoadPack.Translate("OK");
                        DialogResult = DialogResult.OK;
                        break;
                    case VButtonTemplateType.Cancel:
                        Text = LoadResources.LoadPack.Translate("Annuler");
                        DialogResult = DialogResult.Cancel;
                        break;
                    // Fermer has the same dialog result as Cancel and differs only by its caption.
                    case VButtonTemplateType.Fermer:
                        Text = LoadResources.LoadPack.Translate("Fermer");
                        DialogResult = DialogResult.Cancel;
                        break;
                }
            }
        }
    }
}
