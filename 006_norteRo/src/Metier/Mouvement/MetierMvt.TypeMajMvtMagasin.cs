namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt
    {
        /// <summary>
        /// Update state of a store movement (mvtmagasin.maj) as the invoicing reads it: Valid is a
        /// validated movement (OpMaj.Validée, maj = 2), the only ones that are invoiced.
        /// </summary>
        public enum TypeMajMvtMagasin
        {
            Valid = RepCommon.OpMaj.Validée,
        }
    }
}
