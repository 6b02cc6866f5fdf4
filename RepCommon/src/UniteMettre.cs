namespace RepCommon
{
    /// <summary>
    /// Length unit in which a model's sizes (volume, sale/purchase size) are read or written
    /// (see ConvertionMetrique.NormalisationValeur). The stored integers are centimetres.
    /// </summary>
    public enum UniteMettre
    {
        Centimetre = 0,
        Metre = 1,
    }
}
