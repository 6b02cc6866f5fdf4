using System;
using System.Collections.Generic;
using logger;

namespace TemplateObjet.API
{
    /// <summary>
    /// Summary of a journal returned by a processing to its caller: its lines, and whether it holds
    /// warnings or errors.
    /// </summary>
    [Serializable]
    public partial class ULogInfo
    {
        public string Name = "";
        public List<string> Lignes = new List<string>();
        public bool HasErrors;
        public bool HasWarning;

        public ULogInfo() { }

        /// <summary>The summary of the journal (an empty one for null).</summary>
        public ULogInfo(ULog log)
        {
            if (log == null) return;
            Name = log.Name ?? "";
            foreach (var e in log.Entries)
                if (e.Level != ULog.Level.Debug)
                    Lignes.Add(e.ToString());
            HasErrors = log.HasErrors;
            HasWarning = log.HasWarning;
        }

        public override string ToString() => string.Join(Environment.NewLine, Lignes);
    }
}
