namespace ImpressionDirect
{
    /// <summary>Nombre de caractères d'une ligne de ticket dans chaque police de l'imprimante.</summary>
    public partial class LargeurTicket
    {
        /// <summary>Police A (12x24) : 42 caractères sur un rouleau de 80 mm.</summary>
        public int PoliceA = 42;
        /// <summary>Police B (9x17) : 56 caractères sur un rouleau de 80 mm.</summary>
        public int PoliceB = 56;
    }
}
