namespace RepCommon
{
    /// <summary>
    /// Price list applied to a movement detail ("tarification" column of mvtent/mvtdet): the value
    /// is the offset of the article's sale price column from "pva" (0: pva, 1: pvb ... 5: pvf,
    /// see MetierMvt.GetNomTarification). Tariff A is named "tarifierien" by the callers
    /// ("La tarification ne peut être de type A ou aucune").
    /// </summary>
    public enum Tarification
    {
        Aucune = -1,
        tarifierien = 0,
        B = 1,
        C = 2,
        D = 3,
        E = 4,
        F = 5,
    }
}
