namespace norteRo.Metier.BaseSetup
{
    /// <summary>Kind of a picture of a store (magasinphoto.type): its logo is kind 0.</summary>
    public enum LogoMagasin
    {
        Logo = 0,
    }
}
