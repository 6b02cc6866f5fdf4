using System;
using System.Globalization;

namespace RepCommon
{
    public static partial class ConvertionMetrique
    {
        /// <summary>
        /// A quantity as printed. An article sold by measure keeps its quantity as a whole number
        /// of its smallest unit (Decimal decimals): 2500 with 3 decimals in metres prints "2.500 m".
        /// Other articles print the number as it is.
        /// </summary>
        public static string AfficheQte(SystemeMetrique Systeme, int Qte, int Decimal)
        {
            if (Systeme == SystemeMetrique.Aucun || Systeme == SystemeMetrique.Entier || Decimal <= 0)
                return Qte.ToString(CultureInfo.CurrentCulture);
            decimal v = Qte / (decimal)Math.Pow(10, Decimal);
            string s = v.ToString("N" + Decimal, CultureInfo.CurrentCulture);
            string unite = UniteAffichee(Systeme);
            return unite == "" ? s : s + " " + unite;
        }

        static string UniteAffichee(SystemeMetrique Systeme)
        {
            switch (Systeme)
            {
                case SystemeMetrique.Metrique:
                case SystemeMetrique.Europeen: return "m";
                case SystemeMetrique.Imperiale: return "ft";
                case SystemeMetrique.Poids: return "kg";
                case SystemeMetrique.Volume: return "l";
                default: return "";
            }
        }
    }
}
