/*
 * Replaces the top-sales ranking with the newest file matching NomFichier. The file is taken from
 * the FTP server when the URL names a host, otherwise from the folder URL.Path. It is copied to a
 * unique temp name and read into one batch that deletes the former ranking, inserts a header row
 * and inserts one row per line. The batch is then sent to the replicator as a whole. Only after
 * that is the import logged to the NF525 trail and, with DeleteServeur, the source file deleted. A
 * bad line throws before anything is sent, and the FTP session and temp copy are cleaned up in
 * every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LoadResources;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.objets;

namespace velleMex
{
    /// <summary>
    /// "Importation Top des ventes": fetches the most recent ranking file (name NomFichier, from
    /// the FTP server of the URL or its local folder) and makes it the top-sales ranking
    /// (topventeent/topvente, one ranking kept: the former one is deleted). Each line:
    /// position;description;info1;info2 (a first line whose position is not a number is a header).
    /// The file is deleted at the source when DeleteServeur.
    /// </summary>
    public class TacheJaldadexTopVente : CronTacheWithArgs<CronArgsJaldadexTopVente>
    {
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            // The name pattern becomes a whole-name, case-blind regex where ? stands for one
            // character and * for any run. For example, top*.csv matches TOP_2.CSV but not
            // top.csv.bak.
            Regex masque = new Regex("^" + Regex.Escape(_Configuration.NomFichier ?? "*").Replace("\\?", ".").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            string local = Path.Combine(Path.GetTempPath(), "topvente-" + Guid.NewGuid().ToString("N") + ".csv");
            string nom;
            bool ftp = !string.IsNullOrEmpty(_Configuration.URL.Host);
            FtpClient client = null;
            try
            {
                if (ftp)
                {
                    client = new FtpClient(ctx.Daemon?.Config?.Proxy) { URL = _Configuration.URL };
                    client.Login(ctx.ProgressTraitment);
                    // The newest file by server date wins, with a higher name breaking ties; the
                    // local branch does the same using LastWriteTime.
                    var f = client.GetFileListAll(ctx.ProgressTraitment).Where(x => masque.IsMatch(x.Name)).OrderByDescending(x => x.Date).ThenByDescending(x => x.Name).FirstOrDefault();
                    // Finding no matching file is not an error: the task ends with a message, and
                    // the finally block still closes the FTP session.
                    if (f == null) { OutArgs.Message = LoadPack.StringFormat("Aucun fichier {0}", _Configuration.NomFichier); return; }
                    nom = f.Name;
                    client.Download(ctx.ProgressTraitment, nom, local);
                }
                else
                {
                    var f = new DirectoryInfo(_Configuration.URL.Path).GetFiles().Where(x => masque.IsMatch(x.Name)).OrderByDescending(x => x.LastWriteTime).ThenByDescending(x => x.Name).FirstOrDefault();
                    if (f == null) { OutArgs.Message = LoadPack.StringFormat("Aucun fichier {0}", _Configuration.NomFichier); return; }
                    nom = f.Name;
                    f.CopyTo(local, true);
                }
                ctx.Logs.Info(LoadPack.StringFormat("Importation du top des ventes : {0}", nom));

                // The former ranking (rows, then headers) is deleted in the same batch that
                // inserts the new one. The shared MagicNumber entete ties the header key to every
                // row's no_topventeent.
                var ins = new Instructions();
                ins.Add(new InstructionDeleteWithCondition("topvente", "no_topventeent IS NOT NULL"));
                ins.Add(new InstructionDeleteWithCondition("topventeent", "no_topventeent IS NOT NULL"));
                var entete = new MagicNumber();
                ins.Add(new InstructionInsert("topventeent", new MagicField("no_topventeent", "", entete),
                    new Field("date", DateTime.Now), new Field("libelle", _Configuration.Libelle ?? ""), new Field("quarantaine", 0)));
                int lignes = 0, numero = 0;
                foreach (string ligne in File.ReadAllLines(local, Encoding.UTF8))
                {
                    // numero counts every line, blank ones too, so error messages give the line
                    // number as it stands in the file.
                    numero++;
                    if (ligne.Trim() == "") continue;
                    string[] c = ligne.Split(';');
                    if (!int.TryParse(c[0].Trim(), out int position))
                    {
                        if (numero == 1) continue;
                        throw new FormatException(LoadPack.StringFormat("Ligne {0} : position invalide ({1})", numero, c[0]));
                    }
                    // Missing columns give empty text, and description, info1 and info2 are
                    // trimmed and lower-cased.
                    ins.Add(new InstructionInsert("topvente", new MagicField("no_topvente"), new MagicField("no_topventeent", "", entete),
                        new Field("position", position),
                        new Field("description", (c.Length > 1 ? c[1] : "").Trim().ToLower()),
                        new Field("info1", (c.Length > 2 ? c[2] : "").Trim().ToLower()),
                        new Field("info2", (c.Length > 3 ? c[3] : "").Trim().ToLower()),
                        new Field("quarantaine", 0)));
                    lignes++;
                }
                ctx.SendToReplicateur(ins);
                ctx.Logs.NF525.Audit140_ImportationDonnees(LoadPack.StringFormat("Importation du top des ventes : {0} lignes du fichier {1}", lignes, nom));

                // The source file is removed only after the batch was sent and audited, so a
                // failed import leaves it at the source.
                if (_Configuration.DeleteServeur)
                {
                    if (ftp) client.DeleteRemoteFile(ctx.ProgressTraitment, nom);
                    else File.Delete(Path.Combine(_Configuration.URL.Path, nom));
                }
                OutArgs.Message = LoadPack.StringFormat("{0} lignes importées du fichier {1}", lignes, nom);
            }
            finally
            {
                client?.Close();
                // The temp copy has a Guid name and is removed even when the reading or sending
                // failed.
                if (File.Exists(local)) File.Delete(local);
            }
        }
    }
}
