namespace TemplateObjet
{
    public partial class ProgressStats
    {
        /// <summary>The step at that index (in the order they were added).</summary>
        public ProgressStep this[int Index]
        {
            get { lock (_Sync) return _Steps[Index]; }
        }
    }
}
