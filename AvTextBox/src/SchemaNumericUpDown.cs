using System;

namespace LienSGBDM.UIs
{
    /// <summary>
    /// A number box bound to a column (Champs) of the record panel's table (FileSchema).
    /// Negatif allows values under zero.
    /// </summary>
    public partial class SchemaNumericUpDown : VegaControl.VNumericUpDown
    {
        bool _Negatif;

        public SchemaNumericUpDown()
        {
            Maximum = 999999999;
            Minimum = 0;
        }

        public string Champs { get; set; } = "";

        public string FileSchema { get; set; } = "";

        public bool Negatif
        {
            get { return _Negatif; }
            set { _Negatif = value; Minimum = value ? -Maximum : 0; }
        }
    }
}
