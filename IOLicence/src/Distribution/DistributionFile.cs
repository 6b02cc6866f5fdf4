using System.IO;

namespace IOLicence.Distribution
{
    /// <summary>
    /// Data distributed by the maker (label templates...) in an archive signed with the maker's
    /// key. The signature key is not in this repository, so no archive can be authenticated and
    /// every import is refused.
    /// </summary>
    public partial class DistributionFile<T> where T : class
    {
        /// <summary>The data of the archive</summary>
        public T Data { get; protected set; }

        /// <summary>
        /// Reads a signed archive. Refused here: the maker's signature cannot be checked without
        /// its key, and an unauthenticated archive is never accepted.
        /// </summary>
        public static T ImportFromStdAuthArchiveXml(Stream archive)
        {
            throw new logger.UEG_Exception(logger.ErrorsLibrary.ArchiveNonAuthentifiee,
                LoadResources.LoadPack.Translate("Archive non authentifiée : la signature de l'éditeur ne peut pas être vérifiée"));
        }
    }
}
