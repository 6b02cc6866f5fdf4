using System.IO;

namespace LoadResources
{
    /// <summary>
    /// Product texts and images of the program (h2 part: the members the start and the About
    /// window read; the others are in LoadPack.cs).
    /// </summary>
    public static partial class LoadPack
    {
        /// <summary>Folder of the program (where Polaris.exe and its plug-ins lie).</summary>
        public static string ProgramFolder
        {
            get { return Path.GetDirectoryName(typeof(LoadPack).Assembly.Location); }
        }
    }
}
