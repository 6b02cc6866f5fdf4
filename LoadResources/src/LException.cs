using System;

namespace LoadResources
{
    /// <summary>An error whose message is a translated text, formatted with its values.</summary>
    [Serializable]
    public partial class LException : Exception
    {
        public LException(string Format, params object[] Args) : base(LoadPack.StringFormat(Format, Args)) { }
        public LException(Exception Inner, string Format, params object[] Args) : base(LoadPack.StringFormat(Format, Args), Inner) { }
    }
}
