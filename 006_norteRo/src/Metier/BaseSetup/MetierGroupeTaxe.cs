using System;
using System.Collections.Generic;
using RepGestionBase;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// A tax group (groupe_taxe) with its taxes per country (taxe) and their dated rates
    /// (tauxtaxe, in percent, valid from date_debut to date_fin). Every tax of the country that
    /// has a rate valid on the date applies to the amount excluding tax.
    /// </summary>
    public class MetierGroupeTaxe
    {
        private class Taux
        {
            public long No_Pays;
            public int Ordre;
            public DateTime? DateDebut;
            public DateTime? DateFin;
            public decimal Valeur;
        }

        private readonly long _No_Groupe_Taxe;
        private readonly List<Taux> _Taux = new List<Taux>();

        private MetierGroupeTaxe(long No_Groupe_Taxe)
        {
            _No_Groupe_Taxe = No_Groupe_Taxe;
        }

        public long GetNoGroupeTaxe()
        {
            return _No_Groupe_Taxe;
        }

        /// <summary>
        /// Loads the group No_Groupe_Taxe with the live rates of its live taxes.
        /// </summary>
        public static MetierGroupeTaxe LoadFromGroupeTaxe(ContexteMetier ContexteMetier, string No_Groupe_Taxe)
        {
            MetierGroupeTaxe groupe = new MetierGroupeTaxe(Convert.ToInt64(No_Groupe_Taxe));
            ContexteMetier.SQLReader(
                "SELECT t.no_pays, t.ordre, tt.date_debut, tt.date_fin, tt.taux FROM taxe AS t JOIN tauxtaxe AS tt ON (tt.no_taxe = t.no_taxe AND tt.quarantaine = 0) WHERE t.no_groupe_taxe = {0} AND t.quarantaine = 0",
                data =>
                {
                    while (data.DataReader.Read())
                    {
                        groupe._Taux.Add(new Taux
                        {
                            No_Pays = data.DataReader.IsDBNull(0) ? 0 : data.DataReader.GetInt64(0),
                            Ordre = data.DataReader.IsDBNull(1) ? 0 : data.DataReader.GetInt32(1),
                            DateDebut = data.DataReader.IsDBNull(2) ? (DateTime?)null : data.DataReader.GetDateTime(2),
                            DateFin = data.DataReader.IsDBNull(3) ? (DateTime?)null : data.DataReader.GetDateTime(3),
                            Valeur = data.DataReader.IsDBNull(4) ? 0 : data.DataReader.GetDecimal(4),
                        });
                    }
                }, groupe._No_Groupe_Taxe);
            return groupe;
        }

        /// <summary>Sum of the rates (percent) of the country valid on the date.</summary>
        public decimal GetTaux(long No_Pays, DateTime Date)
        {
            decimal taux = 0;
            foreach (Taux t in _Taux)
            {
                if (t.No_Pays != No_Pays)
                    continue;
                if (t.DateDebut.HasValue && t.DateDebut.Value > Date)
                    continue;
                if (t.DateFin.HasValue && t.DateFin.Value < Date)
                    continue;
                taux += t.Valeur;
            }
            return taux;
        }

        /// <summary>Amount including tax of HT, in the country on the date, rounded.</summary>
        public decimal CalculTTC(long No_Pays, DateTime Date, decimal HT, int Decimales)
        {
            return Math.Round(HT * (100 + GetTaux(No_Pays, Date)) / 100, Decimales);
        }

        /// <summary>Amount excluding tax of TTC, in the country on the date, rounded.</summary>
        public decimal CalculHT(long No_Pays, DateTime Date, decimal TTC, int Decimales)
        {
            return Math.Round(TTC * 100 / (100 + GetTaux(No_Pays, Date)), Decimales);
        }
    }
}
