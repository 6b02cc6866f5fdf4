using logger;

namespace TemplateObjet.API
{
    /// <summary>
    /// Accès aux résumés de journaux.
    /// </summary>
    public static partial class SUlogInfo
    {
        public static ULogInfo GetUlogInfo(ULog Log) => new ULogInfo(Log);
    }
}
