/*
 * Records a preparation table. It inserts a tableprepare header through the replicator, gives it a
 * readable tag built from the current time and its generated key, and links each given critmod to
 * it. The header insert must come first, since both the tag and every link row need the key it
 * returns.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;

namespace norteRo.Metier.Mouvement.TablePrepare
{
    /// <summary>
    /// Table de préparation
    /// </summary>
    public class MetierTablePrepare
    {
        /// <summary>
        /// Sauvegarde la table de préparation
        /// </summary>
        /// <param name="contexteMetier">Le contexte</param>
        /// <param name="Table">La table en question</param>
        /// <param name="NbColis">Le nombre de colis</param>
        /// <param name="Transporteur">Le transporteur</param>
        /// <param name="NoFournisseur">Le fournisseur</param>
        /// <param name="NoCritmods">Le critère modèle</param>
        /// <returns>Null si il ny a pas de critère modèle</returns>
        public string Sauvegarde(ContexteMetier contexteMetier, string Table, int NbColis, string Transporteur, long NoFournisseur, long[] NoCritmods)
        {
            // An empty critmod list writes nothing and returns null; otherwise the method returns
            // the tag.
            if (NoCritmods.Length == 0)
            {
                return null;
            }
            Instructions ins = new Instructions();
            MagicField MagicField = new MagicField("no_tableprepare");
            InsInsertMagic InsInsertMagic = new InsInsertMagic("tableprepare", MagicField
                                                               , new Field("nomtable", Table)
                                                               , new Field("no_fournisseur", NoFournisseur)
                                                               , new Field("nbcolis", NbColis)
                                                               , new Field("transporteur", Transporteur)
                                                               , new Field("dateinsert", StringSQL.FormatSQLDateTime(DateTime.Now))
                                                               , new Field("no_magasin", contexteMetier.RepNoMagasin)
                                                               , new Field("annuler", false)
                                                               , new Field("no_rev_profil", contexteMetier.UserParams.SystemCache.Profils.GetByNo(contexteMetier.UserParams.No_Profil, true).no_rev_user)
                );

            // The insert is sent on its own so that the generated no_tableprepare can be read back
            // from its first magic field.
            string noTablePrepare = contexteMetier.SendToReplicateur(InsInsertMagic, Constantes.RepPriorities.OpeAuto, Constantes.JobTypes.JOB_RepLourdeOffline).ListMagic[0].Valeur;

            DateTime dtNow = DateTime.Now;
            // The tag is the letter 'A' plus Year % 20, letters for DayOfYear / 26 and DayOfYear %
            // 26, the seconds past the hour on four digits, then (key >> 14) % 100 on two digits.
            // With Year % 20 = 4, day 100, 12:05:07 and key 1654784, this gives "EDW-0307-01".
            string tag = string.Format("{0}{1}{2}-{3:0000}-{4:00}", (char)(65 + dtNow.Year % 20), (char)(65 + dtNow.DayOfYear / 26), (char)(65 + dtNow.DayOfYear % 26), dtNow.Minute * 60 + dtNow.Second, (Convert.ToInt64(noTablePrepare) >> 14) % 100);
            contexteMetier.SendToReplicateur(new InsUpdateMagic("tableprepare", new Field[] { new Field("tag", tag) }, noTablePrepare), Constantes.RepPriorities.OpeAuto, Constantes.JobTypes.JOB_RepLourdeOffline);

            foreach (long l in NoCritmods)
            {
                // Adds one link row per critmod, each with its own generated key; duplicates in
                // NoCritmods give duplicate rows, all sent as one batch after the tag update.
                ins.Add(new InsInsertMagic("tablepreparecritmod", new MagicField("no_tablepreparecritmod"), new Field("no_tableprepare", noTablePrepare), new Field("no_critmod", l)));
            }
            contexteMetier.SendToReplicateur(100, ins, Constantes.RepPriorities.OpeAuto, Constantes.JobTypes.JOB_RepLourdeOffline);
            return tag;
        }
    }
}
