namespace RepGestionBase.Replication
{
    /// <summary>A number given to a field that can be computed on (new DoubleOp(q) * -1); the field writes its value.</summary>
    public partial class DoubleOp
    {
        public readonly double Valeur;

        public DoubleOp(double Valeur)
        {
            this.Valeur = Valeur;
        }

        public static DoubleOp operator *(DoubleOp Op, double Facteur) => new DoubleOp(Op.Valeur * Facteur);
    }
}
