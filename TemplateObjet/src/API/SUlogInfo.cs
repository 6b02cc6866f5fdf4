using System;
using System.Linq;
using logger;

namespace TemplateObjet.API
{
    public static partial class SUlogInfo
    {
        /// <summary>The summary of the journal (empty for null).</summary>
        public static ULogInfo GetUlogInfo(this ULog Log) => new ULogInfo(Log);

        /// <summary>
        /// Where to read the journal, for a result message: its name and its warning and error
        /// lines ("" when it holds none).
        /// </summary>
        public static string GetLien(ULog log)
        {
            if (log == null) return "";
            var lines = log.Entries.Where(e => e.Level >= ULog.Level.Warning).Select(e => e.ToString()).ToArray();
            if (lines.Length == 0) return "";
            return LoadResources.LoadPack.StringFormat("Journal «{0}» :", log.Name) + Environment.NewLine + string.Join(Environment.NewLine, lines);
        }
    }
}
