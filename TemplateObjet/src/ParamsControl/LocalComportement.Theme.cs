using System;
using System.Drawing;

namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>The colours of the user's theme.</summary>
        public ThemeCouleurs Theme => new ThemeCouleurs(_Params);

        /// <summary>
        /// The alert colours of the user's theme (parameters ParamsCouleurAlert1..3, an HTML
        /// colour such as "#FF0000" or a colour name): 1 the strongest (red by default), 2 orange,
        /// 3 blue.
        /// </summary>
        public partial class ThemeCouleurs
        {
            readonly IParamsValues _Params;

            public ThemeCouleurs(IParamsValues Params)
            {
                _Params = Params;
            }

            Color Couleur(string Nom, Color Defaut)
            {
                string v = _Params?.GetString(Nom);
                if (string.IsNullOrWhiteSpace(v)) return Defaut;
                try { return ColorTranslator.FromHtml(v.Trim()); }
                catch (Exception) { return Defaut; }
            }

            public Color ParamsCouleurAlert1Html => Couleur("ParamsCouleurAlert1", Color.Red);
            public Color ParamsCouleurAlert2Html => Couleur("ParamsCouleurAlert2", Color.DarkOrange);
            public Color ParamsCouleurAlert3Html => Couleur("ParamsCouleurAlert3", Color.RoyalBlue);
        }
    }
}
