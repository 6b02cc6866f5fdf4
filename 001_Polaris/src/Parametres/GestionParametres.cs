using System;
using System.Collections.Generic;
using PlugIns;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Polaris.Parametres
{
    /// <summary>
    /// Les paramètres du programme : l'arbre de tous les plug-ins (SetParamsList), les valeurs
    /// gardées en base pour ce poste et son magasin, données à chaque plug-in (ApplyParams) au
    /// démarrage et après chaque changement.
    /// </summary>
    public static class GestionParametres
    {
        /// <summary>
        /// Catégories que les plug-ins emploient comme parents sans les déclarer : l'hôte les déclare.
        /// </summary>
        static readonly string[][] CategoriesHote =
        {
            new[] { "", "System", "Système" },
            new[] { "", "Theme", "Thème" },
            new[] { "", "Magasins", "Magasins" },
            new[] { "", "OptionsServices", "Services" },
            new[] { "", "OptionsListes", "Listes" },
            new[] { "", "VReport", "Éditions" },
            new[] { "", "ParamHardware", "Matériel" },
        };

        public static ParamsSet Set { get; private set; } = new ParamsSet();

        public static ParamsValues Valeurs { get; private set; }

        public static long NoMagasin { get; private set; } = 16384;

        public static string Poste { get; private set; } = Environment.MachineName;

        /// <summary>
        /// Plug-ins qui ont refusé leurs valeurs (nom : erreur), au dernier ApplyParams.
        /// </summary>
        public static List<string> Erreurs { get; } = new List<string>();

        /// <summary>
        /// Construit l'arbre des paramètres des plug-ins chargés, lit les valeurs et les applique ;
        /// les valeurs deviennent les paramètres de l'utilisateur de l'environnement.
        /// </summary>
        public static ParamsValues Initialiser(RepEnvironment Environnement, long NoMagasin, string Poste, string NoProfil = "16384", string Username = "")
        {
            GestionParametres.NoMagasin = NoMagasin;
            GestionParametres.Poste = string.IsNullOrEmpty(Poste) ? Environment.MachineName : Poste;
            var set = new ParamsSet();
            foreach (var c in CategoriesHote) set.AddCategory(new ParamCategory(c[0], c[1], c[2], ""));
            foreach (Plugin p in PluginManager.Plugins)
            {
                set.CurrentOwner = p.Name;
                try
                {
                    p.SetParamsList(set);
                }
                catch (Exception e)
                {
                    Erreurs.Add(p.Name + " : " + e.Message);
                }
            }
            set.CurrentOwner = "";
            foreach (string orpheline in new List<string>(set.CategoriesOrphelines()))
                set.AddCategory(new ParamCategory("", orpheline, orpheline, ""));
            Set = set;
            Valeurs = new ParamsValues(set) { No_Profil = NoProfil, Username = Username ?? "", No_Magasin = NoMagasin.ToString(), SystemCache = new TemplateObjet.SystemCaches.SystemCache(Environnement.Pool) };
            Environnement.UserParams = Valeurs;
            Recharger(Environnement);
            return Valeurs;
        }

        static ContexteMetier Contexte(RepEnvironment Environnement) => new ContexteMetier(new ProgressTraitment(), Environnement);

        /// <summary>
        /// Relit les valeurs en base puis les donne à chaque plug-in.
        /// </summary>
        public static void Recharger(RepEnvironment Environnement)
        {
            using (var ctx = Contexte(Environnement))
            {
                Valeurs.SetStored(new ParamsStockage(ctx, NoMagasin, Poste).Lire());
                // Filtres de données imposés par le profil de l'utilisateur (filtres de session, 008).
                long noProfil;
                List<string> filtre = long.TryParse(Valeurs.No_Profil, out noProfil)
                    ? ctx.SqlList<string>("SELECT filtre_xml FROM profil WHERE no_profil = {0}", noProfil) : new List<string>();
                Valeurs.XmlFilter = filtre.Count > 0 && filtre[0] != null ? filtre[0] : "";
            }
            Appliquer();
        }

        /// <summary>
        /// Donne les valeurs à chaque plug-in (ApplyParams).
        /// </summary>
        public static void Appliquer()
        {
            Erreurs.Clear();
            foreach (Plugin p in PluginManager.Plugins)
            {
                try
                {
                    p.ApplyParams(Valeurs);
                }
                catch (Exception e)
                {
                    Erreurs.Add(p.Name + " : " + e.Message);
                }
            }
            // Les valeurs sont celles de l'utilisateur courant, et le catalogue des filtres de
            // données (008) se reconstruit sur elles (catégories, propriétés, classification).
            Parametre.CurrentUser.Init(Valeurs, Valeurs.Username);
            try
            {
                Filters.FilterComponent.ReconstructBuildinCategories(Valeurs);
            }
            catch (Exception e)
            {
                Erreurs.Add("Filters : " + e.Message);
            }
        }

        /// <summary>
        /// Garde les valeurs changées (nom -> valeur) à leur lieu en une transaction, relit et
        /// applique.
        /// </summary>
        public static void Enregistrer(RepEnvironment Environnement, IDictionary<string, object> Changements)
        {
            if (Changements.Count == 0) return;
            using (var ctx = Contexte(Environnement))
                new ParamsStockage(ctx, NoMagasin, Poste).Ecrire(Set, Changements);
            Recharger(Environnement);
        }
    }
}
