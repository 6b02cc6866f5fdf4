using TemplateObjet;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// Tâche planifiée dont les arguments sont un objet gardé en XML (_Configuration), saisi par
    /// le contrôle de réglage de la tâche (ICronConfControl).
    /// </summary>
    public abstract partial class CronTacheWithArgs<T> : CronTache where T : SerializableXml<T>, new()
    {
        protected T _Configuration = new T();

        public T Configuration => _Configuration;

        public override void SetArgs(string Args)
        {
            _Configuration = SerializableXml<T>.LoadFromXML(Args);
        }
    }
}
