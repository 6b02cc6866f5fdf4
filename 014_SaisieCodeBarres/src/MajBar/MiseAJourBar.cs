using System;
using System.Windows.Forms;
using DesignProgress;
using PlugIns;
using RepGestionBase;

namespace SaisieCodeBarres.MajBar
{
    /// <summary>
    /// Update of the stock from a barcode entry once it is downloaded: runs, in a progress window,
    /// the update treatment of the entry's kind (a PluginMAJTraitment, NomTraitement) with the
    /// header number and "on" to force an update already made ("off" otherwise), then raises
    /// TraitmentCompleteEventHandler with the error if any.
    /// </summary>
    public abstract partial class MiseAJourBar
    {
        /// <summary>Name of the update treatment of this kind of entry.</summary>
        public abstract string NomTraitement { get; }

        /// <summary>Raised when the update has ended (Error: null when it went well).</summary>
        public event TraitmentCompleteEventHandler TraitmentCompleteEventHandler;

        /// <summary>The summary of the last update.</summary>
        public TemplateObjet.API.ULogInfo Resultat { get; private set; }

        /// <summary>The arguments of the treatment for the header.</summary>
        public string Arguments(string No_Entete, bool Force) => (No_Entete ?? "").Trim() + (Force ? " on" : " off");

        /// <summary>Runs the update of the header in a progress window over Owner.</summary>
        public void Run(Form Owner, string No_Entete, bool Force)
        {
            var t = new Traitment(LoadResources.LoadPack.Translate("Mise à jour de la saisie"));
            t.TraitmentProc += (Source, Stats) => Executer(Source, RepEnvironment.Current, No_Entete, Force);
            t.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                TraitmentCompleteEventHandler?.Invoke(Source, Error, ref ExceptionHandled);
            };
            t.BeginExecute(Owner);
        }

        /// <summary>Runs the update of the header now, in this thread; an unknown treatment is an error.</summary>
        public TemplateObjet.API.ULogInfo Executer(TemplateObjet.ProgressTraitment Traitment, RepEnvironment Environnement, string No_Entete, bool Force)
        {
            var entree = PluginTaches.FindMAJTraitment(NomTraitement);
            if (entree == null)
                throw new logger.UEG_Exception((int)RepCommon.errors.GeneralError, LoadResources.LoadPack.StringFormat("Traitement de mise à jour inconnu : {0}", NomTraitement));
            using (var ctx = new ContexteReplicateur(Traitment, Environnement))
            using (ctx.UseLog(NomTraitement))
                Resultat = entree.CreateTraitment().Execute(ctx, Arguments(No_Entete, Force));
            return Resultat;
        }
    }
}
