using System;
using System.Globalization;

namespace RepCommon
{
    /// <summary>
    /// Conversions of the quantities and sizes of the models sold by measure (modele.unite is a
    /// SystemeMetrique other than Aucun/Europeen/Entier).
    /// - Quantities of such models (qt_vte, qt of movements) are whole numbers of thousandths of
    ///   the measure (1.5 m = 1500); a model's sale or purchase size (tailleenvente, tailleenachat)
    ///   is the size of one sale or purchase unit in the same thousandths (1000 = one metre,
    ///   one kilogram...). The Taille system and the plain systems count pieces (size 1).
    /// - Dimensions (modele.volume, poids) are stored in the smallest unit of their kind
    ///   (centimetre, gram, cubic centimetre); NormalisationValeur brings a value to a whole number
    ///   of the unit asked for (a value normalised twice with the same unit does not change).
    /// An instance carries the units a caller prefers for reading or writing a model's sizes.
    /// </summary>
    public partial class ConvertionMetrique
    {
        public UniteMettre UniteMettre { get; set; } = UniteMettre.Centimetre;
        public UnitePoid UnitePoid { get; set; } = UnitePoid.Gramme;
        public UniteVolume UniteVolume { get; set; } = UniteVolume.Mètre_Cube;

        /// <summary>Thousandths in one unit of a measure system.</summary>
        public const int Base = 1000;

        /// <summary>True for the systems whose quantities are thousandths of a measure.</summary>
        public static bool IsMesure(SystemeMetrique systeme)
        {
            switch (systeme)
            {
                case SystemeMetrique.Metrique:
                case SystemeMetrique.Imperiale:
                case SystemeMetrique.Decimal:
                case SystemeMetrique.Poids:
                case SystemeMetrique.Volume:
                    return true;
                default:
                    return false;
            }
        }

        private static int Arrondi(decimal valeur, decimal grain)
        {
            if (grain <= 1)
                return (int)Math.Round(valeur, MidpointRounding.AwayFromZero);
            return (int)Math.Round(Math.Round(valeur / grain, MidpointRounding.AwayFromZero) * grain, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A length in centimetres brought to a whole number of the unit: systeme 1 metric
        /// (centimetre, metre = 100 cm), 2 imperial (inch = 2.54 cm, yard = 91.44 cm),
        /// 3 decimal (centimetre, metre = 100 cm, kept to the centimetre).
        /// </summary>
        public static int NormalisationValeur(decimal valeur, UniteMettre unite, int systeme = 1)
        {
            decimal grain;
            switch (systeme)
            {
                case 2:
                    grain = unite == UniteMettre.Metre ? 91.44m : 2.54m;
                    break;
                case 3:
                    grain = 1m;
                    break;
                default:
                    grain = unite == UniteMettre.Metre ? 100m : 1m;
                    break;
            }
            return Arrondi(valeur, grain);
        }

        /// <summary>A weight in grams brought to a whole number of grams or kilograms.</summary>
        public static int NormalisationValeur(decimal valeur, UnitePoid unite)
        {
            return Arrondi(valeur, unite == UnitePoid.Kilogramme ? 1000m : 1m);
        }

        /// <summary>A volume in cubic centimetres brought to a whole number of cubic inches
        /// (16.387 cm3) or kept to the cubic centimetre.</summary>
        public static int NormalisationValeur(decimal valeur, UniteVolume unite)
        {
            return Arrondi(valeur, unite == UniteVolume.Pouce_Cube ? 16.387064m : 1m);
        }

        /// <summary>
        /// A quantity typed at the till for a model of the given system ("1,5", "1.5m", "250g",
        /// "2kg", "30cm") turned into the sale line's count: thousandths of the measure divided by
        /// the size of one sale unit (taille), at least 1. For a piece model the number is the count.
        /// </summary>
        public static int NormalisationValeur(string valeur, SystemeMetrique systeme, int taille)
        {
            if (valeur == null)
                throw new FormatException("quantité vide");
            string v = valeur.Trim().ToLowerInvariant().Replace(',', '.');
            decimal facteur = 1m;
            string[][] suffixes = new string[][]
            {
                new[] { "mm", "0.001" }, new[] { "cm", "0.01" }, new[] { "kg", "1" }, new[] { "g", "0.001" },
                new[] { "l", "0.001" }, new[] { "m3", "1" }, new[] { "m", "1" }, new[] { "yd", "1" }, new[] { "in", "0.0277778" },
            };
            foreach (string[] s in suffixes)
                if (v.EndsWith(s[0]))
                {
                    facteur = decimal.Parse(s[1], CultureInfo.InvariantCulture);
                    v = v.Substring(0, v.Length - s[0].Length).Trim();
                    break;
                }
            decimal nombre = decimal.Parse(v, NumberStyles.Number, CultureInfo.InvariantCulture) * facteur;
            if (!IsMesure(systeme))
                return Math.Max(1, (int)Math.Round(nombre, MidpointRounding.AwayFromZero));
            if (taille <= 0)
                taille = Base;
            return Math.Max(1, (int)Math.Round(nombre * Base / taille, MidpointRounding.AwayFromZero));
        }

        /// <summary>Quantity of a sale line in its measure: count of sale units of size tailleunite
        /// (thousandths) as a decimal number of the measure; a plain count otherwise.</summary>
        public static decimal Qte(SystemeMetrique systeme, int qt, int tailleunite)
        {
            if (!IsMesure(systeme))
                return qt;
            return (decimal)qt * tailleunite / Base;
        }

        /// <summary>A quantity expressed in units of size "de" expressed in units of size "vers".</summary>
        public static decimal Convert(decimal valeur, int de, int vers)
        {
            if (de == vers || de == 0 || vers == 0)
                return valeur;
            return valeur * de / vers;
        }

        /// <summary>Size on which the price of a measure model is shown (the whole unit: per metre,
        /// per kilogram...); the sale size itself for the other systems.</summary>
        public static int BasePv(SystemeMetrique systeme, int tailleenvente)
        {
            return IsMesure(systeme) ? Base : tailleenvente;
        }

        /// <summary>Sale units in one purchase unit (1 for the piece systems).</summary>
        public static int FacteurQte(SystemeMetrique systeme, int tailleenachat, int tailleenvente)
        {
            if (!IsMesure(systeme) || tailleenvente <= 0 || tailleenachat <= tailleenvente)
                return 1;
            return tailleenachat / tailleenvente;
        }

        /// <summary>Divider from the price of one purchase unit to the price of one sale unit
        /// (1 for the piece systems).</summary>
        public static int FacteurPv(SystemeMetrique systeme, int tailleenachat, int tailleenvente)
        {
            return FacteurQte(systeme, tailleenachat, tailleenvente);
        }

        public static string SymboleMetrique(SystemeMetrique systeme)
        {
            switch (systeme)
            {
                case SystemeMetrique.Metrique: return "m";
                case SystemeMetrique.Imperiale: return "yd";
                case SystemeMetrique.Decimal: return "u";
                case SystemeMetrique.Poids: return "kg";
                case SystemeMetrique.Volume: return "m³";
                default: return "";
            }
        }

        public static string SymboleMetriqueFull(SystemeMetrique systeme)
        {
            switch (systeme)
            {
                case SystemeMetrique.Metrique: return "mètre";
                case SystemeMetrique.Imperiale: return "yard";
                case SystemeMetrique.Decimal: return "unité";
                case SystemeMetrique.Poids: return "kilogramme";
                case SystemeMetrique.Volume: return "mètre cube";
                default: return "";
            }
        }

        /// <summary>Text of a quantity: "3" for a piece model, "1.5 m" for a measure model whose
        /// quantity counts units of size taille (thousandths).</summary>
        public static string AfficheQte(SystemeMetrique systeme, decimal qte, int taille)
        {
            if (!IsMesure(systeme))
                return qte.ToString("0.###", CultureInfo.CurrentCulture);
            decimal mesure = qte * taille / Base;
            return mesure.ToString("0.###", CultureInfo.CurrentCulture) + " " + SymboleMetrique(systeme);
        }
    }
}
