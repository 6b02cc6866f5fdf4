using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ dont la valeur est calculée au moment où l'insertion est appliquée (numéro suivant,
    /// code...), à partir des autres champs de la ligne insérée.
    /// </summary>
    public abstract partial class AutoCalcul : Field
    {
        protected AutoCalcul(string Name) : base(Name, null) { }

        /// <summary>
        /// La valeur de la colonne pour la ligne insérée dans Table avec ces champs.
        /// </summary>
        public abstract object Calculer(ExecutionReplication X, string Table, IList<Field> Champs);

        /// <summary>
        /// Valeur calculée lors de la dernière application.
        /// </summary>
        public object Calcule { get; protected set; }

        public override object GetValeur() => Calcule;
    }
}
