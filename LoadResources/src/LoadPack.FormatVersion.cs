using System;

namespace LoadResources
{
    public static partial class LoadPack
    {
        /// <summary>string.Format of the translated format with the given format provider.</summary>
        public static string StringFormat(IFormatProvider Provider, string format, params object[] args) => StringLangFormat(Provider, format, args);

        /// <summary>A version packed in one number by GetVersionLong (16 bits per part).</summary>
        public static Version GetVersion(long Version)
        {
            return new Version((int)((Version >> 48) & 0xFFFF), (int)((Version >> 32) & 0xFFFF), (int)((Version >> 16) & 0xFFFF), (int)(Version & 0xFFFF));
        }
    }
}
