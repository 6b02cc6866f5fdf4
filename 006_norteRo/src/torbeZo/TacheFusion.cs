/*
 * Cron task that merges duplicate customer records, and it refuses to run on a replicator that is
 * not a TLR. Flags in `CronArgsFusion` switch on up to three passes: same e-mail, same unaccented
 * last and first name with phone, and same unaccented last name with phone. Each pass runs a query
 * that groups non-quarantined members, newest first, into arrays of IDs. `FusionIci` then merges
 * neighbouring IDs pairwise through `MetierClient.FusionUnClient`. Errors from every pass collect
 * in the shared `erreur` builder, and any content there marks the run as failed with that text as
 * its message.
 */
using RepMetier;
using RepGestionBase;
using System;
using System.Collections.Generic;
using LoadResources;
using TemplateObjet;
using ralrifen_Systeme.Utilitaire;
using System.Text;

namespace torbeZo
{
    /// <summary>
    /// XML-serialisable options for the task; `Run` reads `Email`, `NomPrenonTel` and `NomTel` to
    /// choose which passes run.
    /// </summary>
    public class CronArgsFusion : SerializableXml<CronArgsFusion>
    {
        public bool Email;
        public bool NomPrenonTel;
        public bool Tel1;
        public bool Tel2;
        public bool NomTel;
    }

    public class TacheFusion : CronTacheWithArgs<CronArgsFusion>
    {
        /// <summary>
        /// Shared by all passes and by `FusionIci`. Any text left here after the passes turns the
        /// run into an error.
        /// </summary>
        StringBuilder erreur = new StringBuilder();
        private Dictionary<string, MetierTypeCarteClient> _TypeCartes = new Dictionary<string, MetierTypeCarteClient>();

        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            if (!ctx.IsTLR) throw new Exception("Ce réplicateur n'est pas un TLR");

            Flags |= CronTabOptions.NoLog;
            OutArgs.IsError = false;

            try
            {
                long no_magasin = 16384;

                // Reads the store of the task's profile; the default is kept when no row comes
                // back.
                ctx.SQLReader($"SELECT no_magasin from profil where no_profil = {NoProfil}", (data) => { no_magasin = data.DataReader.GetInt64(0); });

                // A single progress step is reused: each pass retitles `Stats[0]`, and `FusionIci`
                // resets its total.
                ctx.ProgressTraitment.Stats.AddStep(new ProgressStep("Traitement", "", true));

                if (_Configuration.Email)
                {
                    string query = @"SELECT array_accum(no_membre), mail 
FROM (
SELECT no_membre, mail 
FROM membre As m 
LEFT JOIN familleclient As fc USING(no_familleclient) 
WHERE mail like '%@%.%' and mail <> 'non@non.fr' AND m.quarantaine = 0 
ORDER BY date_create desc
) as private 
GROUP BY mail 
HAVING count(*) > 1";
                    ctx.ProgressTraitment.Stats[0].Title = LoadPack.Translate("Fusion des clients par mails");
                    ctx.ProgressTraitment.Stats[0].Quantifiable = true;
                    FusionIci(ctx, query);
                }


                if (_Configuration.NomPrenonTel)
                {
                    // The phone key is `tel1` unless it is empty, otherwise `tel2`. For example,
                    // `tel1` '' with `tel2` '0600' groups on '0600'. Names pass through
                    // `polaris_unaccent`, so accented and plain spellings fall into the same
                    // group.
                    string query = @"SELECT array_accum(no_membre), polaris_unaccent(nom), polaris_unaccent(prenom), COALESCE(NULLIF(tel1 , ''), tel2)
FROM (
SELECT no_membre, nom, prenom, tel1, tel2
FROM membre As m 
LEFT JOIN familleclient As fc USING(no_familleclient) 
WHERE (tel1 != '' or tel2 != '') and m.quarantaine = 0 
ORDER BY date_create desc
) as private
GROUP BY polaris_unaccent(nom), polaris_unaccent(prenom), COALESCE(NULLIF(tel1 , ''), tel2)
HAVING count(*) > 1";
                    ctx.ProgressTraitment.Stats[0].Title = LoadPack.Translate("Fusion des clients par Nom, prénom, téléphone portable (voir Téléphone fixe)");
                    ctx.ProgressTraitment.Stats[0].Quantifiable = true;
                    FusionIci(ctx, query);
                }

                if (_Configuration.NomTel)
                {
                    string query = @"SELECT array_accum(no_membre), polaris_unaccent(nom), COALESCE(NULLIF(tel1 , ''), tel2)
FROM (
SELECT no_membre, nom, tel1, tel2
FROM membre As m 
LEFT JOIN familleclient As fc USING(no_familleclient) 
WHERE (tel1 != '' or tel2 != '') and m.quarantaine = 0 
ORDER BY date_create desc
) as private
GROUP BY polaris_unaccent(nom), COALESCE(NULLIF(tel1 , ''), tel2)
HAVING count(*) > 1";
                    ctx.ProgressTraitment.Stats[0].Title = LoadPack.Translate("Fusion des clients par Nom, téléphone portable (voir Téléphone fixe)");
                    ctx.ProgressTraitment.Stats[0].Quantifiable = true;
                    FusionIci(ctx, query);
                }

                // Failures of single merges do not stop the passes; they only show up here once
                // all enabled passes are done.
                if (erreur.Length > 0)
                {
                    OutArgs.IsError = true;
                    OutArgs.Message = erreur.ToString();
                }
            }
            catch (Exception e)
            {
                // Earlier merge messages are kept, and the exception text is appended after them.
                OutArgs.IsError = true;
                erreur.AppendLine(e.ToString());
                OutArgs.Message = erreur.ToString();
            }
        }

        /// <summary>
        /// Runs one grouping query and then merges every group it returns. All IDs are loaded
        /// first, so the merges do not run while the reader is open.
        /// </summary>
        private void FusionIci(ContexteReplicateur contexte, string query)
        {
            List<Int64[]> listefusion = new List<Int64[]>();
            using (contexte.UseLog("Fusion client", true, true))
            {
                RepGestionSQL.SQLDirectReader sQLDirectReader = new RepGestionSQL.SQLDirectReader(contexte.Pool, query);
                sQLDirectReader.DatasTraitment += (RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        // Lets a cancellation request stop reading between rows.
                        Reader.CancelCheck();
                        Int64[] fusion = (Int64[])SqlDataResult.DataReader.GetValue(0);
                        listefusion.Add(fusion);
                    }
                    // Sets the step total to the number of groups; the loop below advances it by
                    // one per group.
                    contexte.ProgressTraitment.Stats.ChangeToStep(0, listefusion.Count);
                };
                sQLDirectReader.Execute(contexte.ProgressTraitment);

                foreach (Int64[] fusion in listefusion)
                {
                    contexte.ProgressTraitment.Stats.CurrentNbMade++;
                    // Walks the array from its end, merging each ID with its neighbour. For [a, b,
                    // c], this calls `FusionUnClient(b, c)` and then `FusionUnClient(a, b)`.
                    for (int i = fusion.Length - 1; i > 0; i--)
                    {
                        // Equal neighbouring IDs are skipped so a record is never merged with
                        // itself.
                        if (fusion[i] != fusion[i - 1])
                        {
                            try
                            {
                                MetierClient.FusionUnClient(contexte, Convert.ToInt64(fusion[i - 1]), Convert.ToInt64(fusion[i]));
                            }
                            catch (Exception e)
                            {
                                // The error is recorded and the loop moves on to the next pair, so
                                // one bad pair does not block the rest of the group.
                                erreur.AppendLine(e.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively deletes everything inside the folder but not the folder itself. Each
        /// subfolder is emptied first and then deleted, and child paths are built with a backslash
        /// separator.
        /// </summary>
        private void DeleteDossier(string chemindetravail)
        {
            System.IO.DirectoryInfo root = new System.IO.DirectoryInfo(chemindetravail);

            foreach (System.IO.FileSystemInfo fsi in root.GetFileSystemInfos())
            {
                if ((fsi.Attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                {
                    DeleteDossier(chemindetravail.TrimEnd('\\', '/') + "\\" + fsi.Name);
                }

                fsi.Delete();
            }
        }
    }
}
