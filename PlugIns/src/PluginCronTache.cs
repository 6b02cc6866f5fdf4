using System;
using System.Linq;
using IOLicence;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase.Utilitaire.TacheCron;

namespace PlugIns
{
    /// <summary>
    /// Une tâche planifiée offerte par un plug-in : son libellé, sa classe (CronTache), le nom du
    /// contrôle qui règle ses arguments ("Espace.Classe, Assembly" ou "Espace.Classe" ; "" : pas de
    /// réglage), sa catégorie dans l'écran des tâches et les droits pour la régler.
    /// </summary>
    public partial class PluginCronTache : PluginEntry
    {
        public readonly Type TacheType;

        public readonly string ConfControl;

        public readonly string Categorie;

        public PluginCronTache(string Label, Type TacheType, string ConfControl, params CSTRights[] Rights)
            : this(Label, TacheType, ConfControl, "", Rights) { }

        public PluginCronTache(string Label, Type TacheType, string ConfControl, string Categorie, params CSTRights[] Rights)
            : base("", Label, Rights)
        {
            this.TacheType = TacheType;
            this.ConfControl = ConfControl ?? "";
            this.Categorie = Categorie ?? "";
        }

        /// <summary>
        /// Une instance neuve de la tâche, avec son libellé.
        /// </summary>
        public CronTache CreateTache()
        {
            var t = (CronTache)Activator.CreateInstance(TacheType, true);
            t.Libelle = Label;
            return t;
        }

        /// <summary>
        /// Le type du contrôle de réglage (null si la tâche n'en a pas ou s'il est introuvable).
        /// </summary>
        public Type GetConfControlType()
        {
            return TrouveType(ConfControl);
        }

        /// <summary>
        /// Le contrôle de réglage (null si aucun).
        /// </summary>
        public ICronConfControl CreateConfControl()
        {
            Type t = GetConfControlType();
            return t == null ? null : Activator.CreateInstance(t, true) as ICronConfControl;
        }

        /// <summary>
        /// Cherche un type par "Espace.Classe, Assembly" (l'assembly est chargée depuis le dossier
        /// du programme si besoin) ou par "Espace.Classe" dans les assemblies chargées.
        /// </summary>
        public static Type TrouveType(string Nom)
        {
            if (string.IsNullOrWhiteSpace(Nom)) return null;
            string[] parts = Nom.Split(',').Select(s => s.Trim()).ToArray();
            Type t = null;
            try { t = Type.GetType(string.Join(", ", parts), false); } catch { }
            if (t != null) return t;
            if (parts.Length > 1)
            {
                try
                {
                    string f = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, parts[1] + ".dll");
                    var a = System.IO.File.Exists(f) ? System.Reflection.Assembly.LoadFrom(f) : System.Reflection.Assembly.Load(parts[1]);
                    t = a.GetType(parts[0], false);
                    if (t != null) return t;
                }
                catch { }
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    t = a.GetType(parts[0], false);
                    if (t != null) return t;
                }
                catch { }
            }
            return null;
        }
    }
}
