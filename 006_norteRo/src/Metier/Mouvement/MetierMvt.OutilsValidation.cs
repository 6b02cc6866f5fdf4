using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    // Members the movement files call that no file of the first commit declares.
    public partial class MetierMvt
    {
        /// <summary>
        /// Raises the before-save handlers (header and store movements set up) without saving, for
        /// the imports that save in blocks.
        /// </summary>
        public void OnAvantSauvegarde(ContexteMetier ContexteMetier)
        {
            RaiseAvantSauvegarde(ContexteMetier);
        }

        /// <summary>Text of a check error code (the [ErreurAttribut] of ListCheckData).</summary>
        public string DescriptionError(int Code)
        {
            return GetMessageErreur(Code);
        }

        /// <summary>Writes every check error of the movement to the journal of the context.</summary>
        public void DescriptionErrors(ContexteMetier ContexteMetier)
        {
            foreach (int code in ListCheckData(ContexteMetier))
                ContexteMetier.Logs.Warning("{0}", DescriptionError(code));
        }

        /// <summary>
        /// Queues, for the store, the move of a detail's quantity (a direct transfer or a sale
        /// validated at once): the quantity goes to the moved quantity of the detail.
        /// </summary>
        private void AddOperationMajVente(long No_Magasin, int Qte, Dictionary<long, Instructions> DicOperation, string No_MvtDet)
        {
            if (Qte == 0) return;
            if (!DicOperation.ContainsKey(No_Magasin)) DicOperation.Add(No_Magasin, new Instructions());
            DicOperation[No_Magasin].Add(new InsUpdateMagic("mvtdet", new UField("qt_mvt", Qte, "+"), No_MvtDet));
        }

        /// <summary>
        /// After a validation: unless the prices are kept, the transfer prices of the details of the
        /// validated store movements are computed again from the current policy, and the changed
        /// prices are queued for each store.
        /// </summary>
        private void _ReCalCulDesPrix(ContexteMetier ContexteMetier, long No_MvtEnt, Dictionary<long, Instructions> DicOperation, List<TClassTable> MvtMagasins, bool IsMvtDirect, bool ConserverPrix)
        {
            if (ConserverPrix || _ModeleEnCours == null || MvtMagasins == null) return;
            TClassTables critmods = _ModeleEnCours.GetTables("critmod");
            foreach (TClassTable mvtmagasin in MvtMagasins)
            {
                long noMagasin = (long)mvtmagasin["no_magasin"];
                foreach (TClassTable lig in mvtmagasin.GetTables("mvtlig"))
                {
                    if (lig["no_critmod"] == null) continue;
                    TClassTable critmod = critmods.GetNo((long)lig["no_critmod"]);
                    if (critmod == null) continue;
                    foreach (TClassTable det in lig.GetTables("mvtdet"))
                    {
                        if (det.IsCreation || det["no_mvtdet"] == null) continue;
                        SetPrix(det, critmod.MagicNumber);
                        var champs = det.Colonnes.Where(c => c.StartsWith("p") && det.GetIsModifDonnee(c)).Select(c => new Field(c, det[c] ?? Field.Nil)).ToList();
                        if (champs.Count == 0) continue;
                        if (!DicOperation.ContainsKey(noMagasin)) DicOperation.Add(noMagasin, new Instructions());
                        DicOperation[noMagasin].Add(new InsUpdateMagic("mvtdet", champs, det["no_mvtdet"].ToString()));
                    }
                }
            }
        }
    }
}
