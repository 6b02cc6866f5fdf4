using RepGestionBase;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>Raises the before-save handlers (of the object and of its plug-ins).</summary>
        protected void RaiseAvantSauvegarde(ContexteMetier ContexteMetier)
        {
            EvAvantSauvegarde?.Invoke(this, new ContexteMetierEventArgs(ContexteMetier, this));
            foreach (var p in _PluginMetiers) p.AvantSauvegarde(this, ContexteMetier);
        }
    }
}
