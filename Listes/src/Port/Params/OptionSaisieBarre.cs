using TemplateObjet.ParamsControl;

namespace Port.Params
{
    /// <summary>
    /// Ce que reçoit le pilote d'édition d'une saisie de codes barres : la saisie (son en-tête
    /// barreent), les paramètres de l'utilisateur (décimales, ...) et la mise en forme.
    /// </summary>
    public partial class OptionSaisieBarre
    {
        /// <summary>Numéro de l'en-tête de saisie (barreent.no_barreent), en texte.</summary>
        public string No_Entete = "";

        /// <summary>Paramètres de l'utilisateur qui imprime.</summary>
        public IParamsValues UserParams;

        public OptionsEditionSaisieBarre OptionsEdition = new OptionsEditionSaisieBarre();

        public OptionSaisieBarre() { }

        public OptionSaisieBarre(IParamsValues userParams, string noEntete)
        {
            UserParams = userParams;
            No_Entete = noEntete ?? "";
        }
    }
}
