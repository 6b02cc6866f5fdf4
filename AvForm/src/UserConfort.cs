namespace AvForm
{
    /// <summary>
    /// The user's comfort settings given to a window when it is built (VForm.UpdateIU): the
    /// stored preferences of the current user.
    /// </summary>
    public partial class UserConfort
    {
        /// <summary>Name of the user the settings belong to.</summary>
        public string User { get; set; } = "";

        public UserConfort() { }

        public UserConfort(string User)
        {
            this.User = User ?? "";
        }
    }
}
