using RepGestionBase;
using TemplateObjet;

namespace piu_Ventes
{
    public partial class MetierJourneeVente
    {
        private HelperMetier _HelperMetier;

        /// <summary>The helpers of the sale's business objects (codes of the kinds stored...).</summary>
        public HelperMetier HelperMetier => _HelperMetier ?? (_HelperMetier = new HelperMetier());

        /// <summary>The context the day was read with (a new one on the program's connection when none).</summary>
        public ContexteMetier GetFormatContext()
        {
            return _Contexte ?? (_Contexte = new ContexteMetier(new ProgressTraitment()));
        }
    }
}
