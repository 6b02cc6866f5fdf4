using System;
using System.Collections.Generic;

namespace RepGestionBase.Utilitaire
{
    /// <summary>
    /// Traitements périodiques que rien d'autre n'appelle (scan des alertes, purge, vues
    /// matérialisées...) : chaque partie inscrit les siens, le démon (--daemon) les passe tous à
    /// chaque tour, dans l'ordre d'inscription.
    /// </summary>
    public static partial class TraitementsPeriodiques
    {
        static readonly List<KeyValuePair<string, Action<ContexteReplicateur>>> _Liste = new List<KeyValuePair<string, Action<ContexteReplicateur>>>();

        /// <summary>
        /// Inscrit un traitement (un second du même nom le remplace).
        /// </summary>
        public static void Ajouter(string Nom, Action<ContexteReplicateur> Traitement)
        {
            lock (_Liste)
            {
                _Liste.RemoveAll(kv => kv.Key == Nom);
                _Liste.Add(new KeyValuePair<string, Action<ContexteReplicateur>>(Nom, Traitement));
            }
        }

        public static KeyValuePair<string, Action<ContexteReplicateur>>[] Liste
        {
            get { lock (_Liste) return _Liste.ToArray(); }
        }
    }
}
