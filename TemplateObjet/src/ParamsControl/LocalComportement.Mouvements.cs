using System;

namespace TemplateObjet.ParamsControl
{
    // The settings the stock movements read (transfers, prices of transfer, coefficients).
    public partial class LocalComportement
    {
        /// <summary>The current collection (setting CollectionDefaut), 16384 (the default row) when not set.</summary>
        public long NoCollectionDefaut
        {
            get
            {
                string s = _Params.GetString("CollectionDefaut");
                if (string.IsNullOrWhiteSpace(s)) s = CollectionDefaut;
                return long.TryParse(s, out long n) && n > 0 ? n : 16384L;
            }
        }

        /// <summary>How transfers are entered (OptionsPolitiqueDeSaisie, a MetierMvt.PolitiqueDeSaisie value).</summary>
        public int PolitiqueDeSaisie => _Params.GetInt32("OptionsPolitiqueDeSaisie");

        /// <summary>How the store sale price is computed (OptionsPolitiquePrixBoutique).</summary>
        public int PolitiquePrixBoutique => _Params.GetInt32("OptionsPolitiquePrixBoutique");

        /// <summary>How the transfer price is computed (OptionsPolitiquePrixCession; 0: not set).</summary>
        public int PolitiquePrixCession => _Params.GetInt32("OptionsPolitiquePrixCession");

        /// <summary>How the transfer price of retrocessions is computed: the store's own when it has one.</summary>
        public int PolitiquePrixCessionVte => _Params.GetBool("OptionsPolitiquePrixCessionVteLocal")
            ? _Params.GetInt32("OptionsPolitiquePrixCessionVteMagasin") : _Params.GetInt32("OptionsPolitiquePrixCessionVte");

        /// <summary>Barcode transfers go through the warehouse (OptionsRRTParDepot).</summary>
        public bool OptionsRRTParDepot => _Params.GetBool("OptionsRRTParDepot");

        /// <summary>Always use the default transfer coefficients (OptionsCoefAll).</summary>
        public bool OptionsCoefAll => _Params.GetBool("OptionsCoefAll");

        /// <summary>Transfer coefficient from the warehouse to another store, for all stores.</summary>
        public decimal OptionsCoefDepotGeneral => Coef("OptionsCoefDepotGeneral");

        /// <summary>Transfer coefficient between stores, for all stores.</summary>
        public decimal OptionsCoefMagasinGeneral => Coef("OptionsCoefMagasinGeneral");

        /// <summary>Availability of sizes is managed (ADispo).</summary>
        public bool ADispo => _Params.GetBool("ADispo");

        decimal Coef(string Name)
        {
            decimal d = _Params.GetDecimal(Name);
            return d == 0m ? 1m : d;
        }

        /// <summary>How barcodes are matched (ParamCodeBarresPartiel, ParamCodeBarresPrologBase).</summary>
        public ParamCodeBarresOptions ParamCodeBarres => new ParamCodeBarresOptions(_Params);

        public partial class ParamCodeBarresOptions
        {
            readonly IParamsValues _P;

            public ParamCodeBarresOptions(IParamsValues P)
            {
                _P = P;
            }

            /// <summary>A scanned code may carry one check character more than the stored code.</summary>
            public bool Partiel => _P.GetBool("ParamsCodeBarresparciel");

            /// <summary>Codes of the former base (prolog) are matched by their computed code.</summary>
            public bool PrologBase => _P.GetBool("paramscodebarresprologbase");
        }
    }
}
