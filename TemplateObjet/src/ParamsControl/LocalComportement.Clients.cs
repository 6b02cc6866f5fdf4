namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>Labels of the member's two event dates (besides the birthday).</summary>
        public string EvtClient1 => _Params.GetString("EvtClient1") ?? "";
        public string EvtClient2 => _Params.GetString("EvtClient2") ?? "";

        /// <summary>The settings of the client screens.</summary>
        public OptionsClient OptionClient => new OptionsClient(_Params);

        public partial class OptionsClient
        {
            readonly IParamsValues _Params;

            public OptionsClient(IParamsValues Params)
            {
                _Params = Params;
            }

            /// <summary>Card type (typecarte number) given to a new member (parameter ParamsCarteDefaut of 006).</summary>
            public string CarteDefaut => _Params.GetString("ParamsCarteDefaut") ?? "";
        }
    }
}
