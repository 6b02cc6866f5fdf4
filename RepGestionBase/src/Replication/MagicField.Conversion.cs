namespace RepGestionBase.Replication
{
    public partial class MagicField
    {
        /// <summary>A key field named Name whose number is not known yet ((MagicField)"no_critmod").</summary>
        public static explicit operator MagicField(string Name) => new MagicField(Name);
    }
}
