using System;
using System.Data.Common;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace mellaNia.Utilitaire
{
    /// <summary>
    /// What an importer (Extracteur) needs from where it runs: the database (its connection, its
    /// schema, lookups, business contexts, writes), the messages of the run and where they go, the
    /// temporary folder. Graphique: run from a window (a preview: the file's MD5 is not checked
    /// and nothing is written by the importer itself); IEReplicateur is the server-side runner.
    /// </summary>
    public interface IExtracteur
    {
        bool Graphique { get; }

        /// <summary>Name of the importing program (kept on imported tickets).</summary>
        string NomImportation { get; }

        /// <summary>Folder of the temporary files (ends with a separator).</summary>
        string TmpPath { get; }

        DbConnection SqlConnection { get; }

        /// <summary>Schema of the database (tables and their columns, sizes).</summary>
        InfoTables InfoTables { get; }

        /// <summary>First column of the first row of the query as text; "" when there is none.</summary>
        string DonneeMoiLeNoDe(ProgressTraitment Source, string Sql);

        ContexteMetier CreateContexteMetier(ProgressTraitment Source);

        ContexteMetier CreateContexteMetier();

        /// <summary>Applies the writes in one transaction.</summary>
        NoReturns SendToReplicateur(ProgressTraitment Source, Instruction Instruction);

        void Message(string Msg);

        void Warning(string Msg);

        void Debug(string Msg);

        void WriteException(Exception e);

        /// <summary>A log already receives the messages (the importer then opens none).</summary>
        bool IsLog();

        void SetLog(ULog Log);

        ULog GetLog();
    }
}
