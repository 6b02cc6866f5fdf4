namespace VegaControl.Templates
{
    /// <summary>The usual buttons of a dialog (text and dialog result given by the template).</summary>
    public enum VButtonTemplateType
    {
        Aucun,
        OK,
        Ok = OK,
        Cancel,
        Fermer,
    }
}
