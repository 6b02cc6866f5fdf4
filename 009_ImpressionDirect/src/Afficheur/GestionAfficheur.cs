namespace ImpressionDirect.Afficheur
{
    /// <summary>The customer display of the station.</summary>
    public static class GestionAfficheur
    {
        /// <summary>The display in use, on ParamIDirect.OptionIDirect.PortAfficheur.</summary>
        public static readonly global::Port.Afficheur AfficheurEnCours = new global::Port.Afficheur(() => ParamIDirect.OptionIDirect.PortAfficheur);
    }
}
