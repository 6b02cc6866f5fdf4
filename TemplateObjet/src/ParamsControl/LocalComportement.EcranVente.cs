namespace TemplateObjet.ParamsControl
{
    // The options the sale screen reads.
    public partial class LocalComportement
    {
        public partial class OptionVenteBons
        {
            /// <summary>Text of the e-mail that carries an invoice in PDF (its title: ParamsMessageFacturePDFtitre).</summary>
            public string ParamsMessageFacturePDF => _P.GetString("ParamsMessageFacturePDF");
        }

        public partial class ParamCodeBarresOptions
        {
            /// <summary>
            /// Unknown codes are refused without checking their key (EAN13 key of a numeric code,
            /// CRC of a code of 15 characters).
            /// </summary>
            public bool VerifeAlpha => _P.GetBool("ParamsCodeBarresVerifeAlpha");
        }
    }
}
