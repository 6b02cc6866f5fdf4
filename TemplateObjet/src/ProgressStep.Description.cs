namespace TemplateObjet
{
    public partial class ProgressStep
    {
        /// <summary>What the step is doing now, shown under its title (its explanation).</summary>
        public string Description
        {
            get { return Explain; }
            set { Explain = value; }
        }
    }
}
