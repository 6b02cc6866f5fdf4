using System;
using System.IO;
using System.Threading;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// The host running scheduled tasks without a window (the daemon): where its tasks put their
    /// working files.
    /// </summary>
    public partial class VNWDaemon
    {
        static long _Counter;

        /// <summary>Folder of the temporary files (created when missing)</summary>
        public string TmpFolder { get; set; } = Path.Combine(Path.GetTempPath(), "polaris");

        /// <summary>A new, unused temporary file name in the daemon's folder (the file is not created).</summary>
        public string GetNewTmpFilename()
        {
            Directory.CreateDirectory(TmpFolder);
            for (; ; )
            {
                string f = Path.Combine(TmpFolder, string.Format("tmp-{0:yyyyMMddHHmmss}-{1}-{2}.tmp", DateTime.Now, System.Diagnostics.Process.GetCurrentProcess().Id, Interlocked.Increment(ref _Counter)));
                if (!File.Exists(f)) return f;
            }
        }
    }
}
