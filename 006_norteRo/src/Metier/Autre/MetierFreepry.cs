/*
 * Business object for the `freepry` table, which holds items with a sale price including tax and a
 * gift-cheque amount for the selling customer. Three nested `IAutoSql` classes run paged read-only
 * queries over references, sales flagged as Freepry and terminal classifications. An instance
 * wraps the single `TClassTable` built in `NewClass`, and its properties read and write that row's
 * columns. Before checks run, a handler tries to resolve the member from `ExClient` or `Email` and
 * the classification from `CodeClassification` or a user parameter. `ListCheckData` then reports
 * the numbered problems listed in its attribute.
 */
using RepGestionBase;
using RepCommon;
using RepMetier;
using System;
using System.Collections.Generic;
using LoadResources;
using TemplateObjet.API;
using System.ComponentModel;
using WebServiceCore.SQL;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using System.Text;

namespace norteRo.Metier.Autre
{
    public class MetierFreepry : CMetier
    {
        /// <summary>
        /// Key prefix under which Freepry customer codes are stored in `cachemembre`.
        /// </summary>
        public const string preFixFreepry = "Freepry";
        /// <summary>
        /// Set in `NewClass`; every property reads and writes through this table.
        /// </summary>
        TClassTable _Freepry;

        [Description("Informations sur les références Freepry")]
        public class ReferenceFreepry : IAutoSql
        {
            [Description("Description des la référence/ nom/ taille etc...")]
            [AutoSql("{freepry}.libelle")]
            public string Description;

            [Description("prix des ventes TTC")]
            [AutoSql("{freepry}.pvttc")]
            public decimal PVTTC;

            [Description("Montant du chèque cadeaux pour le client vendeur, si le produit est bien vendu")]
            [AutoSql("{freepry}.montantch")]
            public decimal MontantCH;

            [Description("Code de classification Polaris, si possible")]
            [AutoSql("{freepry}.codeclassification")]
            public string Classification;

            [Description("Code barres unique Freepry au système, en EAN13")]
            [AutoSql("{freepry}.code")]
            public string Code;

            [Description("Email du client")]
            [AutoSql("{freepry}.email")]
            public string Email;

            [Description("Code client de Freepry")]
            [AutoSql("{freepry}.exclient")]
            public string RefsExt;

            [Description("Code du Magasin")]
            [AutoSql("{magasin}.code_magasin")]
            public int CodeMagasin;

            /// <summary>
            /// Filters are joined with AND. With no store, the filter string is empty and every
            /// reference is returned, paged by `pager`.
            /// </summary>
            public static PagedResult<ReferenceFreepry> Load(ContexteMetier ctx, int? CodeMagasin = null, PagerConfig pager = null)
            {
                var sqlFilter = new List<string>();

                if (CodeMagasin.HasValue) sqlFilter.Add($"@@CodeMagasin = '{CodeMagasin.Value}'");


                var query = new AutoSqlQuery<ReferenceFreepry>("freepry as f LEFT JOIN magasin as m USING(no_magasin)",
                                                        String.Join(" AND ", sqlFilter));

                return PagedQuery<ReferenceFreepry>.Run(ctx, query, pager);
            }
        }

        [Description("Informations sur les ventes de Freepry")]
        public class VenteFreepry : IAutoSql
        {
            [Description("prix des ventes TTC")]
            [AutoSql("{detvte}.pvt")]
            public decimal PVTTC;

            [Description("Code barre Freepry, en EAN13")]
            [AutoSql("btrim({detvte}.code)")]
            public string Code;

            [Description("Quantité vendue, < 0 pour les retours ou les annulations")]
            [AutoSql("{detvte}.qt_vte")]
            public int Qte = 1;

            [Description("Date de vente")]
            [AutoSql("{entvte}.date_vte")]
            public DateTime DateVente;

            [Description("Code du site de vente")]
            [AutoSql("{magasin}.code_magasin")]
            public int CodeMagasin;

            /// <summary>
            /// The date filter compares against the line's `t_lastmodif`, not the sale date, so it
            /// returns lines changed since that moment.
            /// </summary>
            public static PagedResult<VenteFreepry> Load(ContexteMetier ctx, DateTime? date, int? codeMagasin = null, PagerConfig pager = null)
            {
                var sqlFilter = new List<string>();

                if(codeMagasin.HasValue) sqlFilter.Add( $"@@CodeMagasin = '{codeMagasin.Value}'" );

                if (date.HasValue) sqlFilter.Add($"d.t_lastmodif >= '{StringSQL.FormatSQLDateTime(date.Value)}'");

                // This flag test is always added, so even with no date and no store only flagged
                // lines come back.
                sqlFilter.Add("(d.flag & 4) = 4" );        // vendu par freepry ?

                var query = new AutoSqlQuery<VenteFreepry>("detvte as d LEFT JOIN ligvte USING(no_ligvte) LEFT JOIN entvte as e USING(no_entvte) LEFT JOIN magasin as m USING(no_magasin)", 
                                                              String.Join(" AND ", sqlFilter ));

                return PagedQuery<VenteFreepry>.Run(ctx, query, pager);
            }
        }


        [Description("Informations sur la classiifcation de polaris")]
        public class ClassificationFreepry : IAutoSql
        {
            [Description("Code de la classification")]
            [AutoSql("{classification}.t_coderef")]
            public string Classification;

            [Description("Nom de la classification")]
            [AutoSql("{classification}.libelle")]
            public string Libelle;

            /// <summary>
            /// Code and label match as case-insensitive prefixes (`ilike` with a trailing `%`),
            /// with quotes doubled. For example, code "12" matches "12", "120" and "12A". Only
            /// terminal classifications are returned.
            /// </summary>
            public static PagedResult<ClassificationFreepry> Load(ContexteMetier ctx, string code, string libelle, PagerConfig pager = null)
            {
                var sqlFilter = new List<string>();
                if (code != null && code != "") sqlFilter.Add($"@@Classification ilike '{code.Replace("'", "''")}%'" );

                if (libelle != null && libelle != "") sqlFilter.Add($"@@Libelle ilike '{libelle.Replace("'", "''")}%'");

                sqlFilter.Add( "c.terminal" );

                var query = new AutoSqlQuery<ClassificationFreepry>("classification as c ", 
                                                                          String.Join(" AND ", sqlFilter));

                return PagedQuery<ClassificationFreepry>.Run(ctx, query, pager);
            }


        }

        /// <summary>
        /// Replication priority is set, and the lookup handler is attached, for every instance.
        /// </summary>
        public MetierFreepry()
        {
            RepPriorities = RepCommon.Constantes.RepPriorities.AVANT_2;

            // Runs before the check. It fills `NoMembre` and `NoClassification` only when they are
            // still null, so values set by the caller are never overwritten.
            EvMiseAjourVariableAvantCheck += (sender, e) =>
            {
                // recupérer le NoMembre si non passé en exclient

                if (NoMembre == null)
                {
                    // `g` counts how many lookup subqueries were appended. It decides whether a
                    // `UNION` is needed and whether the query is run at all.
                    int g = 0;
                    var sbq = new StringBuilder();

                    sbq.Append("SELECT no_membre FROM (");

                    // cherche par rapport à l'Exclient ( idm Freepry )
                    if(ExClient != null && ExClient != "" )
                    {
                        // A match in `cachemembre` on the Freepry key is tagged `t=1` and an
                        // e-mail match `t=2`, so `ORDER BY t LIMIT 1` prefers the customer-code
                        // match.
                        sbq.AppendFormat( "SELECT 1 as t, no_membre FROM cachemembre WHERE prefix = '{0}' and cle = '{1}'", preFixFreepry, ExClient.Replace("'", "''") );
                        g += 1;
                    }

                    // cherche par rapport à l'email
                    if(Email != null && Email != "" && Email.IsMail() )
                    {
                        if( g > 0 )
                        {
                            sbq.Append( " UNION " );
                        }                        

                        sbq.AppendFormat( "SELECT 2 as t, no_membre FROM membre WHERE mail = '{0}'", Email.Replace("'", "''") );
                        g += 1;
                    }

                    // With both inputs, the query reads `SELECT no_membre FROM (SELECT 1 ... UNION
                    // SELECT 2 ...) As m ORDER BY t LIMIT 1`. With neither, `g` stays 0 and the
                    // incomplete SQL is never executed.
                    sbq.Append(") As m ORDER BY t LIMIT 1" );

                    // si trouvé quelque chose on remplit le champs NoMembre
                    if( g > 0 )
                    {
                        // When nothing comes back, `NoMembre` stays null, and `ListCheckData`
                        // reports it as error 1.
                        var no_membre = (long?)e.ContexteMetier.SQLReader( sbq.ToString() );

                        if ( no_membre != null)
                        {
                            NoMembre = (long)no_membre;
                        }
                    }                    
                }


                // recupérer la classfication à partir du code Polaris
                if( NoClassification == null )
                {
                    // si la classification est rentrée
                    if( CodeClassification != null && CodeClassification != "" )
                    {
                        // Only a terminal classification with exactly this code is accepted.
                        string sql = string.Format("SELECT no_classification FROM classification WHERE t_coderef = '{0}' and terminal", CodeClassification.Replace("'", "''"));

                        NoClassification = (long?)e.ContexteMetier.SQLReader(sql);
                        // Returns early so that an unknown code leaves `NoClassification` null,
                        // giving error 6 rather than falling back to the default.
                        return;
                    }


                    // allez chercher la classification par défaut

                    try
                    {
                        // The default comes from the user parameter `ParamsFreepryRFS`. Values at
                        // or below 0x3fff (16383), and any value that fails to convert, leave the
                        // classification null, which `ListCheckData` reports as error 7.
                        NoClassification = Convert.ToInt64( e.ContexteMetier.UserParams.GetString("ParamsFreepryRFS") );
                        if (NoClassification <= 0x3fff) NoClassification = null;
                    }
                    catch
                    {
                        NoClassification = null;
                    }
                }
            };
        }

        /// <summary>
        /// Creates the single backing table for `freepry`; the properties below depend on it
        /// existing.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Freepry = new TClassTable(Parent, new Ref_Freepry(), ContexteCMetier);

            return new[] { _Freepry };
        }

        public long? NoClassification
        {
            get { return (long?)_Freepry["no_classification"]; }
            set { _Freepry["no_classification"] = value; }
        }

        public long? NoMembre
        {
            get { return (long?)_Freepry["no_membre"]; }
            set { _Freepry["no_membre"] = value; }
        }

        public long? NoMagasin
        {
            get => (long?)_Freepry[ "no_magasin" ];
            set => _Freepry[ "no_magasin" ] = value;
        }

        public string Code
        {
            get { return (string)_Freepry["code"]; }
            // Trims the value and strips leading zeros, so " 00123 " is stored as "123".
            // `LoadFromFreepry` normalises the same way, which lets lookups match stored codes.
            set { _Freepry["code"] = value?.Trim().TrimStart('0'); }
        }

        public string Libelle
        {
            get { return (string)_Freepry["libelle"]; }
            set { _Freepry["libelle"] = value; }
        }

        public string CodeClassification
        {
            get { return (string)_Freepry["codeclassification"]; }
            set { _Freepry["codeclassification"] = value; }
        }

        public string Email
        {
            get { return (string)_Freepry["email"]; }
            set { _Freepry["email"] = value.Trim(); }
        }

        public string ExClient
        {
            get { return (string)_Freepry["exclient"]; }
            set { _Freepry["exclient"] = value.Trim(); }
        }

        public decimal PvTTC
        {
            get { return (decimal)_Freepry["pvttc"]; }
            set { _Freepry["pvttc"] = value; }
        }

        public decimal MontantCh
        {
            get { return (decimal)_Freepry["montantch"]; }
            set { _Freepry["montantch"] = value; }
        }

        public int CptVte
        {
            get { return (int)_Freepry["cptvte"]; }
            set { _Freepry["cptvte"] = value; }
        }

        public TypeQuarantaine Quarantaine
        {
            get { return (TypeQuarantaine)_Freepry["quarantaine"]; }
            // The enum is stored as its int value in the `quarantaine` column.
            set { _Freepry["quarantaine"] = (int)value; }
        }

        public static MetierFreepry LoadFromFreepry( ContexteMetier Contexte, string code )
        {
            var freepry = new MetierFreepry();

            // The code is normalised as in the `Code` setter and its quotes are doubled before
            // being put into the WHERE clause.
            freepry.Load( Contexte, new ChampWhere( "freepry", string.Format( "freepry.code = '{0}'", code.Trim().TrimStart( '0' ).Replace( "'", "''" ) ), "", "" ) );

            return freepry;
        }


        [ErreurAttribut(@"1 : aucun client vendeur pour ce produit
                        2 : Le prix de vente est de zéro.
                        3 : Le montant de chèque cadeaux est de zéro
                        4 : Le code-barres du produit n'est pas défini.
                        5 : L'adresse e-mail du client vendeur est incorrecte.
                        6 : Classification introuvable.
                        7 : Classification par défaut non défini.
                        8 : magasin non défini.")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Error numbers are added in a fixed order (2, 3, 1, 4, 5, 6 or 7, 8), not in numeric
            // order. An empty list means the object passed every check.
            var list = new List<int>();

            if( PvTTC == 0 ) list.Add(2);
            if( MontantCh == 0 ) list.Add(3);
            if( NoMembre == null  ) list.Add(1);
            if( Code == null || Code == ""  ) list.Add(4);
            // An empty or null e-mail is allowed; only a non-empty address that fails `IsMail`
            // gives error 5.
            if( Email != null && Email != "" && !Email.IsMail() ) list.Add(5);

            // si la classification n'est pas null et elle n'est pas sur le client de Polaris on l'ajout dans le bug list
            if( CodeClassification != null && CodeClassification != "" )
            {
                if( NoClassification == null ) list.Add(6);
            }
            else
            {
                // si la classification n'est null, on regarde si la classification par défaut est défini
                if( NoClassification == null ) list.Add(7);
            }

            if( NoMagasin == null ) list.Add(8);

            return list;
        }

        /// <summary>
        /// Table reference for `freepry` that gives `quarantaine` and `cptvte` a starting value of
        /// 0 when the row is built, so the int casts in their getters have a value to read.
        /// </summary>
        private class Ref_Freepry : TRefTable
        {
            public Ref_Freepry() : base("freepry")
            {
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture("quarantaine", 0);
                    e.Parent.SetLecture("cptvte", 0);
                };
            }
        }
    }
}
