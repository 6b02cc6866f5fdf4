namespace RepGestionBase.Replication
{
    /// <summary>
    /// Notes a revision of a payment mode (label, short label, type, flag or currency changed),
    /// as InsRevEntite does for the other entities (key column no_reglement).
    /// </summary>
    public partial class InsRevReglement : InsRevEntite
    {
        public InsRevReglement(Field Cle) : base(Cle) { }
    }
}
