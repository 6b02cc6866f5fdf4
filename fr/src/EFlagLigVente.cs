using System;

namespace fr.obrora.piece
{
    /// <summary>Flags of a sale line (ligvte.flag).</summary>
    [Flags]
    public enum EFlagLigVente
    {
        Aucun = 0,
        /// <summary>The sale was invoiced at the till (invoice made at the debit): not billed again</summary>
        FacturationDebit = 0x01,
    }
}
