using System.IO;

namespace TemplateObjet.objets
{
    /// <summary>File helpers of the tasks.</summary>
    public static partial class IOPlus
    {
        /// <summary>Deletes the folder and all it holds (read-only files too); nothing if absent.</summary>
        public static void DeleteDossier(string Chemin)
        {
            if (!string.IsNullOrEmpty(Chemin) && Directory.Exists(Chemin))
                DeleteDossier(new DirectoryInfo(Chemin));
        }

        public static void DeleteDossier(DirectoryInfo Dossier)
        {
            if (Dossier == null || !Dossier.Exists) return;
            foreach (FileInfo f in Dossier.GetFiles("*", SearchOption.AllDirectories))
                f.IsReadOnly = false;
            Dossier.Delete(true);
        }
    }
}
