using System;

namespace logger
{
    /// <summary>
    /// One error: its numeric id and its arguments. The text of an id is kept by the maker in a
    /// resource that is not in the repository, so the id itself is shown, followed by the arguments.
    /// </summary>
    public partial class UEG_Error
    {
        /// <summary>Requête SQL en erreur (argument : la requête)</summary>
        public const int RequeteSqlDysfonctionnelle = 16777252;
        /// <summary>Lien réseau avec le serveur SQL rompu pendant la requête</summary>
        public const int RequeteSqlSocketCassé = 16777253;

        public readonly int IdErr;
        public readonly object[] Args;

        public UEG_Error(int IdErr, params object[] Args)
        {
            this.IdErr = IdErr;
            this.Args = Args ?? new object[0];
        }

        /// <summary>The id, then each argument: "[16777251] 127.0.0.1:5432".</summary>
        public string Message
        {
            get
            {
                var s = "[" + IdErr.ToString() + "]";
                foreach (var a in Args)
                    if (a != null && Convert.ToString(a) != "")
                        s += " " + Convert.ToString(a);
                return s;
            }
        }

        public override string ToString() => Message;
    }
}
