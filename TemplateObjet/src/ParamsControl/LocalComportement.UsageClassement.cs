namespace TemplateObjet.ParamsControl
{
    // The use of the categories, declension levels and price tiers, as the filters of
    // 008 read them (-1 = INVALIDE: not used, the filter category is then not offered).
    public partial class LocalComportement
    {
        public int UCategorie1 => _Params.GetInt32("ParamsClassUseCat1");
        public int UCategorie2 => _Params.GetInt32("ParamsClassUseCat2");
        public int UCategorie3 => _Params.GetInt32("ParamsClassUseCat3");
        public int UCategorie4 => _Params.GetInt32("ParamsClassUseCat4");

        public int UNiveau1 => _Params.GetInt32("ParamsClassUseNiv1");
        public int UNiveau2 => _Params.GetInt32("ParamsClassUseNiv2");
        public int UNiveau3 => _Params.GetInt32("ParamsClassUseNiv3");
        public int UNiveau4 => _Params.GetInt32("ParamsClassUseNiv4");

        public int UTarificationA => _Params.GetInt32("ParamsClassUsePVA");
        public int UTarificationB => _Params.GetInt32("ParamsClassUsePVB");
        public int UTarificationC => _Params.GetInt32("ParamsClassUsePVC");
        public int UTarificationD => _Params.GetInt32("ParamsClassUsePVD");
        public int UTarificationE => _Params.GetInt32("ParamsClassUsePVE");
        public int UTarificationF => _Params.GetInt32("ParamsClassUsePVF");
    }
}
