using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// A store with its place in the lists: written as PMagasin writes it (the place only
        /// orders the lists).
        /// </summary>
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform Transform, int Ordre, int Code, object Nom, object Ville, object Societe)
        {
            return PMagasin(UserParams, Transform, Code, Nom, Ville, Societe);
        }
    }
}
