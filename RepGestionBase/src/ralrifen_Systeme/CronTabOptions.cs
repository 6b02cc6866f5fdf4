using System;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// Options d'une exécution de tâche planifiée, fixées par la tâche pendant son exécution.
    /// </summary>
    [Flags]
    public enum CronTabOptions
    {
        None = 0,
        /// <summary>Ne pas garder de journal de l'exécution.</summary>
        NoLog = 1,
        /// <summary>Ne pas effacer le commentaire d'information de la tâche.</summary>
        NoResetInfoComment = 2,
        /// <summary>Ne pas effacer les journaux précédents.</summary>
        NoHmosClear = 4,
    }
}
