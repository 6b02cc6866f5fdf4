using System.Text;

namespace ImpressionDirect
{
    public partial class CodePos
    {
        private readonly StringBuilder _Texte = new StringBuilder();

        /// <summary>(s4per) The text written since Open, without the printer's commands (a line per WriteLn).</summary>
        public string Texte => _Texte.ToString();
    }
}
