/*
 * Time-of-day filter: stored bounds sit on the fixed date 1 January 2000, and the indexer compares
 * only TimeOfDay. GetStartTime and GetEndTime turn the mode into an inclusive, minute-aligned
 * range: stored bounds for Personalized, fixed halves of the day for Matin and ApreMidi, and the
 * current time for other modes. The indexer, GenerateSQL and the text all read the range through
 * them. Setters freeze the current range and switch to Personalized, keeping the bound not being
 * set. GenerateSQL writes the range or its complement on the column cast to TIME, optionally also
 * accepting NULLs.
 */
using System;
using LoadResources;
using RepCommon;
using System.Xml;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using System.Text;
using System.Globalization;

namespace Filters.Extractor
{
    /// <summary>
    /// filtre sur les heures (type SQL time)
    /// complexe permet de filter par valeur prédéfinie
    /// </summary>
    public class TimeFilter : Filter
    {
        /// <summary>
        /// Anchor date for stored times, and the value both bounds resolve to under NoFilter.
        /// </summary>
        private static DateTime MinTime = new DateTime(2000, 1, 1, 0, 0, 0);
        private DateTime _PStartTime = MinTime;
        /// <summary>
        /// Starts at the current moment; the indexer compares only its time of day.
        /// </summary>
        private DateTime _PEndTime = DateTime.Now;
        /// <summary>
        /// When true, GenerateSQL also accepts rows whose column is NULL; the indexer does not read
        /// it.
        /// </summary>
        bool _SansTime = false;

        /// <summary>
        /// Public field behind TimeMode; both change the same state.
        /// </summary>
        public FilterTimeData _TimeMode;
        /// <summary>
        /// Chooses between range and complement in GenerateSQL and the wording of the text; the
        /// indexer does not read it.
        /// </summary>
        public Filter.FilterMode InterpretMode;

        public FilterTimeData TimeMode
        {
            get { return _TimeMode; }
            set { _TimeMode = value; }
        }
        public DateTime FirstTime
        {
            get { return GetStartTime(); }
            set
            {
                // GetEndTime depends on the mode, so the end is read before switching to
                // Personalized; seconds are dropped from the new start, e.g. 08:15:40 is stored as
                // 08:15:00.
                _PEndTime = GetEndTime(); //on conserve la valeur max
                _TimeMode = FilterTimeData.Personalized;
                _PStartTime = new DateTime(2000, 1, 1, value.Hour, value.Minute, 0);
            }
        }
        /// <summary>
        /// garder les heures nulles
        /// </summary>
        public bool SansTime { get { return _SansTime; } set { _SansTime = value; } }
        public DateTime LastTime
        {
            get { return GetEndTime(); }
            set
            {
                _PStartTime = GetStartTime(); //on conserve la valeur min
                _TimeMode = FilterTimeData.Personalized;
                // The end covers its whole minute, e.g. 17:30:45 becomes 17:30:59.999, so every
                // value in that minute stays inside the inclusive range.
                _PEndTime = new DateTime(2000, 1, 1, value.Hour, value.Minute, 0).AddMinutes(1).AddMilliseconds(-1);
            }
        }



        public override FilterMode this[string NoItem]
        {
            get
            {
                // DateTime.Parse reads with the current culture and throws on text it cannot
                // parse; only the time part of the result is compared.
                DateTime TempTime = DateTime.Parse(NoItem);
                return this[TempTime];
            }
            set
            {

                DateTime TempTime = DateTime.Parse(NoItem);
                this[TempTime] = value;
            }
        }

        /// <summary>
        /// indexeur à l'heure: retourne <c>Include</c> si l'heure est comprise dans l'intervalle défini par le filtre
        /// et <c>Exclude</c> sinon.
        /// </summary>
        public FilterMode this[DateTime Time]
        {
            get
            {
                // With no filter every time is included, before any range is computed.
                if (_TimeMode == FilterTimeData.NoFilter)
                    return FilterMode.Include;
                DateTime Start = GetStartTime();
                DateTime End = GetEndTime();
                // Inclusive comparison on time of day; e.g. Matin runs from 00:00 to 12:59:59.999,
                // so 12:59:30 gives Include and 13:00 gives Exclude.
                if ((Time.TimeOfDay >= Start.TimeOfDay) && (Time.TimeOfDay <= End.TimeOfDay))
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
                // Freezing the effective range before switching to Personalized turns a preset
                // into the same explicit range; e.g. ApreMidi becomes 13:00 to 23:59:59.999.
                _PStartTime = GetStartTime();
                _PEndTime = GetEndTime();
                _TimeMode = FilterTimeData.Personalized;
                if (value == FilterMode.Include)
                {
                    // Include widens only the side the value lies beyond, aligned to whole
                    // minutes: with 08:00 to 12:00:59.999, including 13:15:20 sets the end to
                    // 13:15:59.999, and including 07:45 sets the start to 07:45.
                    if ((Time.TimeOfDay < _PStartTime.TimeOfDay) || (Time.TimeOfDay > _PEndTime.TimeOfDay))
                    {
                        if (Time.TimeOfDay < _PStartTime.TimeOfDay)
                            _PStartTime = new DateTime(2000, 1, 1, Time.Hour, Time.Minute, 0);
                        else
                            _PEndTime = new DateTime(2000, 1, 1, Time.Hour, Time.Minute, 0).AddMinutes(1).AddMilliseconds(-1);
                    }


                }
                else
                {
                    // Excluding a time inside the range moves the start to the next whole minute,
                    // which drops everything before it as well; e.g. with start 08:00, excluding
                    // 09:30:10 gives a start of 09:31.
                    if ((Time.TimeOfDay >= _PStartTime.TimeOfDay) && (Time.TimeOfDay <= _PEndTime.TimeOfDay))
                        _PStartTime = new DateTime(2000, 1, 1, Time.Hour, Time.Minute, 0).AddMinutes(1);
                }
            }
        }

        /// <summary>
        /// exclude all items
        /// </summary>
        public override void ExcludeAll()
        {
            // The start is the current time and the end is midnight, so for any start after 00:00
            // the range is empty and every time is excluded; SansTime is cleared so the SQL drops
            // NULLs too.
            _TimeMode = FilterTimeData.Personalized;
            InterpretMode = FilterMode.Include;
            _PStartTime = DateTime.Now;
            _PEndTime = MinTime;
            _SansTime = false;
        }

        /// <summary>
        /// remove the filter (include all items)
        /// </summary>
        public override void IncludeAll()
        {
            // Only the mode changes; stored bounds and SansTime are kept and apply again if the
            // mode is set back to Personalized.
            _TimeMode = FilterTimeData.NoFilter;
        }

        public override bool HaveActiveFilter()
        {
            return (_TimeMode != FilterTimeData.NoFilter);
        }

        /// <summary>
        /// retourne la valeur min du champ
        /// </summary>
        public DateTime GetStartTime()
        {
            // Start for modes not listed below: the current hour and minute on the anchor date, so
            // the result follows the clock from call to call.
            DateTime TempTime = DateTime.Now;
            TempTime = new DateTime(2000, 1, 1, TempTime.Hour, TempTime.Minute, 0);


            switch (_TimeMode)
            {
                case FilterTimeData.NoFilter:
                    return MinTime;
                case FilterTimeData.Personalized:
                    return _PStartTime;
                case FilterTimeData.Matin:
                    return new DateTime(2000, 1, 1, 0, 0, 0);
                case FilterTimeData.ApreMidi:
                    return new DateTime(2000, 1, 1, 13, 0, 0);
                default:

                    return TempTime;
            }
        }

        /// <summary>
        /// retourne la valeur max du champ
        /// </summary>
        public DateTime GetEndTime()
        {
            DateTime TempTime = DateTime.Now;
            TempTime = new DateTime(2000, 1, 1, TempTime.Hour, TempTime.Minute, 0).AddMinutes(1).AddMilliseconds(-1);

            switch (_TimeMode)
            {
                case FilterTimeData.NoFilter:
                    return MinTime;
                case FilterTimeData.Personalized:
                    return _PEndTime;
                case FilterTimeData.Matin:
                    // Matin ends one millisecond before 13:00, where ApreMidi begins, so the two
                    // do not overlap; ApreMidi ends at 23:59:59.999.
                    return new DateTime(2000, 1, 1, 13, 0, 0).AddMilliseconds(-1);
                case FilterTimeData.ApreMidi:
                    return new DateTime(2000, 1, 2, 0, 0, 0).AddMilliseconds(-1);
                // Modes not listed above end at the current moment, read again on each call.
                default:

                    return DateTime.Now;
            }
        }

        /// <summary>
        /// interfaces vers le monde externe, pour la sauvegarde : 
        /// </summary>

        public override void ToXML(string CategoryID, XmlWriter Writer)
        {
            Writer.WriteStartElement(CategoryID);
            Writer.WriteAttributeString("imode", Convert.ToString(InterpretMode));
            Writer.WriteAttributeString("dmode", Convert.ToString(_TimeMode));
            // Times are written with FormatSQLTime and read back in LoadFromXML with
            // FromSQLDateTime.
            Writer.WriteAttributeString("pstart", StringSQL.FormatSQLTime(_PStartTime));
            Writer.WriteAttributeString("pend", StringSQL.FormatSQLTime(_PEndTime));
            Writer.WriteAttributeString("sd", _SansTime.ToString());
            Writer.WriteEndElement();
        }

        /// <summary>
        /// recharge depuis un noeud XML le filtre
        /// </summary>
        public override void LoadFromXML(XmlNode FilterNode)
        {
            // Resetting the mode first makes a node without dmode load as no filter; attributes
            // missing from the node keep their current values, and Enum.Parse throws on an unknown
            // name.
            _TimeMode = FilterTimeData.NoFilter; //default mode
            foreach (XmlAttribute node in FilterNode.Attributes)
            {
                switch (node.LocalName)
                {
                    case "imode": InterpretMode = (FilterMode)Enum.Parse(typeof(FilterMode), node.InnerText); break;
                    case "dmode": _TimeMode = (FilterTimeData)Enum.Parse(typeof(FilterTimeData), node.InnerText); break;
                    case "pstart": _PStartTime = StringSQL.FromSQLDateTime(node.InnerText); break;
                    case "pend": _PEndTime = StringSQL.FromSQLDateTime(node.InnerText); break;
                    case "sd": _SansTime = Convert.ToBoolean(node.InnerText); break;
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
            DateTime Start = GetStartTime();
            DateTime End = GetEndTime();

            // With NoFilter nothing is appended, and false tells the caller not to write an AND.
            if (_TimeMode == FilterTimeData.NoFilter)
                return (false);


            SQLBuilder.Append("(");

            // Include gives (c::TIME >= TIME 'start' AND c::TIME <= TIME 'end') for column c; with
            // SansTime it becomes ((…) OR c IS null), since a NULL column satisfies neither
            // comparison.
            if (InterpretMode == Filter.FilterMode.Include)
            {
                if (_SansTime)
                    SQLBuilder.Append("(");
                SQLBuilder.Append(SQLCategory.SQLQualifiedName);
                // The ::TIME cast compares a timestamp column on its time part only, matching the
                // indexer's use of TimeOfDay.
                SQLBuilder.Append("::TIME >= TIME '");
                SQLBuilder.Append(StringSQL.FormatSQLTime(Start));
                SQLBuilder.Append("' AND ");
                SQLBuilder.Append(SQLCategory.SQLQualifiedName);
                SQLBuilder.Append("::TIME <= TIME '");
                SQLBuilder.Append(StringSQL.FormatSQLTime(End));
                SQLBuilder.Append("'");
                if (_SansTime)
                    SQLBuilder.AppendFormat(") OR {0} IS null", SQLCategory.SQLQualifiedName);
            }
            else
            {
                // Exclude writes the complement with strict comparisons joined by OR; SansTime
                // adds the same IS null alternative.
                if (_SansTime)
                    SQLBuilder.Append("(");
                SQLBuilder.Append(SQLCategory.SQLQualifiedName); SQLBuilder.Append("::TIME < TIME '"); SQLBuilder.Append(StringSQL.FormatSQLTime(Start)); SQLBuilder.Append("' OR ");
                SQLBuilder.Append(SQLCategory.SQLQualifiedName); SQLBuilder.Append("::TIME > TIME '"); SQLBuilder.Append(StringSQL.FormatSQLTime(End)); SQLBuilder.Append("'");
                if (_SansTime)
                    SQLBuilder.AppendFormat(") OR {0} IS null", SQLCategory.SQLQualifiedName);
            }
            SQLBuilder.Append(")");
            return (true);
        }
        #endregion

        public override string GetTextualRepresentation(CultureInfo Culture, ExtractCategory Category, IParamsValues UserParams)
        {
            DateTime Start = GetStartTime();
            DateTime End = GetEndTime();

            // Personalized shows the bare range; other modes show their lowercased enum
            // description followed by the computed range, all times in the culture's short time
            // pattern "t".
            if (_TimeMode == FilterTimeData.Personalized)
            {
                if (_TimeMode == FilterTimeData.NoFilter)
                    return ("");
                if (InterpretMode == Filter.FilterMode.Include)
                {
                    return (LoadPack.StringLangFormat(Culture, "seules les données comprises entre {0} et {1} (inclus) sont prises en compte",
                        Start.ToString("t", Culture), End.ToString("t", Culture)));
                }
                else
                {
                    return (LoadPack.StringLangFormat(Culture, "les données comprises entre {0} et {1} inclus ne sont pas prises en compte",
                        Start.ToString("t", Culture), End.ToString("t", Culture)));
                }
            }
            else
            {
                if (InterpretMode == Filter.FilterMode.Include)
                {
                    return (LoadPack.StringLangFormat(Culture, "seules les données de «{0}» sont prises en compte (de {1} à {2})",
                        EnumDescription.ReturnDescription(_TimeMode).ToLower(), Start.ToString("t", Culture), End.ToString("t", Culture)));
                }
                else
                {
                    return (LoadPack.StringLangFormat(Culture, "les données de «{0}» inclus ne sont pas prises en compte (de {1} à {2})",
                        EnumDescription.ReturnDescription(_TimeMode).ToLower(), Start.ToString("t", Culture), End.ToString("t", Culture)));
                }
            }
        }
    }
}
