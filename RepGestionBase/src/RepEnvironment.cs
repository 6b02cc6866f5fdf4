using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// L'environnement d'exécution des contextes métier : connexions, paramètres de l'utilisateur,
    /// site (NUR, magasin), licence.
    /// </summary>
    public partial class RepEnvironment
    {
        /// <summary>
        /// Environnement courant du programme (fixé au démarrage).
        /// </summary>
        public static RepEnvironment Current;

        public ISqlConnectionsPool Pool;

        public IParamsValues UserParams;

        /// <summary>
        /// Numéro d'unité de réplication du site : les 14 bits de poids faible des clés allouées ici.
        /// </summary>
        public long NUR;

        /// <summary>
        /// Magasin du poste.
        /// </summary>
        public long NoMagasin = 16384;

        /// <summary>
        /// Vrai sur le serveur central (TLR) : seuls les traitements TLR y tournent.
        /// </summary>
        public bool IsTLR = true;

        /// <summary>
        /// L'hôte qui fait tourner les tâches (démon sans fenêtre, ou le programme) : dossier des
        /// fichiers de travail des tâches.
        /// </summary>
        public RepDaemon Daemon = new RepDaemon();

        public IOLicence.IOLicence IOLicence;

        /// <summary>
        /// Vrai si l'utilisateur a le droit ADMIN.
        /// </summary>
        public bool IsAdmin;

        /// <summary>
        /// Magasins que l'utilisateur voit quand la segmentation par magasin est active (vide :
        /// pas de segmentation, tous les magasins).
        /// </summary>
        public System.Collections.Generic.List<long> MagasinsSegmentation = new System.Collections.Generic.List<long>();

        public RepEnvironment() { }

        public RepEnvironment(ISqlConnectionsPool Pool, IParamsValues UserParams)
        {
            this.Pool = Pool;
            this.UserParams = UserParams;
            // The session's reference tables are read from this environment's database.
            if (UserParams is ParamsValues pv && Pool != null) pv.SystemCache = new TemplateObjet.SystemCaches.SystemCache(Pool);
        }

        public RepEnvironment Clone() => (RepEnvironment)MemberwiseClone();
    }
}
