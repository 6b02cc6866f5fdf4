/*
 * Runs one scheduled import. It reads the supplier reference's options from param_referencier,
 * copies the matching source files from an FTP host or a local folder into a new temporary folder,
 * and unpacks zip archives. Each file then goes to the importer built for its kind, ordered by the
 * kind's position in the configuration and then by file name. A file that fails keeps its source
 * from being deleted and may be copied to the archive folder. Sources with no failing file are
 * removed only after the whole loop has finished, and the temporary folder is deleted in every
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LoadResources;
using NetworkLayer.Utilitaires;
using TemplateObjet;
using mellaNia.Common;
using mellaNia.Importateur;
using mellaNia.Utilitaire;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using TemplateObjet.API;
using TemplateObjet.objets;

namespace mellaNia.TacheCron
{
    /// <summary>
    /// "Importations": the files of a supplier (FTP server of the URL, or its local folder) read by
    /// the importer of their kind with the settings of the supplier's reference
    /// (param_referencier.donneexml, an OptionImp). Each kind of TypeFileImport names the files it
    /// takes (a mask, "*" and "?" allowed); without any, the files named by NameFiles are of the
    /// kind TypeImportations. Zip archives are opened first. Kinds: models/articles, customers,
    /// price changes, sales history, budgets, objectives, classification, brands, stores. An
    /// importer refuses a file already imported (its MD5 in filecontrol). A file with errors is
    /// copied to CheminArchive when Archive; the sources imported without error are deleted
    /// when DeleteServeur.
    /// </summary>
    public partial class TacheCronImportation : CronTacheWithArgs<CronArgsImportation>
    {
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            using (ctx.UseLog("Importation"))
            {
                ctx.Logs.Info(LoadPack.StringFormat("Importation automatique"));
                var ie = new IEReplicateur(ctx.ProgressTraitment, ctx.SqlConnection, ctx.RepEnvironment);
                ie.SetLog(ctx.Logs);
                // erreurs counts files that failed and fichiers counts files handed to an
                // importer; both feed the final message and the error flag.
                int erreurs = 0, fichiers = 0;
                // A new GUID per run keeps the downloaded files of two runs apart; the folder is
                // deleted in the finally block.
                string travail = Path.Combine(Path.GetTempPath(), "importation-" + Guid.NewGuid().ToString("N"));
                try
                {
                    List<string> xml = ctx.SqlList<string>("SELECT donneexml FROM param_referencier WHERE no_param_referencier = {0} AND quarantaine = 0", Convert.ToInt64(_Configuration.No_Param_Referencier));
                    // No row (an unknown reference or one in quarantine) ends the run here; the
                    // catch below turns the exception into a warning, which later sets IsError.
                    if (xml.Count == 0)
                        throw new InvalidOperationException(LoadPack.StringFormat("Référencier inconnu : {0}", _Configuration.No_Param_Referencier));
                    // A null donneexml is read as "" and a null result is replaced by default
                    // options, so every importer receives a non-null OptionImp.
                    OptionImp options = OptionImp.LoadFromXML(xml[0] ?? "") ?? new OptionImp();

                    // With no kinds configured, a single kind is built from TypeImportations and
                    // the NameFiles mask, so the code below handles both setups the same way.
                    var types = _Configuration.TypeFileImport.Count > 0
                        ? _Configuration.TypeFileImport
                        : new List<CronArgsImportation.ImportFile> { new CronArgsImportation.ImportFile { TImp = _Configuration.TypeImportations, TypeFile = _Configuration.NameFiles } };
                    Directory.CreateDirectory(travail);
                    // Keys are bare file names inside travail; each value is the kind whose mask
                    // matched first.
                    Dictionary<string, TImp> recus = Telecharger(ctx, travail, types);

                    // Archives opened: their files take the kind of the archive.
                    var archives = recus.Where(r => r.Key.ToUpperInvariant().EndsWith(".ZIP")).ToDictionary(r => r.Key, r => "");
                    var aImporter = recus.Where(r => !archives.ContainsKey(r.Key)).Select(r => Tuple.Create(Path.Combine(travail, r.Key), r.Value)).ToList();
                    foreach (var zip in archives.Keys)
                    {
                        string dossier = Path.Combine(travail, Path.GetFileNameWithoutExtension(zip) + "-zip");
                        Directory.CreateDirectory(dossier);
                        File.Move(Path.Combine(travail, zip), Path.Combine(dossier, zip));
                        Extracteur.DecompressionLocal(dossier, new Dictionary<string, string> { { zip, "" } });
                        foreach (string f in Directory.GetFiles(dossier, "*", SearchOption.AllDirectories).OrderBy(x => x))
                            aImporter.Add(Tuple.Create(f, recus[zip]));
                    }

                    // Starts with every downloaded name and loses a name as soon as one of its
                    // files fails; only the names left are deleted at the source.
                    var sansErreur = new HashSet<string>(recus.Keys);
                    // Example: with kinds [Modele, Vente], all Modele files are imported before
                    // any Vente file, and files of the same kind run in name order.
                    foreach (var fichier in aImporter.OrderBy(f => types.FindIndex(t => t.TImp == f.Item2)).ThenBy(f => Path.GetFileName(f.Item1)))
                    {
                        ctx.ProgressTraitment.CancelCheck();
                        Extracteur importateur = Importateur(fichier.Item2, ie, ctx, options);
                        importateur.Importer(fichier.Item1, ctx.ProgressTraitment);
                        fichiers++;
                        // A file counts as failed when the importer counted errors or left an
                        // Exception in ContextReturnData. Clearing that value afterwards stops one
                        // file's exception from also marking the next file as failed.
                        bool echec = importateur.CptError > 0 || ctx.ProgressTraitment.ContextReturnData is Exception;
                        ctx.ProgressTraitment.ContextReturnData = null;
                        if (echec)
                        {
                            erreurs++;
                            // Matches the imported path to its downloaded name, either directly
                            // (the path ends with the name) or through the "<name>-zip" folder of
                            // an archive. A failure inside an archive therefore keeps the whole
                            // archive on the source.
                            string source = recus.Keys.FirstOrDefault(k => fichier.Item1.EndsWith(Path.DirectorySeparatorChar + k) || fichier.Item1.Contains(Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(k) + "-zip" + Path.DirectorySeparatorChar));
                            if (source != null) sansErreur.Remove(source);
                            if (_Configuration.Archive && _Configuration.CheminArchive != "")
                            {
                                Directory.CreateDirectory(_Configuration.CheminArchive);
                                // Only the file name is kept in the archive folder, and overwrite
                                // is on, so a later failed file with the same name replaces an
                                // earlier copy.
                                File.Copy(fichier.Item1, Path.Combine(_Configuration.CheminArchive, Path.GetFileName(fichier.Item1)), true);
                            }
                        }
                    }

                    // Reached only when the loop ends without an exception, so nothing is deleted
                    // at the source after an aborted run.
                    if (_Configuration.DeleteServeur)
                        Supprimer(ctx, sansErreur);
                }
                catch (Exception e)
                {
                    ctx.Logs.Warning(e);
                }
                finally
                {
                    // A failure during cleanup is ignored so that it cannot replace the run's
                    // result.
                    try { if (Directory.Exists(travail)) Directory.Delete(travail, true); } catch { }
                }
                // A caught exception was logged as a warning, so any abort also marks the run as
                // an error, even when erreurs is 0.
                if (erreurs > 0 || ctx.Logs.HasErrors || ctx.Logs.HasWarning)
                    OutArgs.IsError = true;
                OutArgs.Message = LoadPack.StringFormat("{0} fichiers importés, {1} en erreur", fichiers, erreurs);
                ctx.Logs.Info(LoadPack.StringFormat("Fin du traitement"));
                OutArgs.Message += SUlogInfo.GetLien(ctx.Logs);
            }
        }

        /// <summary>The importer of a kind of file, with the task's arguments.</summary>
        Extracteur Importateur(TImp Type, IExtracteur ie, ContexteReplicateur ctx, OptionImp Options)
        {
            var a = _Configuration;
            var up = ctx.UserParams;
            string r = a.No_Param_Referencier;
            // Maps each kind to its importer's constructor, passing the task's brand, season,
            // stores and currency settings where that importer takes them.
            switch (Type)
            {
                case TImp.Modele:
                    return IModele.CreateIModele(ie, up, Options, r, "", a.No_Marque, a.No_Saison, a.ListMagasin, a.ForcerMonnaies, a.No_Monnaies, a.TempListe);
                case TImp.Client:
                case TImp.Vente:
                    // Customers and sales history: their importers (IClient, IVente) are made in
                    // TacheCronImportation.ClientVente.cs.
                    Extracteur cv = null;
                    // If the partial method leaves cv null, control goes to default and the kind
                    // is reported as not supported.
                    ImportateurClientVente(Type, ie, ctx, Options, ref cv);
                    if (cv != null) return cv;
                    goto default;
                case TImp.ChangementPrix:
                    // Price changes take DateTime.Now as their date, that is, the moment the
                    // importer is built.
                    return new IPrix(ie, up, Options, r, "", a.No_Marque, a.ListMagasin, DateTime.Now, a.ForcerMonnaies, a.No_Monnaies);
                case TImp.Budget:
                    return new IBudget(ie, up, Options, r, a.ForcerMonnaies, a.No_Monnaies);
                case TImp.Objectif:
                    return new IObjectif(ie, up, Options, r, a.ForcerMonnaies, a.No_Monnaies);
                case TImp.RFS:
                    return new ISous_Famille(ie, up, Options, r);
                case TImp.Marque:
                    return new IMarque(ie, up, Options, r);
                case TImp.Magasin:
                    return new IMagasin(ie, up, Options, r);
                default:
                    throw new NotSupportedException(LoadPack.StringFormat("Importation non supportée : {0}", Type.ReturnDescription()));
            }
        }

        /// <summary>The importer of customers or of sales history.</summary>
        partial void ImportateurClientVente(TImp Type, IExtracteur ie, ContexteReplicateur ctx, OptionImp Options, ref Extracteur Importateur);

        /// <summary>
        /// Turns a file mask into an anchored, case-insensitive regex: "*" matches any run of
        /// characters, "?" matches one, and everything else matches literally. Example: "VT*.csv"
        /// becomes ^VT.*\.csv$, which matches "vt01.CSV" but not "VT01.csv.bak". A blank mask
        /// becomes "*", so it matches every file.
        /// </summary>
        static Regex Masque(string Filtre)
        {
            string f = string.IsNullOrWhiteSpace(Filtre) ? "*" : Filtre.Trim();
            return new Regex("^" + Regex.Escape(f).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Copies into the work folder the source files that a kind's mask names (the first kind
        /// naming a file takes it); with NonReTelechargement, FTP files dated more than three days
        /// before the last run without error are not fetched again.
        /// </summary>
        Dictionary<string, TImp> Telecharger(ContexteReplicateur ctx, string Travail, List<CronArgsImportation.ImportFile> Types)
        {
            var res = new Dictionary<string, TImp>();
            var masques = Types.Select(t => Tuple.Create(Masque(t.TypeFile), t.TImp)).ToList();
            VNWURL url = _Configuration.URL ?? new VNWURL();
            if (!string.IsNullOrEmpty(url.Host))
            {
                // Example: if the last run without error ended at time T, FTP files dated before T
                // minus 72 hours are skipped when NonReTelechargement is set.
                DateTime min = LastExecutionWithoutError.AddDays(-3);
                var ftp = new FtpClient(ctx.Daemon?.Config?.Proxy) { URL = url };
                ftp.Login(ctx.ProgressTraitment);
                try
                {
                    foreach (var f in ftp.GetFileListAll(ctx.ProgressTraitment).OrderBy(x => x.Name))
                    {
                        // Masks are tried in configuration order, so a file matching two kinds
                        // goes to the first kind; a file matching none is not fetched.
                        var m = masques.FirstOrDefault(x => x.Item1.IsMatch(f.Name));
                        // Skipping a name that is already present keeps res.Add from throwing when
                        // the listing repeats a name.
                        if (m == null || res.ContainsKey(f.Name)) continue;
                        if (_Configuration.NonReTelechargement && f.Date < min) continue;
                        ftp.Download(ctx.ProgressTraitment, f.Name, Path.Combine(Travail, f.Name));
                        res.Add(f.Name, m.Item2);
                    }
                }
                finally
                {
                    // The connection is closed even when a download throws; the exception still
                    // ends the run through the caller's catch.
                    ftp.Close();
                }
            }
            else
            {
                // Without a host, only the top level of url.Path is read, and no date filter
                // applies.
                foreach (var f in new DirectoryInfo(url.Path).GetFiles().OrderBy(x => x.Name))
                {
                    var m = masques.FirstOrDefault(x => x.Item1.IsMatch(f.Name));
                    if (m == null) continue;
                    f.CopyTo(Path.Combine(Travail, f.Name), true);
                    res.Add(f.Name, m.Item2);
                }
            }
            ctx.Logs.Info(LoadPack.StringFormat("{0} fichiers à importer", res.Count));
            return res;
        }

        /// <summary>
        /// Deletes the given names from the same place Telecharger read them: the FTP host when one
        /// is set, otherwise the local folder. For an archive, the zip file itself is deleted.
        /// </summary>
        void Supprimer(ContexteReplicateur ctx, IEnumerable<string> Noms)
        {
            VNWURL url = _Configuration.URL;
            if (!string.IsNullOrEmpty(url.Host))
            {
                var ftp = new FtpClient(ctx.Daemon?.Config?.Proxy) { URL = url };
                ftp.Login(ctx.ProgressTraitment);
                try
                {
                    foreach (string n in Noms) ftp.DeleteRemoteFile(ctx.ProgressTraitment, n);
                }
                finally
                {
                    ftp.Close();
                }
            }
            else
                foreach (string n in Noms) File.Delete(Path.Combine(url.Path, n));
        }
    }
}
