using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Applique des instructions de réplication à la base, sur une connexion et dans une
    /// transaction : les clés nouvelles sont allouées par pas de 16384 (séquence polaris_no) plus le
    /// numéro d'unité de réplication (NUR) du site.
    /// </summary>
    public partial class ExecutionReplication
    {
        /// <summary>
        /// Code de réponse d'une application réussie (celui que vérifient les appelants).
        /// </summary>
        public const int CodeOK = 250;

        /// <summary>
        /// Code de réponse d'une application en erreur (transaction annulée).
        /// </summary>
        public const int CodeErreur = 550;

        public readonly DbConnection Connection;
        public readonly DbTransaction Transaction;
        public readonly long NUR;
        public readonly InfoColonnes Schema;
        public readonly NoReturns Retour = new NoReturns();

        public ExecutionReplication(DbConnection Connection, DbTransaction Transaction, long NUR)
        {
            this.Connection = Connection;
            this.Transaction = Transaction;
            this.NUR = NUR & 0x3FFF;
            Schema = InfoColonnes.Get(Connection, Transaction);
        }

        /// <summary>
        /// Alloue une nouvelle clé : multiple de 16384 plus le NUR.
        /// </summary>
        public long AlloueCle()
        {
            using (var cmd = Commande("SELECT nextval('polaris_no')"))
                return Convert.ToInt64(cmd.ExecuteScalar()) + NUR;
        }

        public DbCommand Commande(string Sql)
        {
            var cmd = Connection.CreateCommand();
            cmd.Transaction = Transaction;
            cmd.CommandText = Sql;
            return cmd;
        }

        /// <summary>
        /// Ajoute un paramètre typé d'après la colonne (table, colonne) et rend son marqueur SQL.
        /// </summary>
        public string Parametre(DbCommand Cmd, string Table, string Colonne, object Valeur)
        {
            string type = Schema.Type(Table, Colonne);
            var p = Cmd.CreateParameter();
            p.ParameterName = "p" + Cmd.Parameters.Count;
            object v = InfoColonnes.Convertir(Valeur, type);
            string cast = InfoColonnes.CastSql(type);
            if (cast != "" && !(v is DBNull)) v = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            p.Value = v;
            Cmd.Parameters.Add(p);
            return "@" + p.ParameterName + cast;
        }

        public int Execute(DbCommand Cmd)
        {
            int n = Cmd.ExecuteNonQuery();
            Retour.NbLignes += Math.Max(n, 0);
            return n;
        }

        /// <summary>
        /// Remplace {0}, {1}... d'une condition par les valeurs des champs passées en paramètres.
        /// </summary>
        public string Condition(DbCommand Cmd, string Table, string Format, IList<Field> Valeurs, int Decalage = 0, string Brut0 = null)
        {
            if (string.IsNullOrEmpty(Format)) return "true";
            var args = new List<object>();
            if (Brut0 != null) args.Add(Brut0);
            if (Valeurs != null)
                foreach (var f in Valeurs)
                    args.Add(Parametre(Cmd, Table, f.Name, f.GetValeur()));
            return args.Count == 0 ? Format : string.Format(Format, args.ToArray());
        }

        /// <summary>
        /// INSERT d'une ligne ; la clé primaire absente ou nouvelle est allouée (et rendue dans
        /// Retour.ListMagic).
        /// </summary>
        public MagicField Inserer(string Table, IEnumerable<Field> Champs)
        {
            string pk = Schema.ClePrimaire(Table);
            var list = Champs.Where(f => f != null).ToList();
            MagicField cle = list.FirstOrDefault(f => f.Name == pk) as MagicField;
            Field clePlain = list.FirstOrDefault(f => f.Name == pk);
            if (cle == null)
            {
                object v = clePlain?.Value;
                string sv = v == null ? null : Convert.ToString(v is MagicNumber mn ? mn.Valeur : v, System.Globalization.CultureInfo.InvariantCulture);
                cle = new MagicField(pk, string.IsNullOrEmpty(sv) || sv == Field.Nil ? "" : sv);
                if (clePlain != null) list.Remove(clePlain);
                list.Insert(0, cle);
            }
            if (!cle.GetMagicNumber().IsAlloue && Schema.ExisteColonne(Table, pk))
                cle.GetMagicNumber().Valeur = AlloueCle().ToString();
            if (!Schema.ExisteColonne(Table, pk)) list.Remove(cle);
            foreach (var a in list.OfType<AutoCalcul>().ToList())
                a.Calculer(this, Table, list);
            using (var cmd = Commande(""))
            {
                var cols = new List<string>();
                var vals = new List<string>();
                foreach (var f in Dedoublonne(list))
                {
                    cols.Add(f.Name);
                    vals.Add(f.IsNumeric ? System.Convert.ToString(f.Value, System.Globalization.CultureInfo.InvariantCulture) : Parametre(cmd, Table, f.Name, f.GetValeur()));
                }
                cmd.CommandText = "INSERT INTO " + Table + " (" + string.Join(", ", cols) + ") VALUES (" + string.Join(", ", vals) + ")";
                Execute(cmd);
            }
            Retour.ListMagic.Add(cle);
            return cle;
        }

        /// <summary>
        /// UPDATE des champs sur les lignes qui vérifient la condition (déjà en SQL) ; rend le
        /// nombre de lignes touchées.
        /// </summary>
        public int MettreAJour(string Table, IEnumerable<Field> Champs, Func<DbCommand, string> Condition)
        {
            var list = Dedoublonne(Champs.Where(f => f != null)).ToList();
            if (list.Count == 0) return 0;
            using (var cmd = Commande(""))
            {
                var sets = new List<string>();
                foreach (var f in list)
                {
                    if (f.IsNumeric) { sets.Add(f.Name + " = " + System.Convert.ToString(f.Value, System.Globalization.CultureInfo.InvariantCulture)); continue; }
                    string p = Parametre(cmd, Table, f.Name, f.GetValeur());
                    if (f is UField uf && uf.IsRelatif)
                    {
                        string defaut = string.IsNullOrEmpty(uf.Defaut) ? "0" : Parametre(cmd, Table, f.Name, uf.Defaut);
                        sets.Add(f.Name + " = COALESCE(" + f.Name + ", " + defaut + ") " + uf.Operateur + " " + p);
                    }
                    else
                        sets.Add(f.Name + " = " + p);
                }
                cmd.CommandText = "UPDATE " + Table + " SET " + string.Join(", ", sets) + " WHERE " + Condition(cmd);
                return Execute(cmd);
            }
        }

        public int Supprimer(string Table, Func<DbCommand, string> Condition)
        {
            using (var cmd = Commande(""))
            {
                cmd.CommandText = "DELETE FROM " + Table + " WHERE " + Condition(cmd);
                return Execute(cmd);
            }
        }

        /// <summary>
        /// Condition "clé primaire = valeur".
        /// </summary>
        public string ConditionCle(DbCommand Cmd, string Table, object Cle)
        {
            string pk = Schema.ClePrimaire(Table);
            return pk + " = " + Parametre(Cmd, Table, pk, Field.Resoudre(Cle));
        }

        static IEnumerable<Field> Dedoublonne(IEnumerable<Field> Champs)
        {
            var vus = new HashSet<string>();
            foreach (var f in Champs.Reverse())
                if (vus.Add(f.Name)) yield return f;
        }
    }
}
