namespace VegaControl
{
    public partial class VSplitContainer
    {
        /// <summary>A button on the splitter folds/unfolds the first panel.</summary>
        public bool Action { get; set; }

        /// <summary>The orientation chosen by the user is kept with the splitter position.</summary>
        public bool SavOrientation { get; set; }
    }
}
