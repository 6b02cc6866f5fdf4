using System;
using RepClient;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace LienSGBDM
{
    // Instructions sent from a screen to the replicator (applied to the database).
    public static partial class SGBDM
    {
        /// <summary>
        /// Applique les instructions à la base en une transaction, dans l'environnement du
        /// programme ; rend la réponse du réplicateur : AnswerCode 250 si elles sont appliquées,
        /// 550 avec le texte de l'erreur sinon (rien n'est écrit).
        /// </summary>
        public static RepMessage SendToReplicateur(ProgressTraitment Source, Instruction Instructions)
        {
            try
            {
                using (var ctx = new ContexteMetier(Source ?? new ProgressTraitment(), RepEnvironment.Current))
                {
                    NoReturns r = ctx.SendToReplicateur(Instructions);
                    return new RepMessage(0, r.ListMagic.ConvertAll(m => m.Valeur ?? "").ToArray()) { AnswerCode = r.AnswerCode };
                }
            }
            catch (Exception e)
            {
                return new RepMessage(1, e.Message) { AnswerCode = ExecutionReplication.CodeErreur };
            }
        }
    }
}
