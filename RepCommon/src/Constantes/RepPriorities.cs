namespace RepCommon
{
    public static partial class Constantes
    {
        /// <summary>
        /// Priorité d'un envoi au réplicateur (les noms sont ceux qu'emploient les appelants ; l'application à la base est immédiate quelle que soit la priorité).
        /// </summary>
        public enum RepPriorities
        {
            Normal,
            Preferential,
            priorite_1,
            UrgenceNormale,
            ExportVentePiu,
            Priority0,
            Moyenne,
            Low,
            OpeAuto,
            Standard,
            MID,
            PRIOR_FOND,
            High,
            Uniq,
            Sauvegarde,
            Admin,
            Groupe,
            BIGSTOCK,
            UTLR,
            Finance,
            systemLow,
            IHM,
            AVANT_2,
            Reception,
            DecompteProd,
            NoPriority,
            PRIORITE_SYSTEME,
            Foreground,
            Basse,
            NORMAL,
            Default,
            Lire,
            P1,
            NbJour_05,
            NO_OPERATION_OUT_OF_TRANSACTION,
            MAX_PRIORITY,
            Second,
            Third,
            P2,
            Higher,
            Local,
            MEDIUM,
            Exec,
            Critic,
            Reliable,
            Minimale,
            ModeleAuto,
        }
    }
}
