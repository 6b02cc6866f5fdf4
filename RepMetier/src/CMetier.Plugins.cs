namespace RepMetier
{
    public partial class CMetier
    {
        /// <summary>
        /// True (default): each save of the object counts one item made in the current
        /// step of the context's progress. A processing that saves many objects and counts its
        /// steps itself (the vouchers of a mailing) sets it to false.
        /// </summary>
        public bool ActiveAutoStepIndex { get; set; } = true;

        /// <summary>
        /// Adds a business plug-in to the object; called before the rows are built
        /// (NewMetier), the plug-in then sees them built.
        /// </summary>
        public void AddPlugin(PluginMetier Plugin)
        {
            if (Plugin != null && !_PluginMetiers.Contains(Plugin)) _PluginMetiers.Add(Plugin);
        }

        public partial class ContexteCMetier
        {
            /// <summary>Context of rows read apart from any business object (lists).</summary>
            public ContexteCMetier() : this(null) { }
        }

        /// <summary>One item made in the current step of the progress, when there is one.</summary>
        void AvanceEtape(RepGestionBase.ContexteMetier ContexteMetier)
        {
            var stats = ContexteMetier?.ProgressTraitment?.Stats;
            if (ActiveAutoStepIndex && stats != null && stats.CurrentStep != null) stats.CurrentNbMade += 1;
        }
    }
}
