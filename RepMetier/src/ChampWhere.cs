namespace RepMetier
{
    /// <summary>
    /// Condition de chargement d'une table (nom ou alias) d'un objet métier : condition SQL,
    /// ordre, condition supplémentaire.
    /// </summary>
    public partial class ChampWhere
    {
        public readonly string Table;
        public readonly string Where;
        public readonly string OrderBy;
        public readonly string WhereSup;

        public ChampWhere(string Table, string Where) : this(Table, Where, "", "") { }

        public ChampWhere(string Table, string Where, string OrderBy) : this(Table, Where, OrderBy, "") { }

        public ChampWhere(string Table, string Where, string OrderBy, string WhereSup)
        {
            this.Table = Table;
            this.Where = Where ?? "";
            this.OrderBy = OrderBy ?? "";
            this.WhereSup = WhereSup ?? "";
        }

        /// <summary>
        /// La condition complète (Where et WhereSup), "" s'il n'y en a pas.
        /// </summary>
        public string Condition
        {
            get
            {
                if (Where.Trim() == "") return WhereSup.Trim();
                if (WhereSup.Trim() == "") return Where;
                return "(" + Where + ") AND (" + WhereSup + ")";
            }
        }
    }
}
