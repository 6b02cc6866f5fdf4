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
    public class DateFilterPeriode : Filter
    {
        public DateComplexePeriode Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        /// <summary>
        /// Lower bound used when a date bound is left open.
        /// </summary>
        private static DateTime MinDate = new DateTime(1800, 1, 1);

        private DateComplexePeriode _Date = new DateComplexePeriode();

        public override FilterMode this[string NoItem]
        {
            get
            {
                // Parsing uses the current culture, so the string format must match that culture.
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
            // Only a lower bound exists here: any day on or after the computed start date is
            // included.
            get
            {
                Date = Date.Date;
                DateTime Start = _Date.CalculDate();
                if (Date >= Start)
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
                // The computed start is fixed as the custom date first, so later moves start from
                // the date the filter showed.
                _Date.DefinirDates(_Date.CalculDate());
                if (value == FilterMode.Include)
                {
                    if ((Date < _Date.DatePerso) && (Date < _Date.DatePerso))
                        _Date.DatePerso = Date;
                }
                else
                {
                    if ((Date >= _Date.DatePerso))
                    {
                        // Excluding a day moves the start to the following day, so that day and
                        // every earlier one drop out.
                        _Date.DatePerso = Date.AddDays(1);
                    }
                }
            }
        }

        /// <summary>
        /// exclude all items
        /// </summary>
        public override void ExcludeAll()
        {
            // Excluding everything sets the start to now and resets AnneeX to 0.
            _Date.DefinirDates(DateTime.Now);
            _Date.AnneeX = 0;
        }

        /// <summary>
        /// remove the filter (include all items)
        /// </summary>
        public override void IncludeAll()
        {
            _Date.Mode = FilterDatePeriodeData.NoFilter;
        }

        public override bool HaveActiveFilter()
        {
            return (_Date.Mode != FilterDatePeriodeData.NoFilter);
        }

        /// <summary>
        /// interfaces vers le monde externe, pour la sauvegarde : 
        /// </summary>
        public override void ToXML(string CategoryID, XmlWriter Writer)
        {
            Writer.WriteStartElement(CategoryID);
            Writer.WriteAttributeString("imode", Convert.ToString(_Date.ModeInterpretation));
            Writer.WriteAttributeString("dmode", Convert.ToString(_Date.Mode));

            Writer.WriteAttributeString("pstart", StringSQL.FormatSQLDate(_Date.DatePerso));

            Writer.WriteAttributeString("fd", ((int)_Date.PremierJourDeLaSemaine).ToString());
            Writer.WriteAttributeString("ax", _Date.AnneeX.ToString());
            Writer.WriteEndElement();
        }

        /// <summary>
        /// recharge depuis un noeud XML le filtre
        /// </summary>
        public override void LoadFromXML(XmlNode FilterNode)
        {
            // Mode is reset before reading, so a node without "dmode" loads as no filter. Unknown
            // attributes are ignored.
            _Date.Mode = FilterDatePeriodeData.NoFilter; //default mode
            foreach (XmlAttribute node in FilterNode.Attributes)
            {
                switch (node.LocalName)
                {
                    case "imode": _Date.ModeInterpretation = (FilterMode)Enum.Parse(typeof(FilterMode), node.InnerText); break;
                    case "dmode": _Date.Mode = (FilterDatePeriodeData)Enum.Parse(typeof(FilterDatePeriodeData), node.InnerText); break;

                    // The date is written with FormatSQLDate and read back with FromSQLDateTime,
                    // so both must keep the same text format.
                    case "pstart": _Date.DatePerso = StringSQL.FromSQLDateTime(node.InnerText); break;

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
            // Returning false tells the caller not to write an AND, since nothing was appended.
            if (_Date.Mode == FilterDatePeriodeData.NoFilter)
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
