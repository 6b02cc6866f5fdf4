using System;
using RepGestionBase;

namespace piu_Ventes.CdeClient
{
    /// <summary>
    /// A customer order, quote or reservation (si_entcdecli) that a payment of the sale refers to:
    /// its kind and its code as printed.
    /// </summary>
    public partial class MetierCdeClient
    {
        public enum TypeCdeClient
        {
            Commande = 0,
            Devis = 1,
            Prevente = 2,
            CentraleAchat = 3,
        }

        public long No_Si_EntCdeCli { get; private set; }
        public TypeCdeClient TypeCommande { get; private set; }
        public long CodeCde { get; private set; }
        public int CodeMagasin { get; private set; }

        /// <summary>The code as printed: store code on three digits, a dash, the number on six.</summary>
        public string CodeCdeFormated => string.Format("{0:000}-{1:000000}", CodeMagasin, CodeCde);

        public static MetierCdeClient LoadFromCdeClient(ContexteMetier ContexteMetier, long No_Si_EntCdeCli)
        {
            MetierCdeClient c = null;
            ContexteMetier.SQLReader("SELECT COALESCE(e.typecommande, 0), COALESCE(e.code_cde, 0), COALESCE(m.code_magasin, 0) FROM si_entcdecli AS e LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) WHERE e.no_si_entcdecli = {0}", data =>
            {
                if (!data.DataReader.Read()) return;
                c = new MetierCdeClient { No_Si_EntCdeCli = No_Si_EntCdeCli };
                c.TypeCommande = (TypeCdeClient)data.DataReader.GetInt32(0);
                c.CodeCde = Convert.ToInt64(data.DataReader.GetValue(1));
                c.CodeMagasin = data.DataReader.GetInt32(2);
            }, No_Si_EntCdeCli);
            if (c == null)
                throw new logger.UEG_Exception(150994989, LoadResources.LoadPack.Translate("Commande client introuvable : ") + No_Si_EntCdeCli);
            return c;
        }
    }
}
