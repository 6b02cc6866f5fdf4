using TemplateObjet.ParamsControl;

namespace TemplateObjet
{
    /// <summary>
    /// What a lower component (the filters of 008...) needs of a business context: its primary
    /// connection pool and the parameters of its user. RepGestionBase.ContexteMetier is one.
    /// </summary>
    public interface IContexteMetier
    {
        /// <summary>Primary connection pool of the context.</summary>
        ISqlConnectionsPoolPrimaire PoolPrimaire { get; }

        /// <summary>Parameters of the context's user.</summary>
        IParamsValues UserParams { get; }
    }
}
