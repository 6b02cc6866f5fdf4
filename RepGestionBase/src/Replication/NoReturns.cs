using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Réponse du réplicateur à un envoi : code (250 = appliqué), clés allouées dans l'ordre des
    /// insertions, nombre de lignes touchées.
    /// </summary>
    public partial class NoReturns
    {
        public int AnswerCode = ExecutionReplication.CodeOK;

        public string Message = "";

        public readonly List<MagicField> ListMagic = new List<MagicField>();

        public int NbLignes;

        public bool IsOK => AnswerCode == ExecutionReplication.CodeOK;

        /// <summary>
        /// Ajoute la réponse d'un autre envoi.
        /// </summary>
        public void Add(NoReturns Autre)
        {
            if (Autre == null) return;
            ListMagic.AddRange(Autre.ListMagic);
            NbLignes += Autre.NbLignes;
            if (!Autre.IsOK) { AnswerCode = Autre.AnswerCode; Message = Autre.Message; }
        }
    }
}
