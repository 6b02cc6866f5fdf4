using System;
using RepClient;

namespace RepGestionBase
{
    /// <summary>
    /// Erreur rendue par le réplicateur (réponse autre que 250 à un envoi d'instructions).
    /// </summary>
    public partial class RepException : Exception
    {
        public readonly RepMessage RepMessage;

        public RepException(RepMessage RepMessage)
            : base(RepMessage == null ? "" : "[" + RepMessage.AnswerCode + "] " + string.Join(" ", RepMessage.StringDatas))
        {
            this.RepMessage = RepMessage;
        }

        public RepException(string Message) : base(Message) { }
    }
}
