namespace ImpressionDirect
{
    /// <summary>
    /// The port of a printer as set in the parameters (a file or device path, or tcp://host:port):
    /// it reads as its name (string) and tells whether it is set.
    /// </summary>
    public partial class PortImprimante
    {
        public string Nom { get; set; } = "";

        public PortImprimante(string Nom) { this.Nom = Nom ?? ""; }

        /// <summary>The port is set.</summary>
        public bool IsParametrage => !string.IsNullOrWhiteSpace(Nom);

        public override string ToString() => Nom;

        public static implicit operator string(PortImprimante Port) => Port?.Nom;
        public static implicit operator PortImprimante(string Nom) => new PortImprimante(Nom);
    }
}
