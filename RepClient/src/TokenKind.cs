namespace RepClient
{
    /// <summary>
    /// Kinds of profile a user's ProfilToken names (RepUser.ProfilToken): Support is the profile
    /// of the support staff of a store, who may only work on the sales days of their own store.
    /// </summary>
    public static class TokenKind
    {
        public const string Support = "Support";
    }
}
