using System;

namespace TemplateObjet
{
    /// <summary>
    /// Raised when a processing is cancelled (by the user or by the code). A silent cancel is not
    /// reported to the user.
    /// </summary>
    [Serializable]
    public partial class CancelException : Exception
    {
        public readonly bool Silent;

        public CancelException() : this(false) { }

        public CancelException(bool Silent) : base(LoadResources.LoadPack.Translate("Traitement annulé"))
        {
            this.Silent = Silent;
        }

        public CancelException(string Message, bool Silent = false) : base(Message)
        {
            this.Silent = Silent;
        }
    }
}
