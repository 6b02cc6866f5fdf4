/*
 * Fills in missing latitude and longitude on postal-code rows. It reads up to 2500 `code_postal`
 * rows whose `lat` or `lng` is null or zero, together with their country name and ISO code, and
 * geocodes each city with `torbeZo.GeoLocalisation.LocaliseVille`. Every city that is found
 * becomes an update instruction, and all of them are sent together in one `Operation`. Cities that
 * throw or come back at 0,0 are only logged, so the query picks them up again on the next run.
 */
using torbeZo;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System.Collections.Generic;
using System.Text;
using TemplateObjet;
using logger;
using System;
using RepCommon;
using LoadResources;

namespace norteRo.GeoLocalisation
{
    class TacheCronCoordonnees : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            using (ctx.UseLog("Geolocalisation"))
            {
                ULog Log = ctx.Logs;

                OutArgs.IsError = false;

                List<villeALocaliser> villes = new List<villeALocaliser>();

                string Query = "SELECT cp.no_code_postal, cp.code_poste, cp.ville, p.pays, p.codeiso " +
                    "FROM code_postal AS cp " +
                    "LEFT JOIN pays AS p ON (cp.no_pays=p.no_pays) " +
                    " WHERE cp.lat IS NULL OR cp.lat = 0 OR cp.lng IS NULL OR cp.lng = 0 LIMIT 2500";

                SQLDirectReader DirectReader = new SQLDirectReader(ctx.Pool, Query);
                // The callback drains the whole reader into `villes` before the geocoding loop
                // starts, so no database reader stays open while the geocoder is called.
                DirectReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        villeALocaliser ville = new villeALocaliser();

                        ville.no_code_postal = SqlDataResult.DataReader.GetString(0);
                        ville.code_postal = SqlDataResult.DataReader.GetString(1);
                        ville.ville = SqlDataResult.DataReader.GetString(2);
                        ville.pays = SqlDataResult.DataReader.GetString(3);

                        // Only the last two characters of the ISO code are kept, so a
                        // four-character value "ABCD" gives "CD". A code shorter than two
                        // characters leaves `isoPays` at its empty default.
                        string Codeiso = SqlDataResult.DataReader.GetString(4);
                        if (Codeiso.Length >= 2) ville.isoPays = Codeiso.Substring(Codeiso.Length - 2, 2);

                        villes.Add(ville);
                    }

                };
                DirectReader.Execute(ctx.ProgressTraitment);

                Instructions instructions = new Instructions();

                Log.Info(LoadPack.Translate("Résultat de traitement"));

                StringBuilder infoVille = new StringBuilder();

                infoVille.Append("Localisation des villes : ");

                // Each city is handled on its own, so an exception for one city is logged and the
                // loop moves on to the next.
                foreach (villeALocaliser v in villes)
                {
                    torbeZo.GeoLocalisation geoLoc = new torbeZo.GeoLocalisation(v.code_postal, v.ville, v.pays, v.isoPays);

                    Localisation loc = null;
                    try
                    {
                        loc = geoLoc.LocaliseVille(ctx);
                    }
                    catch (Exception e)
                    {
                        Log.Error(LoadPack.StringFormat("Erreur lors de la localisation de la ville '{0} : {1}'", v.ville, e.Message));
                        continue;
                    }

                    // A result of exactly 0,0 counts as "not found". The row is left unchanged and
                    // still matches the selection query on later runs.
                    if (loc.lng == 0 && loc.lat == 0)
                    {
                        Log.Info(LoadPack.StringFormat("La ville {0} - {1} n'a pas pu être localisée ! Vous devriez vérifier l'orthographe de la ville et son code postal !", v.ville, v.code_postal));
                        continue;
                    }

                    Fields fields = new Fields();
                    fields.Add(new Field("lat", loc.lat));
                    fields.Add(new Field("lng", loc.lng));
                    // The update targets the `code_postal` row by its `no_code_postal` key and
                    // writes only the two coordinate columns.
                    InstructionUpdate instruction = new InstructionUpdate("code_postal", fields, v.no_code_postal);

                    infoVille.Append(v.ville + " - " + v.code_postal + ", ");
                    instructions.Add(instruction);
                }

                // Strips the trailing ", " after the last city. When no city was localised, it
                // strips the ": " of the header instead, giving "Localisation des villes".
                Log.Info(infoVille.Remove(infoVille.Length - 2, 2).ToString());

                // All updates go through a single `Operation`, and nothing runs when no city was
                // localised.
                if (instructions.Count > 0)
                {
                    Operation operation = new Operation();
                    operation.Instructions.Add(instructions);
                    operation.TraitementOperation(ctx);
                }
                OutArgs.Message = "";
            }
        }
    }

    /// <summary>
    /// One row read by the task; every field defaults to an empty string so that unset values are
    /// never null.
    /// </summary>
    public class villeALocaliser
    {
        public string no_code_postal = "";
        public string code_postal = "";
        public string ville = "";
        public string pays = "";
        public string isoPays = "";
    }
}
