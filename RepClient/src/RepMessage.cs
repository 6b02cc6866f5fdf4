using System;

namespace RepClient
{
    /// <summary>
    /// The answer of the replication server to a request: an answer code (0 = done) and its text
    /// fields.
    /// </summary>
    [Serializable]
    public partial class RepMessage
    {
        /// <summary>Code de retour (0 : exécuté)</summary>
        public int Code;
        /// <summary>Champs texte de la réponse</summary>
        public string[] StringDatas = new string[0];

        public RepMessage() { }

        /// <summary>A done answer (code 0) with its text fields</summary>
        public RepMessage(params string[] StringDatas)
        {
            this.StringDatas = StringDatas ?? new string[0];
        }

        public RepMessage(int Code, params string[] StringDatas)
        {
            this.Code = Code;
            this.StringDatas = StringDatas ?? new string[0];
        }

        public bool IsOk => Code == 0;

        public override string ToString() => Code + (StringDatas.Length > 0 ? " " + string.Join("\t", StringDatas) : "");
    }
}
