using System;

namespace norteRo.StockMini
{
    /// <summary>
    /// Key of an article line without its store: its critmod (model and colour) and its size.
    /// Two keys with the same numbers are equal, so a key finds its lines in a dictionary.
    /// </summary>
    [Serializable]
    public class ArticleKey : IEquatable<ArticleKey>
    {
        public readonly string NoCritmod;

        public readonly string NoLibTaille;

        public ArticleKey(string NoCritmod, string NoLibTaille)
        {
            this.NoCritmod = NoCritmod ?? "";
            this.NoLibTaille = NoLibTaille ?? "";
        }

        public bool Equals(ArticleKey other)
        {
            return !ReferenceEquals(other, null) && NoCritmod == other.NoCritmod && NoLibTaille == other.NoLibTaille;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ArticleKey);
        }

        public override int GetHashCode()
        {
            return NoCritmod.GetHashCode() * 31 + NoLibTaille.GetHashCode();
        }

        public override string ToString()
        {
            return NoCritmod + "/" + NoLibTaille;
        }
    }
}
