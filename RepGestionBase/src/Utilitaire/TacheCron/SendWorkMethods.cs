using System;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Ways a scheduled task delivers its files (SendWorkControl, CronTache.SendFiles): into a
    /// folder, to an FTP (or web) address, or by e-mail. Flags, so that a settings control can
    /// offer only some of them.
    /// </summary>
    [Flags]
    public enum SendWorkMethods
    {
        File = 1,
        Ftp = 2,
        EMail = 4,
    }
}
