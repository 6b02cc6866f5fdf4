namespace TemplateObjet
{
    public partial class ProgressStep
    {
        /// <summary>The step counts what it has done out of what it has to do (same as HaveProgress).</summary>
        public bool Quantifiable
        {
            get { return HaveProgress; }
            set { HaveProgress = value; }
        }
    }
}
