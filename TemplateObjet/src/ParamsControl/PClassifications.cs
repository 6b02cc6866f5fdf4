using System;
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// The levels of the article classification, from the top (level 0) down, as the parameter
    /// "ParametreClassification" gives them: the names of the levels separated by ';'. When the
    /// parameter is empty the classification has the three classic levels.
    /// </summary>
    [Serializable]
    public partial class PClassifications
    {
        /// <summary>Levels when the parameter is not set.</summary>
        public static readonly string[] NiveauxParDefaut = { "Rayon", "Famille", "Sous-famille" };

        public PClassification[] ParametreClassification = new PClassification[0];

        public static PClassifications GetParametreClassification(IParamsValues UserParams)
        {
            string Texte = UserParams == null ? "" : (UserParams.GetString("ParametreClassification") ?? "");
            List<PClassification> Niveaux = new List<PClassification>();
            foreach (string Nom in Texte.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Nom.Trim() != "")
                    Niveaux.Add(new PClassification(Nom.Trim()));
            }
            if (Niveaux.Count == 0)
            {
                foreach (string Nom in NiveauxParDefaut)
                    Niveaux.Add(new PClassification(Nom));
            }
            return new PClassifications { ParametreClassification = Niveaux.ToArray() };
        }
    }
}
