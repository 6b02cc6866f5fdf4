using System;
using norteRo;

namespace piu_Ventes
{
    /// <summary>
    /// A line to add to the debit of the sale screen, asked from outside the screen (a plug-in,
    /// a touch key): the code searched, the action, the quantity and the price (null: the
    /// article's price).
    /// </summary>
    public class AddVenteEventArgs : EventArgs
    {
        public readonly string Code;
        public readonly QueVeuxTu.TAction TAction;
        public readonly int Qte;
        public readonly decimal? Pv;

        public AddVenteEventArgs(string Code, QueVeuxTu.TAction TAction, int Qte, decimal? Pv)
        {
            this.Code = Code;
            this.TAction = TAction;
            this.Qte = Qte;
            this.Pv = Pv;
        }
    }
}
