using System;
using System.Collections.Generic;

namespace norteRo.StockMini
{
    /// <summary>
    /// A store as the ideal-stock and restock screens list it (order, code, name, company, town),
    /// with its restock priorities as receiver (R) and as giver (E).
    /// </summary>
    [Serializable]
    public class Magasin
    {
        public string No_Magasin = "";

        public int OrderMagasin;

        public string Code_Magasin = "";

        public string Libelle = "";

        public string Libelle_Societe = "";

        public string Ville = "";

        /// <summary>Receives goods in the restock.</summary>
        public bool ActifR = true;

        /// <summary>Gives goods in the restock.</summary>
        public bool ActifE = true;

        /// <summary>Priority as receiver (smaller first).</summary>
        public int PrioriteR;

        /// <summary>Priority as giver (smaller first).</summary>
        public int PrioriteE;

        public Magasin()
        {
        }

        public Magasin(string No_Magasin, int OrderMagasin, string Code_Magasin, string Libelle, string Libelle_Societe, string Ville)
        {
            this.No_Magasin = No_Magasin ?? "";
            this.OrderMagasin = OrderMagasin;
            this.Code_Magasin = Code_Magasin ?? "";
            this.Libelle = Libelle ?? "";
            this.Libelle_Societe = Libelle_Societe ?? "";
            this.Ville = Ville ?? "";
            PrioriteR = PrioriteE = OrderMagasin;
        }

        /// <summary>Receivers by priority, then store order.</summary>
        public static int SortByPrioriteR(Magasin a, Magasin b)
        {
            int c = a.PrioriteR.CompareTo(b.PrioriteR);
            return c != 0 ? c : a.OrderMagasin.CompareTo(b.OrderMagasin);
        }

        /// <summary>Givers by priority, then store order.</summary>
        public static int SortByPrioriteE(Magasin a, Magasin b)
        {
            int c = a.PrioriteE.CompareTo(b.PrioriteE);
            return c != 0 ? c : a.OrderMagasin.CompareTo(b.OrderMagasin);
        }

        /// <summary>Code and name, as the lists show a store.</summary>
        public string Style()
        {
            return Code_Magasin + " " + Libelle;
        }

        public override string ToString()
        {
            return Style();
        }
    }
}
