namespace TemplateObjet
{
    /// <summary>One step of a processing, shown with its title and explanation.</summary>
    public partial class ProgressStep
    {
        public string Title;
        public string Explain;
        /// <summary>The step counts its items (a progress bar), else it only shows activity</summary>
        public bool HaveProgress;
        public double NbToDo;
        public double NbMade;

        public ProgressStep(string Title, string Explain, bool autoincrement = false)
        {
            this.Title = Title ?? "";
            this.Explain = Explain ?? "";
            this.HaveProgress = autoincrement;
        }

        public override string ToString() => Title;
    }
}
