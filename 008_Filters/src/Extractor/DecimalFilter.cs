/*
 * Numeric filter that keeps an inclusive range whose bounds depend on a mode: stored values for
 * Intervalle, Superieur and Inferieur, zero for the two modes ending in 0, and the ±1,000,000,000
 * sentinels for an open end. GetStartNum and GetEndNum resolve those bounds, and every reader goes
 * through them: the per-value indexer, GenerateSQL, and the text summary. GenerateSQL writes
 * either the range or its complement as a WHERE fragment, depending on InterpretMode. Setters
 * first freeze the current bounds into the stored fields, then switch to Intervalle, so changing
 * one bound keeps the other. ToXML and LoadFromXML persist mode, interpretation and both stored
 * bounds as attributes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using LoadResources;
using RepCommon;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Filters.Extractor
{
    /// <summary>
    /// filtre sur les valeurs type SQL numeric (n'importe quel précision)
    /// complexe permet de filter par valeur prédéfinie
    /// </summary>
    public class DecimalFilter : Filter
    {
        /// <summary>
        /// Sentinels for an open end; the indexer compares against them even with NoFilter, so
        /// 2,000,000,000 lies above MaxNum and reads as Exclude.
        /// </summary>
        public static decimal MinNum = -1000000000;
        public static decimal MaxNum = 1000000000;
        /// <summary>
        /// Stored bounds only count in the modes that GetStartNum and GetEndNum read them for; in
        /// the other modes they are kept as they are and still saved.
        /// </summary>
        private decimal _PStartNum;
        private decimal _PEndNum;
        /// <summary>
        /// Public field behind NumMode; assigning either one changes the same state.
        /// </summary>
        public FilterNumData _NumMode;
        /// <summary>
        /// Chooses whether GenerateSQL writes the range or its complement, and the wording of the
        /// text; the indexer does not read it.
        /// </summary>
        public Filter.FilterMode InterpretMode;

        public decimal FirstNum
        {
            get { return GetStartNum(); }
            set
            {
                // GetEndNum depends on the current mode, so the upper bound must be read before
                // the mode changes; e.g. in Superieur with start 5, setting FirstNum to 10 gives
                // Intervalle [10, 1000000000].
                _PEndNum = GetEndNum();
                _NumMode = FilterNumData.Intervalle;
                _PStartNum = value;
            }
        }
        public decimal LastNum
        {
            get { return GetEndNum(); }
            set
            {
                // Read before the mode switch for the same reason; e.g. in Inferieur0, setting
                // LastNum to 50 gives Intervalle [-1000000000, 50].
                _PStartNum = GetStartNum(); //on conserve la valeur min
                _NumMode = FilterNumData.Intervalle;
                _PEndNum = value;
            }
        }
        /// <summary>
        /// retourne la valeur min du champ
        /// </summary>
        private decimal GetStartNum()
        {
            // Lower bound per mode: MinNum for NoFilter and the two upper-only modes, the stored
            // start for Intervalle and Superieur, 0 for Superieur0, and 0 for any mode not listed.
            switch (_NumMode)
            {
                case FilterNumData.NoFilter:
                case FilterNumData.Inferieur:
                case FilterNumData.Inferieur0: return MinNum;
                case FilterNumData.Intervalle:
                case FilterNumData.Superieur: return _PStartNum;
                case FilterNumData.Superieur0: return 0;
                default: return 0;
            }
        }
        /// <summary>
        /// retourne la valeur max du champ
        /// </summary>
        private decimal GetEndNum()
        {
            // Mirror of GetStartNum: MaxNum for NoFilter and the lower-only modes, the stored end
            // for Intervalle and Inferieur, 0 for Inferieur0, and 0 for any mode not listed.
            switch (_NumMode)
            {
                case FilterNumData.NoFilter:
                case FilterNumData.Superieur:
                case FilterNumData.Superieur0: return MaxNum;
                case FilterNumData.Intervalle:
                case FilterNumData.Inferieur: return _PEndNum;
                case FilterNumData.Inferieur0: return 0;
                default: return 0;
            }
        }

        public FilterNumData NumMode
        {
            get { return _NumMode; }
            set { _NumMode = value; }

        }
        public override FilterMode this[string NoItem]
        {
            get
            {
                // Convert.ToDecimal parses with the current culture and throws on text that is not
                // a number, so item keys must use that culture's number format.
                decimal TempTime = Convert.ToDecimal(NoItem);
                return this[TempTime];
            }
            set
            {

                decimal TempTime = Convert.ToDecimal(NoItem);
                this[TempTime] = value;
            }
        }

        /// <summary>
        /// indexeur à la valeur: retourne <c>Include</c> si la valeur est comprise dans l'intervalle défini par le filtre
        /// et <c>Exclude</c> sinon.
        /// </summary>
        public FilterMode this[decimal Num]
        {
            get
            {
                // Inclusive on both ends; e.g. Intervalle [10, 20] gives Include for 10 and for
                // 20, and Exclude for 20.5.
                decimal Start = GetStartNum();
                decimal End = GetEndNum();
                if ((Num >= Start) && (Num <= End))
                {
                    return FilterMode.Include;
                }
                else
                {
                    return FilterMode.Exclude;
                };
            }
            set
            {
                // Freezing the effective bounds before switching to Intervalle turns a preset into
                // the same explicit range; e.g. Superieur0 becomes [0, 1000000000].
                _PStartNum = GetStartNum();
                _PEndNum = GetEndNum();
                _NumMode = FilterNumData.Intervalle;
                if (value == FilterMode.Include)
                {
                    // Include widens the range just enough to reach the value and leaves a value
                    // already inside alone; e.g. [10, 20] including 5 gives [5, 20], and including
                    // 25 gives [10, 25].
                    if ((Num < _PStartNum) || (Num > _PEndNum))
                    {
                        if (Num < _PStartNum)
                            _PStartNum = Num;
                        else
                            _PEndNum = Num;
                    }
                }
                else
                {
                    // Excluding a value moves the start to the next cent (the scale of the
                    // filtered columns), which drops that value and every lower one.
                    if ((Num >= _PStartNum) && (Num <= _PEndNum))
                        _PStartNum = Num + 0.01m; ;
                }
            }
        }

        /// <summary>
        /// exclude all items
        /// </summary>
        public override void ExcludeAll()
        {
            // Stores an inverted range, start 1000000000 above end -1000000000, so no value passes
            // the indexer and the Include SQL asks for values that are at least the first and at
            // most the second, which none are.
            _NumMode = FilterNumData.Intervalle;
            InterpretMode = FilterMode.Include;
            _PStartNum = MaxNum; //le dernier numéro
            _PEndNum = MinNum; //le premier numéro
        }

        public override bool HaveActiveFilter()
        {
            return (_NumMode != FilterNumData.NoFilter);
        }

        /// <summary>
        /// remove the filter (include all items)
        /// </summary>
        public override void IncludeAll()
        {
            // Only the mode changes and the stored bounds stay, so assigning NumMode back to
            // Intervalle brings the previous range back.
            _NumMode = FilterNumData.NoFilter;
        }

        /// <summary>
        /// interfaces vers le monde externe, pour la sauvegarde : 
        /// </summary>
        public override void ToXML(string CategoryID, XmlWriter Writer)
        {
            Writer.WriteStartElement(CategoryID);
            // Enums are written by name, the form Enum.Parse reads back in LoadFromXML; both
            // stored bounds are saved even when the mode ignores them.
            Writer.WriteAttributeString("imode", Convert.ToString(InterpretMode));
            Writer.WriteAttributeString("dmode", Convert.ToString(_NumMode));
            Writer.WriteAttributeString("pstart", StringSQL.FormatSQLDecimal(_PStartNum));
            Writer.WriteAttributeString("pend", StringSQL.FormatSQLDecimal(_PEndNum));
            Writer.WriteEndElement();
        }

        /// <summary>
        /// recharge depuis un noeud XML le filtre
        /// </summary>
        public override void LoadFromXML(XmlNode FilterNode)
        {
            // Resetting the mode first makes a node without dmode load as no filter; bounds
            // missing from the node keep their current values, and Enum.Parse throws on an unknown
            // name.
            _NumMode = FilterNumData.NoFilter; //default mode
            foreach (XmlAttribute node in FilterNode.Attributes)
            {
                switch (node.LocalName)
                {
                    case "imode": InterpretMode = (FilterMode)Enum.Parse(typeof(FilterMode), node.InnerText); break;
                    case "dmode": _NumMode = (FilterNumData)Enum.Parse(typeof(FilterNumData), node.InnerText); break;
                    case "pstart": _PStartNum = StringSQL.SQLToDecimal(node.InnerText); break;
                    case "pend": _PEndNum = StringSQL.SQLToDecimal(node.InnerText); break;
                }
            }
        }
        #region outils usefull to all simple filters
        /// <summary>
        /// choisit la meilleure méthode à appliquer par requète SQL Exclude ou Include (plus restreind)
        /// </summary>
        protected override FilterMode GetBestQueryMethod(SQLExtractedCategory Category)
        {

            return (FilterMode.Include);
        }

        /// <summary>
        /// calcul le filtre depuis une catégorie SQL
        /// </summary>
        /// <returns>true s'il faut écrire le mot clé and pour éviter des erreurs de syntaxex à l'appeleur</returns>
        public override bool GenerateSQL(StringBuilder SQLBuilder, SQLExtractedCategory SQLCategory, bool ForceSauvegarde)
        {
            decimal Start = GetStartNum();
            decimal End = GetEndNum();

            // With NoFilter nothing is appended, and false tells the caller not to write an AND.
            if (_NumMode == FilterNumData.NoFilter)
                return (false);

            SQLBuilder.Append("(");
            // Include writes the range; e.g. Intervalle [10, 20] on column c gives (c>='10' AND
            // c<='20'), with the numbers as FormatSQLDecimal renders them.
            if (InterpretMode == Filter.FilterMode.Include)
            {
                SQLBuilder.Append(SQLCategory.SQLQualifiedName);
                // The zero modes use strict comparisons, so in SQL Superieur0 keeps only values
                // above 0 and Inferieur0 only values below 0.
                if (_NumMode == FilterNumData.Superieur0)
                    SQLBuilder.Append(">");
                else
                    SQLBuilder.Append(">=");
                SQLBuilder.Append("'"); SQLBuilder.Append(StringSQL.FormatSQLDecimal(Start)); SQLBuilder.Append("' AND ");
                SQLBuilder.Append(SQLCategory.SQLQualifiedName);
                if (_NumMode == FilterNumData.Inferieur0)
                    SQLBuilder.Append("<");
                else
                    SQLBuilder.Append("<=");
                SQLBuilder.Append("'"); SQLBuilder.Append(StringSQL.FormatSQLDecimal(End)); SQLBuilder.Append("'");
            }
            else
            {
                // Exclude writes the complement, flipping each comparison and joining them with
                // OR; for Superieur0 this gives c<='0' OR c>'1000000000'.
                SQLBuilder.Append(SQLCategory.SQLQualifiedName);
                if (_NumMode == FilterNumData.Superieur0)
                    SQLBuilder.Append("<=");
                else
                    SQLBuilder.Append("<");
                SQLBuilder.Append("'"); SQLBuilder.Append(StringSQL.FormatSQLDecimal(Start)); SQLBuilder.Append("' OR ");
                SQLBuilder.Append(SQLCategory.SQLQualifiedName);
                if (_NumMode == FilterNumData.Inferieur0)
                    SQLBuilder.Append(">=");
                else
                    SQLBuilder.Append(">");
                SQLBuilder.Append("'"); SQLBuilder.Append(StringSQL.FormatSQLDecimal(End)); SQLBuilder.Append("'");
            }
            SQLBuilder.Append(")");
            return (true);

        }
        #endregion



        public override string GetTextualRepresentation(CultureInfo Culture, ExtractCategory Category, IParamsValues UserParams)
        {
            decimal Start = GetStartNum();
            decimal End = GetEndNum();

            // Intervalle shows both bounds, the four one-sided modes a fixed sentence with at most
            // one bound, and any other mode its enum description; InterpretMode changes the
            // wording only for Intervalle and those other modes.
            switch (NumMode)
            {
                case FilterNumData.Intervalle:
                    if (_NumMode == FilterNumData.NoFilter)
                        return ("");
                    if (InterpretMode == Filter.FilterMode.Include)
                    {
                        return (LoadPack.StringLangFormat(Culture, "seules les données comprises entre le {0} et le {1} (inclus) sont prises en compte", Start.ToString(), End.ToString()));
                    }
                    else
                    {
                        return (LoadPack.StringLangFormat(Culture, "les données comprises entre le {0} et le {1} inclus ne sont pas prises en compte", Start.ToString(), End.ToString()));
                    }
                case FilterNumData.Inferieur:
                    // Inferieur shows End, which holds the limit the user set in that mode.
                    return (LoadPack.StringLangFormat(Culture, "seules les données inférieures ou égales à {0} sont prises en compte", End));
                case FilterNumData.Inferieur0:
                    return (LoadPack.StringLangFormat(Culture, "les données supérieures ou égales à 0 ne sont pas prises en compte"));
                case FilterNumData.Superieur:
                    return (LoadPack.StringLangFormat(Culture, "seules les données supérieures ou égales à {0} sont prises en compte", Start));
                case FilterNumData.Superieur0:
                    return (LoadPack.StringLangFormat(Culture, "les données inférieures ou égales à 0 ne sont pas prises en compte"));
                default:
                    {
                        if (InterpretMode == Filter.FilterMode.Include)
                        {
                            return (LoadPack.StringLangFormat(Culture, "seules les données de «{0}» sont prises en compte", EnumDescription.ReturnDescription(NumMode)));
                        }
                        else
                        {
                            return (LoadPack.StringLangFormat(Culture, "les données de «{0}» inclus ne sont pas prises en compte", EnumDescription.ReturnDescription(NumMode)));
                        }
                    }
            }

        }
    }
}
