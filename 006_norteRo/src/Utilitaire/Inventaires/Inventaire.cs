/*
 * Holds an XML-serializable inventory configuration and runs it as a scheduled task. The task
 * creates a new inventory when NoInvent is empty or loads the existing one, copies the date, name,
 * filter and state onto it, then prepares it. An error carrying one specific code becomes an error
 * message for the run instead of an exception.
 */
using ralrifen_Systeme.Utilitaire;
using ralrifen_Systeme;
using TemplateObjet;
using RepGestionSQL;
using RepGestionBase;
using RepMetier;
using RepCommon;
using norteRo.Metier;
using static ralrifen_Systeme.Utilitaire.CronTache;
using static norteRo.Utilitaire.Inventaires.TacheCronOptions;
using System;
using System.Xml.Serialization;
using LoadResources;

namespace norteRo.Utilitaire.Inventaires
{
    public class Inventaire : SerializableXml<Inventaire>
    {
        public string NoInvent;
        public DateTime Date;
        public string Name;
        public bool KeepQty;
        public bool UnInvParMagasin;
        public string XMLFilter;
        public InventaireStates State;
        public bool HaveBeenModified;

        public Inventaire()
        {
            NoInvent = "";
            // Defaults to yesterday at midnight, so a run at any hour on the 15th gives the 14th
            // at 00:00.
            Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(-1);
            Name = "Inventaire du " + new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(-1).ToLongDateString().Translate();
            XMLFilter = "";
        }
    }

    public class TacheCronPrepInv : ralrifen_Systeme.Utilitaire.CronTacheWithArgs<Inventaire>
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            Flags |= ralrifen_Systeme.Utilitaire.CronTabOptions.NoResetInfoComment;
            OutArgs.IsError = false;

            try
            {
                MetierInventaire _Inventaire = null;
                // An empty NoInvent means a new inventory is created, and any other value is used
                // to load an existing one.
                if (_Configuration.NoInvent == "")
                    _Inventaire = MetierInventaire.CreateInvent();
                else
                    _Inventaire = MetierInventaire.LoadInvent(ctx, _Configuration.NoInvent);


                _Inventaire.SetInventDate(_Configuration.Date);
                _Inventaire.SetInventLibelle(_Configuration.Name);
                _Inventaire.SetInventFiltreXML(_Configuration.XMLFilter);
                _Inventaire.SetInventState(_Configuration.State);

                // KeepQty is inverted here, so KeepQty true passes false as the third argument.
                _Inventaire.PreparationInventaire(ctx, _Configuration.UnInvParMagasin, !_Configuration.KeepQty);

                OutArgs.Message = "La préparation de l'inventaire «{0}» s'est terminée sans erreur !".Translate(_Configuration.Name);
            }
            catch (System.Exception ex)
            {
                // Only an exception chain holding an error with this code is reported, as a failed
                // run showing its title, cause and solution, and any other exception is rethrown
                // unchanged.
                var ex2 = logger.UEG_Exception.SearchFirstMatchingException(ex, 33554600);

                if (ex2 != null)
                {
                    OutArgs.Message = ex2.UError.Titre + "\n\n" + ex2.UError.Cause + "\n\n" + ex2.UError.Solution;
                    OutArgs.IsError = true;
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
