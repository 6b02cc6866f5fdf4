namespace RepGestionBase.Replication
{
    public partial class MagicNumber
    {
        /// <summary>
        /// The magic number of this Magic id (the same object the rows hold, see Retrouve); a new
        /// unallotted number when no living number has this id.
        /// </summary>
        public static MagicNumber CreateMagic(uint Magic)
        {
            return Retrouve(Magic) ?? new MagicNumber();
        }
    }
}
