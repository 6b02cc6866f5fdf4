using System.Drawing;

namespace TemplateObjet.API
{
    /// <summary>HTML helpers.</summary>
    public static partial class HTML
    {
        /// <summary>A colour written for HTML/CSS: #RRGGBB.</summary>
        public static string CouleurToHtml(Color c) => string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
    }
}
