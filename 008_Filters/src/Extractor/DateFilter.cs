using System;
using LoadResources;
using RepCommon;
using System.Xml;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using System.Text;
using System.Globalization;
using Filters.Data;

namespace Filters.Extractor
{
    /// <summary>
    /// filtre sur les dates de type SQL Date.
    /// Se référe aux dates par la catégorie SQL et plus par le nom
    /// complexe permet de filtrer par des valeurs prédéfinies
    /// </summary>
    public class DateFilter : Filter
    {
        public DateComplexe Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        private static DateTime MinDate = new DateTime(1800, 1, 1);


        private DateComplexe _Date = new DateComplexe();

        public override FilterMode this[string NoItem]
        {
            get
            {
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
        /// indexeur au jour: retourne <c>Include</c> si le jour compris/ dans l'intervalle défini par le filtre
        /// et <c>Exclude</c> sinon. Utilise le mode d'interprétation pour la valeur  de retour du filtre
        /// </summary>
        public FilterMode this[DateTime Date]
        {
            get
            {
                if (_Date.Mode == FilterDateData.NoFilter)
                    return FilterMode.Include;
                Date = Date.Date;
                // Start and end are both inclusive, compared on the day only. The time of day of
                // the argument is dropped first.
                DateTime Start = _Date.CalculDateDebut();
                DateTime End = _Date.CalculDateFin();
                if ((Date >= Start) && (Date <= End))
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
                Date = Date.Date;
                // The computed bounds are fixed as the custom dates first, so edits start from
                // what the filter showed.
                _Date.DefinirDates(_Date.CalculDateDebut(), _Date.CalculDateFin());
                if (value == FilterMode.Include)
                {
                    // Including a day outside the range widens the nearest edge to that day.
                    if ((Date < _Date.DatePersoDebut) || (Date > _Date.DatePersoFin))
                    {
                        if (Date < _Date.DatePersoDebut)
                            _Date.DatePersoDebut = Date;
                        else
                            _Date.DatePersoFin = Date;
                    }
                }
                else
                {
                    if ((Date >= _Date.DatePersoDebut) && (Date <= _Date.DatePersoFin))
                    {
                        // Excluding a day moves the start to the next day, which drops that day
                        // and every earlier one.
                        _Date.DatePersoDebut = Date.AddDays(1);
                    }
                }
            }
        }

        /// <summary>
        /// exclude all items
        /// </summary>
        public override void ExcludeAll()
        {
            // Start is now and end is 1800-01-01, so the range is empty. Rows without a date are
            // excluded too.
            _Date.DefinirDates(System.DateTime.Now, MinDate);
            _Date.ModeInterpretation = FilterMode.Include;
            _Date.InclureQuandPasDeDate = false;
            _Date.AnneeX = 0;
        }

        /// <summary>
        /// remove the filter (include all items)
        /// </summary>
        public override void IncludeAll()
        {
            _Date.Mode = FilterDateData.NoFilter;
        }

        public override bool HaveActiveFilter()
        {
            return (_Date.Mode != FilterDateData.NoFilter);
        }

        /// <summary>
        /// interfaces vers le monde externe, pour la sauvegarde : 
        /// </summary>
        public override void ToXML(string CategoryID, XmlWriter Writer)
        {
            Writer.WriteStartElement(CategoryID);
            Writer.WriteAttributeString("imode", Convert.ToString(_Date.ModeInterpretation));
            Writer.WriteAttributeString("dmode", Convert.ToString(_Date.Mode));
            Writer.WriteAttributeString("pstart", StringSQL.FormatSQLDate(_Date.DatePersoDebut));
            Writer.WriteAttributeString("pend", StringSQL.FormatSQLDate(_Date.DatePersoFin));
            Writer.WriteAttributeString("sd", _Date.InclureQuandPasDeDate.ToString());
            Writer.WriteAttributeString("fd", ((int)_Date.PremierJourDeLaSemaine).ToString());
            Writer.WriteAttributeString("ax", _Date.AnneeX.ToString());
            Writer.WriteEndElement();
        }

        /// <summary>
        /// recharge depuis un noeud XML le filtre
        /// </summary>
        public override void LoadFromXML(XmlNode FilterNode)
        {
            // Mode is reset first, so a node without "dmode" means no filter. Other fields keep
            // their values when absent.
            _Date.Mode = FilterDateData.NoFilter; //default mode
            foreach (XmlAttribute node in FilterNode.Attributes)
            {
                switch (node.LocalName)
                {
                    case "imode": _Date.ModeInterpretation = (FilterMode)Enum.Parse(typeof(FilterMode), node.InnerText); break;
                    case "dmode": _Date.Mode = (FilterDateData)Enum.Parse(typeof(FilterDateData), node.InnerText); break;
                    // Dates are written with FormatSQLDate and read with FromSQLDateTime, so both
                    // must keep the same format.
                    case "pstart": _Date.DatePersoDebut = StringSQL.FromSQLDateTime(node.InnerText); break;
                    case "pend": _Date.DatePersoFin = StringSQL.FromSQLDateTime(node.InnerText); break;
                    case "sd": _Date.InclureQuandPasDeDate = Convert.ToBoolean(node.InnerText); break;

                    case "fd":
                        _Date.PremierJourDeLaSemaine = (DayOfWeek)Convert.ToInt32(node.InnerText);
                        break;
                    case "ax":
                        _Date.AnneeX = Convert.ToInt32(node.InnerText);
                        break;
                }
            }
        }

        #region outils usefull to all simple filters
        /// <summary>
        /// choisit la meilleure méthode à appliquer par requète SQL Exclude ou Include (plus restreind)
        /// </summary>
        protected override FilterMode GetBestQueryMethod(SQLExtractedCategory Category)
        {

            return Filter.FilterMode.Include;
        }

        /// <summary>
        /// calcul le filtre depuis une catégorie SQL
        /// </summary>
        /// <returns>true s'il faut écrire le mot clé and pour éviter des erreurs de syntaxex à l'appeleur</returns>
        public override bool GenerateSQL(StringBuilder SQLBuilder, SQLExtractedCategory SQLCategory, bool ForceSauvegarde)
        {
            // Returning false tells the caller that no clause was appended and no AND is needed.
            if (_Date.Mode == FilterDateData.NoFilter)
                return (false);

            _Date.CalculFiltreSQL(SQLCategory.SQLQualifiedName, SQLBuilder);

            return (true);
        }
        #endregion
        public override string GetTextualRepresentation(CultureInfo Culture, ExtractCategory Category, IParamsValues UserParams)
        {
            return (_Date.CalculRepresentationHumaine(Culture));
        }
    }
}
