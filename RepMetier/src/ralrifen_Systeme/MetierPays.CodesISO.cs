using System;

namespace ralrifen_Systeme
{
    public partial class MetierPays
    {
        /// <summary>ISO 3166-1 numeric code of the country (0 when unknown).</summary>
        public short GetPaysCodeISO3166n1() => _Pays["codeiso3166n1"] == null ? (short)0 : Convert.ToInt16(_Pays["codeiso3166n1"]);

        /// <summary>ISO 3166-1 alpha-2 code of the country, lower case ("" when unknown).</summary>
        public string GetPaysCodeISO3166a2() => (Convert.ToString(_Pays["codeiso3166a2"]) ?? "").Trim().ToLowerInvariant();

        /// <summary>ISO 3166-1 alpha-3 code of the country, lower case ("" when unknown).</summary>
        public string GetPaysCodeISO3166a3() => (Convert.ToString(_Pays["codeiso3166a3"]) ?? "").Trim().ToLowerInvariant();
    }
}
