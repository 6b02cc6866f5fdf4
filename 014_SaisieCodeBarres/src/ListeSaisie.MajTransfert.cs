using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DesignProgress;
using PlugIns;
using RepGestionBase;

namespace SaisieCodeBarres
{
    public partial class ListeSaisie
    {
        /// <summary>Name of the update treatment of the transfer entries.</summary>
        public const string TraitementTransfert = "MAJTRABAR";

        /// <summary>
        /// Updates transfer entries into transfers, in a progress window over Owner: for each header
        /// number, the treatment MAJTRABAR with "NUMBER off" and the options Reliquat (keep what was
        /// not received as a remainder: "reliquat"), Impression (print the transfer: "impression",
        /// unless NotPrinting is false for this kind of transfer). Complete is raised at the end
        /// (Error: the first failure); the list ToRefresh, when given, is filled again.
        /// </summary>
        public static void MajTransfert(Form Owner, ListeSaisie ToRefresh, List<string> No_Entetes, bool Reliquat, bool Impression, bool NotPrinting, bool close, TraitmentCompleteEventHandler Complete)
        {
            var t = new Traitment(LoadResources.LoadPack.Translate("Mise à jour des transferts"));
            t.TraitmentProc += (Source, Stats) =>
            {
                var entree = PluginTaches.FindMAJTraitment(TraitementTransfert);
                if (entree == null)
                    throw new logger.UEG_Exception((int)RepCommon.errors.GeneralError, LoadResources.LoadPack.StringFormat("Traitement de mise à jour inconnu : {0}", TraitementTransfert));
                foreach (string no in No_Entetes ?? new List<string>())
                {
                    Source.CancelCheck();
                    string args = no.Trim() + " off" + (Reliquat ? " reliquat" : "") + (Impression && NotPrinting ? " impression" : "");
                    using (var ctx = new ContexteReplicateur(Source, RepEnvironment.Current))
                    using (ctx.UseLog(TraitementTransfert))
                        entree.CreateTraitment().Execute(ctx, args);
                }
            };
            t.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                Complete?.Invoke(Source, Error, ref ExceptionHandled);
            };
            t.BeginExecute(Owner);
        }
    }
}
