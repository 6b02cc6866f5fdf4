using System;
using RepGestionBase;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// The rate of a currency (table monnaies) on a value date, and the conversions between two
    /// currencies. A rate is the number of units of the currency that make one unit of the
    /// reference currency: the dated rates of the table parites (the last one on or before the
    /// value date) come first, then the rate of monnaies; a rate that is unknown or zero counts
    /// as 1 (the reference currency itself).
    /// </summary>
    public class MetierMonnaiesParites
    {
        private readonly long _No_Monnaies;
        private readonly decimal _Parite;
        private readonly DateTime _DateValeur;

        private MetierMonnaiesParites(long No_Monnaies, decimal Parite, DateTime DateValeur)
        {
            _No_Monnaies = No_Monnaies;
            _Parite = Parite <= 0 ? 1 : Parite;
            _DateValeur = DateValeur;
        }

        /// <summary>
        /// Loads the rate of the currency No_Monnaies valid on DateValeur.
        /// </summary>
        public static MetierMonnaiesParites LoadFromParite(ContexteMetier ContexteMetier, long No_Monnaies, DateTime DateValeur)
        {
            decimal parite = 0;
            bool trouve = false;
            ContexteMetier.SQLReader(
                "SELECT COALESCE((SELECT p.parite FROM parites AS p WHERE p.no_monnaies = {0} AND p.date_parite <= {1} ORDER BY p.date_parite DESC LIMIT 1), m.parite) FROM monnaies AS m WHERE m.no_monnaies = {0}",
                data =>
                {
                    while (data.DataReader.Read())
                    {
                        trouve = true;
                        if (!data.DataReader.IsDBNull(0))
                            parite = data.DataReader.GetDecimal(0);
                    }
                }, No_Monnaies, DateValeur.Date);
            if (!trouve)
                throw new ArgumentException(LoadResources.LoadPack.StringFormat("Monnaie inconnue : {0}", No_Monnaies));
            return new MetierMonnaiesParites(No_Monnaies, parite, DateValeur);
        }

        /// <summary>Number of the currency (no_monnaies).</summary>
        public long GetPariteNoMonnaies()
        {
            return _No_Monnaies;
        }

        /// <summary>Units of this currency for one unit of the reference currency.</summary>
        public decimal GetParite()
        {
            return _Parite;
        }

        public DateTime GetDateValeur()
        {
            return _DateValeur;
        }

        /// <summary>
        /// Converts Valeur, an amount in the currency Source, into this currency, rounded to
        /// Decimales places.
        /// </summary>
        public decimal ToConvert(decimal Valeur, MetierMonnaiesParites Source, int Decimales)
        {
            if (Source == null || Source._No_Monnaies == _No_Monnaies)
                return Math.Round(Valeur, Decimales);
            return Math.Round(Valeur * _Parite / Source._Parite, Decimales);
        }

        /// <summary>
        /// A pair of currencies: Monnaie1 (e.g. the store's) and Monnaie2 (e.g. the supplier's).
        /// </summary>
        public class Parite
        {
            private readonly MetierMonnaiesParites _Monnaie1;
            private readonly MetierMonnaiesParites _Monnaie2;
            private readonly int _Decimales;

            public Parite(MetierMonnaiesParites Monnaie1, MetierMonnaiesParites Monnaie2, int Decimales)
            {
                _Monnaie1 = Monnaie1;
                _Monnaie2 = Monnaie2;
                _Decimales = Decimales;
            }

            /// <summary>Converts an amount of Monnaie2 into Monnaie1.</summary>
            public decimal Monnaie2ToMonnaie1(decimal Valeur, int Decimales)
            {
                return _Monnaie1.ToConvert(Valeur, _Monnaie2, Decimales);
            }

            /// <summary>Converts an amount of Monnaie1 into Monnaie2.</summary>
            public decimal Monnaie1ToMonnaie2(decimal Valeur, int Decimales)
            {
                return _Monnaie2.ToConvert(Valeur, _Monnaie1, Decimales);
            }
        }
    }
}
