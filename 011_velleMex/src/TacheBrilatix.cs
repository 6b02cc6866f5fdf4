/*
 * Gathers sales files whose names start with DT42 or DT43, from an FTP server or from a local
 * folder, into a working folder that is recreated on every run. It zips the fetched files into an
 * archive, runs the extraction step and merges their pipe-separated lines into one dated CSV. Type
 * 42 lines give article lines and header values, and type 43 lines give payments; both join one
 * sale through a shared link code used as a dictionary key. Sales are grouped by date, store and
 * till and written as E, D, A and R lines, after which the fetched files may be deleted at the
 * source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using mellaNia;
using mellaNia.Utilitaire;
using RepGestionBase;
using ContexteMetier = RepGestionBase.ContexteMetier;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;
using ralrifen_Systeme.Utilitaire;
using NetworkLayer.Utilitaires;
using ICSharpCode.SharpZipLib.Zip;
using TemplateObjet.objets;
using System.Globalization;
using LoadResources;

namespace velleMex
{
    public class TacheBrilatix : CronTacheWithArgs<CronArgsBrilatix>
    {
        public TacheBrilatix()
        {
        }

        /// <summary>
        /// The error flag is cleared before the import, and ImportationGeneral sets it again when
        /// the log holds any error or warning.
        /// </summary>
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            TmpCSV = true;
            OutArgs.IsError = false;
            ImportationGeneral(ctx, OutArgs);
        }

        private void ImportationGeneral(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            // On FTP, when NonReTelechargement is set, files dated before the last error-free run
            // minus three days are skipped. For example, a last clean run at noon on day 10 gives
            // a cut-off of noon on day 7, so a file dated day 6 is not downloaded again.
            DateTime minDate = LastExecutionWithoutError.AddDays(-3);
            OutArgs.IsError = false;
            // Every message of the run goes to the "Conversion" log opened here, and the final
            // error flag is read back from that log.
            using (ctx.UseLog("Conversion", true, true, false, false, null))
            {
                ctx.Logs.Info(LoadPack.StringFormat("Importation automatique"));
                try
                {
                    // Keys are the exact names fetched during this run, and the same keys drive
                    // both the archive and the deletion at the source, so a name left out here is
                    // neither archived nor deleted.
                    Dictionary<string, string> ListFiles = new Dictionary<string, string>();

                    //REPERTOIRE EN INPUT
                    string fpath = ctx.Daemon.Config.TmpExePath + "conversion-" + ctx.Daemon.Licence.Name;
                    DirectoryInfo dir = null;
                    //supprime le repertoire s'il existe
                    if (Directory.Exists(fpath))
                    {
                        dir = new DirectoryInfo(fpath);
                        ctx.Logs.Info(LoadPack.StringFormat("Suppression des fichiers temporaires dans le dossier {0}", fpath));
                        IOPlus.DeleteDossier(fpath);
                    }
                    //le recrée
                    dir = Directory.CreateDirectory(fpath);
                    ctx.Logs.Info(LoadPack.StringFormat("Création du dossier {0}", fpath));

                    // Splitting on ';' gives five masks, the last of them empty; the empty mask
                    // becomes "^$" and matches no name.
                    string[] regexs = "DT42*.*;DT43*.*;dt42*.*;dt43*.*;".Split(';');
                    if (_Configuration.URL.Host != "")
                    {
                        FtpClient apiFTP = new FtpClient(ctx.Daemon.Config.Proxy) { URL = _Configuration.URL };
                        apiFTP.Login(ctx.ProgressTraitment);
                        try
                        {
                            FtpClient.InfoFileFTP[] files = apiFTP.GetFileListAll(ctx.ProgressTraitment);
                            foreach (string regex in regexs)
                            {
                                // '?' becomes one character and '*' any run, while '.' stays the
                                // regex wildcard. "DT42*.*" therefore becomes "^DT42(.*).(.*)$",
                                // which matches "DT42_001.txt" and also "DT42X", but not "DT42"
                                // alone. On FTP the match is case-sensitive, so both cases of each
                                // prefix are listed.
                                Regex match = new Regex(("^" + regex + "$").Replace("?", "(.)").Replace("*", "(.*)"));
                                foreach (FtpClient.InfoFileFTP ftpInfoFile in files)
                                {
                                    // A name already matched by an earlier mask is skipped, so
                                    // each file is fetched once even when several masks match it.
                                    if (match.IsMatch(ftpInfoFile.Name) && !ListFiles.ContainsKey(ftpInfoFile.Name))
                                    {
                                        if (ftpInfoFile.Date < minDate && _Configuration.NonReTelechargement)
                                        {
                                            ctx.Logs.Info(LoadPack.StringFormat("Déjà Téléchargement précédemment de : {0}", ftpInfoFile.Name));
                                            continue;
                                        }
                                        // The name is recorded before the download is tried, and
                                        // taken back when the download fails (logged as a warning),
                                        // so that file is neither archived nor deleted at the source.
                                        ListFiles.Add(ftpInfoFile.Name, "");
                                        ctx.Logs.Info(LoadPack.StringFormat("Téléchargement du fichier : {0}", ftpInfoFile.Name));
                                        try
                                        {
                                            apiFTP.Download(ctx.ProgressTraitment, ftpInfoFile.Name, fpath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + ftpInfoFile.Name);
                                        }
                                        catch (Exception ex)
                                        {
                                            ctx.Logs.Warning(ex);
                                            ListFiles.Remove(ftpInfoFile.Name);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The connection is closed even when listing the files throws, and
                            // that exception still reaches the outer catch.
                            apiFTP.Close();
                        }
                    }
                    else
                    {
                        // The configured path is rewritten in place to native separators with no
                        // trailing separator, and the deletion step at the end repeats this
                        // rewrite.
                        _Configuration.URL.Path = _Configuration.URL.Path.Replace('/', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
                        List<FileInfo> Listinfos = new List<FileInfo>();
                        Listinfos.AddRange(new DirectoryInfo(_Configuration.URL.Path).GetFiles());
                        // Within each mask, files are matched and copied in name order.
                        Listinfos.Sort((x, y) => x.Name.CompareTo(y.Name));
                        foreach (string regex in regexs)
                        {
                            // Local names and masks are both lower-cased for the match, so the
                            // duplicated upper-case masks match nothing new here. Keys, and the
                            // copied file names, keep the name found.
                            Regex match = new Regex(("^" + regex.ToLower() + "$").Replace("?", "(.)").Replace("*", "(.*)"));
                            foreach (FileInfo ftpInfoFile in Listinfos)
                            {
                                if (match.IsMatch(ftpInfoFile.Name.ToLower()) && !ListFiles.ContainsKey(ftpInfoFile.Name))
                                {
                                    ListFiles.Add(ftpInfoFile.Name, "");
                                    ctx.Logs.Info(LoadPack.StringFormat("Copie du fichier : {0}", ftpInfoFile));
                                    // Copying overwrites any file of the same name already in the
                                    // working folder.
                                    ftpInfoFile.CopyTo(fpath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + ftpInfoFile.Name, true);
                                }
                            }
                        }
                    }

                    // The archive is made only when some file was fetched, before the zip
                    // files fetched are unpacked and removed from the working folder. The static
                    // counter keeps two archives created in the same second from sharing a name, and the
                    // ":" characters of the sortable date are replaced because they are not
                    // allowed in Windows file names.
                    if (ListFiles.Count > 0)
                    {
                        string pathbackupall = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "ArchiveConversion-" + ctx.Daemon.Licence.Name;
                        if (!Directory.Exists(pathbackupall))
                        {
                            Directory.CreateDirectory(pathbackupall);
                            ctx.Logs.Info(LoadPack.StringFormat("Création du dossier {0}", pathbackupall));
                        }
                        // The name takes the form Archive-yyyy-MM-ddTHH.mm.ss-N.zip, where N is
                        // the counter value before the increment.
                        string archivetostock = pathbackupall.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + LoadPack.StringFormat("Archive-{0:s}-{1}.zip", DateTime.Now, CptArchive++).Replace(':', '.');

                        ctx.Logs.Info(LoadPack.StringFormat("Création de l'archive : {0}", archivetostock));
                        using (FileStream fs = new FileStream(archivetostock, FileMode.OpenOrCreate))
                        using (ZipSecurizedArchive stream = new ZipSecurizedArchive(fs))
                        {
                            stream.Password = null;
                            foreach (string s in ListFiles.Keys)
                            {
                                // Files are added from the working folder by their recorded key,
                                // the exact name found.
                                stream.AddFile(fpath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + s, s);
                            }
                        }
                    }

                    List<string> extracts = new List<string>();
                    // Extracteur receives the working folder and the fetched names and fills
                    // extracts, whose entries are only logged here.
                    Extracteur.DecompressionLocal(fpath, ListFiles, extracts);
                    foreach (var extract in extracts)
                    {
                        ctx.Logs.Info(LoadPack.StringFormat("Extraction de {0}", extract));
                    }

                    // Entries are parsed in name order, so for the same link, header values from a
                    // file that sorts later overwrite those from earlier files.
                    List<FileSystemInfo> ListfileInfos = new List<FileSystemInfo>(dir.GetFileSystemInfos());
                    ListfileInfos.Sort((x, y) => x.Name.CompareTo(y.Name));

                    Dictionary<string, vente> ventes = new Dictionary<string, vente>();
                    foreach (FileSystemInfo fileInfo in ListfileInfos)
                    {
                        string nom = fileInfo.Name.ToLower();
                        int type = 0;
                        // The type comes from the lower-cased name and needs an underscore after
                        // the prefix, which the masks do not require. "dt42_a.txt" gives 42, while
                        // "DT42A.txt" is fetched but gets type 0, so its lines are read and
                        // ignored. A name containing both prefixes counts as 42.
                        if (nom.IndexOf("dt42_") >= 0)
                        {
                            type = 42;
                        }
                        else if (nom.IndexOf("dt43_") >= 0)
                        {
                            type = 43;
                        }

                        using (StreamReader sr = new StreamReader(fileInfo.FullName))
                        {
                            while (sr.Peek() >= 0 && !sr.EndOfStream)
                            {
                                string line = sr.ReadLine();
                                // Fields are split on '|' with no quoting, so a value containing a
                                // pipe shifts every later column.
                                string[] tabs = line.Split('|');
                                switch (type)
                                {
                                    case 42:
                                        //associe en fonction du lien, pour l'entete des ventes

                                        if (tabs.Length > 18)
                                        {
                                            // A type 42 line is used only when it has at least 19
                                            // fields. Its link code in field 8 is trimmed and
                                            // lower-cased, the same as field 2 of type 43 lines,
                                            // so differences in case or padding still join one
                                            // sale.
                                            string lien = tabs[8].Trim().ToLower();
                                            if (!ventes.ContainsKey(lien))
                                            {
                                                ventes.Add(lien, new vente());
                                                ventes[lien].codelien = lien;
                                            }
                                            vente ligne = ventes[lien];

                                            //ajoute quoiqu'il en soit la ligne
                                            var detvte = new detvte
                                            {
                                                Code = tabs[13].Trim().ToLower(),
                                                QT_Vte = Convert.ToInt32(tabs[15].Trim(), CultureInfo.InvariantCulture),
                                                PVU = Math.Abs(Convert.ToDecimal(tabs[11].Trim(), CultureInfo.InvariantCulture)),
                                                PVT = Convert.ToDecimal(tabs[12].Trim(), CultureInfo.InvariantCulture)
                                            };

                                            // The unit price is always stored positive, and the
                                            // sign of the line total sets the sign of the
                                            // quantity. Fields "-5.00", "-10.00" and "2" give a
                                            // PVU of 5.00, a PVT of -10.00 and a quantity of -2. A
                                            // non-numeric field throws and ends the run in the
                                            // outer catch before any CSV is written.
                                            if (detvte.PVT < 0)
                                            {
                                                detvte.QT_Vte = -Math.Abs(detvte.QT_Vte);
                                            }

                                            ligne.detvtes.Add(detvte);

                                            // Header values are taken from each type 42 line in
                                            // turn, so the last line read for a link sets its ext,
                                            // date and store.
                                            ligne.ext = tabs[17].Trim().ToLower();
                                            ligne.date = FormatDate.GetDate(tabs[3].Trim());
                                            ligne.magasin = tabs[5].Trim().ToLower();
                                        }
                                        break;
                                    case 43:
                                        // A type 43 line needs at least 7 fields: field 2 is its
                                        // link, and fields 5 and 6 give the payment type and
                                        // amount.
                                        if (tabs.Length > 6)
                                        {
                                            string lien = tabs[2].Trim().ToLower();
                                            //associe en fonction du lien, pour l'entete des ventes

                                            if (!ventes.ContainsKey(lien))
                                            {
                                                // A payment may create the sale before any article
                                                // line for it arrives. If no type 42 line follows,
                                                // the sale keeps the default date and a null store
                                                // and is grouped under those values.
                                                ventes.Add(lien, new vente());
                                                ventes[lien].codelien = lien;
                                            }
                                            vente ligne = ventes[lien];

                                            //ajoute quoiqu'il en soit la ligne
                                            var reg = new reglement
                                            {
                                                Type_Reg = tabs[5].Trim().ToLower(),
                                                Rg = Convert.ToDecimal(tabs[6].Trim(), CultureInfo.InvariantCulture)
                                            };
                                            ligne.regs.Add(reg);
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // The grouping key is the E line itself, built from date, store and till. The
                    // till is "1" for every sale because nothing here changes its default, so a
                    // sale of store "m01" gives a key of the form "E|yyyy-MM-dd|m01|1".
                    Dictionary<string, List<vente>> day = new Dictionary<string, List<vente>>();

                    foreach (vente v in ventes.Values)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("E");
                        sb.AppendFormat("|{0:yyyy-MM-dd}", v.date);
                        sb.AppendFormat("|{0}", v.magasin);
                        sb.AppendFormat("|{0}", v.caisse);
                        string gkey = sb.ToString();

                        if (!day.ContainsKey(gkey))
                        {
                            day.Add(gkey, new List<vente>());
                        }

                        day[gkey].Add(v);
                    }

                    // CreateDirectory does nothing when the folder already exists, and the file
                    // named after today's date is opened for overwrite, so a second run on the
                    // same day replaces the earlier output.
                    Directory.CreateDirectory(_Configuration.CheminFichier);
                    using (StreamWriter sw = new StreamWriter(_Configuration.CheminFichier.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + string.Format("Brilatix-Vente-{0:yyyy-MM-dd}.csv", DateTime.Now), false, Encoding.UTF8))
                    {
                        foreach (KeyValuePair<string, List<vente>> keyValuePair in day)
                        {
                            sw.WriteLine(keyValuePair.Key);

                            // Within a group, sales are written in order of link code.
                            keyValuePair.Value.Sort((x, y) => x.codelien.CompareTo(y.codelien));
                            foreach (vente vente in keyValuePair.Value)
                            {
                                StringBuilder sb = new StringBuilder();
                                if (vente.codelien != null)
                                {
                                    sb.AppendFormat("D|{0}", vente.codelien);
                                }
                                else
                                {
                                    sb.AppendFormat("D|");
                                }
                                sb.AppendFormat("|\"{0}\"", "");//si pas external, forcer à vide
                                // All three branches add 15 empty fields, so every D line has the
                                // same shape: "D|<link>|""" followed by sixteen pipes.
                                if (vente.IsCarte)
                                {
                                    sb.AppendFormat("|{0}", "");//ramene à Vide toutes les valeurs liees à la carte et/ou au membre
                                    if (vente.IsMembre)
                                    {
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", ""); //ramene à Vide toutes les valeurs liees à la carte et/ou au membre
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", ""); //ramene à Vide toutes les valeurs liees à la carte et/ou au membre
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                        sb.AppendFormat("|{0}", "");
                                    }
                                    else
                                    {
                                        sb.Append("||||||||||||||");//14
                                    }
                                }
                                else
                                {
                                    sb.Append("|||||||||||||||");//15
                                }
                                sb.AppendLine("|");//0-14 ou 0-15

                                foreach (detvte vte in vente.detvtes)
                                {
                                    sb.AppendFormat("A");
                                    sb.AppendFormat("|{0}", vte.Code.Trim());
                                    sb.AppendFormat("|{0}", vte.Code_RFS);
                                    sb.AppendFormat("|{0}", vte.FormatDescriptif);
                                    sb.AppendFormat("|{0}", vte.QT_Vte);
                                    // The "n" format with the invariant culture gives two decimals
                                    // and a comma group separator, so 1234.5 is written as
                                    // "1,234.50" and -10 as "-10.00".
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "|{0:n}", vte.PVU);
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "|{0:n}", vte.PVT);
                                    // Only the code, quantity and prices come from the input, so
                                    // the remaining columns print field defaults: Defectueux is
                                    // written as "False", and Code_RFS and FormatDescriptif are
                                    // empty.
                                    sb.AppendFormat("|{0}", vte.Statut.ToString());
                                    sb.AppendFormat("|{0}", vte.Defectueux);
                                    sb.AppendLine("|");
                                }

                                foreach (reglement reg in vente.regs)
                                {
                                    sb.AppendFormat("R");
                                    sb.AppendFormat("|{0}", reg.Type_Reg);
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "|{0:n}", reg.Rg);
                                    // Parsing sets only the type and the amount, so the date,
                                    // currency and voucher columns stay empty; a payment of 12 by
                                    // "cb" is written as "R|cb|12.00||||".
                                    if (reg.Date_Dif.HasValue)
                                    {
                                        sb.AppendFormat("|{0:yyyy-MM-dd}", reg.Date_Dif);
                                    }
                                    else
                                    {
                                        sb.Append("|");
                                    }
                                    if (reg.ValeurDevise.HasValue)
                                    {
                                        if (reg.LibelleDevise != null)
                                        {
                                            sb.AppendFormat("|{0}", reg.LibelleDevise);
                                        }
                                        else
                                        {
                                            sb.Append("|");
                                        }
                                        sb.AppendFormat(CultureInfo.InvariantCulture, "|{0:n}", reg.ValeurDevise);
                                    }
                                    else
                                    {
                                        sb.Append("||");
                                    }
                                    if(reg.IsBonRetour)
                                    {
                                        sb.AppendFormat("|{0}", reg.codeBonRetour);
                                    }
                                    else
                                    {
                                        sb.Append("|");
                                    }
                                    sb.AppendLine("");
                                }

                                sw.Write(sb.ToString());
                            }
                        }
                    }

                    // Deletion runs only after the CSV is closed and covers only the names still
                    // recorded, so a failed download or a parse error leaves the source files in
                    // place.
                    if (_Configuration.DeleteServeur)
                    {
                        if (_Configuration.URL.Host != "")
                        {
                            FtpClient apiFTP = new FtpClient(ctx.Daemon.Config.Proxy) { URL = _Configuration.URL };
                            // A new FTP session is opened here because the first one was closed
                            // after downloading.
                            apiFTP.Login(ctx.ProgressTraitment);
                            try
                            {
                                foreach (string key in ListFiles.Keys)
                                {
                                    apiFTP.DeleteRemoteFile(ctx.ProgressTraitment, key);
                                }
                            }
                            finally
                            {

                                apiFTP.Close();
                            }
                        }
                        else
                        {
                            _Configuration.URL.Path = _Configuration.URL.Path.Replace('/', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
                            foreach (string key in ListFiles.Keys)
                            {
                                File.Delete(_Configuration.URL.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + key);
                            }
                        }
                    }

                    // The working folder is removed only when nothing threw; after an exception it
                    // stays until the next run clears it at the start.
                    IOPlus.DeleteDossier(dir);
                }
                catch (Exception e)
                {
                    // An exception is logged as a warning and not rethrown, and the check below
                    // turns it into an error result.
                    ctx.Logs.Warning(e);
                }

                // A single warning is enough, so one failed download marks the run in error even
                // though the CSV was written.
                if(ctx.Logs.HasErrors || ctx.Logs.HasWarning)
                {
                    OutArgs.IsError = true;
                }

                ctx.Logs.Info(LoadPack.StringFormat("Fin du traitement"));
                // The log link is appended to any existing message rather than replacing it.
                OutArgs.Message += SUlogInfo.GetLien(ctx.Logs);
            }
        }

        /// <summary>
        /// The counter is static, so it is shared by every instance in the process and starts again
        /// from zero only when the process restarts.
        /// </summary>
        private static int CptArchive;

        /// <summary>
        /// Holds one sale keyed by its link code: its header values from type 42 lines, its article
        /// lines and its payment lines.
        /// </summary>
        class vente
        {
            public bool VteExterieur = true;
            public string caisse = "1";
            public string codelien;
            public bool IsCarte;
            public bool IsMembre;
            public long? NDebit;
            public string ext;
            public DateTime date;
            public string magasin;

            public List<reglement> regs = new List<reglement>();
            public List<detvte> detvtes = new List<detvte>();
        }

        /// <summary>
        /// Holds one payment from a type 43 line; parsing sets only the first two fields, and the
        /// rest select optional output columns.
        /// </summary>
        class reglement
        {
            public string Type_Reg;
            public Decimal Rg;
            public Decimal? ValeurDevise;
            public string LibelleDevise;
            public DateTime? Date_Dif;

            public bool IsBonRetour;
            public string codeBonRetour;

        }

        /// <summary>
        /// Holds one article line from a type 42 line, whose quantity carries the sign of the line
        /// total as set during parsing.
        /// </summary>
        class detvte
        {
            public string Code;
            public int QT_Vte;
            public decimal PVU;
            public decimal PVT;

            public StatutVte Statut;
            public bool Defectueux;
            public string FormatDescriptif = "";
            public string Code_RFS = "";
        }
    }
}
