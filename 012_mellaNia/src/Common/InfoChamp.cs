using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using TemplateObjet.ParamsControl.TypeParametre;

namespace mellaNia.Common
{
    /// <summary>
    /// One entry of an import setting (InfoImportation): either a field of the file
    /// (ChampDImportation: its column, and while a line is read, the value found there) or an
    /// option (OptionImportion: its value, kept as text and read back typed by the option's
    /// TagTParam through Donnee).
    /// </summary>
    [Serializable]
    public class InfoChamp
    {
        /// <summary>The field this entry maps (Aucun for an option).</summary>
        public ChampDImportation ChampDImportation;

        /// <summary>The option this entry sets (Aucun for a field).</summary>
        public OptionImportion OptionImportion;

        /// <summary>Column of the field in a line, from 0; -1: the field is not in the file.</summary>
        public int Position = -1;

        /// <summary>Fixed-width files (separator Fixe): first character and width of the field.</summary>
        public int Debut;
        public int Longueur;

        /// <summary>Value of an option, as text (enums by name, Arrondi as its XML).</summary>
        public string Valeur = "";

        /// <summary>Value of the field in the line being read, untouched.</summary>
        [XmlIgnore]
        public string ChampBrut = "";

        /// <summary>Value of the field in the line being read, trimmed.</summary>
        [XmlIgnore]
        public string Champ = "";

        public InfoChamp() { }

        public InfoChamp(ChampDImportation Champ, int Position)
        {
            ChampDImportation = Champ;
            this.Position = Position;
        }

        public InfoChamp(OptionImportion Option, object Valeur)
        {
            OptionImportion = Option;
            Donnee = Valeur;
        }

        /// <summary>The field is in the file.</summary>
        [XmlIgnore]
        public bool Actif
        {
            get { return ChampDImportation != ChampDImportation.Aucun && (Position >= 0 || Longueur > 0); }
        }

        /// <summary>The field read as a number (comma or point as decimal mark; 0 when empty).</summary>
        [XmlIgnore]
        public decimal ChampNumeric
        {
            get
            {
                string s = (Champ ?? "").Replace(" ", "").Replace(",", ".");
                if (s == "") return 0m;
                return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public int ChampInt
        {
            get { return (int)Math.Round(ChampNumeric); }
        }

        /// <summary>The field read as yes/no: 1, O, Oui, Y, Yes, T, True, Vrai, X.</summary>
        [XmlIgnore]
        public bool ChampBool
        {
            get { return EstVrai(Champ); }
        }

        static bool EstVrai(string s)
        {
            switch ((s ?? "").Trim().ToUpperInvariant())
            {
                case "1": case "O": case "OUI": case "Y": case "YES": case "T": case "TRUE": case "VRAI": case "X":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Type of the option's value (its TagTParam), String when it has none.</summary>
        public static TypeParam TypeDe(OptionImportion Option)
        {
            FieldInfo f = typeof(OptionImportion).GetField(Option.ToString());
            TagTParamAttribute t = f == null ? null : (TagTParamAttribute)Attribute.GetCustomAttribute(f, typeof(TagTParamAttribute));
            return t == null ? TypeParam.String : t.TypeParam;
        }

        static TBouton? BoutonDe(OptionImportion Option)
        {
            FieldInfo f = typeof(OptionImportion).GetField(Option.ToString());
            TagBoutonAttribute t = f == null ? null : (TagBoutonAttribute)Attribute.GetCustomAttribute(f, typeof(TagBoutonAttribute));
            return t == null ? (TBouton?)null : t.TBouton;
        }

        /// <summary>
        /// The option's value typed by its TagTParam: TBool (Boolean), int (Entier), decimal
        /// (Decimal), TDate (Date), TSeparateur (Separateur), System.Text.Encoding (Encoding),
        /// Arrondi (the rounding button, null when none is set), string otherwise.
        /// </summary>
        [XmlIgnore]
        public object Donnee
        {
            get
            {
                string v = Valeur ?? "";
                switch (TypeDe(OptionImportion))
                {
                    case TypeParam.Boolean:
                        if (Enum.TryParse(v, true, out TBool b)) return b;
                        return EstVrai(v) ? TBool.True : TBool.False;
                    case TypeParam.Entier:
                        return v == "" ? 0 : int.Parse(v, CultureInfo.InvariantCulture);
                    case TypeParam.Decimal:
                        return v == "" ? 0m : decimal.Parse(v.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                    case TypeParam.Date:
                        return v == "" ? TDate.Standard : (TDate)Enum.Parse(typeof(TDate), v, true);
                    case TypeParam.Separateur:
                        return v == "" ? TSeparateur.PointVirgule : (TSeparateur)Enum.Parse(typeof(TSeparateur), v, true);
                    case TypeParam.Encoding:
                        return v == "" ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(v);
                    case TypeParam.TypeMedia:
                        return v == "" ? TemplateObjet.TypeMedia.Photo : (TemplateObjet.TypeMedia)Enum.Parse(typeof(TemplateObjet.TypeMedia), v, true);
                    case TypeParam.Bouton:
                        if (BoutonDe(OptionImportion) == TBouton.Arrondi)
                            return v == "" ? null : Arrondi.FromXml(v);
                        return v;
                    default:
                        return v;
                }
            }
            set
            {
                if (value == null) Valeur = "";
                else if (value is Arrondi a) Valeur = a.ToXml();
                else if (value is System.Text.Encoding e) Valeur = e.WebName;
                else if (value is IFormattable f) Valeur = value is Enum ? value.ToString() : f.ToString(null, CultureInfo.InvariantCulture);
                else Valeur = value.ToString();
            }
        }

        /// <summary>The option's value as text.</summary>
        [XmlIgnore]
        public string String
        {
            get { return Valeur ?? ""; }
        }

        /// <summary>A yes/no option's value.</summary>
        [XmlIgnore]
        public TBool TBool
        {
            get
            {
                object d = Donnee;
                if (d is TBool b) return b;
                return EstVrai(Valeur) ? TBool.True : TBool.False;
            }
        }
    }
}
