using System.Linq;

namespace AvTextBox
{
    /// <summary>
    /// A phone number box bound to a column: Number is the number as stored (spaces, dots and
    /// dashes typed between digits are dropped), NoPays the country whose format it follows.
    /// </summary>
    public partial class AvPhone : LienSGBDM.UIs.SchemaTextBox
    {
        public long? NoPays { get; set; }

        public string Number
        {
            get { return new string((Text ?? "").Where(c => !" .-/".Contains(c)).ToArray()); }
            set { Text = value ?? ""; }
        }
    }
}
