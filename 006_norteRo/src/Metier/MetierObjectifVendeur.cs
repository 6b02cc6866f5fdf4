/*
 * Builds one replication instruction that writes a ca_prev value into the objectifs_vendeur table
 * for a single seller and sale date, with no_vendeur and date_vte given as the key columns.
 */
using System;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier
{
    public class MetierObjectifVendeur
    {
        public static Instruction GetInstruction(Int64 No_Vendeur, DateTime Date, decimal valeur)
        {
            return new InstInsertToUpdateMagic("objectifs_vendeur", new string[] { "no_vendeur", "date_vte" }, new Field[3] { new Field("no_vendeur", No_Vendeur), new Field("date_vte", Date), new Field("ca_prev", valeur) });
        }
    }
}
