/*
 * Wraps one row of the param_referencier table, which carries a supplier number, a label, an XML
 * payload and an optional pointer to another referencier. Loading and cloning both fetch the row
 * by its key through Load; cloning then calls CloneNew and keeps a reference back to the source
 * row. ListCheckData reports which required fields are missing.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TableMappage = norteRo.Metier.Import.MetierRefMapping;

namespace norteRo.Metier.Import
{
    //Table param_referencier

    public class MetierReferencier : RepMetier.CMetier
    {
        #region declaration des objets metiers
          private TClassTable _Param_Referencier;
        #endregion

        #region implantation du CMetier

        public MetierReferencier()
        {
            // Set to true here, unlike MetierRefMapping, which sets it to false.
            TransactionClient = true;
            RepPriorities = Constantes.RepPriorities.Third;
            
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                //nothing to do
            };
        }

        private class Ref_ParamReferencier : TRefTable
        {
            public Ref_ParamReferencier()
                : base("param_referencier")
            {
                EvConstruction += (sender, e) =>
                {

                };
            }
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Param_Referencier = new TClassTable(Parent, new Ref_ParamReferencier(), ContexteCMetier);
            return new[] { _Param_Referencier };
        }
        #endregion

        #region Propriétés

        public long? NoParamReferencier
        {
            get { return (long?)_Param_Referencier["no_param_referencier"]; }
        }

        public long? NoFournisseur
        {
            get { return (long?)_Param_Referencier["no_fournisseur"]; }
            set { _Param_Referencier["no_fournisseur"] = value; }
        }

        /// <summary>
        /// MetierRefMapping's lookups take a parameter of this same name and compare it against
        /// ref_mapping.no_param_referencier.
        /// </summary>
        public long? NoMappageReferencier
        {
            get { return (long?)_Param_Referencier["no_mappage_referencier"]; }
            set { _Param_Referencier["no_mappage_referencier"] = value; }
        }

        public string DonneeXml
        {
            get { return (string)_Param_Referencier["donneexml"]; }
            set { _Param_Referencier["donneexml"] = value; }
        }

        public string Libelle
        {
            get { return (string)_Param_Referencier["libelle"]; }
            // Trimmed and lowercased, so "  Fournisseur A " is stored as "fournisseur a"; Trim is
            // called directly on the value.
            set { _Param_Referencier["libelle"] = value.Trim().ToLower(); }
        }

        public static MetierReferencier LoadReferencier(ContexteMetier Contexte, long no_param_referencier)
        {
            MetierReferencier r = new MetierReferencier();

            r.Load(Contexte, new ChampWhere("param_referencier",
                String.Format("param_referencier.no_param_referencier = {0}", no_param_referencier), "", ""));

            return r;
        }

        public static MetierReferencier CloneReferencier(ContexteMetier Contexte, long no_param_referencier)
        {
            MetierReferencier r = new MetierReferencier();

            r.Load(Contexte, new ChampWhere("param_referencier",
                String.Format("param_referencier.no_param_referencier = {0}", no_param_referencier), "", ""));

            // Read before CloneNew is called, so the source key is still available for the step
            // below.
            long? l = r.NoParamReferencier;

            r.CloneNew();
            // Only fills the pointer when the source had none: cloning referencier 42 with no
            // pointer gives a copy pointing to 42, while a source already pointing to 17 keeps 17.
            if (!r.NoMappageReferencier.HasValue)
                r.NoMappageReferencier = l;

            return r;
        }

        #endregion

        #region Code Magique


        [ErreurAttribut(@"1 : Aucun compte de banque rélié
                         
                         3 : Le libellé n'est pas saisie")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> l = new List<int>();

            // Code 1 is raised when no supplier number is set, and code 3 only when Libelle is
            // null, so an empty label passes; an empty list means no error.
            if (!NoFournisseur.HasValue)
                l.Add(1);

            if (Libelle == null)
                l.Add(3);

            return l;
        }


        #endregion
    }
}
