/*
 * Builds a single insert-or-update instruction for one row of the budget table. The row holds a
 * quantity and an amount for a collection and a classification, tied to a brand or to a supplier,
 * and it is keyed on classification and collection plus one of those two.
 */
using System.Collections.Generic;
using RepGestionBase;
using RepCommon;
using LoadResources;
using RepMetier;
using logger;
using RepGestionBase.Replication;

namespace norteRo.Metier.BaseSetup
{
    public class MetierBudget 
    {
        public static Instruction GetInstruction(long NoCollection, long? NoFournisseur, long? NoMarque, long? NoClassification, int Qte, decimal Montant)
        {
            List<Field> champs = new List<Field> { new MagicField("no_budget"),
                                                   new Field("no_fournisseur", NoFournisseur),
                                                   new Field("no_marque", NoMarque),
                                                   new Field("no_classification", NoClassification),
                                                   new Field("no_collection", NoCollection),
                                                   new Field("qte", Qte),
                                                   new Field("montant", Montant),
                                                   new Field("quarantaine", 0)};

            List<string> cle = new List<string> { "no_classification", "no_collection" };
            // A brand, when given, wins the key over the supplier. For example, NoMarque = 5 gives
            // the key no_classification, no_collection, no_marque, yet no_fournisseur is still
            // written as a plain field.
            if (NoMarque != null)
                cle.Add("no_marque");
            else
                cle.Add("no_fournisseur");

            return new InstInsertToUpdateMagic("budget", cle.ToArray(), champs.ToArray());
        }
    }
}
