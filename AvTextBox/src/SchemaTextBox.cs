namespace LienSGBDM.UIs
{
    /// <summary>
    /// A text box bound to a column (Champs) of the record panel's table (FileSchema): the panel
    /// reads and writes that column through it. Affichage tells how the text is shown/typed.
    /// </summary>
    public partial class SchemaTextBox : VegaControl.VTextBox
    {
        public enum TAffichage
        {
            Normal = 0,
            Majuscules = 1,
            PremiereMajuscule = 2,
            Mail = 3,
            Nom = 4,
        }

        TAffichage _Affichage;

        /// <summary>Column of the table bound to the box.</summary>
        public string Champs { get; set; } = "";

        /// <summary>Table (schema) the column belongs to.</summary>
        public string FileSchema { get; set; } = "";

        public TAffichage Affichage
        {
            get { return _Affichage; }
            set
            {
                _Affichage = value;
                CharacterCasing = value == TAffichage.Majuscules || value == TAffichage.Nom
                    ? System.Windows.Forms.CharacterCasing.Upper
                    : value == TAffichage.Mail ? System.Windows.Forms.CharacterCasing.Lower : System.Windows.Forms.CharacterCasing.Normal;
            }
        }

        /// <summary>PremiereMajuscule: the first letter is raised, the rest stays as typed.</summary>
        protected override void OnTextChanged(System.EventArgs e)
        {
            if (_Affichage == TAffichage.PremiereMajuscule && Text.Length > 0 && char.IsLower(Text[0]))
            {
                int p = SelectionStart;
                Text = char.ToUpper(Text[0]) + Text.Substring(1);
                SelectionStart = p;
            }
            else base.OnTextChanged(e);
        }
    }
}
