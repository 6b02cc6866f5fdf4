namespace RepCommon
{
    /// <summary>
    /// Volume unit in which a volume-sold model's sizes are read or written
    /// (see ConvertionMetrique.NormalisationValeur). The stored integers are cubic centimetres.
    /// </summary>
    public enum UniteVolume
    {
        Mètre_Cube = 0,
        Pouce_Cube = 1,
    }
}
