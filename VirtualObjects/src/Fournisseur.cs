using System;

namespace VirtualObjects
{
    /// <summary>
    /// A supplier as the restock sees it (ManageReappro, its supplier priorities ManagePrioFourn):
    /// its number, its name, its free-shipping threshold (fournisseur.franco: an order below it is
    /// not placed when the restock keeps to the franco), whether it may receive orders, and its
    /// priority among the suppliers of one brand (smaller first).
    /// </summary>
    [Serializable]
    public class Fournisseur
    {
        public string No_Fournisseur = "";

        public string Nom = "";

        /// <summary>Free-shipping amount of the supplier (0: none).</summary>
        public decimal Franco;

        /// <summary>The supplier may be chosen for the orders of the restock.</summary>
        public bool Actif = true;

        /// <summary>Priority among the suppliers of a brand (smaller first).</summary>
        public int Priorite;

        public Fournisseur()
        {
        }

        /// <summary>A supplier read from the table: its number and its franco.</summary>
        public Fournisseur(string No_Fournisseur, decimal Franco)
        {
            this.No_Fournisseur = No_Fournisseur ?? "";
            this.Franco = Franco;
        }

        public override string ToString()
        {
            return No_Fournisseur + " " + Nom;
        }
    }
}
