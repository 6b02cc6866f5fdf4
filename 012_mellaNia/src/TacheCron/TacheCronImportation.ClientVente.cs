/*
 * Picks the importer for the customer and sales types, building it from the task's _Configuration;
 * any other type leaves Importateur as it was passed in.
 */
using mellaNia.Common;
using mellaNia.Importateur;
using mellaNia.Utilitaire;
using RepGestionBase;

namespace mellaNia.TacheCron
{
    // The importers of customers (IClient) and of sales history (IVente) for the task "Importations".
    public partial class TacheCronImportation
    {
        partial void ImportateurClientVente(TImp Type, IExtracteur ie, ContexteReplicateur ctx, OptionImp Options, ref Extracteur Importateur)
        {
            var a = _Configuration;
            switch (Type)
            {
                case TImp.Client:
                    Importateur = new IClient(ie, ctx.UserParams, Options, a.No_Param_Referencier, a.No_Magasin);
                    break;
                case TImp.Vente:
                    // Besides the reference, the sales importer takes the sub-family, salesperson,
                    // currency settings and the SansModifStock flag from the configuration.
                    Importateur = new IVente(ie, ctx.UserParams, Options, a.No_Param_Referencier, a.No_Sous_Famille, a.No_Vendeur, a.ForcerMonnaies, a.No_Monnaies, a.SansModifStock);
                    break;
            }
        }
    }
}
