using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// Rounding rule of amounts (parameter of type ParamType.Arrondi): a list of ranges
    /// (BorneArrondi), each giving the direction and the steps amounts of that range are rounded
    /// to. Stored in the parameters as XML (ToXml / FromXml).
    /// </summary>
    [Serializable]
    public partial class Arrondi
    {
        public List<BorneArrondi> BorneArrondis = new List<BorneArrondi>();

        /// <summary>A rule with no range: amounts are only rounded to the currency's decimals.</summary>
        public static Arrondi Empty()
        {
            return new Arrondi();
        }

        /// <summary>
        /// Rounds an amount: the first range whose bound covers the amount (Borne 0 covers all)
        /// rounds it to a multiple of its first non-zero step, in its direction; without such a
        /// range or step the amount is rounded to TailleDecimal decimals.
        /// </summary>
        public decimal Round(decimal Valeur, int TailleDecimal)
        {
            decimal arrondi = Math.Round(Valeur, TailleDecimal, MidpointRounding.AwayFromZero);
            foreach (BorneArrondi borne in BorneArrondis)
            {
                if (borne.Borne != 0 && Math.Abs(arrondi) > borne.Borne) continue;
                foreach (ArrondireA a in borne.ArrondireAs)
                {
                    if (a.Valeur <= 0) continue;
                    decimal n = arrondi / a.Valeur;
                    switch (borne.TArrondi)
                    {
                        case BorneArrondi.TypeArrondi.Inférieur: n = Math.Floor(n); break;
                        case BorneArrondi.TypeArrondi.Supérieur: n = Math.Ceiling(n); break;
                        default: n = Math.Round(n, MidpointRounding.AwayFromZero); break;
                    }
                    return Math.Round(n * a.Valeur, TailleDecimal, MidpointRounding.AwayFromZero);
                }
                break;
            }
            return arrondi;
        }

        static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(Arrondi));

        public string ToXml()
        {
            using (var w = new StringWriter())
            {
                _Serializer.Serialize(w, this);
                return w.ToString();
            }
        }

        /// <summary>The rule stored as XML; null when the text is not one.</summary>
        public static Arrondi FromXml(string Xml)
        {
            if (string.IsNullOrWhiteSpace(Xml)) return null;
            try
            {
                using (var r = new StringReader(Xml))
                    return (Arrondi)_Serializer.Deserialize(r);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
