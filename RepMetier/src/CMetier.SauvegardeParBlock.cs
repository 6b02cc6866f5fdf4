using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using static RepCommon.Constantes;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// Reference of the object as the user knows it (document number, key of the main
        /// row...), for journals and messages; empty when the object has none.
        /// </summary>
        public virtual string RetourRef()
        {
            if (_ClassTables.Length == 0 || _ClassTables[0] is TClassTables) return "";
            return _ClassTables[0].MagicNumber.IsAlloue ? _ClassTables[0].MagicNumber.Valeur : "";
        }

        /// <summary>
        /// Within the transaction opened by BeginTransation: sends the changes of the object
        /// (AvecObjet) then the instructions InstructionsPlus, TailleBlock instructions a block, to
        /// the Destinataires sites and, with SendToTLR, to the head (TLR) site too (all of them are
        /// this base here: applied to it in the transaction); nothing is committed.
        /// </summary>
        public virtual void SauvegardeParBlock(int TailleBlock, Instructions InstructionsPlus, string[] Destinataires = null, RepPriorities? Priorite = null, JobTypes? JobTypes = null, bool AvecObjet = true, bool SendToTLR = false)
        {
            var t = _Transaction ?? throw new InvalidOperationException("SauvegardeParBlock sans BeginTransation");
            var ins = AvecObjet ? GetInstructions() : new Instructions();
            if (InstructionsPlus != null) ins.AddRange(InstructionsPlus);
            var blocs = TailleBlock > 0 ? ins.Blocs(TailleBlock) : new List<Instructions> { ins };
            foreach (var b in blocs)
                if (b.Count > 0) t.ContexteMetier.SendToReplicateur(b, Priorite ?? RepPriorities, JobTypes ?? this.JobTypes, Destinataires);
            if (AvecObjet) foreach (var tb in _ClassTables) tb.Valider();
        }

        /// <summary>
        /// Forgets the rows under a row (no deletion is written): the object reads them
        /// again later.
        /// </summary>
        protected void Clear(TClassTable Ligne)
        {
            if (Ligne == null) return;
            foreach (var l in Ligne._Listes) l.Oublier();
            foreach (var l in Ligne._Liees) Clear(l);
        }

        /// <summary>
        /// True when the row of this key exists (a mass deletion has something to delete).
        /// </summary>
        public static bool IsDeleteMasseSQL(ContexteMetier ContexteMetier, string Table, long No)
        {
            var schema = InfoColonnes.Get(ContexteMetier.SqlConnection, ContexteMetier.SqlTransaction);
            if (!schema.ExisteTable(Table)) return false;
            string pk = schema.ClePrimaire(Table) ?? "no_" + Table;
            return ContexteMetier.SqlList<long>("SELECT " + pk + " FROM " + Table + " WHERE " + pk + " = {0}", No).Count > 0;
        }

        /// <summary>
        /// Deletes the row of this key and the rows of the same document that carry its key
        /// (their own rows too).
        /// </summary>
        public static void DeleteMasseSQL(ContexteMetier ContexteMetier, string Table, long No)
        {
            DeleteMasse(ContexteMetier, Table, new List<long> { No }, 0, 0);
        }

        /// <summary>
        /// Deletes the rows of the table whose keys the query gives (and the rows that carry
        /// their keys), TailleBloc keys an instruction.
        /// </summary>
        public static void DeleteMasseSQL(ContexteMetier ContexteMetier, string RequeteNos, string Table, int TailleBloc)
        {
            DeleteMasse(ContexteMetier, Table, ContexteMetier.SqlList<long>(RequeteNos), TailleBloc, 0);
        }

        static void DeleteMasse(ContexteMetier ContexteMetier, string Table, List<long> Nos, int TailleBloc, int Niveau)
        {
            if (Nos.Count == 0) return;
            var schema = InfoColonnes.Get(ContexteMetier.SqlConnection, ContexteMetier.SqlTransaction);
            string pk = schema.ClePrimaire(Table) ?? "no_" + Table;
            // The rows of the same document: tables that carry the key, of the same family (same
            // first three letters, mvtent -> mvtmagasin -> mvtlig -> mvtdet; the header, line and
            // detail tables of a kind, entcde -> ligcde -> detcde). Other tables carrying the key
            // are other documents (a reception's entmvt.no_entcde, its ligmvt.no_ligcde).
            string famille = Famille(Table);
            if (Niveau < 3)
                foreach (var t in schema.ClesPrimaires.Keys.ToList())
                {
                    if (t == Table || Famille(t) != famille || !schema.ExisteColonne(t, pk) || schema.ClePrimaire(t) == pk) continue;
                    var filles = new List<long>();
                    foreach (var bloc in Blocs(Nos, 1000))
                        filles.AddRange(ContexteMetier.SqlList<long>("SELECT " + schema.ClePrimaire(t) + " FROM " + t + " WHERE " + pk + " IN (" + string.Join(",", bloc) + ")"));
                    DeleteMasse(ContexteMetier, t, filles, TailleBloc, Niveau + 1);
                }
            var ins = new Instructions();
            foreach (var bloc in Blocs(Nos, TailleBloc > 0 ? TailleBloc : 1000))
                ins.Add(new InstructionDeleteMasse(Table, string.Join(",", bloc), pk + " IN ({0})"));
            ContexteMetier.SendToReplicateur(ins);
        }

        static string Famille(string Table) => Table.Length > 3 && new[] { "ent", "lig", "det" }.Contains(Table.Substring(0, 3)) ? "*" + Table.Substring(3)
            : Table.Length >= 3 ? Table.Substring(0, 3) : Table;

        static IEnumerable<List<long>> Blocs(List<long> Nos, int Taille)
        {
            for (int i = 0; i < Nos.Count; i += Taille) yield return Nos.Skip(i).Take(Taille).ToList();
        }
    }
}
