namespace RepGestionBase
{
    /// <summary>The configuration of the running program (which software of the suite it is).</summary>
    public static class GConfiguration
    {
        public static Configurations.GConfigurationLogiciel Logiciel { get; } = new Configurations.GConfigurationLogiciel();
    }
}
