using RepGestionBase;
using RepCommon;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using static RepGestionBase.ContexteMetier;
using static RepMetier.CMetier;
using static RepMetier.TClassTable;
namespace norteRo.Metier
{
    public class Ref_AMvt : Ref_Action {
        public Ref_AMvt() : base ("entmvt") {}
    }

    /// <summary>
    /// Classe de referance protégé
    /// </summary>
    public class Ref_ACde : Ref_Action {
        public Ref_ACde() : base("entcde") {}
    }

    /// <summary>
    /// Reference over an action table. Every column is read-only except no_&lt;table&gt;, which
    /// stays writable, and action, which is defined.
    /// </summary>
    public abstract class Ref_Action : TRefTable {

        readonly string _Champ = "";
        public Ref_Action(string Table) : base(Table)
        {
            // The key column name is derived from the table name, so entmvt gives no_entmvt.
            _Champ = "no_" + Table;

            EvConstruction += (sender, e) => {
                e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                e.Parent.Comportement.Force(TypeRW.Ecriture, new string[1] { _Champ });
                e.Parent.Comportement.Force(TypeRW.Definition, new string[1] { "action" });
            };

            EvAddNewClassTable += (sender, e) => {
                // New rows expect Champs to be an object array holding the key first and the
                // action value second.
                e.ClassTable[_Champ] = ((Object[])e.Champs)[0];
                e.ClassTable["action"] = ((Object[])e.Champs)[1];
            };
        }
    }

    /// <summary>
    /// Classe metier associés a la table action
    /// </summary>
    public class ActionMvt : MetierAction<Ref_AMvt> { }

    /// <summary>
    /// Classe metier associés a la table action
    /// </summary>
    public class ActionCde : MetierAction<Ref_ACde> { }

    /// <summary>
    /// Classe metier associées aux table action
    /// </summary>
    /// <typeparam name="T">Table d'action</typeparam>
    public abstract class MetierAction<T> : CMetier where T : TRefTable, new()
    {
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // Uses a multi-row table, so one object holds actions for several entries.
            return new TClassTable[] { new TClassTables(Parent, new T(), ContexteCMetier) };
        }

        /// <summary>
        /// Charge toute les actions pour un entmvt
        /// </summary>
        /// <param name="CM">Contexte metier</param>
        /// <param name="Nos">No ent</param>
        public void Load(ContexteMetier CM, List<string> Nos)
        {
            // Nos is expanded into an IN list on the internal number column.
            Load(CM, new ChampWhere(ClassTables[0].Comportement.Alias, string.Format("{0}.{1} IN({2})", ClassTables[0].Comportement.Alias, ClassTables[0].Comportement.NomNo_Interne, StringSQL.GenerationIN(Nos))));
        }

        /// <summary>
        /// Charge toute les actions pour un entmvt
        /// </summary>
        /// <param name="CM">Contexte metier</param>
        /// <param name="tags">Tags</param>
        public void LoadTag(ContexteMetier CM, List<string> tags)
        {
            // Both sides are lower-cased, so tag matching ignores case.
            Load(CM, new ChampWhere(ClassTables[0].Comportement.Alias, string.Format("LOWER({0}.{1}) IN({2})", ClassTables[0].Comportement.Alias, "tag", StringSQL.GenerationINCote(tags).ToLower())));
        }

        /// <summary>
        /// Permet de défini l'action pour tous les mouvement de la table mère actuellement chargé
        /// </summary>
        /// <param name="Action">Action</param>
        public void SetAction(bool Action)
        {
            // Applies only to rows already loaded; nothing is saved here.
            foreach (var element in ClassTables[0])
                element["action"] = Action;
        }

        /// <summary>
        /// Permet de défini l'action pour tous les mouvement de la table mère actuellement chargé
        /// </summary>
        /// <param name="Action">Action</param>
        public void SetAction(string no_ent, bool Action)
        {
            // Looks up the single entry by its number each time the loop runs.
            foreach (var element in ClassTables[0])
                ClassTables[0].GetNo(no_ent)["action"] = Action;
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> Re = new List<int>();
            return Re;
        }
    }
}
