/*
 * Loads and edits one colisgrille record together with its colistaille child rows, each of which
 * carries a piece count for one size. After a load, the EvApresLoad handler indexes the displayed
 * child rows in _DicTaille under a key from CleTaille. AddColisTaille and the keyed
 * GetColisTaillePiece overload use that index, and changing the size grid through SetColisNoGrille
 * drops every child row and empties it. A second index, _DicLibTaille, is filled only by
 * InitGrille, which matches rows to no_libtaille values read from the database; lookups by
 * no_libtaille return 0 until it has run. The static LoadFrom methods build an instance and load
 * it filtered by number or by libelle.
 */
namespace norteRo.Metier.BaseSetup
{
    using System;
    using System.Collections.Generic;
    using System.Text;
	using IOLicence;
	using logger;
	using LoadResources;
	using RepClient;
	using RepCommon;
	using RepGestionBase;
	using RepGestionSQL;
    using RepMetier;
	using Replication = RepGestionBase.Replication;

    public class MetierColis : CMetier
    {
        /// <summary>
        /// Read/write view over one colistaille row. No_ColisGrille and MagicColisTaille are
        /// read-only, and the other properties write straight into the wrapped row.
        /// </summary>
        public class ColisTaille : MetierData
        {
            private TClassTable _ColisTaille;
            public Int64 No_ColisGrille { get { return (Int64)_ColisTaille["no_colisgrille"]; } }
            public Int32? Ordre { get { return (Int32?)_ColisTaille["ordre"]; } set { _ColisTaille["ordre"] = value;}}
            public String CodeTaille { get { return (String)_ColisTaille["codetaille"]; } set { _ColisTaille["codetaille"] = value;}}
            public String LibTaille { get { return (String)_ColisTaille["libtaille"]; } set { _ColisTaille["libtaille"] = value;}}
            public Int32 Piece { get { return (Int32)_ColisTaille["piece"]; } set { _ColisTaille["piece"] = value; } }
            public Replication.MagicNumber MagicColisTaille { get { return _ColisTaille.MagicNumber; } }
            internal ColisTaille(TClassTable ColisTaille) : base(ColisTaille) { _ColisTaille = ColisTaille; }
        }
        /// <summary>
        /// Table description for colisgrille. Its construction handler attaches the colistaille
        /// child list to each new grid row.
        /// </summary>
        private class Ref_ColisGrille : TRefTable
        {
            public Ref_ColisGrille()
               : base("colisgrille")
            {
                EvConstruction += (Object sender, EventArgsConstruction e) =>
                {
                    TClassTables listeGrilleQte = new TClassTables(e.Parent, new Ref_ColisTaille());
                    e.Parent.SetLecture("qurantaine", 0);
                };
            }
        }
        /// <summary>
        /// Table description for colistaille, whose construction handler calls SetLecture on the
        /// piece field.
        /// </summary>
        private class Ref_ColisTaille : TRefTable
        {
            public Ref_ColisTaille()
               : base("colistaille")
            {
                EvConstruction += (Object sender, EventArgsConstruction e) =>
                {
                    e.Parent.SetLecture("piece", 0);
                };
            }
        }
        TClassTable _ColisGrille;
        /// <summary>
        /// Child rows indexed by their CleTaille key, filled after load and by AddColisTaille.
        /// </summary>
        Dictionary<String, TClassTable> _DicTaille = new Dictionary<string, TClassTable>();
        /// <summary>
        /// Child rows indexed by no_libtaille, filled only by InitGrille.
        /// </summary>
        Dictionary<Int64, TClassTable> _DicLibTaille = new Dictionary<Int64, TClassTable>();
        public MetierColis() : base()
        {
            TransactionClient = false;
            RepPriorities = Constantes.RepPriorities.Basse;
            // Runs after Load, so _DicTaille reflects the loaded rows. Dictionary.Add throws
            // ArgumentException if two displayed rows produce the same key.
            EvApresLoad += (Object sender, ContexteMetierForLoadEventArgs e) =>
            {
                foreach (TClassTable colisTaille in ((TClassTable)_ColisGrille.GetTables("colistaille")).A_Afficher)
                {
                    String cle = CleTaille((Int32?)colisTaille["ordre"], (String)colisTaille["codetaille"], (String)colisTaille["libtaille"]);
                    _DicTaille.Add(cle, colisTaille);
                }
            };
        }
        /// <summary>
        /// Creates the single root colisgrille row and keeps it in _ColisGrille, which every
        /// accessor below reads.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _ColisGrille = new TClassTable(Parent, new Ref_ColisGrille(), ContexteCMetier);
            return new TClassTable[] { _ColisGrille };
        }

        public Int64? GetColisGrilleNoColisGrille()
        {
            return (Int64?)_ColisGrille["no_colisgrille"];
        }
        public String GetColisGrilleLibelle()
        {
            return (String)_ColisGrille["libelle"];
        }

        /// <summary>
        /// The "piece" value is read from the colistaille row whose magic number matches; throws
        /// KeyNotFoundException when no row matches.
        /// </summary>
        public Int32 GetColisTaillePiece(Replication.MagicNumber MagicDispoTaille)
        {
            // Linear scan of the child list in which the first row with an equal magic number
            // wins.
            foreach (TClassTable colisTaille in (TClassTable)_ColisGrille.GetTables("colistaille"))
            {
                if (Equals(colisTaille.MagicNumber, MagicDispoTaille))
                {
                    return (Int32)colisTaille["piece"];
                }
            }
            throw new KeyNotFoundException();
        }
        public Int32 GetColisTaillePiece(Int32? Ordre = null, String CodeTaille = null, String Libtaille = null)
        {
            // Looks the row up through _DicTaille, so it must have been loaded or added since the
            // last grid change. An unknown key makes the indexer throw KeyNotFoundException.
            return (Int32)_DicTaille[CleTaille(Ordre, CodeTaille, Libtaille)]["piece"];
        }
        public Int64? GetColisNoGrille()
        {
            return (Int64?)_ColisGrille["no_grille_taille"];
        }
        public Int64? GetColisNoMarque()
        {
            return (Int64?)_ColisGrille["no_marque"];
        }

        public String GetColisColors()
        {
            return (String)_ColisGrille["colors"];
        }

        public void SetColisColors(String colors)
        {
            _ColisGrille["colors"] = colors;
        }

        public void SetColisNoGrille(Int64? no_grille_taille)
        {
            Int64? threadNoGrille = no_grille_taille;
            Int64? thisGrille = (Int64?)_ColisGrille["no_grille_taille"];
            // When the values are equal, including both null, the child rows are left untouched.
            if (threadNoGrille != thisGrille)
            {
                _ColisGrille["no_grille_taille"] = no_grille_taille;
                // _DicTaille is cleared too, so it holds no entries for the removed rows.
                _ColisGrille.GetTables("colistaille").RemoveAll();
                _DicTaille.Clear();
            }

        }

        public void SetColisGrilleLibelle(String Libelle)
        {
            // Stored trimmed and lower-cased, which is the same form LoadFromColisGrilleLibelle
            // searches with. A null Libelle throws.
            _ColisGrille["libelle"] = Libelle.ToLower().Trim();
        }

        public void SetColisNoMarque(Int64? no_marque)
        {
            _ColisGrille["no_marque"] = no_marque;
        }

        /// <summary>
        /// Example: CodeTaille " XL " with Libtaille null gives "0-xl-0". A null part becomes "0",
        /// and the first segment is 0 in every key.
        /// </summary>
        public static String CleTaille(Int32? Ordre = null, String CodeTaille = null, String Libtaille = null)
        {
			return String.Format("{0}-{1}-{2}", 0,	CodeTaille == null ? "0" : CodeTaille.Trim().ToLower(),
											Libtaille == null ? "0" : Libtaille.Trim().ToLower());
        }

        public Replication.MagicNumber AddColisTaille(Int32 Piece, Int32? Ordre = null, String CodeTaille = null, String Libtaille = null)
        {
            String cle = CleTaille(Ordre, CodeTaille, Libtaille);
            TClassTables listeColisTaille = _ColisGrille.GetTables("colistaille");
            // An existing row with the same key is reused: Restore is called on it, its fields are
            // rewritten with quarantaine set to 0, and its magic number is returned.
            if (_DicTaille.ContainsKey(cle))
            {
                _DicTaille[cle].Restore();
                _DicTaille[cle]["ordre"] = Ordre;
                _DicTaille[cle]["codetaille"] = CodeTaille;
                _DicTaille[cle]["libtaille"] = Libtaille;
                _DicTaille[cle]["quarantaine"] = 0;
                return _DicTaille[cle].MagicNumber;
			}
            // Otherwise a new child row is created and indexed, so a later call with the same key
            // reuses it.
            TClassTable colisTailleCreate = listeColisTaille.AddNewClassTable();
            colisTailleCreate["piece"] = Piece;
			colisTailleCreate["ordre"] = Ordre;
            colisTailleCreate["codetaille"] = CodeTaille;
            colisTailleCreate["libtaille"] = Libtaille;
			colisTailleCreate["quarantaine"] = 0;
			_DicTaille.Add(cle, colisTailleCreate);
            return colisTailleCreate.MagicNumber;
        }

        public void InitGrille(ContexteMetier ContexteMetier, String No_Grille_Taille, String tagmeta)
        {
            // Convert.ToInt64 throws FormatException on non-numeric text.
            InitGrille(ContexteMetier, System.Convert.ToInt64(No_Grille_Taille), tagmeta);
        }

        public void InitGrille(ContexteMetier ContexteMetier, Int64 No_Grille_Taille, String Code)
        {
            // Rebuilt from scratch on each call.
            _DicLibTaille.Clear();
            Dictionary<String, Int64> diccodetaille = new Dictionary<String, Int64>();

            // Single quotes in Code are doubled before it goes into the SQL literal, and a null
            // Code becomes an empty string.
            ContexteMetier.SQLReader(String.Format("SELECT distinct rt.code_taille, lt.no_libtaille FROM libtaille AS lt LEFT JOIN ref_taille AS rt ON(lt.libelle = rt.libtaille) WHERE lt.no_grille_taille = {0} and rt.code_grille = '{1}'", No_Grille_Taille, (Code ?? "").Replace("'", "''")),
                                     (SQLReaderResult Data) =>
                                     {
                                         // Rows with a null code_taille are skipped.
                                         if (!Data.DataReader.IsDBNull(0))
                                         {
                                             // Only the part after the first hyphen is used as
                                             // key, so "T-XL" gives "XL". A code without a hyphen
                                             // is ignored, and the first no_libtaille seen for a
                                             // key wins.
                                             String[] decomp = Data.DataReader.GetString(0).Trim().Split('-');
                                             if (decomp.Length > 1 && !diccodetaille.ContainsKey(decomp[1]))
                                             {
                                                 diccodetaille.Add(decomp[1], Data.DataReader.GetInt64(1));
                                             }
                                         }
                                     });
            // Each child row whose codetaille equals such a key is registered under that
            // no_libtaille. The comparison is exact and case-sensitive, and when several rows
            // share a code the first one is kept.
            foreach (TClassTable colisTaille in (TClassTable)_ColisGrille.GetTables("colistaille"))
            {
                String code = (String)colisTaille["codetaille"];
                if (code != null)
                {
                    if (diccodetaille.ContainsKey(code))
                    {
                        if (!_DicLibTaille.ContainsKey(diccodetaille[code]))
                        {
                            _DicLibTaille.Add(diccodetaille[code], colisTaille);
                        }
                    }
                }
            }
        }

        public Int32 GetColisTaillePiece(Int64 No_Libtaille)
        {
            // Returns 0 for any no_libtaille that InitGrille did not map, which includes every
            // value before InitGrille runs.
            if (_DicLibTaille.ContainsKey(No_Libtaille))
            {
                return (Int32)_DicLibTaille[No_Libtaille]["piece"];
            } else
            {
                return 0;
            }
        }

        public Int32 GetColisTaillePiece(String No_Libtaille)
        {
            return GetColisTaillePiece(System.Convert.ToInt64(No_Libtaille));
        }

        public List<ColisTaille> GetColisTaille()
        {
            List<ColisTaille> listeGrilleQte = new List<ColisTaille>();
            foreach (TClassTable colisTaille in ((TClassTable)_ColisGrille.GetTables("colistaille")).A_Afficher)
            {
                // A null quarantaine counts as active. Rows with any other value are deleted and
                // left out of the result.
                if((TypeQuarantaine)(colisTaille["quarantaine"] ?? TypeQuarantaine.Actif) == TypeQuarantaine.Actif)
                {
					listeGrilleQte.Add(new ColisTaille(colisTaille));
				} else
                {
                    colisTaille.Delete();
                }
                
            }
            return listeGrilleQte;
        }

        public static MetierColis LoadFromColisGrille(ContexteMetier Contexte, String No_ColisGrille)
        {
            return LoadFromColisGrille(Contexte, System.Convert.ToInt64(No_ColisGrille));
        }
        public static MetierColis LoadFromColisGrille(ContexteMetier Contexte, Int64 No_ColisGrille)
        {
            MetierColis retour = new MetierColis();
            // The number is formatted straight into the WHERE clause on colisgrille.
            retour.Load(Contexte, new ChampWhere("colisgrille",
                String.Format("colisgrille.no_colisgrille = {0}",
                    No_ColisGrille)));
            return retour;
        }
        public static MetierColis LoadFromColisGrilleLibelle(ContexteMetier Contexte, String Libelle)
        {
            MetierColis retour = new MetierColis();
            // The libelle is trimmed, lower-cased and has its quotes doubled, so it matches the
            // form SetColisGrilleLibelle stores.
            retour.Load(Contexte, new ChampWhere("colisgrille",
                String.Format("colisgrille.libelle = '{0}'",
                    Libelle.Trim().ToLower().Replace("'", "''"))));
            return retour;
        }
        [ErreurAttribut(@"1 : Le nom de la banque n'est pas défini
                         2 : Le pays de la banque n'est pas défini")]
        public override List<Int32> ListCheckData(ContexteMetier ContexteMetier)
        {
            // No checks are performed, and the list is always empty.
            return new List<Int32> { };
        }
    }
}
