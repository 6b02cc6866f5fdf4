namespace LienSGBDM
{
    public partial class ContexteFrontEnd
    {
        /// <summary>
        /// The screens make front-end contexts for one check or one read and drop them without
        /// Dispose: a dropped context gives its pooled connection back when it is collected
        /// (never in the middle of a transaction, which its owner ends).
        /// </summary>
        ~ContexteFrontEnd()
        {
            try
            {
                if (!EnTransaction) Dispose();
            }
            catch (System.Exception) { }
        }
    }
}
