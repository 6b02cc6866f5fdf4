using System;

namespace ManagedReports.Cron
{
    /// <summary>
    /// Report settings of a scheduled task that prints documents: the name of the file written,
    /// where {y} {m} {d} {h} {i} take the year, month, day, hour and minute of the run.
    /// </summary>
    [Serializable]
    public class CronArgsReport
    {
        public string Name = "";
    }
}
