/*
 * Cron task that runs a restocking pass using the ReapproArgs configuration. It hands the settings
 * to ManageReappro and subscribes to its events, so that each transfer order or purchase order
 * created adds a line to the task's output message. After ComputeReappro it overwrites the message
 * when no article needed restocking, or when restocking was needed but no transfer or order was
 * made.
 */
using logger;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System.Data.Common;

namespace norteRo.StockMini
{
    public class TacheCronReappro : CronTacheWithArgs<ReapproArgs>
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;

            ManageReappro ReapproV3 = new ManageReappro(ctx.RepEnvironment);
            ReapproV3.Arguments = _Configuration;
            ReapproV3.Tag = OutArgs;
            ReapproV3.CreateTransfert += delegate (ManageReappro Source, ManageReappro.CreateTransfertEventArgs Args)
            {
                OutArgs.Message += LoadResources.LoadPack.StringFormat("* le bon de transfert {0} a été généré dans la collection {1}.", Args.CodeTransfert, Args.Collection) + "\n";
            };
            ReapproV3.CreateCde += delegate (ManageReappro Source, ManageReappro.CreateCdeEventArgs Args)
            {
                OutArgs.Message += LoadResources.LoadPack.StringFormat("* le bon de commande {0} a été généré dans la collection {1}.", StringSQL.FormatNoInterne(Args.CodeCommande), Args.Collection) + "\n";
            };

            ReapproV3.ComputeReappro(ctx);

            // These assignments replace the message rather than appending to it. The second one
            // covers the case where restocking was needed but nothing could be created.
            if(!ReapproV3.ReapproNeeded)
            {
                OutArgs.Message = LoadResources.LoadPack.Translate("Aucun article n'a besoin d'être réapprovisionné.");
            }
            else if(!ReapproV3.Transferts && !ReapproV3.Commandes)
            {
                OutArgs.Message = LoadResources.LoadPack.Translate("Aucun article n'a pu être réapprovisionné.");
            }
        }
    }
}
