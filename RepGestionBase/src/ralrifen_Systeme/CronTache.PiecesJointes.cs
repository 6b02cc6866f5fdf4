using System.Collections.Generic;
using ralrifen_Systeme.IMail;

namespace ralrifen_Systeme.Utilitaire
{
    public abstract partial class CronTache
    {
        public partial class CronTacheRunOutArgs
        {
            /// <summary>Files the run gives with its result (joined to the mail sent about it); null when none.</summary>
            public List<UMessageAttachment> Attachments;
        }
    }
}
