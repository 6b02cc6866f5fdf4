namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt
    {
        /// <summary>
        /// The side of a store movement as its rows carry it (mvtmagasin.typeent, copied on the
        /// lines as mvtdet.t_typeent), as the time-based PAMP recalculation (MetierPATemporel)
        /// names it. Emission and Reception are the TypeRealMvt values written by the transfers
        /// (EmissionStock 64, ReceptionStock 128). ReceptionCloneDirecte is the receiving side
        /// written as a direct clone of its emission, priced again from the receiving store's
        /// average: this version writes the receivers of direct transfers as ReceptionStock, so
        /// it has a value of its own that no movement of this version writes (the recalculation
        /// then reads no such row, and does not count a reception twice).
        /// </summary>
        public enum TypeEnt
        {
            Emission = TypeRealMvt.EmissionStock,
            Reception = TypeRealMvt.ReceptionStock,
            ReceptionCloneDirecte = TypeRealMvt.ReceptionStock + 1,
        }
    }
}
