using System;
using System.Linq;
using logger;

namespace TemplateObjet.API
{
    /// <summary>
    /// Résumé d'un journal de traitement rendu par un traitement (MAJ, tâche) : nom, erreurs,
    /// avertissements, texte des lignes.
    /// </summary>
    public partial class ULogInfo
    {
        public readonly string Name;
        public readonly bool HasErrors;
        public readonly bool HasWarning;
        public readonly string Texte;

        public ULogInfo(ULog Log)
        {
            Name = Log?.Name ?? "";
            HasErrors = Log?.HasErrors ?? false;
            HasWarning = Log?.HasWarning ?? false;
            Texte = Log == null ? "" : string.Join(Environment.NewLine, Log.Entries.Select(e => e.Message));
        }

        /// <summary>
        /// Référence du journal à montrer dans un message (son nom).
        /// </summary>
        public string GetLien() => "[" + Name + "]";

        public override string ToString() => Texte;
    }
}
