namespace ImpressionDirect
{
    /// <summary>
    /// Un pilote d'impression directe (ticket Epson, étiquettes Eltron/Zebra, édition de saisie de
    /// codes barres) : il reçoit le contexte et ses données propres (vente, options de bons...).
    /// </summary>
    public interface IEditPort
    {
        void Print(RepGestionBase.ContexteMetier ContexteMetier, params object[] donnees);
    }
}
