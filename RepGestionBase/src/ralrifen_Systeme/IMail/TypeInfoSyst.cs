using System.ComponentModel;

namespace ralrifen_Systeme.IMail
{
    /// <summary>
    /// Lists of system information the profiles subscribe to (table profil_infosyst): the messages
    /// the program sends by itself go to the profiles of their list.
    /// </summary>
    public enum TypeInfoSyst
    {
        [Description("Alertes")] Alertes = 1,
        [Description("Erreurs de synchronisation")] SyhronisationsErreurs = 2,
    }
}
