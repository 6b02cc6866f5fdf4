namespace RepClient
{
    // The answer code of the replicator to a sending of instructions (250: applied).
    public partial class RepMessage
    {
        /// <summary>
        /// Code de réponse du réplicateur à un envoi d'instructions (250 : appliqué ; autre : refusé,
        /// le texte de l'erreur dans StringDatas).
        /// </summary>
        public int AnswerCode;
    }
}
