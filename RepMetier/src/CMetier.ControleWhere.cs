namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// Control of the conditions given to Load. Load applies the condition given for each
        /// table of the object (its rows linked to the main row and that condition) in either case.
        /// </summary>
        public bool IsControleWhere { get; set; } = true;
    }
}
