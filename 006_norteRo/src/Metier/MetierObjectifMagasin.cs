/*
 * Builds one replication instruction that writes a ca_prev value into the objectif table for a
 * single store and sale date, with no_magasin and date_vte given as the key columns.
 */
using System;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier
{
    public class MetierObjectifMagasin
    {
        public static Instruction GetInstruction(Int64 NoMagasin, DateTime Date, decimal valeur)
        {
            return new InstInsertToUpdateMagic("objectif", new string[] { "no_magasin", "date_vte" }, new Field[3] { new Field("no_magasin", NoMagasin), new Field("date_vte", Date), new Field("ca_prev", valeur) });
        }
    }
}
