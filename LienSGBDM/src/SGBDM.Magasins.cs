namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>The stores of the program's database (read through ListeConnexions).</summary>
        public static readonly InfosReaders.InfosMagasins Magasins = new InfosReaders.InfosMagasins(() => ListeConnexions);
    }
}
