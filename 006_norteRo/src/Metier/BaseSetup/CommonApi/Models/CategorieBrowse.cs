/*
 * Describes a configurable browse grid and turns its column definitions into SQL sort clauses,
 * cursor tags and display columns. BuildSortColumns, GetColumnsSQL and GetColonnePages search
 * caller-supplied added columns ahead of Colonnes, match on Alias, and fall back to AliasNo/SqlNo.
 * BuildSortColumns parses a sort string into alias/SQL-direction pairs and collects extra select
 * fields in addColonne. CreateCursorTag encodes a row's values for those same pairs in the same
 * order, and GetFieldValueFromCursorTag decodes them. GetColonnePages builds the PageColonne list,
 * resolving %% titles through ReformatTitre.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.Interfaces;
using System.Globalization;
using System.Linq;
using System.Text;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class CategorieBrowse : SerializableXml<CategorieBrowse>, IRemoteFileDesc
    {
        public List<string> CollectDependencyUID()
        {
            // Reports only this browse's own GUID as its dependency.
            return new List<string> { GUID };
        }
        public string GUID { get; set; } //guid categorieBrowse
        public string Libelle { get; set; }
        public string Requete { get; set; }
        public string RequeteTI { get; set; }
        public string WhereRecherche { get; set; }
        public string WhereSousRecherche { get; set; }
        public bool OneSearch { get; set; }
        public string[] InjectionsOption { get; set; }
        /// <summary>
        /// An alias that matches no column but equals AliasNo resolves to SqlNo in both alias
        /// lookups.
        /// </summary>
        public string AliasNo { get; set; }
        public string SqlNo { get; set; }
        public string TriDefaut { get; set; }
        public bool ForceTriDefaut { get; set; }
        public string addWhereFiltreNo { get; set; }
        public string TableDelete { get; set; }
        public int? NbPage { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public string[] RequeteTotal { get; set; } =new string[0];
        /// <summary>
        /// Liste des options du browse séparées par ';'
        /// exemple : TTADV;TTO;TTC;THT;..
        /// </summary>
        public string GetOptions(string option)
        {
            if (string.IsNullOrEmpty(option))
            {
                return "";
            }
            if (InjectionsOption == null || InjectionsOption.Length == 0)
            {
                // With no templates, the raw option string is passed through unchanged.
                return option;
            }
            // Each ';'-separated value fills the template at the same index by replacing {0}.
            // Empty values, and values past the last template, are dropped. Example: templates
            // ["AND a={0}","AND b={0}"] with option "x;;y" give " AND a=x".
            StringBuilder sb = new StringBuilder();
            String[] opt = option.Split(';');
            for (int i = 0; i < opt.Length; i++)
            {
                if (i < InjectionsOption.Length)
                {
                    if(!string.IsNullOrEmpty(opt[i]))
                    {
                        sb.Append(' ');
                        sb.Append(InjectionsOption[i].Replace("{0}", opt[i]));
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Configured columns. The lookups search the caller's added columns before these, so an
        /// added column with the same alias takes precedence.
        /// </summary>
        public List<ColonneBrowse> Colonnes = new List<ColonneBrowse>();
        public List<FiltreBrowse> Filtres = new List<FiltreBrowse>();
        public List<FiltreStatique> FiltresStatique = new List<FiltreStatique>();
        public List<ClassJson> ClassJsons = new List<ClassJson>();


        /// <summary>
        /// Construit la liste des colonnes triées selon le sorter (nomcolonne,-nom2colonne)
        /// </summary>
        public List<KeyValuePair<string, string>> BuildSortColumns(string sorter, int sens, List<ColonneBrowse> colonneADD, ref string addColonne)
        {
            // Added columns go first so that the first-match lookup in ColumnsAliasExists prefers
            // them; colonneADD must not be null.
            List<ColonneBrowse> liste = new List<ColonneBrowse>();
            //les champs à ajouter aux colonnes par les applications
            liste.AddRange(colonneADD);
            liste.AddRange(Colonnes);
            List<KeyValuePair<string, string>> ordre = new List<KeyValuePair<string, string>>();
            if (sorter != null)
            {
                foreach (string colonne in sorter.Split(','))
                {
                    String nomcol = colonne.Trim();
                    if (nomcol != "")
                    {
                        // A negative sens reverses every direction, including the one set by a '-'
                        // prefix. Example: sorter "nom,-date" with sens -1 gives nom DESC, date
                        // ASC; with sens 1 it gives nom ASC, date DESC.
                        String sens2 = sens >= 0 ? "ASC" : "DESC";
                        if (nomcol[0] == '+' || nomcol[0] == '-')
                        {
                            if (nomcol[0] == '-')
                            {
                                sens2 = sens >= 0 ? "DESC" : "ASC";
                            }
                            // The sign is stripped before the alias lookup; '+' only confirms the
                            // default direction.
                            nomcol = nomcol.Substring(1);
                        }
                        string sql;
                        if (ColumnsAliasExists(nomcol, liste, out sql, ref addColonne))
                        {
                            // The key is the alias and the value is the SQL expression followed by
                            // ASC or DESC, kept in sorter order.
                            ordre.Add(new KeyValuePair<string, string>(nomcol, sql + ' ' + sens2));
                        }
                        else
                        {
                            // A single unknown alias aborts the whole sort rather than being
                            // skipped.
                            throw new Exception(string.Format("Tri impossible sur {0} : propriété inconnue", nomcol));
                        }
                    }
                }
            }
            return ordre;
        }

        /// <summary>
        /// Resolves an alias from the first column carrying it. A match whose Index is zero or more
        /// also appends ", Sql as Alias" to addColonne, so the select list carries the sort field;
        /// a null Index counts as below zero. A null Sql counts as found and sorts on the alias
        /// itself, while only an empty Sql reports not found.
        /// </summary>
        private bool ColumnsAliasExists(string colonne, List<ColonneBrowse> colonnes, out string sql, ref string addColonne)
        {
            //test si le nom des champs existe
            foreach (ColonneBrowse c in colonnes)
            {
                if (c.Alias == colonne)
                {
                    //si il faut ajouter le champ au SQLs
                    if (c.Index >= 0)
                    {
                        addColonne += ", " + c.Sql + " as " + c.Alias;
                    }
                    sql = (string.IsNullOrEmpty(c.Sql)) ? colonne : c.Sql;
                    return !(c.Sql == "");
                }
            }
            // Reached only when no column carries this alias.
            if (colonne == AliasNo)
            {
                sql = SqlNo;
                return true;
            }
            sql = colonne;
            return false;
        }

        /// <summary>
        /// Uses the same first-match lookup as ColumnsAliasExists, but returns Sql as stored, which
        /// may be null or empty. It never touches addColonne, and an unknown alias throws.
        /// </summary>
        public string GetColumnsSQL(string colonne, List<ColonneBrowse> colonneADD)
        {
            List<ColonneBrowse> liste = new List<ColonneBrowse>();
            //les champs à ajouter aux colonnes par les applications
            liste.AddRange(colonneADD);
            liste.AddRange(Colonnes);
            //test si le nom des champs existe
            foreach (ColonneBrowse c in liste)
            {
                if (c.Alias == colonne)
                {
                    return c.Sql;
                }
            }
            if (colonne == AliasNo)
            {
                return SqlNo;
            }
            throw new Exception(string.Format("Tri impossible sur {0} : propriété inconnue", colonne));
        }


        public string[] GetFieldValueFromCursorTag(string cursorTag)
        {
            // Reverses CreateCursorTag by decoding Base64 to UTF-8 JSON to a string array, whose
            // entries follow the sort-column order used to build it; malformed Base64 or JSON
            // throws.
            return JsonConvert.DeserializeObject<string[]>(Encoding.UTF8.GetString(Convert.FromBase64String(cursorTag)));
        }
        /// <summary>
        /// Encodes one row's sort-key values, in sortedColumns order, as Base64 of a UTF-8 JSON
        /// array. Example: the values "abc" and 12.5 give ["abc","12.5"] before encoding.
        /// </summary>
        public string CreateCursorTag(List<KeyValuePair<string, string>> sortedColumns, System.Data.IDataReader r, List<ColonneBrowse> colonneADD,
            List<string> Datas)
        {
            List<string> tags = new List<string>();

            foreach (KeyValuePair<string, string> thisCol in sortedColumns)
            {
				bool isNotFromDR=false;
                object o;
                // Only added columns with an Index of zero or more take their value from Datas at
                // that index. Every other sort column, including all of Colonnes, is read from the
                // reader.
                foreach (ColonneBrowse col in colonneADD)
                {
                    if (col.Alias == thisCol.Key)
                    {
                        if (col.Index >= 0)
                        {
                            string aTag = Datas[(int)col.Index];
                            tags.Add(aTag);
                            isNotFromDR = true;
                            break;
                        }
                    }
                }
                if(!isNotFromDR)
                {
                    // The reader is looked up by the alias, not by the SQL expression.
                    o = ExtDataReader.GetValue(r, thisCol.Key);
                    if (o == null || o is DBNull)
                    {
                        // Null and DBNull become JSON null, so the array keeps one slot per sort
                        // column.
                        tags.Add(null);

                    }
                    else if (o is decimal || o is float || o is double)
                    {
                        // Invariant culture keeps '.' as the decimal separator; "R" gives
                        // round-trippable float and double text, and decimal's default text keeps
                        // its full value.
                        tags.Add(string.Format(CultureInfo.InvariantCulture, o is decimal ? "{0}" : "{0:R}", o));

                    }
                    else if (o is DateTime)
                    {
                        // The "o" round-trip format keeps fractional seconds and the DateTime
                        // kind.
                        tags.Add(((DateTime)o).ToString("o"));

                    }
                    else
                    {
                        tags.Add(o.ToString());
                    }
                }

				



            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(tags)));
        }

        /// <summary>
        /// Builds the display columns for a page: only columns whose Index is zero or more, added
        /// ones first, with titles resolved through ReformatTitre, then reordered to follow ordre.
        /// </summary>
        public List<PageColonne> GetColonnePages(ContexteReplicateur ctx,string ordre, long nomagasin, List<ColonneBrowse> colonneADD)
        {
            // Here a sign sets user activation, not direction: '+' or no sign means active, '-'
            // means inactive. Example: "+nom,-prix" keeps nom active if visible and turns prix
            // off.
            string[] ordres = ordre.Split(',');
            bool[] ascs = new bool[ordres.Length];
            // An empty ordre skips parsing; Split still yields one empty entry, so ascs holds a
            // single false.
            if (ordre.Length>0)
            {
                for (int i = 0;i< ordres.Length;i++)
                {
                    if(ordres[i][0]=='+')
                    {
                        ascs[i] = true;
                        ordres[i] = ordres[i].Substring(1);
                    }
                    else if (ordres[i][0] == '-')
                    {
                        ascs[i] = false;
                        ordres[i] = ordres[i].Substring(1);
                    }
                    else
                    {
                        ascs[i]=true;
                    }
                }
            }

            List<PageColonne> results = new List<PageColonne>();

            //les champs à ajouter aux colonnes par les applications
            List<ColonneBrowse> liste = new List<ColonneBrowse>();
            liste.AddRange(colonneADD);
            liste.AddRange(Colonnes);

            foreach (ColonneBrowse col in liste)
            {
                if (col.Index >= 0)
                {
                    PageColonne pc = new PageColonne(col);
                    string option = pc.Option;
                    // option is passed by ref because ReformatTitre may set it to "Checked";
                    // otherwise the column's own Option is kept.
                    pc.Titre = ReformatTitre(ctx, col.Titre, ref option, nomagasin);
                    pc.Option = option;
                    
                    int pos = Array.IndexOf(ordres, col.Alias);
                    // Columns not named in ordre get Visible AND their configured ActifUser; named
                    // ones get Visible AND the flag from their sign.
                    if (pos < 0 || pos>= ascs.Length)
                    {                        
                        pc.ActifUser = col.Visible & pc.ActifUser;
                    }
                    else
                    {
                        pc.ActifUser = col.Visible & ascs[pos];
                    }
                    results.Add(pc);
                }
            }

            if (ordre.Length > 0)
            {
                // OrderBy is stable. Listed aliases come first in ordre's order, and every
                // unlisted column gets the 1000000 key, so those follow in their original order.
                results = results.OrderBy(x => {
                    
                    int i = Array.IndexOf(ordres, x.Alias);
                    if(i< 0)
                    {
                        return 1000000;
                    }

                    return i;
                }).ToList();
            }
            
            return results;


        }

        /// <summary>
        /// Resolves titles of the form %%key (longer than two characters) from user parameters. Any
        /// other title, including null or a bare "%%", comes back unchanged.
        /// </summary>
        public static string ReformatTitre(ContexteReplicateur ctx, string Titre, ref string Option, long nomagasin)
        {
            if(Titre!=null)
            {
                if(Titre.Length>2)
                {
                    try
                    {
                        if (Titre.Substring(0, 2) == "%%")
                        {
                            // From here Titre holds the key without %%, and that is also what the
                            // catch paths return.
                            Titre = Titre.Substring(2, Titre.Length - 2);
                            if (Titre.IndexOf("ParamsClassNameRFS") >= 0)
                            {
                                try
                                {
                                    // "ParamsClassNameRFS" takes the last classification, and RFS0
                                    // to RFS7 take that index. A missing index, or any other
                                    // failure in this block, returns the stripped key.
                                    PClassifications PC = TemplateObjet.ParamsControl.PClassifications.GetParametreClassification(ctx.UserParams);
                                    switch (Titre)
                                    {
                                        case "ParamsClassNameRFS":
                                            return PC.ParametreClassification[PC.ParametreClassification.Length - 1].Nom;
                                        case "ParamsClassNameRFS0":
                                            return PC.ParametreClassification[0].Nom;
                                        case "ParamsClassNameRFS1":
                                            return PC.ParametreClassification[1].Nom;
                                        case "ParamsClassNameRFS2":
                                            return PC.ParametreClassification[2].Nom;
                                        case "ParamsClassNameRFS3":
                                            return PC.ParametreClassification[3].Nom;
                                        case "ParamsClassNameRFS4":
                                            return PC.ParametreClassification[4].Nom;
                                        case "ParamsClassNameRFS5":
                                            return PC.ParametreClassification[5].Nom;
                                        case "ParamsClassNameRFS6":
                                            return PC.ParametreClassification[6].Nom;
                                        case "ParamsClassNameRFS7":
                                            return PC.ParametreClassification[7].Nom;
                                        default:
                                            return Titre;
                                    }
                                }
                                catch
                                {
                                    return Titre;
                                }

                            }
                            else if (Titre.IndexOf("Propriete") >= 0)
                            {
                                // A key that does not end in a digit gets the store number
                                // appended: "ProprieteName" with nomagasin 3 becomes
                                // "ProprieteName3".
                                if (Titre[Titre.Length - 1] > '9' || Titre[Titre.Length - 1] < '0')
                                {
                                    Titre += nomagasin.ToString();
                                }


                                // If the matching Type parameter (for example "ProprieteType3")
                                // equals 1, the column is marked Checked; otherwise Option is left
                                // as it is.
                                if (ctx.UserParams.GetInt32(Titre.Replace("Name", "Type")) == 1)
                                {
                                    Option = "Checked";
                                }
                                return ctx.UserParams.GetString(Titre);
                            }
                            else
                            {
                                return ctx.UserParams.GetString(Titre);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged as warnings, and the partly rewritten Titre (without
                        // %%, possibly with the store number) is returned instead of the parameter
                        // text.
                        ctx.Logs.Warning(ex);
                    }
                }
            }
            return Titre;

        }
    }

    
}
