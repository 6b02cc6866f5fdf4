/*
 * Wraps one row of the ref_mapping table, which links an imported text code, under a given
 * referencier and mapping type, to the number of a local record held in a type-specific column.
 * Every property reads or writes the single TClassTable that NewClass stores in _RefMapping. The
 * column behind NoLien is chosen from TypeMapping, so the type must be set before the link is
 * used. The static lookups search rows with quarantaine = 0 and either load the matching mapping
 * or return a new unsaved one flagged as an import, which ListCheckData then validates without
 * requiring a link.
 */
using System;
using RepMetier;
using System.Collections.Generic;
using System.Data.SqlClient;
using RepGestionBase;
using RepCommon;

namespace norteRo.Metier.Import
{
    //Table Mapping

    public class MetierRefMapping : RepMetier.CMetier
    {
        #region declaration des objets metiers
          private TClassTable _RefMapping;

        /// <summary>
        /// When true, ListCheckData skips error 4, so a mapping can be saved without a linked
        /// record; LoadMetier sets it on the mappings it creates.
        /// </summary>
        public bool Importation;

        #endregion

        #region implantation du CMetier

        /// <summary>
        /// Used by LoadFromRefMapping, where the type comes from the loaded row instead of from a
        /// constructor argument.
        /// </summary>
        internal MetierRefMapping()
        {
            TransactionClient = false;
            RepPriorities = Constantes.RepPriorities.Second;
        }

        public MetierRefMapping(TypeRefMapping typeMapping)
            : this()
        {
            TypeMapping = typeMapping;
        }

        private class Ref_Ref_Mapping : TRefTable
        {
            public Ref_Ref_Mapping()
                : base("ref_mapping")
            {
                EvConstruction += (sender, e) =>
                {
                    // Applies TypeRW.Lecture to the quarantaine column each time EvConstruction
                    // fires for this table.
                    e.Parent.Comportement.Force(TypeRW.Lecture, new [] { "quarantaine" });
                };
            }
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // All property accessors go through this field, so they rely on NewClass having run
            // first.
            _RefMapping = new TClassTable(Parent,new Ref_Ref_Mapping(),ContexteCMetier);
            return new[] {_RefMapping};
        }
        #endregion

        #region Propriétés

        public long? NoRefMapping
        {
            get { return (long?)_RefMapping["no_ref_mapping"]; }
        }

        public long? NoParamReferencier
        {
            get { return (long?)_RefMapping["no_param_referencier"]; }
            set { _RefMapping["no_param_referencier"] = value; }
        }

        /// <summary>
        /// Each member is stored as its int in the typemapping column, and its name is also used to
        /// build column names such as no_marque, so renaming a member changes which column the code
        /// reads and writes.
        /// </summary>
        public enum TypeRefMapping
        {
            aucun = 0,
            categorie1 = 1,
            categorie2 = 2,
            categorie3 = 3,
            categorie4 = 4,
            niveau1 = 5,
            niveau2 = 6,
            niveau3 = 7,
            niveau4 = 8,
            marque = 9,
            fournisseur = 10,
            magasin = 11,
            classification = 12,
            saison = 13,
            collection = 14,
            grille_taille = 15,
            pays = 16
        }

        public string CodeMapping
        {
            get { return (string)_RefMapping["code_mapping"]; }
            // Stored trimmed and lowercased, so "  ABC " becomes "abc"; null stays null.
            set { _RefMapping["code_mapping"] = value?.Trim().ToLower(); }
        }

        public TypeRefMapping TypeMapping
        {
            get { return (TypeRefMapping)_RefMapping["typemapping"]; }
            internal set { _RefMapping["typemapping"] = (int)value; }
        }

        public long? NoLien
        {
            // The column is "no_" plus the member name, e.g. TypeRefMapping.fournisseur reads
            // no_fournisseur.
            get { return (long?)_RefMapping["no_" + TypeMapping.ToString()]; }

            set { _RefMapping["no_" + TypeMapping.ToString()] = value; }
        }

        public void SetMagicNoLien(RepGestionBase.Replication.MagicField magicfield)
        {
            _RefMapping.SetMagicField("no_" + TypeMapping.ToString(), magicfield);
        }

        public static MetierRefMapping LoadFromRefMapping(ContexteMetier Contexte, string No_Ref_Mapping)
        {
            // Convert.ToInt64 throws FormatException on a non-numeric string.
            return LoadFromRefMapping(Contexte, Convert.ToInt64(No_Ref_Mapping));
        }

        public static MetierRefMapping LoadFromRefMapping(ContexteMetier Contexte, long No_Ref_Mapping)
        {
            MetierRefMapping m = new MetierRefMapping();
            m.Load(Contexte, new ChampWhere("ref_mapping", String.Format("ref_mapping.no_ref_mapping = {0}", No_Ref_Mapping), "", ""));

                return m;
            }

        #endregion

        #region Code Magique

        [ErreurAttribut(@"1 : Type de mappage non défini
                          2 : Code de mapapge non défini
                          3 : référencier non défini
                          4 : lien non défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> l = new List<int>();

            // Returns the codes listed in the attribute above; an empty list means the row passes.
            if (_RefMapping["typemapping"] == null || (int)_RefMapping["typemapping"] == (int)TypeRefMapping.aucun)
                l.Add(1);

            if (_RefMapping["code_mapping"] == null || (string)_RefMapping["code_mapping"] == "")
                l.Add(2);

            if (_RefMapping["no_param_referencier"] == null)
                l.Add(3);

            if (!Importation)
                if (!NoLien.HasValue)
                    l.Add(4);
            return l;
        }


        #endregion

        #region Méthodes outils
        // Recherche un Default Mapping, Mapping avec comme no_param_referencier = NoMappageReferencier
        public static long? LoadNoTable(ContexteMetier ContexteMetier, TypeRefMapping TypeRefMapping, long? NoMappageReferencier, string Control)
        {
            // Returns null without querying when no referencier is given; otherwise reads the
            // type-specific column of the matching row, e.g. for marque it selects no_marque with
            // typemapping = 9.
            return NoMappageReferencier.HasValue ? (long?)ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM ref_mapping WHERE code_mapping = '{1}' and typemapping = {2} and no_param_referencier = {3} AND quarantaine = 0", TypeRefMapping.ToString(), Control.Replace("'", "''"), (int)TypeRefMapping, NoMappageReferencier)) : null;
        }

        // Recherche un Default Mapping, Mapping avec comme no_mappage_referencier = NoMappageReferencier
        public static MetierRefMapping LoadMetier(ContexteMetier ContexteMetier, TypeRefMapping TypeRefMapping, long? NoMappageReferencier, string Control)
        {
            if (!NoMappageReferencier.HasValue)
                return null;

            // Same filter as LoadNoTable, but fetches the row key so the whole mapping can be
            // loaded.
            long? No_Ref_Mapping = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_ref_mapping FROM ref_mapping WHERE code_mapping = '{1}' and typemapping = {2} and no_param_referencier = {3} AND quarantaine = 0", TypeRefMapping.ToString(), Control.Replace("'", "''"), (int)TypeRefMapping, NoMappageReferencier));

            if (No_Ref_Mapping.HasValue)
                return LoadFromRefMapping(ContexteMetier, No_Ref_Mapping.Value);

            // No matching row: returns a new unsaved mapping flagged Importation so it validates
            // without a link.
            return new MetierRefMapping(TypeRefMapping)
                {
                    Importation = true,
                    CodeMapping = Control,
                    NoParamReferencier = NoMappageReferencier
                };
            
        }

        #endregion

    }
}
