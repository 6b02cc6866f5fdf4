using System;
using System.Globalization;

namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>
        /// Discount payments of the exchange (parameter ParamsRbRemise): once it went live, the
        /// accounting export leaves out the discount and voucher payments of the documents dated
        /// from DateDActivation on.
        /// </summary>
        public bool RbRemise => _Params.GetBool("ParamsRbRemise");

        /// <summary>Date the exchange went live (parameter ParamsDateDActivation; MinValue: none).</summary>
        public DateTime DateDActivation
        {
            get
            {
                object v = _Params.GetValue("ParamsDateDActivation");
                if (v is DateTime d) return d;
                DateTime r;
                return DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out r) ? r : DateTime.MinValue;
            }
        }
    }
}
