/*
 * Exception whose fixed message passes through LoadPack.Translate before reaching the base
 * constructor.
 */
using LoadResources;

namespace RepGestionSQL
{
    public class TypeBaseNonSupporter: System.Exception
    {
        public TypeBaseNonSupporter()
            : base(LoadPack.Translate("Type de base de données non supporté"))
        { }
    }
}
