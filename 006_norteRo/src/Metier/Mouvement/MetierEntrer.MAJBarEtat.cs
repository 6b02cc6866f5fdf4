using System.Collections.Generic;
using logger;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer
    {
        /// <summary>
        /// State of one barcode-batch update (MAJBar) that its closures in MetierEntrer.MAJBarLecture.cs
        /// read: the locals MAJBar holds (context, batch type and table prefix, closing option,
        /// batch number, forced update, brand-to-supplier map, order reception, log).
        /// </summary>
        private sealed class EtatMAJBar
        {
            public ContexteReplicateur ContexteMetier;
            public string Type;
            public string fileblock;
            public string optionCloture;
            public long NoEntBar;
            public bool ForceMaj;
            public Dictionary<string, string> ListNo_Fournisseurs;
            public MetierRecCde metierreccde;
            public ULog ulog;
        }

        /// <summary>
        /// The fields of the closure bh (MetierEntrer.MAJBarLecture.cs): the run state, one document per
        /// supplier, the document and lines in progress, the codes already flagged and the
        /// instructions that flag them.
        /// </summary>
        private sealed partial class bh
        {
            public EtatMAJBar yg;
            public Dictionary<long, MetierEntrer> dicFournisseur = new Dictionary<long, MetierEntrer>();
            public MetierEntrer metierentrer;
            public List<Ligne> lines;
            public HashSet<long> diccode = new HashSet<long>();
            public Instructions ins = new Instructions();
            public long? old_no_critmod;
            public bool bEt;
        }
    }
}
