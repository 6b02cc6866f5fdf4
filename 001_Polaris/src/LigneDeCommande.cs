using System;
using System.IO;
using Polaris.Taches;
using RepGestionBase;

namespace Polaris
{
    /// <summary>
    /// Les lancements sans fenêtre : --tache "libellé" (une tâche planifiée, son message écrit),
    /// --maj NOM "args" (un traitement de mise à jour), --daemon (le service : à chaque tour, les
    /// tâches actives dues et les traitements périodiques ; un tour par DemonIntervalle secondes,
    /// jusqu'à son arrêt ou DemonTours tours). Program.Main les appelle une fois la base connectée et les
    /// plug-ins chargés (RepEnvironment.Current prêt).
    /// </summary>
    public static class LigneDeCommande
    {
        /// <summary>
        /// Vrai si les arguments demandent un lancement sans fenêtre.
        /// </summary>
        public static bool EstCommande(string[] Args)
        {
            foreach (string a in Args ?? new string[0])
                if (a == "--tache" || a == "--maj" || a == "--daemon") return true;
            return false;
        }

        /// <summary>
        /// Le lancement sans fenêtre complet : connexion, utilisateur, plug-ins, environnement et
        /// paramètres, puis la commande. Rend le code de sortie.
        /// </summary>
        public static int Lancer(string[] Args, Reglages Reglages)
        {
            try
            {
                Demarrage.Connecter(Reglages);
                Demarrage.ChargerUtilisateur(Reglages.Utilisateur);
                Demarrage.ChargerPlugins(Reglages, null);
                EnvironnementProgramme.Preparer(Demarrage.Pool);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            return Executer(Args, null, null, Reglages);
        }

        /// <summary>
        /// Exécute la commande ; rend le code de sortie (0 : sans erreur).
        /// </summary>
        public static int Executer(string[] Args, TextWriter Sortie = null, RepEnvironment Environnement = null, Reglages Reglages = null)
        {
            Sortie = Sortie ?? Console.Out;
            Environnement = Environnement ?? RepEnvironment.Current;
            int i = Array.FindIndex(Args, a => a == "--tache" || a == "--maj" || a == "--daemon");
            try
            {
                switch (Args[i])
                {
                    case "--tache":
                        {
                            if (i + 1 >= Args.Length) throw new ArgumentException("--tache \"libellé\"");
                            var r = GestionTaches.Executer(Environnement, Args[i + 1]);
                            Sortie.WriteLine(r.Message);
                            return r.IsError ? 1 : 0;
                        }
                    case "--maj":
                        {
                            if (i + 1 >= Args.Length) throw new ArgumentException("--maj NOM \"args\"");
                            var info = GestionTaches.ExecuterMAJ(Environnement, Args[i + 1], i + 2 < Args.Length ? Args[i + 2] : "");
                            Sortie.WriteLine(info?.ToString() ?? "");
                            return info != null && info.HasErrors ? 1 : 0;
                        }
                    default:
                        {
                            Reglages = Reglages ?? Reglages.Load();
                            int erreurs = 0;
                            for (int tour = 1; Reglages.DemonTours <= 0 || tour <= Reglages.DemonTours; tour++)
                            {
                                if (tour > 1) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Reglages.DemonIntervalle));
                                Sortie.WriteLine("-- " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                foreach (var r in GestionTaches.PassageDemon(Environnement))
                                {
                                    Sortie.WriteLine((r.Item2 ? "ERREUR " : "") + r.Item1 + (r.Item3 != "" ? " : " + r.Item3 : ""));
                                    if (r.Item2) erreurs++;
                                }
                                Sortie.Flush();
                            }
                            return erreurs > 0 ? 1 : 0;
                        }
                }
            }
            catch (Exception e)
            {
                Sortie.WriteLine(e.Message);
                return 2;
            }
        }
    }
}
