/*
 * Prepares imported models for staging. For each StructureModele it collects photos from local
 * paths, direct URLs or a JSON web service, then resizes, encodes and MD5-hashes them, and sets
 * ModifPhoto when they differ from the stored photo sequence. It also resolves a size grid whose
 * labels cover the model's sizes: it checks and completes a known grid, or picks the most
 * compatible grid of the same size group, or builds a new one. It finally writes the staged row to
 * tmpmodele through the replicator. All steps read options from _InfoImportation, and the grid
 * steps share the DicGroupMetierGT cache and the _CptNomTaille naming counter.
 */
using LoadResources;
using norteRo.Metier.BaseSetup;
using mellaNia.Common;
using mellaNia.EDI;
using mellaNia.Utilitaire;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using IO = System.IO;
using System.Collections.Concurrent;
using System.Data.Common;
using IOLicence;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Extracteur, IModeleRef
    {
        /// <summary>
        /// Suffix for generated grid names. It is read and then incremented each time a name is
        /// built, so two grids named within the same second of DateTime.Now still get distinct
        /// labels.
        /// </summary>
        int _CptNomTaille = 1;
        long _No_Saison = 0;
        List<long> _ListMagasin;

        long _No_Marque = 0;
        RModele _RModele;

        /// <summary>
        /// Runs only when the model has neither a photo sequence number nor any photo yet. It fills
        /// stModele.Photos and sets ModifPhoto; otherwise the model is left as it is.
        /// </summary>
        void _CalculPhoto(ContexteMetier contextemetier, StructureModele stModele)
        {
            bool test;
            if (stModele.No_SequencePhoto == null && stModele.Photos.Count == 0)
            {
                try
                {
                    // With no photo path and a PhotoGarant value of 0 there is nothing to fetch,
                    // so the method returns and ModifPhoto keeps its current value.
                    if (stModele.CheminDeLaPhoto == "" && _InfoImportation[OptionImportion.PhotoGarant].TBool == 0)
                        return;

                    // Normalises the photo folder to end with a single '/'. For example "C:\img\\"
                    // becomes "C:\img/". An empty option would give "/", which is reset to "" so
                    // that file names are used as given.
                    string chemin = _InfoImportation[OptionImportion.CheminPhotos].String.TrimEnd(new char[] { '\\', '/' }) + "/";
                    if (chemin == "/")
                        chemin = "";
                    // Candidate photo names come from the path split on the configured separator.
                    // In web-service mode this list may be replaced below.
                    List<string> list_photo = LecteurFile.AvSplit(stModele.CheminDeLaPhoto, (TSeparateur)_InfoImportation[OptionImportion.SeparateurPhoto].Donnee);
                    if (_InfoImportation[OptionImportion.PhotoGarant].TBool == TBool.True)
                    {
                        // Web-service mode: the URL is CheminPhotos followed by the size's Gencod,
                        // or followed by the photo path when one is set. The loop stops at the
                        // first size that yields photos. It also stops after the first size when a
                        // path is set, because the URL would then be the same for every size.
                        foreach (KeyValuePair<string, structureTaille> item in stModele._Tailles)
                        {
                            string url_reading_webservice = _InfoImportation[OptionImportion.CheminPhotos].String.Trim();
                            if (stModele.CheminDeLaPhoto == "")
                                url_reading_webservice += item.Value.Gencod;
                            else
                                url_reading_webservice += stModele.CheminDeLaPhoto;

                            try
                            {
                                WebClient x = new WebClient();
                                using (Stream stream = x.OpenRead(url_reading_webservice))
                                {
                                    // The JSON answer carries up to nine photo slots, P1 to P9.
                                    // When the answer is read, the candidate list is cleared
                                    // first, and each non-null slot then adds one URL.
                                    RecherPhotoWeb data = new DataContractJsonSerializer(typeof(RecherPhotoWeb)).ReadObject(stream) as RecherPhotoWeb;
                                    if (data != null)
                                    {
                                        list_photo.Clear();
                                        AddPhoto(data.result.P1, list_photo);
                                        AddPhoto(data.result.P2, list_photo);
                                        AddPhoto(data.result.P3, list_photo);
                                        AddPhoto(data.result.P4, list_photo);
                                        AddPhoto(data.result.P5, list_photo);
                                        AddPhoto(data.result.P6, list_photo);
                                        AddPhoto(data.result.P7, list_photo);
                                        AddPhoto(data.result.P8, list_photo);
                                        AddPhoto(data.result.P9, list_photo);
                                    }
                                }

                                // A single photo named with "-" and a two-digit number is expanded
                                // into a series. For "ab-03.jpg" the parts are debut "ab-", centre
                                // 3 and fin ".jpg". The list becomes ab-03 to ab-30, then ab-01
                                // and ab-02, which is 30 names. Names that cannot be downloaded
                                // are skipped later.
                                if (list_photo.Count == 1)
                                {
                                    string t = list_photo[0];
                                    var p = t.IndexOf("-");
                                    if (p >= 0)
                                    {
                                        string debut = t.Substring(0, p + 1);
                                        string fin = t.Substring(p + 3, t.Length - p - 3);
                                        int centre = Convert.ToInt32(t.Substring(p + 1, 2));
                                        list_photo.Clear();
                                        for (int i = centre; i < 31; i++)
                                            list_photo.Add(string.Format("{0}{1:d02}{2}", debut, i, fin));

                                        for (int i = 1; i < centre; i++)
                                            list_photo.Add(string.Format("{0}{1:d02}{2}", debut, i, fin));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while reading the service or parsing the number is
                                // only logged. The loop then moves on to the next size, or breaks
                                // if a path is set.
                                MessageErr("Erreur de lecture de web : " + ex.ToString());
                            }
                            if (list_photo.Count > 0 || !string.IsNullOrEmpty(stModele.CheminDeLaPhoto))
                                break;
                        }
                    }

                    foreach (string file in list_photo)
                    {
                        Image image = null;
                        string nom = chemin + file;
                        _Photo bb;

                        if (file.IndexOf("http://") == 0 || file.IndexOf("https://") == 0 || file.IndexOf("ftp://") == 0 || file.IndexOf("ftps://") == 0)
                        {
                            Uri t = new Uri(file);
                            nom = _Chemindetravail + "/" + stModele.Code_Modele + "-" + new System.IO.FileInfo(t.LocalPath).Name;
                            // Skips the photo when the built name resolves outside the working
                            // folder, for example when the model code contains "..".
                            if (!EstDansDossier(_Chemindetravail, nom))
                                continue;

                            // Reuses an already cached file. A cached file that cannot be read as
                            // an image is deleted and fetched again below.
                            if (File.Exists(nom))
                            {
                                try { image = Image.FromFile(nom, true); }
                                catch
                                {
                                    image = null;
                                    File.Delete(nom);
                                }
                            }
                            if (image == null)
                            {
                                HttpWebRequest httpWebRequest = null;
                                try { httpWebRequest = WebRequest.Create(file) as HttpWebRequest; }
                                catch { continue; }
                                if (httpWebRequest != null)
                                {
                                    // Redirects are not followed, so any status other than 200,
                                    // including a 3xx, skips the photo before the download starts.
                                    httpWebRequest.AllowAutoRedirect = false;
                                    try
                                    {
                                        using (HttpWebResponse response = httpWebRequest.GetResponse() as HttpWebResponse)
                                        {
                                            if (response.StatusCode != HttpStatusCode.OK)
                                                continue;
                                        }
                                    }
                                    catch (WebException) { continue; }
                                }

                                var classdown = new WebClient();
                                try
                                {
                                    // Any download error, a missing file afterwards, or content
                                    // that cannot be read as an image skips this photo without
                                    // aborting the loop.
                                    classdown.DownloadFile(file, nom);

                                }
                                catch
                                {
                                    continue;
                                }
                                if (!File.Exists(nom))
                                    continue;

                                try
                                {
                                    image = Image.FromFile(nom);
                                }
                                catch { continue; }
                            }
                        }
                        // Local names, relative to the photo folder, are loaded here. Remote
                        // photos reach this point with image already set.
                        if (image == null)
                        {
                            if (!File.Exists(nom))
                                continue;

                            try
                            {
                                image = Image.FromFile(nom);
                            }
                            catch { continue; }
                        }

                        // The original image is kept so it can be disposed after RetailImg is
                        // called with the configured maximum size for client diaporama photos.
                        Image source = image;
                        image = LoadPack.RetailImg(
                            image,
                            contextemetier.UserParams.LocalComportement.DiaporamaInsertClientPhotoMaxSize);

                        // Bytes are saved in the image format derived from the file name's
                        // extension. The stored name is the local path or the cache path.
                        bb = new _Photo
                        {
                            NamePhoto = nom,
                            PhotoBytes = LoadPack.HiResSaveImg(image, MetierSequencePhoto.GetImageFormat(nom), null)
                        };
                        image.Dispose();
                        source.Dispose();

                        // The hex MD5 of the encoded bytes, together with the byte length, is what
                        // the stored-photo comparison below checks.
                        bb.Md5 = Md5Hash.HexaHash(bb.PhotoBytes);

                        stModele.Photos.Add(bb);
                    }

                    // Photo change detection compares each stored photo, ordered by index, with
                    // the new list by MD5 and byte length. A stored index beyond the new list, any
                    // mismatch, a different number of photos, or no stored row at all marks the
                    // model as changed.
                    if (stModele.No_CritMod != null)
                    {
                        StringBuilder sqlText = new StringBuilder();
                        sqlText.Append("SELECT p.md5, p.size, lsp.index ");
                        sqlText.Append("FROM sequencephoto AS sp ");
                        sqlText.Append("LEFT JOIN listesequencephoto AS lsp ON(lsp.no_sequencephoto = sp.no_sequencephoto) ");
                        sqlText.Append("LEFT JOIN photo AS p ON(lsp.no_photo = p.no_photo) ");
                        sqlText.AppendFormat("WHERE sp.no_sequencephoto IN(SELECT no_sequencephoto FROM critmod WHERE no_critmod = '{0}') ", stModele.No_CritMod);
                        sqlText.Append("ORDER BY lsp.index");
                        // test stays true only if the query returns no row, which the existing
                        // rule treats as changed.
                        test = true;
                        int nbLignes = 0;
                        contextemetier.SQLReader(
                            sqlText.ToString(),
                            data =>
                            {
                                // Once a difference is found, the remaining rows are ignored, but
                                // nbLignes stops counting too; ModifPhoto is already true at that
                                // point.
                                if (stModele.ModifPhoto)
                                    return;
                                test = false;
                                nbLignes++;
                                string md5 = data.DataReader.GetString(0);
                                int length = data.DataReader.GetInt32(1);
                                int index = data.DataReader.GetInt32(2);

                                if (index >= stModele.Photos.Count)
                                {
                                    stModele.ModifPhoto = true;
                                    return;
                                }

                                if (stModele.Photos[index].Md5 != md5 || stModele.Photos[index].PhotoBytes.Length != length)
                                {
                                    stModele.ModifPhoto = true;
                                    return;
                                }
                            });
                        if (test || nbLignes != stModele.Photos.Count)
                            stModele.ModifPhoto = true;
                    }
                    else
                        stModele.ModifPhoto = true;
                }
                catch (Exception ex)
                {
                    // Any other failure during the photo step is logged. Photos may then hold only
                    // part of the list, and ModifPhoto keeps whatever value it had.
                    MessageErr("Erreur de lecture de photo : " + ex.ToString());
                }
            }

        }

        /// <summary>
        /// Resolves both paths to full form and checks a case-insensitive prefix. The base always
        /// ends with exactly one separator, so "C:\work" does not match "C:\work2\a.jpg". Any
        /// exception from GetFullPath, such as invalid characters, returns false.
        /// </summary>
        private static bool EstDansDossier(string dossier, string chemin)
        {
            try
            {
                string baseComplete = IO.Path.GetFullPath(dossier + "/").TrimEnd(IO.Path.DirectorySeparatorChar, IO.Path.AltDirectorySeparatorChar) + IO.Path.DirectorySeparatorChar;
                string cheminComplet = IO.Path.GetFullPath(chemin);
                return cheminComplet.StartsWith(baseComplete, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void AddPhoto(PhotoWeb p1, List<string> list)
        {
            if (p1 != null)
                list.Add("http://" + p1.img_preview_zoom.Replace("\\", ""));
        }

        GroupRef marqueref;
        GroupRef collectionref;
        GroupRef saisonref;

        /// <summary>
        /// Size group key: the trimmed, lower-cased GroupPays value plus the first non-empty
        /// "groupeclassification" capture of the GroupeTaille regex, joined by "-". With country
        /// "fr" and a capture "enfant" it gives "fr-enfant". With no usable capture it is the
        /// country alone, possibly "".
        /// </summary>
        string getGroupeTaille(string coderef)
        {
            string groupe = _InfoImportation[OptionImportion.GroupPays].String.Trim().ToLower();

            Regex regEx = new Regex(_InfoImportation[OptionImportion.GroupeTaille].String);

            if (regEx.IsMatch(coderef))
            {
                foreach (Match match in regEx.Matches(coderef))
                {
                    string nomgroupe = "groupeclassification";

                    GroupCollection groups = match.Groups;

                    // A regex without that named group yields an unsuccessful Group whose Value is
                    // "", so such matches are skipped.
                    if (groups[nomgroupe].Value != "")
                    {
                        if (groupe != "")
                            groupe += "-";

                        groupe += groups[nomgroupe].Value;
                        break;
                    }
                }
            }

            return groupe;
        }

        /// <summary>
        /// Same construction as getGroupeTaille, but it uses the ConstructionLibelleGrille regex
        /// and the "libellegrille" named group.
        /// </summary>
        string getLibelleGrilleRFS(string libelleRFS)
        {
            string groupe = _InfoImportation[OptionImportion.GroupPays].String.Trim().ToLower();

            Regex regEx = new Regex(_InfoImportation[OptionImportion.ConstructionLibelleGrille].String);

            if (regEx.IsMatch(libelleRFS))
            {
                foreach (Match match in regEx.Matches(libelleRFS))
                {
                    string nomgroupe = "libellegrille";

                    GroupCollection groups = match.Groups;

                    if (groups[nomgroupe].Value != "")
                    {
                        if (groupe != "")
                            groupe += "-";

                        groupe += groups[nomgroupe].Value;
                        break;
                    }
                }
            }

            return groupe;
        }

        /// <summary>
        /// Builds a grid name from a prefix, the current date and time, and the counter passed by
        /// ref, which is incremented after use. The prefix is "Grille" for an empty group, the
        /// label from _DiclibelleGrille when it is non-empty, and otherwise "Groupe " plus the
        /// group.
        /// </summary>
        string GetNomGrille(ContexteMetier ContexteMetier, string GroupeClassification, ref int cptNomTaille)
        {
            if (GroupeClassification == "")
                return "Grille " + DateTime.Now.ToString() + " " + cptNomTaille++;
            else if (_DiclibelleGrille.ContainsKey(GroupeClassification) && _DiclibelleGrille[GroupeClassification] != "")
                return _DiclibelleGrille[GroupeClassification] + " " + DateTime.Now.ToString() + " " + cptNomTaille++;
            else
                return "Groupe " + GroupeClassification + " " + DateTime.Now.ToString() + " " + cptNomTaille++;
        }

        /// <summary>
        /// Loads every size label of grids in use and not quarantined, skipping the labels "." and
        /// "?". The result is keyed by grid number, then by the trimmed, lower-cased label. Rows
        /// come ordered by ordre, so for a duplicate label within a grid the one with the lowest
        /// ordre is kept.
        /// </summary>
        static Dictionary<long?, Dictionary<string, _ITaille>> GetGrilles(ContexteMetier contextemetier)
        {
            Dictionary<long?, Dictionary<string, _ITaille>> listGrille = new Dictionary<long?, Dictionary<string, _ITaille>>();
            contextemetier.SQLReader(string.Format(@"SELECT lt.libelle, lt.ordre, lt.no_grille_taille, lt.no_libtaille, g.libelle 
FROM libtaille AS lt
LEFT JOIN grille_taille AS g ON(g.no_grille_taille = lt.no_grille_taille)
WHERE g.use = 1 and  g.quarantaine = 0 and lt.quarantaine = 0 AND lt.libelle <> '.' AND lt.libelle <> '?'
ORDER BY lt.no_grille_taille, lt.ordre"),
            data =>
            {
                Dictionary<string, _ITaille> gt = null;
                var grille = data.DataReader.GetInt64(2);
                if (listGrille.ContainsKey(grille))
                    gt = listGrille[grille];
                else
                {
                    gt = new Dictionary<string, _ITaille>();
                    listGrille.Add(grille, gt);
                }

                var clef = data.DataReader.GetString(0).Trim().ToLower();
                if (!gt.ContainsKey(clef))
                {
                    _ITaille tt = new _ITaille();
                    tt.Libelle = clef;
                    tt.Ordre = data.DataReader.GetInt32(1);
                    tt.No_LibTaille = data.DataReader.GetString(3);
                    tt.LibelleGrille = data.DataReader.GetString(4);
                    gt.Add(clef, tt);
                }
            });
            return listGrille;
        }

        /// <summary>
        /// Distinct sizes of the model's grid, trimmed and lower-cased, in their first-seen order.
        /// For example [" S","s","M"] gives ["s","m"]. stModele.clegrille must be a key of
        /// _DicGrille, or the dictionary lookup throws.
        /// </summary>
        List<string> getListeTaille(StructureModele stModele)
        {
            var hh = new HashSet<string>();
            var te = new List<string>();

            foreach (var tt in _DicGrille[stModele.clegrille].Tailles)
            {
                if (!(hh.Contains(tt.Trim().ToLower())))
                {
                    te.Add(tt.Trim().ToLower());
                    hh.Add(tt.Trim().ToLower());
                }
            }

            return te;
        }

        /// <summary>
        /// Returns grilleTaille with No and LibellePolaris set. It returns an empty GroupRef after
        /// logging when the sizes cannot be placed. A known grid number is checked and possibly
        /// completed; without one, a grid is looked up by classification, then by best
        /// compatibility within the size group, or created.
        /// </summary>
        GroupRef GestionTaille(
            ContexteMetier contextemetier,
            GroupRef grilleTaille,
            List<string> listetaille,
            string codeagemodele,
            string codagegrille,
            string groupedetaille,
            long? no_rfs,
            long no_marque)
        {
            var imptaille = _InfoImportation[ChampDImportation.Taille];

            // An empty size list is an error only while the Taille field is imported. Exceeding
            // NombreMaxTaille is always an error.
            if (listetaille.Count == 0 && imptaille.Actif)
            {
                MessageErr(LoadPack.StringFormat("Aucune taille de trouvée : {0} : {1}", codeagemodele, codagegrille));
                return new GroupRef { };
            }

            if (listetaille.Count > contextemetier.UserParams.LocalComportement.NombreMaxTaille)
            {
                MessageErr(LoadPack.StringFormat("Grille trop grande : {0} : {1}", codeagemodele, codagegrille));
                return new GroupRef { };
            }

            groupedetaille = groupedetaille.Trim().ToLower();
            // Quotes are doubled so the group can sit inside the SQL string literals below.
            string groupesql = groupedetaille.Replace("'", "''");

            if (grilleTaille.No != null)
            {
                // When sizes are not imported, the given grid is returned as is, without the label
                // lookup at the end.
                if (!imptaille.Actif)
                    return grilleTaille;

                long cpt = 0;
                long maxtaille = 0;
                // cpt counts how many of the model's sizes already exist in the grid for this
                // group; maxtaille counts all valid labels in it. With sizes [s,m,l,xl] and a grid
                // holding s, m and l, cpt is 3, not 4, so the grid needs completing.
                contextemetier.SQLReader(
                    string.Format(
                        "SELECT count(*), "
                        + "(SELECT count(*) FROM libtaille as lt LEFT JOIN grille_taille as gt USING(no_grille_taille) WHERE gt.use = 1 and lt.no_grille_taille = {0} AND lt.libelle <> '.'  AND lt.libelle <> '?' AND lt.libelle <> '' AND lt.quarantaine = 0 and coalesce(gt.groupeclassification, '') = '{2}') "
                        + "FROM libtaille as lt1 "
                        + "LEFT JOIN grille_taille as gt1 USING(no_grille_taille) "
                        + "WHERE lt1.no_grille_taille = {0} and lt1.libelle IN({1}) and coalesce(gt1.groupeclassification, '') = '{2}'",
                        grilleTaille.No,
                        StringSQL.GenerationINCote(listetaille),
                        groupesql),
                    data =>
                    {
                        cpt = data.DataReader.GetInt64(0);
                        maxtaille = data.DataReader.GetInt64(1);
                    });

                if (cpt != listetaille.Count)
                {
                    // Only a CreerGrille value of False lets an incomplete grid be completed; any
                    // other value reports "Grille incomplète" and fails.
                    if (_InfoImportation[OptionImportion.CreerGrille].TBool == TBool.False)
                    {
                        // Completion requires the grid to hold fewer than NombreMaxTaille labels.
                        // Protected grids are reported but still returned unchanged.
                        if (maxtaille < contextemetier.UserParams.LocalComportement.NombreMaxTaille)
                        {
                            MetierGrilleTaille metierGrilleTaille = MetierGrilleTaille.LoadFromGrilleTaille(contextemetier, grilleTaille.No.Value.ToString());

                            if (metierGrilleTaille.GettGrilleTailleProtected())
                            {
                                MessageErr(string.Format("Grille de taille protégée : {0} : {2} :\n {1}", codeagemodele, metierGrilleTaille.GetGrilleTailleLibelle(), codagegrille));
                                return grilleTaille;
                            }

                            // A compatibility index under 0.45 refuses completion; for example
                            // 0.30 fails, while 0.45 proceeds.
                            decimal c = metierGrilleTaille.IndiceCompatibilite(contextemetier, listetaille, false, new List<long>(), true);
                            if (c < 0.45M)
                            {
                                MessageErr(string.Format("Indice de compatibilité de grille de taille trop faible sur {0} : {2} :\n {1:n2}. La grille ne sera pas complétée", codeagemodele, c, codagegrille));
                                return new GroupRef { };
                            }


                            if (metierGrilleTaille.GetGrilleTailleLibelle() == "")
                                metierGrilleTaille.SetGrilleTailleLibelle("Grille " + DateTime.Now.ToString() + " " + _CptNomTaille++);
                            try
                            {
                                metierGrilleTaille.CompleteGrille(contextemetier, listetaille, IExtracteur.GetLog());
                                // The per-group grid cache is cleared after any grid change so
                                // that the next lookup reloads grids from the database.
                                DicGroupMetierGT.Clear();
                            }
                            catch (Exception ex)
                            {
                                MessageErr(string.Format("Erreur sur {0} : {2} :\n {1}", codeagemodele, ex.ToString(), codagegrille));
                                return new GroupRef { };
                            }
                        }
                        else
                        {
                            MessageErr(LoadPack.StringFormat("Erreur grille impossible de la compléter : {0} : {1}", codeagemodele, codagegrille));
                            return new GroupRef { };
                        }
                    }
                    else
                    {
                        MessageErr(LoadPack.StringFormat("Grille incomplète : {0} : {1}", codeagemodele, codagegrille));
                        return new GroupRef { };
                    }
                }

            }
            else
            {
                // With a classification, other than null or 16384, looks for its grid that
                // contains at least as many of the model's sizes as the list holds. When several
                // grids match, the last row read sets both values.
                if (no_rfs != null && no_rfs != 16384)
                {
                    long no_gt = 0;
                    long cpttaille = 0;
                    contextemetier.SQLReader(
                        string.Format("SELECT count(*), libtaille.no_grille_taille FROM libtaille LEFT JOIN classification USING(no_grille_taille) LEFT JOIN grille_taille as gt1 on(gt1.no_grille_taille = libtaille.no_grille_taille) WHERE gt1.use = 1 and no_classification = {0} AND libtaille.quarantaine = 0 and libtaille.libelle IN({1}) and coalesce(gt1.groupeclassification, '') = '{2}' GROUP BY libtaille.no_grille_taille", no_rfs, StringSQL.GenerationINCote(listetaille), groupesql),
                        data =>
                        {
                            no_gt = data.DataReader.GetInt64(1);
                            cpttaille = data.DataReader.GetInt64(0);
                        });
                    if (cpttaille >= listetaille.Count)
                        grilleTaille.No = no_gt;
                }
                if (grilleTaille.No == null)
                {
                    // All usable grids of this size group are loaded once and cached by group key
                    // until a grid change clears the cache.
                    if (!DicGroupMetierGT.ContainsKey(groupedetaille))
                    {
                        List<MetierGrilleTaille> ll = new List<MetierGrilleTaille>();

                        foreach (var tt in contextemetier.SqlList<long>(string.Format("SELECT no_grille_taille FROM grille_taille as gt1 WHERE gt1.use = 1 and  coalesce(gt1.groupeclassification, '') = '{0}' and gt1.quarantaine = 0", groupesql)))
                            ll.Add(MetierGrilleTaille.LoadFromGrilleTaille(contextemetier, tt));

                        DicGroupMetierGT.Add(groupedetaille, ll);
                    }

                    // Priority order: grids most used by models of the same sub-family and brand
                    // come first, then those most used in the sub-family across all brands, with
                    // no duplicates.
                    List<long> prioritegrille = new List<long>();

                    if (no_rfs != null && no_rfs != 16384)
                    {
                        contextemetier.SQLReader(
                        string.Format("SELECT count(*), m.no_grille_taille FROM  modele as m LEFT JOIN grille_taille as gt USING(no_grille_taille) WHERE gt.use = 1 and  m.no_sous_famille = {0} and m.no_marque = {1} GROUP BY m.no_grille_taille order by count(*)  desc", no_rfs, no_marque),
                        data =>
                        {
                            prioritegrille.Add(data.DataReader.GetInt64(1));
                        });
                        contextemetier.SQLReader(
                        string.Format("SELECT count(*), m.no_grille_taille FROM  modele as m LEFT JOIN grille_taille as gt USING(no_grille_taille) WHERE gt.use = 1 and m.no_sous_famille = {0}  GROUP BY m.no_grille_taille order by count(*)  desc", no_rfs),
                        data =>
                        {
                            if (!(prioritegrille.Contains(data.DataReader.GetInt64(1))))
                                prioritegrille.Add(data.DataReader.GetInt64(1));
                        });
                    }

                    // Keeps the highest index. The start value of -1000 lets the first grid win,
                    // and the strict comparison keeps the earlier grid on ties. With no grid in
                    // the group, metierGrilleTaille stays null.
                    decimal c = -1000;
                    MetierGrilleTaille metierGrilleTaille = null;
                    foreach (var t in DicGroupMetierGT[groupedetaille])
                    {
                        decimal indice = t.IndiceCompatibilite(contextemetier, listetaille,
                            _InfoImportation[OptionImportion.CreerGrille].TBool == TBool.True || t.GettGrilleTailleProtected(),
                            prioritegrille, false);
                        if (c < indice)
                        {
                            c = indice;
                            metierGrilleTaille = t;
                        }
                    }


                    if (_InfoImportation[OptionImportion.CreerGrille].TBool == TBool.False)
                    {
                        // A new grid is created when the best index is under 0.45 and either there
                        // are at least 5 sizes or the index is not positive. For example, 3 sizes
                        // with an index of 0.30 complete the best existing grid instead.
                        if (c < 0.45M && (listetaille.Count >= 5 || !(c > 0)))//Evite de créer une grille de dimension < 5
                        {
                            MetierGrilleTaille mgt = new MetierGrilleTaille(contextemetier.UserParams);
                            mgt.SetGrilleTailleLibelle(GetNomGrille(contextemetier, groupedetaille, ref _CptNomTaille));
                            mgt.SetGrilleTailleGroupeClassification(groupedetaille);
                            try
                            {
                                // The created grid is used only if CompleteGrille succeeds; a
                                // failure logs and returns an empty reference.
                                mgt.CompleteGrille(contextemetier, listetaille, IExtracteur.GetLog());

                                metierGrilleTaille = mgt;
                                DicGroupMetierGT.Clear();
                            }
                            catch (Exception ex)
                            {
                                MessageErr(string.Format("Erreur sur {0} : {2} :\n {1}", codeagemodele, ex.ToString(), codagegrille));
                                return new GroupRef { };
                            }
                        }
                        else if (listetaille.Count <= contextemetier.UserParams.LocalComportement.NombreMaxTaille)
                        {
                            var t = metierGrilleTaille;

                            if (t.GetGrilleTailleLibelle() == "")
                                t.SetGrilleTailleLibelle(GetNomGrille(contextemetier, groupedetaille, ref _CptNomTaille));
                            try
                            {
                                t.CompleteGrille(contextemetier, listetaille, IExtracteur.GetLog());
                            }
                            catch (Exception ex)
                            {
                                MessageErr(string.Format("Erreur sur {0} : {2} :\n {1}", codeagemodele, ex.ToString(), codagegrille));
                            }
                        }
                        else
                        {
                            MessageErr(LoadPack.StringFormat("Grille trop grande : {0} : {1}", codeagemodele, codagegrille));
                            return new GroupRef { };
                        }
                    }
                    else
                    {
                        // When CreerGrille is True, no grid is created or completed: an index
                        // under 0.45 only warns, and an index of 0 or below fails.
                        if (c < 0.45M)
                        {
                            MessageErr(string.Format("Indice de compatibilité de grille de taille est trop faible sur {0} : {2} :\n {1:n2}. L'utilisation de cette grille de taille est hasardeuse.", codeagemodele, c, codagegrille));
                        }
                        if (c <= 0)
                        {
                            MessageErr(LoadPack.StringFormat("Grille introuvable : {0} : {1}", codeagemodele, codagegrille));
                            return new GroupRef { };
                        }
                    }
                    grilleTaille.No = metierGrilleTaille.GetGrilleTailleNoGrilleTaille();
                }
            }
            // The label is read from grille_taille for the chosen grid number.
            if (grilleTaille.No == null)
                grilleTaille.LibellePolaris = string.Empty;
            else
                grilleTaille.LibellePolaris = (string)contextemetier.SQLReader(string.Format("SELECT libelle FROM grille_taille WHERE no_grille_taille = {0}", grilleTaille.No));

            return grilleTaille;
        }

        /// <summary>
        /// Upper-cased size labels in the iteration order of _Tailles, joined by ", ", for example
        /// "S, M, L". An empty model gives "".
        /// </summary>
        string CodageGrille(StructureModele StructureModele)
        {
            StringBuilder sb = new StringBuilder();
            int cpt = 0;
            foreach (structureTaille tt in StructureModele._Tailles.Values)
            {
                if (cpt > 0)
                    sb.Append(", ");
                sb.Append(tt.Taille.ToUpper());
                cpt++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stages one model row in tmpmodele. The supplier is resolved from the brand first.
        /// Numbers that are null or 0 are written as SQL null. groupinsert is cut to 100
        /// characters. The model JSON is taken after CalculCde. no_critmod and auto_importation are
        /// added only for a non-zero critmod, and quarantaine is reset to 0. The update goes to the
        /// replicator at minimal priority as an explicit job.
        /// </summary>
        public void UpdateTmpModele(ContexteMetier ctx, long noTmpModele, StructureModele stModele, GroupRef Fournisseur, string groupe)
        {
            stModele.Fournisseur = GetFournVsMarque(ctx, stModele.Marque, Fournisseur, dicMarque);
            var no_classification = stModele.Classification.No;
            var no_fournisseur = stModele.Fournisseur.No;
            var no_collection = stModele.Collection.No;
            var no_marque = stModele.Marque.No;
            var updateFields = new List<Field> {
                        new Field("dateModification", StringSQL.FormatSQLDateTime(DateTime.Now)),
                        new Field("groupinsert", groupe.Substring(0, Math.Min(100, groupe.Length))),
                        new Field("no_fournisseur", no_fournisseur != null && no_fournisseur != 0 ? no_fournisseur.Value : (long?)null),
                        new Field("no_classification", no_classification != null && no_classification != 0 ? no_classification.Value : (long?)null),
                        new Field("no_collection", no_collection != null && no_collection != 0 ? no_collection.Value : (long?)null),
                        new Field("no_marque", no_marque != null && no_marque != 0 ? no_marque.Value : (long?)null),
            };
            if (stModele != null)
            {
                stModele.CalculCde();
                updateFields.Add(new Field("modele", stModele.ToJSON()));
            }
            if (stModele.No_CritMod != null && stModele.No_CritMod != 0)
            {
                updateFields.Add(new Field("no_critmod", stModele.No_CritMod));
                updateFields.Add(new Field("auto_importation", true));
            }
            if (stModele.No_Modele != null && stModele.No_Modele != 0)
                updateFields.Add(new Field("no_modele", stModele.No_Modele));

            updateFields.Add(new Field("quarantaine", 0));
            ctx.SendToReplicateur(new InsUpdateMagic("tmpmodele", updateFields.ToArray(), noTmpModele)
                , Constantes.RepPriorities.Minimale, Constantes.JobTypes.Explicit);
        }
    }
}
