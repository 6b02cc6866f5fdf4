/*
 * Records why SQL access is locked: a maintenance operation other than None, a text that falls
 * back to that operation's enum description when null or empty, a progress value that stays
 * writable, and the thread that built the record.
 */
using System;
using System.Threading;

namespace RepGestionSQL
{
    public class SqlAccessLockContext
    {
#pragma warning disable IDE1006 // Les styles d'affectation de noms

        public readonly TemplateObjet.SqlMaintenanceOperation LockReason = TemplateObjet.SqlMaintenanceOperation.None;
        public readonly string LockExplain = "";
        public int LockProgress = 0;
        public readonly Thread LockingThread;

#pragma warning restore IDE1006 // Les styles d'affectation de noms

        internal SqlAccessLockContext(TemplateObjet.SqlMaintenanceOperation LockReason, string LockExplain)
        {
            if (LockReason == TemplateObjet.SqlMaintenanceOperation.None)
                throw new System.ArgumentException("LockReason");

            this.LockReason = LockReason;
            if (LockExplain == null || LockExplain == "")
                this.LockExplain = TemplateObjet.EnumDescription.ReturnDescription(LockReason);
            else
                this.LockExplain = LockExplain;
            // Captured at construction, so the lock belongs to whichever thread creates the
            // context.
            this.LockingThread = Thread.CurrentThread;
        }
    }
}
