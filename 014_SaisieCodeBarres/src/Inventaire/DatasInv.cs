/*
 * Holds the header values of an inventory barcode entry, namely reference, inventory number, store
 * number, label and date, and turns them into replication instructions through GestionBase. The
 * add and update builders pass the same fields, with an empty inventory number replaced by the
 * literal %nil%; the update also passes the reference. IsSame compares two instances field by
 * field.
 */
using RepCommon;
using LienSGBDM;
using LoadResources;
using System;
using Port;
using TemplateObjet;
using static SaisieCodeBarres.ListeSaisie;
using RepGestionBase.Replication;

namespace SaisieCodeBarres.Inventaire
{
    public class DatasInv
    {
        /// <summary>
        /// The string fields start empty instead of null, so the != "" tests in the builders and
        /// the comparisons in IsSame work on a fresh instance.
        /// </summary>
        private string _Reference  = "";
        private string _No_Inventaire = "";

        private string _No_Magasin = "";

        private string _Libelle = ""; 

        /// <summary>
        /// Defaults to the time the instance is created.
        /// </summary>
        private DateTime _Date  = DateTime.Now;

        private ListeSaisie _ToRefresh;

        /// <summary>
        /// A public flag with no logic in this class; callers set and read it.
        /// </summary>
        public bool bHasBeenModified;

        public string Reference 
        {
            get
            {
                return this._Reference;
            }
            set
            {
                this._Reference = value;
            }
        }
        public string No_Inventaire 
        {
            get
            {
                return this._No_Inventaire;
            }
            set
            {
                this._No_Inventaire = value;
            }
        }
        public string No_Magasin 
        {
            get
            {
                return this._No_Magasin;
            }
            set
            {
                this._No_Magasin = value;
            }
        }
        public string Libelle 
        {
            get
            {
                return this._Libelle;
            }
            set
            {
                this._Libelle = value;
            }
        }
 
        public DateTime Date 
        {
            get
            {
                return this._Date;
            }
            set
            {
                this._Date = value;
            }
        }

        public ListeSaisie ToRefresh
        {
            get { return _ToRefresh; }
            set { _ToRefresh = value; }
        }

        /// <summary>
        /// Builds the add instruction for one scanned Code and its quantity Qty together with the
        /// header fields. An empty No_Inventaire is sent as %nil%, and "42" is sent as 42.
        /// </summary>
        public RepGestionBase.Replication.Instruction GetInstructionAdd(string Code , int Qty)
        {
            string _Inventaire = "%nil%";
            
            if (this._No_Inventaire != "")
            {
                _Inventaire = this._No_Inventaire;
            }

            return GestionBase.Add.EntInvBar(this._Libelle, _Inventaire,this._No_Magasin,this._Date,Code,Qty);

        }
        /// <summary>
        /// Same header fields as GetInstructionAdd, without code and quantity, plus Reference to
        /// name the header being updated.
        /// </summary>
        public RepGestionBase.Replication.Instruction GetInstructionUpdate()
        {
            string _Inventaire = "%nil%";
            
            if (this._No_Inventaire != "")
            {
                _Inventaire = this._No_Inventaire;
            }

            return GestionBase.Update.EntInvBar(this._Libelle, _Inventaire,this._No_Magasin,this._Date,this._Reference);

        }
      
 
        /// <summary>
        /// True only when reference, inventory number, store number, label and date all match. The
        /// modified flag and ToRefresh are not compared. Other must not be null, since its fields
        /// are read directly. Strings compare ordinally and case-sensitively, and dates must be
        /// equal to the tick.
        /// </summary>
        public bool IsSame(DatasInv Other)
        {
            if (this._Reference != Other._Reference)
            {
                return false;
            }

            if (this._No_Inventaire != Other._No_Inventaire)
            {
                return false;
            }

            if (this._No_Magasin != Other._No_Magasin)
            {
                return false;
            }

            if (this._Libelle != Other.Libelle)
            {
                return false;
            }

            if (this._Date != Other.Date)
            {
                return false;
            }
  
            return true;

        }
    }
}
