namespace TemplateObjet
{
    // h2 part: the progress statistics handed to a treatment's procedure.
    public partial class ProgressTraitment
    {
        private ProgressStats _StatsH2;

        public ProgressStats Stats
        {
            get { return _StatsH2 ?? (_StatsH2 = new ProgressStats()); }
        }
    }
}
