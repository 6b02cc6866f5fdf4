/*
 * Declares the kinds of job that a send to the replicator can be tagged with, nested in the shared
 * Constantes class. The members have no explicit values, so their numbers follow declaration order
 * from 0. Adding or moving a member anywhere but the end renumbers every member after it, which
 * matters wherever the numeric value is kept.
 */
namespace RepCommon
{
    public static partial class Constantes
    {
        /// <summary>
        /// Type de travail d'un envoi au réplicateur (les noms sont ceux qu'emploient les appelants).
        /// </summary>
        public enum JobTypes
        {
            /// <summary>
            /// Base is 0, the value of an unset JobTypes field, and each following member is one
            /// more (InsertJob 1, EnvoiImmediat 2...).
            /// </summary>
            Base,
            InsertJob,
            EnvoiImmediat,
            Upload,
            Update,
            Inventaire,
            JOB_RepLourdeOffline,
            Saisie,
            POST_COMMIT,
            Immediat,
            EnvoiEmetteur,
            Replication,
            Entreprise,
            UserJob,
            JOB_RepLourdeAlert,
            NonMultimagPrinc,
            jobTraitement,
            User,
            Batch,
            GestionClientTCP,
            RepManuel,
            Personnalized,
            OneShot,
            TransfertInventaire,
            JobPutEntity,
            InventaireBarreEnregistre,
            InventaireCodeEnregistre,
            PDA_IMPORT_INVBAR,
            PDA_IMPORT_SAISIE,
            /// <summary>
            /// NORMAL (29) and Default (30) are separate members with their own numbers, not
            /// aliases of Base or of each other.
            /// </summary>
            NORMAL,
            Default,
            Sql,
            InApplication,
            UpdateXRecords,
            Explicit,
            FTP,
            Templace,
            Sequentiel,
            Standard,
        }
    }
}
