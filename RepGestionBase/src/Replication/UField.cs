namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ de mise à jour relative : avec l'opérateur "+" (ou "-") la colonne reçoit
    /// colonne + valeur (NULL compté 0) ; sans opérateur elle reçoit la valeur.
    /// </summary>
    public partial class UField : Field
    {
        public readonly string Operateur;

        /// <summary>
        /// Valeur de départ de la colonne quand elle est NULL ("" : 0).
        /// </summary>
        public readonly string Defaut;

        public UField(string Name, object Value) : this(Name, Value, "", "") { }

        public UField(string Name, object Value, string Operateur) : this(Name, Value, Operateur, "") { }

        public UField(string Name, object Value, string Operateur, string Defaut) : base(Name, Value)
        {
            this.Operateur = Operateur ?? "";
            this.Defaut = Defaut ?? "";
        }

        public bool IsRelatif => Operateur == "+" || Operateur == "-";
    }
}
