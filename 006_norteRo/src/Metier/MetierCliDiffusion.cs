using System;
using System.Collections.Generic;
using System.ComponentModel;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using ralrifen_Systeme;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using norteRo.Metier.Mouvement;
using System.Net.Http;
using Newtonsoft.Json;
using LoadResources;
using System.Data.SqlTypes;
using System.Linq;
using TemplateObjet;

namespace norteRo.Metier
{
    /// <summary>
    /// Business object over one row of the clidiffusion table, the customer mailing lists.
    /// </summary>
    public class MetierCliDiffusion : CMetier
    {
        private TClassTable _CliDiffusion;

        internal bool _Importation;

        /// <summary>
        /// Get list of diffsuion
        /// </summary>
        /// <param name="ctx">CTX</param>
        /// <returns>List of no_diffusion</returns>
        public static List<WebConnecListDiffusionId> GetNoDiffusion(ContexteMetier ctx)
        {
            List<WebConnecListDiffusionId> re = new List<WebConnecListDiffusionId>();
            // Lists under quarantine are excluded.
            ctx.SQLReader("SELECT no_clidiffusion, libelle FROM clidiffusion WHERE quarantaine = 0", data =>
            {
                int index = 0;
                // Columns are read by position, so the order must match the SELECT.
                re.Add(new WebConnecListDiffusionId() { No = data.DataReader.GetInt64(index++), Libelle = data.DataReader.GetString(index++) });
            });

            return re;
        }
        /// <summary>
        /// Structure représentant des listes de diffusion des clients
        /// </summary>
        [Description("Structure représentant des listes de diffusion des clients")]
        public class WebConnecListDiffusionId
        {
            /// <summary>
            /// Numéro de référence de la liste
            /// </summary>
            [Description("Numéro de référence de la liste")]
            public long? No;
            /// <summary>
            /// Nom de la liste de diffusion
            /// </summary>
            [Description("Nom de la liste de diffusion")]
            public string Libelle;
        }
        /// <summary>
        /// Type de canal de diffusion
        /// </summary>
        public enum CanalDeDiffusion
        {
            /// <summary>
            /// Pas de Canal
            /// </summary>
            [Description("Aucun")]
            Aucun = 0,
            /// <summary>
            /// Envoi postal
            /// </summary>
            [Description("Envoi postal")]
            Courrier = 1,
            /// <summary>
            /// Envoi par courriel (email)
            /// </summary>
            [Description("Envoi par courriel (e-mail)")]
            Email = 2,
            /// <summary>
            /// Envoi par SMS
            /// </summary>
            [Description("Envoi par SMS/MMS")]
            SMS = 3,
            /// <summary>
            /// Appel téléphonique
            /// </summary>
            [Description("Appel téléphonique")]
            Vocal = 4
        };

        /// <summary>
        /// Protected class ref
        /// </summary>
        private class Ref_CliDiffusion : TRefTable
        {
            /// <summary>
            /// Constructor default
            /// </summary>
            public Ref_CliDiffusion() : base("clidiffusion")
            {
                // Makes the protected column non-readable when the table is built.
                EvConstruction += (sender, e) => { e.Parent.SetLecture("protected", false); };
            }
        };

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _CliDiffusion = new TClassTable(Parent, new Ref_CliDiffusion(), ContexteCMetier);

            return new[] { _CliDiffusion };
        }

        /// <summary>
        /// Retourne le no
        /// </summary>
        public long? NoCliDiffusion { get { return (long?)_CliDiffusion["no_clidiffusion"]; } }

        /// <summary>
        /// Retourne le libelle
        /// </summary>
        public string Libelle
        {
            get { return (string)_CliDiffusion["libelle"]; }
            // The name is stored trimmed and lower-cased, so a null value throws here.
            set { _CliDiffusion["libelle"] = value.Trim().ToLower(); }
        }

        /// <summary>
        /// Liste de diffusion protègé ?
        /// </summary>
        public bool Protected
        {
            get { return (bool)_CliDiffusion["protected"]; }
            internal set { _CliDiffusion["protected"] = value; }
        }

        /// <summary>
        /// Canal de la liste de diffusion
        /// </summary>
        public CanalDeDiffusion Canal
        {
            get { return (CanalDeDiffusion)_CliDiffusion["canal"]; }
            set { _CliDiffusion["canal"] = (int)value; }
        }

        /// <summary>
        /// Tag associé à la liste de diffusion
        /// </summary>
        public string TagMeta
        {
            get { return (string)_CliDiffusion["tagmeta"]; }
            internal set { _CliDiffusion["tagmeta"] = value; }
        }

        /// <summary>
        /// Each code is a distinct power of two, so the codes can be combined as flags.
        /// </summary>
        [ErreurAttribut(@"1 : Le nom n'est pas défini
                          2 : Le canal n'est pas correcte, il doit être différent de aucun
                          4 : La liste de diffusion est protégée")]

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> Re = new List<int>();

            if (Libelle == null || Libelle == "")
                Re.Add(1);
            // The raw column is checked for null first, so the Canal cast is not reached on an
            // empty value.
            if (_CliDiffusion["canal"] == null || Canal == CanalDeDiffusion.Aucun)
                Re.Add(2);
            // Protected lists may only be saved by the import, which sets _Importation.
            if (Protected && !_Importation)
                Re.Add(4);

            return Re;
        }

        /// <summary>
        /// Load a list to diffusion metier
        /// </summary>
        /// <param name="Contexte">Contexte metier</param>
        /// <param name="No_CliDiffusion">id of liste</param>
        /// <returns>List to diffusion metier</returns>
        public static MetierCliDiffusion LoadFromCliDiffusion(ContexteMetier Contexte, Int64 No_CliDiffusion)
        {
            MetierCliDiffusion Re = new MetierCliDiffusion();

            // The id is a number, so it is formatted straight into the filter.
            Re.Load(Contexte, new ChampWhere("clidiffusion", string.Format("clidiffusion.no_clidiffusion = {0}", No_CliDiffusion)));

            return Re;
        }


        /// <summary>
        /// Load a list to diffusion metier
        /// </summary>
        /// <param name="Contexte">Contexte metier</param>
        /// <param name="TagMeta">tag</param>
        /// <returns>List to diffusion metier</returns>
        public static MetierCliDiffusion LoadFromTagMeta(ContexteMetier Contexte, string TagMeta)
        {
            MetierCliDiffusion Re = new MetierCliDiffusion();

            // Single quotes are doubled so the tag can sit inside the SQL literal.
            Re.Load(Contexte, new ChampWhere("clidiffusion", string.Format("clidiffusion.tagmeta = '{0}'", TagMeta?.Replace("'", "''"))));
            // A load that matched no row leaves the object in creation state, so null is returned
            // instead of a blank list.
            if (Re.IsCreation())
                return null;

            return Re;
        }

        /// <summary>
        /// Permet de connaitre si la list est une liste par defaut du produit
        /// </summary>
        /// <returns>Etat de la liste</returns>
        public bool IsListDefaut()
        {
            if (NoCliDiffusion == null)
                return false;

            return IsListDefaut(NoCliDiffusion.Value);
        }

        /// <summary>
        /// Permet de connaitre si la list est une liste par defaut du produit
        /// </summary>
        /// <param name="No_CliDiffusion">id de la liste de diffusion</param>
        /// <returns>Etat de la liste</returns>
        public static bool IsListDefaut(long No_CliDiffusion)
        {
            // Default product lists use fixed ids that are multiples of 16384, from 16384 to
            // 81920.
            if (No_CliDiffusion == 16384L || No_CliDiffusion == 32768L ||
                No_CliDiffusion == 49152L || No_CliDiffusion == 65536L || No_CliDiffusion == 81920L)
                return true;

            return false;
        }

        /// <summary>
        /// Classe représentant une liste de diffusion pour le client
        /// </summary>
        [Description("Liste de diffusion client")]
        public class Diffusion
        {
            /// <summary>
            /// Le nom de la liste
            /// </summary>
            [Description("Nom de la liste")]
            public string Libelle;
            /// <summary>
            /// Canal de la liste de diffusion
            /// </summary>
            [Description("Canal de diffusion")]
            public CanalDeDiffusion Canal;
            /// <summary>
            /// Id unique de la liste de diffusion
            /// </summary>
            [Description("Clé primaire de la list de diffusion")]
            public long? NoCliDiffusion;
            /// <summary>
            /// Etat de la list de diffusion
            /// </summary>
            [Description("Etat de quarantaine")]
            public bool? Quarantaine;
            /// <summary>
            /// Date en UTC de la dernière modification
            /// </summary>
            [Description("Date en UTC de la dernière modification")]
            public DateTime? LastModif;

            /// <summary>
            /// Load a list to diffusion specific client
            /// </summary>
            /// <param name="ContexteMetier">Contexte metier</param>
            /// <param name="DateModif">Date de dernière modification</param>
            /// <returns>List of class liste de diffussion</returns>
            public static List<Diffusion> Load(ContexteMetier ContexteMetier, DateTime? DateModif = null)
            {
                // With no date given, the 1900 floor returns every list, including quarantined
                // ones.
                if (DateModif == null) DateModif = new DateTime(1900, 1, 1);

                List<Diffusion> Re = new List<Diffusion>();

                // Times are truncated to the second so a stored value with fractions still matches
                // a cutoff passed with whole seconds.
                string Sql = string.Format(@"SELECT c.libelle, c.canal, c.no_clidiffusion, c.quarantaine != 0, c.t_lastmodif
FROM  clidiffusion as c
WHERE date_trunc('seconds', c.t_lastmodif) >= '{0}'
ORDER BY no_clidiffusion", StringSQL.FormatSQLDateTime(DateModif.Value));

                ContexteMetier.SQLReader(Sql, data =>
                {
                    int index = 0;
                    // The read order follows the SELECT column order, and quarantaine is already
                    // converted to a boolean by the SQL.
                    Re.Add(new Diffusion() { Libelle = data.DataReader.GetString(index++), Canal = (CanalDeDiffusion)data.DataReader.GetInt32(index++), NoCliDiffusion = data.DataReader.GetInt64(index++), Quarantaine = data.DataReader.GetBoolean(index++), LastModif = data.DataReader.GetDateTime(index++) });
                });

                return Re;
            }

            /// <summary>
            /// Upserts central lists locally, keyed by a tag built from the central id and the
            /// server licence id. Returns true if any save failed, and keeps going after a failure.
            /// </summary>
            public static bool Importation(ContexteMetier ContexteMetier, List<Diffusion> diffusions, MetaCentral.EtatServeur EtatServeur)
            {
                bool hadmastererror = false;

                ContexteMetier.Logs.Info("Importation des listes de diffusion : " + diffusions.Count());
                foreach (var element in diffusions)
                {
                    // Default lists are skipped; NoCliDiffusion must not be null here, or .Value
                    // throws.
                    if (!IsListDefaut(element.NoCliDiffusion.Value))
                    {
                        var dest = MetierCliDiffusion.LoadFromTagMeta(ContexteMetier, MetaCentral.GetTag(element.NoCliDiffusion, EtatServeur.ServeurLicenceID));

                        if (dest == null)
                        {
                            dest = new MetierCliDiffusion();
                            dest.TagMeta = MetaCentral.GetTag(element.NoCliDiffusion, EtatServeur.ServeurLicenceID);
                        }

                        dest.Libelle = element.Libelle;
                        // Imported lists are marked protected, so local edits later fail check
                        // code 4.
                        dest.Protected = true;
                        dest.Canal = element.Canal;

                        // This lets the protected list pass ListCheckData during the save.
                        dest._Importation = true;

                        // Have to use a try/catch because some list can already be duplicate
                        try
                        {
                            ContexteMetier.Logs.Info("Importation de la liste de diffusion : " + element.NoCliDiffusion);
                            dest.Sauvegarde(ContexteMetier, false);
                        }
                        catch (Exception ex)
                        {
                            ContexteMetier.Logs.Error(ex);
                            hadmastererror = true;
                        }
                    }
                }

                return hadmastererror;
            }
        }
    }
}
