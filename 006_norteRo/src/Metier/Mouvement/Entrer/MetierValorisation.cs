/*
 * Wraps one valorisation row and its child valorisationlien rows as a business object. The typed
 * properties read and write columns of the single TClassTable that NewClass creates, and AddLigMvt
 * and RemoveLigMvt edit the child link rows. LoadValorisation fills an instance from the row
 * matching a profile, a critmod and an optional dispotaille. When no row is found, it returns a
 * fresh instance prefilled with those keys, so callers can set prices and save either way.
 */
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;

namespace norteRo.Metier.Mouvement.Entrer
{
    public class MetierValorisation : CMetier
    {
        /// <summary>
        /// Every instance, whether loaded or new, goes through this constructor, so JobTypes is set
        /// before any save.
        /// </summary>
        private MetierValorisation()
        {
            JobTypes = Constantes.JobTypes.JOB_RepLourdeAlert;
        }

        public MetierValorisation(long no_profil)
            : this()
        {
            NoProfil = no_profil;
        }

        /// <summary>
        /// Stays null on an instance that found no row in the base; LoadValorisation uses this to
        /// tell a missing row from a found one.
        /// </summary>
        public long? NoValorisation { get { return (long?)_Valorisation["no_valorisation"]; } }
        public long NoProfil { get { return (long)(_Valorisation["no_profil"]); } internal set { _Valorisation["no_profil"] = value; } }
        public long? NoCritmod { get { return (long?)(_Valorisation)["no_critmod"]; } set { _Valorisation["no_critmod"] = value; } }
        public long? NoDispotaille { get { return (long?)(_Valorisation)["no_dispotaille"]; } set { _Valorisation["no_dispotaille"] = value; } }
        public decimal? Pa { get { return (decimal?)(_Valorisation)["pa"]; } set { _Valorisation["pa"] = value; } }
        public decimal? PCF { get { return (decimal?)(_Valorisation)["pcf"]; } set { _Valorisation["pcf"] = value; } }
        public decimal? PVTTC { get { return (decimal?)(_Valorisation)["pvttc"]; } set { _Valorisation["pvttc"] = value; } }
        public decimal? PVHT { get { return (decimal?)(_Valorisation)["pvht"]; } set { _Valorisation["pvht"] = value; } }

        /// <summary>
        /// The single valorisation row behind every property. It is assigned in NewClass, so the
        /// properties can only read through it after NewClass has run.
        /// </summary>
        TClassTable _Valorisation;

        /// <summary>
        /// Links a ligmvt to this valorisation without creating duplicates. If a link for that
        /// no_ligmvt already exists, Restore is called on it and the method stops; otherwise a new
        /// child row carrying only no_ligmvt is appended.
        /// </summary>
        public void AddLigMvt(long no_ligmvt)
        {
            TClassTables vls = _Valorisation.GetTables("valorisationlien");
            foreach (var tableva in vls)
            {
                if ((long)tableva["no_ligmvt"] == no_ligmvt)
                {
                    tableva.Restore();
                    return;
                }
            }
            vls.AddNewClassTable()["no_ligmvt"] = no_ligmvt;
        }
        /// <summary>
        /// Calls Delete on the first child link whose no_ligmvt matches; when none matches, nothing
        /// changes.
        /// </summary>
        public void RemoveLigMvt(long no_ligmvt)
        {
            TClassTables vls = _Valorisation.GetTables("valorisationlien");
            foreach (var tableva in vls)
            {
                if ((long)tableva["no_ligmvt"] == no_ligmvt)
                {
                    tableva.Delete();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the codes of failed checks, and an empty list means the data passes; the only
        /// check adds code 0 when no_profil is unset.
        /// </summary>
        [ErreurAttribut("1 : le profil n'est pa définie")]
        public override System.Collections.Generic.List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> list = new List<int>();
            if (_Valorisation["no_profil"] == null)
                list.Add(0);
            return list;
        }

        /// <summary>
        /// Builds the row from Ref_Valorisation, whose construction event also attaches the
        /// valorisationlien collection, and returns it as the only table of this object.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Valorisation = new TClassTable(Parent, new Ref_Valorisation(), ContexteCMetier);
                return new TClassTable[] { _Valorisation };
        }

        /// <summary>
        /// The dispotaille condition is added only when a value is given. A null dispotaille
        /// therefore matches on profil and critmod alone, and does not restrict the search to rows
        /// whose dispotaille is null.
        /// </summary>
        public static MetierValorisation LoadValorisation(ContexteMetier Contexte, long no_profil, long no_critmod, long? no_dispotaille)
        {
            MetierValorisation _metier = new MetierValorisation();
            // Charger depuis la base
            if (no_dispotaille.HasValue)
            {
                _metier.Load(Contexte,
                    new ChampWhere("valorisation",
                        string.Format("valorisation.no_profil = {0} and valorisation.no_critmod = {1} and valorisation.no_dispotaille = {2}", no_profil, no_critmod, no_dispotaille),
                    "", ""));
            }
            else
            {
                _metier.Load(Contexte,
                    new ChampWhere("valorisation",
                        string.Format("valorisation.no_profil = {0} and valorisation.no_critmod = {1}", no_profil, no_critmod),
                    "", ""));
            }
            // No row was loaded, so the loaded instance is dropped and replaced by a new one
            // carrying the search keys, ready to be inserted on save.
            if (!_metier.NoValorisation.HasValue)
            {
                _metier = new MetierValorisation(no_profil);
                _metier.NoProfil = no_profil;
                _metier.NoCritmod = no_critmod;
                _metier.NoDispotaille = no_dispotaille;
            }
            return _metier;
        }

        class Ref_Valorisation : TRefTable
        {
            public Ref_Valorisation()
                : base("valorisation")
            {
                // Each valorisation row gets a child valorisationlien collection when it is
                // constructed; this is the collection that AddLigMvt and RemoveLigMvt reach
                // through GetTables.
                EvConstruction += new EventHandler<TRefTable.EventArgsConstruction>(delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_ValorisationLien());
                });
            }
        }

        class Ref_ValorisationLien : TRefTable
        {
            public Ref_ValorisationLien()
                : base("valorisationlien")
            {
                // The handler is empty, so link rows get no child tables.
                EvConstruction += new EventHandler<TRefTable.EventArgsConstruction>(delegate(object sender, TRefTable.EventArgsConstruction e)
                {
                });
            }
        }
    }
}
