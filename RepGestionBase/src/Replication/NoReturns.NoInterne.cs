namespace RepGestionBase.Replication
{
    public partial class NoReturns
    {
        /// <summary>
        /// The key (internal number) allotted to the first row inserted in the table by this send
        /// ("" when none was inserted there).
        /// </summary>
        public string ReturnNo_Interne(string Table)
        {
            string pk = "no_" + (Table ?? "").ToLowerInvariant();
            foreach (MagicField m in ListMagic)
                if (m != null && string.Equals(m.Name, pk, System.StringComparison.OrdinalIgnoreCase) && m.Valeur != null)
                    return m.Valeur;
            return "";
        }
    }
}
