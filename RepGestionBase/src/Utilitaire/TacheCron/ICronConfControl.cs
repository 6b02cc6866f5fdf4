namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Contrôle de réglage d'une tâche planifiée (nommé par le texte de son PluginCronTache) :
    /// l'écran des tâches lui donne les arguments gardés (LoadFromString) et garde ce qu'il rend
    /// (SaveToString) ; PostData est appelé après l'enregistrement, avec le profil de la tâche.
    /// </summary>
    public interface ICronConfControl
    {
        void LoadFromString(string XML);

        string SaveToString();

        void PostData(string NoProfil);
    }
}
