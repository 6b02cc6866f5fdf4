namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>
        /// Number of the print format of the invoices (parameter NumFormatFacture, "1" by
        /// default): the suffix of the invoice templates' names.
        /// </summary>
        public string NumFormatFacture
        {
            get
            {
                string s = (_Params.GetString("NumFormatFacture") ?? "").Trim();
                return s == "" ? "1" : s;
            }
        }
    }
}
