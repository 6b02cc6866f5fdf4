using System;
using LoadResources;

namespace RepGestionBase
{
    public partial class ContexteMetier
    {
        /// <summary>
        /// A step of the processing (Doing with arguments): noted in the journal and in the
        /// processing's activities until disposed; SetProgress notes how far it is.
        /// </summary>
        public partial class Etape : IDisposable
        {
            readonly ContexteMetier _Contexte;
            readonly IDisposable _Activite;

            public readonly string Libelle;

            /// <summary>Last progress noted ("" before any).</summary>
            public string Progression { get; private set; } = "";

            internal Etape(ContexteMetier Contexte, string Libelle)
            {
                _Contexte = Contexte;
                this.Libelle = Libelle;
                _Contexte.Logs.Info("{0}", Libelle);
                _Activite = Contexte.ProgressTraitment?.Doing("{0}", Libelle);
            }

            /// <summary>Notes the progress of the step ("{0:p}", 0.25 ...).</summary>
            public void SetProgress(string Format, params object[] Args)
            {
                Progression = LoadPack.StringFormat(Format, Args);
                _Contexte.Logs.Debug("{0} {1}", Libelle, Progression);
            }

            public void Dispose()
            {
                _Activite?.Dispose();
            }
        }

        /// <summary>Notes a step of the processing, its text formatted with its arguments.</summary>
        public Etape Doing(string Format, params object[] Args)
        {
            return new Etape(this, (Args == null || Args.Length == 0) ? LoadPack.Translate(Format) : LoadPack.StringFormat(Format, Args));
        }
    }
}
