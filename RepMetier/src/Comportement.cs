using System;
using System.Collections.Generic;
using RepCommon;

namespace RepMetier
{
    /// <summary>
    /// Accès des colonnes d'une ligne (lecture, écriture, interdite), fixé par Force/ForceAll dans
    /// EvConstruction ; donne aussi la table, son alias et sa clé interne.
    /// </summary>
    public partial class Comportement
    {
        public enum Acces { Lecture, Ecriture, Interdit, Evt }

        readonly TRefTable _RefTable;
        readonly Dictionary<string, Acces> _Force = new Dictionary<string, Acces>(StringComparer.OrdinalIgnoreCase);
        Acces? _ForceAll;

        public Comportement(TRefTable RefTable)
        {
            _RefTable = RefTable;
        }

        public string Table => _RefTable.Table;

        public string Alias => _RefTable.Alias;

        /// <summary>
        /// Colonne de clé interne (clé primaire) de la table.
        /// </summary>
        public string NomNo_Interne => RepGestionBase.InfoColonnes.Dernier?.ClePrimaire(Table) ?? ("no_" + Table);

        /// <summary>
        /// Classe un TypeRW (écrit de bien des façons) en lecture, écriture ou interdit.
        /// </summary>
        public static Acces Classe(TypeRW Type)
        {
            string n = Type.ToString().ToLowerInvariant();
            if (n.Contains("false")) return Acces.Lecture;
            // Evt: a column that the creation of the row fills (written by its insert only).
            if (n == "evt") return Acces.Evt;
            if (n.Contains("forbidden") || n == "rien" || n == "ignore" || n.Contains("interdit")) return Acces.Interdit;
            if (n.Contains("write") || n.Contains("ecriture") || n == "w" || n == "rw" || n.Contains("tr_w") || n.Contains("tr_rw") || n == "insert" || n == "force" || n.StartsWith("ecriture"))
                return Acces.Ecriture;
            return Acces.Lecture;
        }

        /// <summary>
        /// Fixe l'accès des colonnes nommées.
        /// </summary>
        public void Force(TypeRW Type, params string[] Colonnes)
        {
            foreach (string c in Colonnes) _Force[c] = Classe(Type);
        }

        /// <summary>
        /// Fixe l'accès de toutes les colonnes (les Force suivants s'y ajoutent).
        /// </summary>
        public void ForceAll(TypeRW Type)
        {
            _ForceAll = Classe(Type);
            _Force.Clear();
        }

        /// <summary>
        /// Vrai si la colonne est écrite à la sauvegarde.
        /// </summary>
        public bool IsEcriture(string Colonne)
        {
            if (_Force.TryGetValue(Colonne, out Acces a)) return a == Acces.Ecriture;
            if (_ForceAll.HasValue) return _ForceAll.Value == Acces.Ecriture;
            return !_RefTable.IsLectureSeule;
        }

        /// <summary>
        /// Vrai si la colonne est écrite à l'insertion d'une ligne nouvelle (Evt compris).
        /// </summary>
        public bool IsEcritureCreation(string Colonne)
        {
            return IsEcriture(Colonne) || (_Force.TryGetValue(Colonne, out Acces a) && a == Acces.Evt);
        }

        /// <summary>
        /// Vrai si au moins une colonne peut être écrite.
        /// </summary>
        public bool HasEcriture
        {
            get
            {
                if (_ForceAll == Acces.Ecriture || (!_ForceAll.HasValue && !_RefTable.IsLectureSeule)) return true;
                foreach (var a in _Force.Values) if (a == Acces.Ecriture) return true;
                return false;
            }
        }
    }
}
