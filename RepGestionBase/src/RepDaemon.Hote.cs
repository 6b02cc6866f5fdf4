using NetworkLayer.Utilitaires;

namespace RepGestionBase
{
    /// <summary>
    /// The host running the scheduled tasks (ContexteMetier.Daemon): the daemon without a window,
    /// or the program when a task is run from the tasks screen. Its working files go to the
    /// folder of VNWDaemon.
    /// </summary>
    public partial class RepDaemon : VNWDaemon
    {
    }
}
