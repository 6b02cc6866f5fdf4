using System;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    // s2prn part: the transfer entries of a barcode terminal's download (014 ComPortable).
    public partial class MetierMvt
    {
        /// <summary>
        /// Header of a transfer entry by barcodes (enttrabar) from the sending store to the
        /// receiving one, with its first line; written with maj = -1 (download in progress).
        /// </summary>
        public static Instruction EntTraBar(string Libelle, string Collection, DateTime Date, decimal CoefPa, TypeUniversalMvt SousType, string Code, int Qte, string No_MagasinEmetteur, string No_MagasinRecepteur)
        {
            var ent = new InstructionInsert("enttrabar", new Field("libelle", Libelle ?? ""),
                new Field("no_collection", string.IsNullOrEmpty(Collection) ? Field.Nil : Collection),
                new Field("date", Date), new Field("coef_pa", CoefPa), new Field("soustype", (int)SousType), new Field("maj", -1),
                new Field("no_magasin", string.IsNullOrEmpty(No_MagasinEmetteur) ? Field.Nil : No_MagasinEmetteur));
            ent.Instructions.Add(TraCode(Code, Qte, No_MagasinEmetteur, No_MagasinRecepteur, ""));
            return ent;
        }

        /// <summary>
        /// A code of a transfer entry: no_magasin is the receiving store, no_magasinlien the sending
        /// one (no header number: the header sent with it).
        /// </summary>
        public static Instruction TraCode(string Code, int Qte, string No_MagasinEmetteur, string No_MagasinRecepteur, string No_EntTraBar)
        {
            return new InstructionInsert("tracode", new Field("code", Code ?? ""), new Field("qte_d", Qte),
                new Field("no_magasin", string.IsNullOrEmpty(No_MagasinRecepteur) ? Field.Nil : No_MagasinRecepteur),
                new Field("no_magasinlien", string.IsNullOrEmpty(No_MagasinEmetteur) ? Field.Nil : No_MagasinEmetteur),
                string.IsNullOrEmpty(No_EntTraBar) ? null : new Field("no_enttrabar", No_EntTraBar));
        }
    }
}
