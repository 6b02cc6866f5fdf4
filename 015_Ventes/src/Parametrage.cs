namespace Ventes
{
    /// <summary>The settings of the till the sale screen reads.</summary>
    public static class Parametrage
    {
        /// <summary>Options of the till's session.</summary>
        public static class OptionsSession
        {
            /// <summary>A duplicate (copy 2) of each receipt is printed besides its copies (user parameter ParamsDuplicata).</summary>
            public static bool Duplicata => Parametre.CurrentUser.Params.GetBool("ParamsDuplicata");
        }
    }
}
