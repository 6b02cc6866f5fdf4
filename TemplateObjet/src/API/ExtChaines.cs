using System.Collections.Generic;
using System.Linq;

namespace TemplateObjet.API
{
    /// <summary>Helpers on texts used when writing labels.</summary>
    public static class ExtChaines
    {
        /// <summary>The non-empty parts, trimmed and joined by a space ("A", "", "B" gives "A B").</summary>
        public static string SansChaineVide(this IEnumerable<string> Parties)
        {
            return string.Join(" ", (Parties ?? Enumerable.Empty<string>()).Select(p => (p ?? "").Trim()).Where(p => p != ""));
        }
    }
}
