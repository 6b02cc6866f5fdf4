using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LoadResources;
using System.Security.Cryptography;
using System.Text;
using ralrifen_Systeme.Utilitaire;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.objets;

namespace mellaNia.TacheCron
{
    /// <summary>
    /// "Importation de photos": the images of a folder (jpg, jpeg, png, gif, bmp) given to the
    /// models their names name: "CODE.jpg", "CODE_2.jpg"... (CODE a model code, or a barcode when
    /// ParGencod; the number after "_" gives the order, none comes first). The photos of a model
    /// make one photo sequence set on all its colours (critmod.no_sequencephoto), replacing the
    /// former one or added after its photos (Ajout). A name that matches no model is reported and
    /// its file left where it is; imported files are deleted at the source when DeleteServeur.
    /// </summary>
    public class TacheCronPhotoParDossier : CronTacheWithArgs<CronArgsPhotoParDossier>
    {
        static readonly Regex _Nom = new Regex(@"^(?<code>.+?)(_(?<ordre>\d+))?\.(jpe?g|png|gif|bmp)$", RegexOptions.IgnoreCase);

        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            string travail = Path.Combine(Path.GetTempPath(), "import-photo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(travail);
            bool ftp = !string.IsNullOrEmpty(_Configuration.URL.Host);
            FtpClient client = null;
            int modeles = 0, photos = 0, inconnus = 0;
            try
            {
                // Files of the folder, copied in the work folder.
                var fichiers = new List<string>();
                if (ftp)
                {
                    client = new FtpClient(ctx.Daemon?.Config?.Proxy) { URL = _Configuration.URL };
                    client.Login(ctx.ProgressTraitment);
                    foreach (var f in client.GetFileListAll(ctx.ProgressTraitment).Where(x => _Nom.IsMatch(x.Name)))
                    {
                        client.Download(ctx.ProgressTraitment, f.Name, Path.Combine(travail, f.Name));
                        fichiers.Add(f.Name);
                    }
                }
                else
                {
                    foreach (var f in new DirectoryInfo(_Configuration.URL.Path).GetFiles().Where(x => _Nom.IsMatch(x.Name)))
                    {
                        f.CopyTo(Path.Combine(travail, f.Name), true);
                        fichiers.Add(f.Name);
                    }
                }

                // One group per code, in the order of the numbers.
                var groupes = fichiers.Select(n => new { Nom = n, M = _Nom.Match(n) })
                    .GroupBy(x => x.M.Groups["code"].Value, StringComparer.OrdinalIgnoreCase);
                var importes = new List<string>();
                foreach (var g in groupes)
                {
                    ctx.ProgressTraitment.CancelCheck();
                    var ordre = g.OrderBy(x => x.M.Groups["ordre"].Success ? int.Parse(x.M.Groups["ordre"].Value) : 0).ThenBy(x => x.Nom).Select(x => x.Nom).ToList();
                    List<long> modele = _Configuration.ParGencod
                        ? ctx.SqlList<long>("SELECT DISTINCT c.no_modele FROM code AS co JOIN critcode AS cc ON (cc.no_code = co.no_code AND cc.quarantaine = 0) JOIN critmod AS c ON (c.no_critmod = cc.no_critmod) WHERE co.code = {0} AND co.quarantaine = 0", g.Key)
                        : ctx.SqlList<long>("SELECT no_modele FROM modele WHERE lower(code_modele) = lower({0}) AND quarantaine = 0", g.Key);
                    if (modele.Count == 0)
                    {
                        inconnus++;
                        ctx.Logs.Warning(LoadPack.StringFormat("Aucun modèle pour les photos {0} ({1})", g.Key, string.Join(", ", ordre)));
                        continue;
                    }
                    foreach (long noModele in modele)
                    {
                        var sequence = new SequencePhotos(ctx.UserParams);
                        if (_Configuration.Ajout)
                        {
                            // The model's current photos first (the images of its first sequence).
                            long? ancienne = ctx.SqlList<long>("SELECT no_sequencephoto FROM critmod WHERE no_modele = {0} AND no_sequencephoto IS NOT NULL ORDER BY no_critmod LIMIT 1", noModele).Cast<long?>().FirstOrDefault();
                            if (ancienne.HasValue)
                            {
                                int i = 0;
                                foreach (byte[] image in ctx.SqlList<byte[]>("SELECT p.image FROM listesequencephoto AS l JOIN photo AS p ON (p.no_photo = l.no_photo) WHERE l.no_sequencephoto = {0} AND p.image IS NOT NULL ORDER BY l.index", ancienne.Value))
                                {
                                    string f = Path.Combine(travail, "ancienne-" + noModele + "-" + (i++) + ".img");
                                    File.WriteAllBytes(f, image);
                                    sequence.AddPhoto(f, _Configuration.TypeMedia);
                                }
                            }
                        }
                        foreach (string nom in ordre)
                            sequence.AddPhoto(Path.Combine(travail, nom), _Configuration.TypeMedia);
                        sequence.Sauvegarde(ctx);
                        ctx.SendToReplicateur(new InstructionUpdateWithCondition("critmod",
                            new Field("no_sequencephoto", sequence.GetSequencePhotoNoSequencePhoto()), "no_modele = {0}", new Field("no_modele", noModele)));
                        modeles++;
                        photos += ordre.Count;
                        ctx.Logs.Info(LoadPack.StringFormat("Photos du modèle {0} : {1}", g.Key, string.Join(", ", ordre)));
                    }
                    importes.AddRange(ordre);
                }

                if (_Configuration.DeleteServeur)
                    foreach (string nom in importes)
                    {
                        if (ftp) client.DeleteRemoteFile(ctx.ProgressTraitment, nom);
                        else File.Delete(Path.Combine(_Configuration.URL.Path, nom));
                    }
                ctx.Logs.NF525.Audit140_ImportationDonnees(LoadPack.StringFormat("Importation de {0} photos pour {1} modèles", photos, modeles));
            }
            finally
            {
                client?.Close();
                try { Directory.Delete(travail, true); } catch { }
            }
            if (inconnus > 0) OutArgs.IsError = true;
            OutArgs.Message = LoadPack.StringFormat("{0} photos importées pour {1} modèles, {2} noms sans modèle", photos, modeles, inconnus);
        }

        /// <summary>
        /// A sequence of photos (sequencephoto, its ordered list listesequencephoto, the images in
        /// photo) being built: the photos added in order (files), saved as one sequence. An image
        /// already stored (same MD5 and size) is not stored twice.
        /// </summary>
        class SequencePhotos
        {
            readonly IParamsValues _UserParams;
            readonly List<Tuple<string, TypeMedia>> _Photos = new List<Tuple<string, TypeMedia>>();
            long? _NoSequencePhoto;

            public SequencePhotos(IParamsValues UserParams)
            {
                _UserParams = UserParams;
            }

            /// <summary>Adds the image of this file at the end of the sequence.</summary>
            public void AddPhoto(string Fichier, TypeMedia Type)
            {
                _Photos.Add(Tuple.Create(Fichier, Type));
            }

            /// <summary>Number of the sequence saved (null before Sauvegarde).</summary>
            public long? GetSequencePhotoNoSequencePhoto()
            {
                return _NoSequencePhoto;
            }

            static string Md5(byte[] Donnees)
            {
                using (var md5 = MD5.Create())
                {
                    var sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(Donnees)) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Saves a new sequence in one write: each image stored once (photo), the list in the
            /// order added (the former sequence stays to whatever else uses it).
            /// </summary>
            public void Sauvegarde(ContexteMetier ctx)
            {
                var ins = new Instructions();
                long no = Convert.ToInt64(ctx.SQLReader("SELECT nextval('polaris_no')"));
                ins.Add(new InstructionInsert("sequencephoto", new Field("no_sequencephoto", no), new Field("quarantaine", 0)));
                var dejaLa = new HashSet<long>();
                int index = 0;
                foreach (var p in _Photos)
                {
                    byte[] image = File.ReadAllBytes(p.Item1);
                    string md5 = Md5(image);
                    long noPhoto;
                    List<long> existe = ctx.SqlList<long>("SELECT no_photo FROM photo WHERE md5 = {0} AND size = {1} ORDER BY no_photo LIMIT 1", md5, (long)image.Length);
                    if (existe.Count > 0)
                        noPhoto = existe[0];
                    else
                    {
                        noPhoto = Convert.ToInt64(ctx.SQLReader("SELECT nextval('polaris_no')"));
                        ins.Add(new InstructionInsert("photo", new Field("no_photo", noPhoto), new Field("md5", md5),
                            new Field("size", (long)image.Length), new Field("image", image), new Field("typemedia", (int)p.Item2)));
                    }
                    if (!dejaLa.Add(noPhoto)) continue;
                    ins.Add(new InstructionInsert("listesequencephoto", new Field("no_sequencephoto", no), new Field("no_photo", noPhoto), new Field("index", index++)));
                }
                ctx.SendToReplicateur(ins);
                _NoSequencePhoto = no;
            }
        }
    }
}
