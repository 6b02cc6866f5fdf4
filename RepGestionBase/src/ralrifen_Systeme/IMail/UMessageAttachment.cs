using System.IO;

namespace ralrifen_Systeme.IMail
{
    /// <summary>A file joined to a message (UMessage): its name and its content.</summary>
    public class UMessageAttachment
    {
        public string Nom = "";

        public byte[] Donnees = new byte[0];

        public string MimeType;

        /// <summary>
        /// The attachment of a file, named Nom (the file's name when empty); Supprimer: the file is
        /// deleted once read.
        /// </summary>
        public static UMessageAttachment CreateFromFile(string Fichier, string Nom, string MimeType, bool Supprimer)
        {
            var a = new UMessageAttachment
            {
                Nom = string.IsNullOrEmpty(Nom) ? Path.GetFileName(Fichier) : Nom,
                Donnees = File.ReadAllBytes(Fichier),
                MimeType = MimeType,
            };
            if (Supprimer) File.Delete(Fichier);
            return a;
        }
    }
}
