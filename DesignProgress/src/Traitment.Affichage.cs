using System.Linq;

namespace DesignProgress
{
    public partial class Traitment
    {
        /// <summary>Text shown under the title in the progress window.</summary>
        public string Texte { get; set; } = "";

        /// <summary>What the progress window shows: the text, then each step (title and explanation).</summary>
        string TexteEtapes()
        {
            var lignes = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(Texte)) lignes.Add(Texte);
            foreach (var e in Stats.Steps)
                lignes.Add(string.IsNullOrEmpty(e.Explain) ? e.Title : e.Title + "\n" + e.Explain);
            return string.Join("\n", lignes.Where(l => !string.IsNullOrEmpty(l)));
        }
    }
}
