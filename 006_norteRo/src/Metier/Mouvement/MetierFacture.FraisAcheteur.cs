/*
 * Builds invoice lines and computes service fees for a MetierFacture, fills the ac_* fields from a
 * member, client family, store or company, and gives typed getters and setters over the _Facture
 * record and its sub-tables. CalculFrais adds fixed and percentage fees from user parameters,
 * chosen by invoice type and direction. When barcode treatment is on, it looks up the configured
 * fee article, turns the fee into a one-unit line through AddLigneFacture, keeps that insert in
 * InstrutionFraisService and adds the amounts to the caller's totals instead of returning them.
 * _ForceAC picks which SetAcFrom… method runs from the invoice type. All state sits in the
 * _Facture table created in NewClass, and SetFactureNoMagasinE and SetFactureNoSocieteE keep at
 * most one of no_magasine and no_societee set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RepMetier;
using RepGestionBase;
using RepGestionBase.Replication;
using torbeZo;
using logger;
using Filters;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : CMetier
    {
        #region Public Fonctions

        /// <summary>
        /// Returns an InsInsertMagic for one facturelig row. It increments cptLigne before using
        /// it, so a counter starting at 0 gives nligne 1, and the caller's counter moves on with
        /// it. When IsAcrifTVA is false and the line has no no_detvte, every TTC value is replaced
        /// by its HT value and the tax fields are reset, so such lines carry no tax. qt_vte is
        /// rounded to three decimals and dateliv keeps only its date part.
        /// </summary>
        private InsInsertMagic AddLigneFacture(ContexteMetier ContexteMetier
                                                , ref int cptLigne
                                                , MagicField no_facturelien
                                                , string code_modele
                                                , string niveau1
                                                , string niveau2
                                                , string niveau3
                                                , string niveau4
                                                , string categorie1
                                                , string categorie2
                                                , string categorie3
                                                , string categorie4
                                                , string taille
                                                , string coderef
                                                , string marque
                                                , string codeclass
                                                , string libelleclass
                                                , string libelleProduit
                                                , decimal qt_vte
                                                , string unite
                                                , decimal pvuht
                                                , decimal pvtht
                                                , decimal pvuttc
                                                , decimal pvtttc
                                                , decimal remiseht
                                                , decimal remisettc
                                                , decimal tva
                                                , string code_tva
                                                , decimal taxe1
                                                , decimal taxe2
                                                , DateTime dateliv
                                                , string code
                                                , bool ecotaxe
                                                , decimal ecotaxeht
                                                , decimal ecotaxettc
                                                , decimal taxe1_1
                                                , decimal taxe1_2
                                                , decimal valeur_taxe1_1
                                                , decimal valeur_taxe1_2
                                                , string garantielegale
                                                , string garantiedure
                                                , bool service
                                                , long? no_mvtdet = null
                                                , long? no_detvte = null
                                               )
        {
            // A zero no_mvtdet is written as null, so passing 0 or null gives the same column
            // value.
            if (no_mvtdet == 0) //biais de programmation pour corriger le problème de line 1 et line 2
            {
                no_mvtdet = null;
            }
            cptLigne = cptLigne + 1;


            // A null code is written as an empty string, so this method never sends null for the
            // code column.
            if (code == null)
            {
                code = "";
            }
            // Example: pvuht 10, pvuttc 12 and tva 2, with IsAcrifTVA false and no no_detvte, give
            // pvuttc 10, tva 0, code_tva "0", taxe1 and taxe2 1, taxe1_1 1 and taxe1_2 0. Lines
            // that carry a no_detvte keep the tax values passed in.
            if (!IsAcrifTVA(ContexteMetier) && no_detvte == null)
            {
                pvuttc = pvuht;
                remisettc = remiseht;
                pvtttc = pvtht;
                tva = 0;
                code_tva = "0";
                taxe1 = 1;
                taxe2 = 1;
                ecotaxettc = ecotaxeht;
                taxe1_1 = 1;
                taxe1_2 = 0;
                valeur_taxe1_1 = 0;
                valeur_taxe1_2 = 0;
            }

            // The Field list is the column list of the insert, and no_facturelien is passed
            // through unchanged as its first entry.
            return new InsInsertMagic("facturelig", new Field[] {
                    no_facturelien
                    , new Field("nligne", cptLigne)
                    , new Field("no_mvtdet", no_mvtdet)
                    , new Field("no_detvte", no_detvte)
                    , new Field("code_modele", code_modele)
                    , new Field("niveau1", niveau1)
                    , new Field("niveau2", niveau2)
                    , new Field("niveau3", niveau3)
                    , new Field("niveau4", niveau4)
                    , new Field("categorie1", categorie1)
                    , new Field("categorie2", categorie2)
                    , new Field("categorie3", categorie3)
                    , new Field("categorie4", categorie4)
                    , new Field("taille", taille)
                    , new Field("coderef", coderef)
                    , new Field("marque", marque)
                    , new Field("codeclassification", codeclass)
                    , new Field("classificationlibelle", libelleclass)
                    , new Field("libelleproduit", libelleProduit)
                    , new Field("qt_vte",Math.Round(qt_vte,3))
                    , new Field("unite", unite)
                    , new Field("pvuht", pvuht)
                    , new Field("pvtht", pvtht)
                    , new Field("pvuttc", pvuttc)
                    , new Field("pvtttc", pvtttc)
                    , new Field("remiseht", remiseht)
                    , new Field("remisettc", remisettc)
                    , new Field("tva", tva)
                    , new Field("code_tva", code_tva)
                    , new Field("taxe1", taxe1)
                    , new Field("taxe2", taxe2)
                    , new Field("dateliv", dateliv.Date)
                    , new Field("code", code)
                    , new Field("ecotaxe", ecotaxe)
                    , new Field("ecotaxeht", ecotaxeht)
                    , new Field("ecotaxettc", ecotaxettc)
                    , new Field("taxe1_1", taxe1_1)
                    , new Field("taxe1_2", taxe1_2)
                    , new Field("valeur_taxe1_1", valeur_taxe1_1)
                    , new Field("valeur_taxe1_2", valeur_taxe1_2)
                    , new Field("garantielegale", garantielegale)
                    , new Field("garantiedure", garantiedure)
                    , new Field("service", service)

            });
        }

        /// <summary>
        /// Returns the service fee for an invoice total, or zero when the fee is turned into an
        /// invoice line. A positive sens uses the normal parameters and a negative one uses the
        /// A-suffixed ones; with sens 0 only fraisManuel counts. The barcode settings follow
        /// GetFactureType(), while the fee amounts follow the typeFacture argument, so the two can
        /// differ. On the line path, pvtht, pvtttc and tva are updated in place and scaled by
        /// coefannulation.
        /// </summary>
        public decimal CalculFrais(ContexteMetier ContexteMetier, MetierFacture.TypeFacture typeFacture, ref decimal pvtht, ref decimal pvtttc, ref decimal tva, int sens, decimal fraisManuel, int coefannulation, Dictionary<string, TClassTable> dictvafacture)
        {
            // InstrutionFraisService is reset on each call. It holds only the fee line built by
            // this call and stays null when no line is built.
            this.InstrutionFraisService = null;
            decimal frais = 0;
            bool Traitement = false;
            string Codebarre = "";
            bool servicetva = false;
            // Only VteEnGros and VteInterne can turn barcode treatment on. For any other type
            // Traitement stays false, and the fee is returned as a number.
            switch (GetFactureType())
            {
                case TypeFacture.VteEnGros:
                    {
                        // Each of these types has its own three barcode parameters: whether
                        // treatment is active, which barcode to look for, and whether the fee line
                        // is taxed.
                        Traitement = ContexteMetier.UserParams.GetBool("FactTraMembreCodeBarreActif");
                        Codebarre = ContexteMetier.UserParams.GetString("FactTraMembreCodeBarre");
                        servicetva = ContexteMetier.UserParams.GetBool("FactTraMembreCodeBarreTVA");
                    }
                    break;
                case TypeFacture.VteInterne:
                    {
                        Traitement = ContexteMetier.UserParams.GetBool("FacturationTraCodeBarreActif");
                        Codebarre = ContexteMetier.UserParams.GetString("FacturationTraCodeBarre");
                        servicetva = ContexteMetier.UserParams.GetBool("FacturationTraCodeBarreTVA");
                    }
                    break;
            }
            // Example for VteInterne with sens 1: FacturationTraFixe 1.50 and
            // FacturationTraCoefPVHT 0.02 with pvtht 100 give 1.50 + 2.00. With a zero TTC
            // coefficient, frais is 3.50. Each percentage part is rounded to two decimals on its
            // own before being added.
            if (sens > 0)
            {
                switch (typeFacture)
                {
                    case TypeFacture.VteEnGros:
                        {
                            frais += ContexteMetier.UserParams.GetDecimal("FacturationTraMembreFixe");
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraMembreCoefPVHT") * pvtht, 2);
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraMembreCoefPVTTC") * pvtttc, 2);
                        }
                        break;
                    case TypeFacture.VteInterne:
                        {
                            frais += ContexteMetier.UserParams.GetDecimal("FacturationTraFixe");
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraCoefPVHT") * pvtht, 2);
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraCoefPVTTC") * pvtttc, 2);
                        }
                        break;
                }
            }
            // With a negative sens the totals are negative, so they are negated before the A
            // coefficients apply. pvtht -100 with a 0.02 coefficient adds 2.00, not -2.00.
            if (sens < 0)
            {
                switch (typeFacture)
                {
                    case TypeFacture.VteEnGros:
                        {
                            frais += ContexteMetier.UserParams.GetDecimal("FacturationTraMembreFixeA");
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraMembreCoefPVHTA") * -pvtht, 2);
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraMembreCoefPVTTCA") * -pvtttc, 2);
                        }
                        break;
                    case TypeFacture.VteInterne:
                        {
                            frais += ContexteMetier.UserParams.GetDecimal("FacturationTraFixeA");
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraCoefPVHTA") * -pvtht, 2);
                            frais += Math.Round(ContexteMetier.UserParams.GetDecimal("FacturationTraCoefPVTTCA") * -pvtttc, 2);
                        }
                        break;
                }
            }
            // A fee line is built only when barcode treatment is active, the combined fee is not
            // zero and the invoice is not an annulation. Otherwise the amount goes back to the
            // caller.
            if (Traitement && ((frais + (fraisManuel)) != 0) && !this.Annulation)
            {
                // These stay zero if the query finds no article. In that case the totals are
                // unchanged and zero is still returned.
                decimal pvtht2 = 0; decimal pvttc2 = 0; decimal tva2 = 0; decimal taxe1 = 0;
                int cptLigne = 0; string cntnumeric = ""; // the caller numbers the fee line after the others
                // The tvafacture sub-tables are read once here and used inside the reader callback
                // to find the highest tax rate among them.
                var tvafactures = _Facture.GetTables("tvafacture");
                // Before the barcode goes into the SQL literal, it is trimmed, its leading zeros
                // are removed and its single quotes are doubled, so "00123" is searched as "123".
                // The article is limited to the invoice's no_magasine when that is set, otherwise
                // to its no_societee.
                string sql = String.Format("SELECT 0, a.no_magasin,  m.no_groupe_taxe, mg.no_pays,\r\n" +
                        "                        co.code as code, m.unite, m.tailleenachat as tailleunite, m.code_modele, n1.libelle as niveau1, n2.libelle as niveau2, n3.libelle as niveau3, n4.libelle as niveau4, c1.libelle as categorie1, c2.libelle as categorie2, c3.libelle as categorie3, c4.libelle as categorie4, lt.libelle as taille, coderef(m.coderef, c.coderef) as coderef, ma.nom as marque, cl.t_coderef as codeclass, cl.libelle as libelleclass, m.libelle || ' ' || c.libelle as libligne\r\nFROM  article as a \r\n" +
                        "LEFT JOIN libtaille as lt USING(no_libtaille)\r\nLEFT JOIN critmod as c USING(no_critmod)\r\n" +
                        "LEFT JOIN modele as m USING(no_modele)\r\nLEFT JOIN niveau1 as n1 USING(no_niveau1)\r\n" +
                        "LEFT JOIN niveau2 as n2 USING(no_niveau2)\r\nLEFT JOIN niveau3 as n3 USING(no_niveau3)\r\n" +
                        "LEFT JOIN niveau4 as n4 USING(no_niveau4)\r\nLEFT JOIN categorie1 as c1 USING(no_categorie1)\r\n" +
                        "LEFT JOIN categorie2 as c2 USING(no_categorie2)\r\n" +
                        "LEFT JOIN categorie3 as c3 USING(no_categorie3)\r\nLEFT JOIN categorie4 as c4 USING(no_categorie4)\r\n" +
                        "LEFT JOIN classification as cl USING(no_classification)\r\nLEFT JOIN marque as ma USING(no_marque)\r\n" +
                        "LEFT JOIN critcode USING(no_dispotaille)\r\nLEFT JOIN code as co USING(no_code)\r\nLEFT JOIN magasin as mg USING(no_magasin)\r\n" +
                        "WHERE co.code = '{0}' and (type < 2 or type >= 14) and {1}\r\nLIMIT 1", Codebarre.Trim().TrimStart('0').Replace("'", "''")
                 , GetFactureNoMagasinE() != null ? String.Format("no_magasin = {0}", GetFactureNoMagasinE()) : String.Format("no_societe = {0}", GetFactureNoSocieteE()));
                // The column positions used below follow the SELECT list: 4 is code, 16 is taille
                // and 21 is libligne.
                ContexteMetier.SQLReader(sql, (e) =>
                {
                    // LIMIT 1 makes this loop run at most once, so InstrutionFraisService is
                    // assigned at most once per call.
                    while (e.Read())
                    {
                        Article article = Article.CreateArticleFromSQLReader(ContexteMetier, e);
                        // The label is libligne, followed by a space and the size only when the
                        // size is not empty.
                        string libel = e.GetString(21) + (e.GetString(16) != "" ? " " + e.GetString(16) : "");
                        // The tax id, the configured unit price and the auto-price flag come from
                        // user parameters. When FacturationTraCodeBarrePVAuto is set, the computed
                        // fee replaces the configured unit price.
                        String idtaxe = ContexteMetier.UserParams.GetString("FacturationTraCodeBarreIdTaxe");
                        decimal pvunet = ContexteMetier.UserParams.GetDecimal("FacturationTraCodeBarrePVUNET");
                        bool pvgenere = ContexteMetier.UserParams.GetBool("FacturationTraCodeBarrePVAuto");
                        if (pvgenere)
                        {
                            // Both branches give frais + fraisManuel with its own sign kept: 4.20
                            // stays 4.20 and -4.20 stays -4.20.
                            if ((frais + fraisManuel) >= 0)
                            {
                                pvunet = Math.Abs(frais + fraisManuel);
                            }
                            else
                            {
                                pvunet = -Math.Abs(frais + fraisManuel);
                            }
                        }
                        // The tax loaded from idtaxe gives the rate stored in taxe1_1. When
                        // servicetva is set, it also gives the line's code_tva.
                        MetierTaxe metiertaxet = MetierTaxe.LoadFromTaxet(ContexteMetier, idtaxe);
                        decimal coeftaxe = 0;
                        // With servicetva, the line is taxed at the highest taxe1 found among the
                        // tvafacture rows that have a no_taxeande, looked up in dictvafacture.
                        // dictvafacture must hold every such key, or the indexer throws. With no
                        // such rows the rate is 0, and dividing by 100 turns a percentage into a
                        // factor.
                        if (servicetva == true)
                        {
                            coeftaxe = tvafactures.Where(t => t.GetTvaNoTaxeande().HasValue).Select(t => dictvafacture[t.GetTvaNoTaxeande().ToString()].GetTableDecimal("taxe1")).DefaultIfEmpty<System.Decimal>(0).Max() / 100;
                        }
                        // Example: pvunet 3.50 and a highest rate of 20 give coeftaxe 0.20,
                        // pvunettc 4.20 and tva2 0.70.
                        decimal pvunettc = Math.Round(pvunet * (1 + coeftaxe), 2);
                        pvtht2 = Math.Round(pvunet, 2);
                        pvttc2 = Math.Round(pvunettc, 2);
                        tva2 = Math.Round(pvunettc - pvunet, 2);
                        taxe1 = metiertaxet.GetTaxeTaux();

                        // The fee becomes a one-unit line with empty product attributes. Unit and
                        // total prices are both pvunet and pvunettc, with no discount. Other
                        // values: taxe1 1, taxe2 0, today's date, the article code from column 4,
                        // and code_tva "0" unless servicetva is set. AddLigneFacture can still
                        // replace the TTC values under its own rule.
                        InstrutionFraisService = AddLigneFacture(ContexteMetier
                                                                                    , ref cptLigne
                                                                                    , new MagicField("no_facture", cntnumeric, new MagicNumber(this.GetFactureNoFacture()))
                                                                                    , ""
                                                                                    , ""
                                                                                    , ""
                                                                                    , ""
                                                                                    , ""
                                                                                    , ""
                                                                                    , ""
                                                                                    , ""
                                                                                    , "" 
                                                                                    , "" 
                                                                                    , "" 
                                                                                    , ""
                                                                                    , "" 
                                                                                    , ""
                                                                                    , libel
                                                                                    , 1
                                                                                    , "" 
                                                                                    , pvunet 
                                                                                    , pvunet
                                                                                    , pvunettc 
                                                                                    , pvunettc 
                                                                                    , decimal.Zero
                                                                                    , decimal.Zero
                                                                                    , Math.Round(pvunettc - pvunet, 2) 
                                                                                    , !servicetva ? "0" : metiertaxet.GetTaxeCode()                    
                                                                                    , 1
                                                                                    , 0                                                                 
                                                                                    , DateTime.Now.Date 
                                                                                    , e.GetString(4) 
                                                                                    , false
                                                                                    , decimal.Zero                                  
                                                                                    , decimal.Zero                                  
                                                                                    , taxe1                                         
                                                                                    , decimal.Zero                                  
                                                                                    , decimal.Zero                                  
                                                                                    , decimal.Zero                                  
                                                                                    , "0"                                           
                                                                                    , "0"                                           
                                                                                    , false
                                                                                    );
                    }
                });
                // coefannulation scales what is added: 1 adds the fee line's amounts, -1 subtracts
                // them and 0 leaves the totals as they are. The line now carries the fee, so zero
                // is returned.
                pvtht = pvtht + coefannulation * pvtht2;
                pvtttc = pvtttc + coefannulation * pvttc2;
                tva = tva + coefannulation * tva2;
                return decimal.Zero;
            }
            // When no line is built, the fixed and percentage fees plus fraisManuel are returned
            // for the caller to apply.
            return (frais + (fraisManuel));
        }

        #region AC

        /// <summary>
        /// Fills the ac_* fields from the party on the invoice. For VteDetail and VteEnGros this
        /// happens only when no postal code is stored yet. Member data is applied first and
        /// client-family data after, so the family's values win when both are set. Other types
        /// always reload from the store and then the company, so the company's values win when both
        /// are set.
        /// </summary>
        private void _ForceAC(ContexteMetier ContexteMetier)
        {
            switch (this.GetFactureType())
            {
                case TypeFacture.VteDetail:
                case TypeFacture.VteEnGros:
                    {
                        if (GetFactureAcCodePoste() == null || GetFactureAcCodePoste() == "")
                        {
                            if (GetFactureNoMembre() != null)
                            {
                                SetAcFromMembre(ContexteMetier, GetFactureNoMembre().ToString());
                            }
                            if (GetFactureNoFamilleClient() != null)
                            {
                                SetAcFromFamilleClient(ContexteMetier, GetFactureNoFamilleClient().ToString());
                            }
                        }
                    }
                    break;
                default:
                    {
                        if (GetFactureNoMagasin() != null)
                        {
                            SetAcFromMagasin(ContexteMetier, GetFactureNoMagasin().ToString());
                        }
                        if (GetFactureNoSociete() != null)
                        {
                            SetAcFromSociete(ContexteMetier, GetFactureNoSociete().ToString());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies the member's name, address, legal identifiers and country into the ac_* fields.
        /// The raison sociale falls back to the address's one when the member's is empty. The
        /// country number is turned into a name through MetierPays. NoMembre must convert to a
        /// long.
        /// </summary>
        public void SetAcFromMembre(ContexteMetier ctx, string NoMembre)
        {
            MetierClient metiermembre = MetierClient.LoadFromClient(ctx, System.Convert.ToInt64(NoMembre));
            _Facture["ac_nom"] = metiermembre.GetMembreFullName();
            _Facture["ac_adresse1"] = metiermembre.GetAdressesAdresse1();
            _Facture["ac_adresse2"] = metiermembre.GetAdressesAdresse2();
            _Facture["ac_adresse3"] = metiermembre.GetAdressesAdresse3();
            _Facture["ac_code_poste"] = metiermembre.GetAdressesCodePostal();
            _Facture["ac_raisonsociale"] = metiermembre.GetMembreRaisonSocial() == "" ? metiermembre.GetAdressesRaisonSociale() : metiermembre.GetMembreRaisonSocial();
            _Facture["ac_tva_intra"] = metiermembre.GetMembreTVAIntra();
            _Facture["ac_code_naf"] = metiermembre.GetMembreNAF();
            _Facture["ac_siret"] = metiermembre.GetMembreSIRET();
            _Facture["ac_rcs"] = metiermembre.RCS;
            _Facture["ac_ville"] = metiermembre.GetAdressesVille();
            ralrifen_Systeme.MetierPays Pays = ralrifen_Systeme.MetierPays.LoadFromPays(ctx, metiermembre.GetAdressesNoPays().ToString());
            _Facture["ac_pays"] = Pays.GetPaysPays();
        }
        /// <summary>
        /// The value is stored trimmed and lower-cased, so " ABC " is kept as "abc".
        /// </summary>
        public string Ac_Rcs { get { return (string)_Facture["ac_rcs"]; } set { _Facture["ac_rcs"] = value.Trim().ToLower(); } }

        /// <summary>
        /// These totals are read by casting the _Facture column straight to decimal, so the column
        /// must hold a decimal. All setters except Frais are limited to the assembly.
        /// </summary>
        public decimal MontantNet { get { return (decimal)_Facture["montantnet"]; } internal set { _Facture["montantnet"] = value; } }
        public decimal Acompte { get { return (decimal)_Facture["acompte"]; } internal set { _Facture["acompte"] = value; } }
        /// <summary>
        /// Montant total de la TVA
        /// </summary>
        public decimal TVA { get { return (decimal)_Facture["tva"]; } internal set { _Facture["tva"] = value; } }
        /// <summary>
        /// Montant total des frais de services.
        /// </summary>
        public decimal Frais { get { return (decimal)_Facture["frais"]; } set { _Facture["frais"] = value; } }
        
        /// <summary>
        /// Loads the address by its number and hands it to SetAcFromMetierAdresses.
        /// </summary>
        public void SetAcFromAdresses(ContexteMetier ctx,long NoAdresses)
        {
            MetierAdresses adressesmetier = MetierAdresses.LoadFromAdresses(ctx, System.Convert.ToInt64(NoAdresses));
            SetAcFromMetierAdresses(ctx, adressesmetier);
        }
        /// <summary>
        /// Overwrites only the address lines, postal code, town and country. The name, raison
        /// sociale and legal identifiers already in the ac_* fields are kept.
        /// </summary>
        public void SetAcFromMetierAdresses(ContexteMetier ctx,MetierAdresses MetierAdresses)
        {
            _Facture["ac_adresse1"] = MetierAdresses.GetAdressesAdresse1();
            _Facture["ac_adresse2"] = MetierAdresses.GetAdressesAdresse2();
            _Facture["ac_adresse3"] = MetierAdresses.GetAdressesAdresse3();
            _Facture["ac_code_poste"] = MetierAdresses.GetAdressesCodePostal();
            _Facture["ac_ville"] = MetierAdresses.GetAdressesVille();
            ralrifen_Systeme.MetierPays Pays = ralrifen_Systeme.MetierPays.LoadFromPays(ctx, MetierAdresses.GetAdressesNoPays().ToString());
            _Facture["ac_pays"] = Pays.GetPaysPays();
        }
        /// <summary>
        /// Does the same copy as SetAcFromMembre, but from the client that LoadChefFromFamille
        /// returns for the given family.
        /// </summary>
        public void SetAcFromFamilleClient(ContexteMetier ctx, string NoFamilleClient)
        {
            MetierClient metiermembre = MetierClient.LoadChefFromFamille(ctx, System.Convert.ToInt64(NoFamilleClient));
            _Facture["ac_nom"] = metiermembre.GetMembreFullName();
            _Facture["ac_adresse1"] = metiermembre.GetAdressesAdresse1();
            _Facture["ac_adresse2"] = metiermembre.GetAdressesAdresse2();
            _Facture["ac_adresse3"] = metiermembre.GetAdressesAdresse3();
            _Facture["ac_code_poste"] = metiermembre.GetAdressesCodePostal();
            _Facture["ac_raisonsociale"] = metiermembre.GetMembreRaisonSocial() == "" ? metiermembre.GetAdressesRaisonSociale() : metiermembre.GetMembreRaisonSocial();
            _Facture["ac_tva_intra"] = metiermembre.GetMembreTVAIntra();
            _Facture["ac_code_naf"] = metiermembre.GetMembreNAF();
            _Facture["ac_siret"] = metiermembre.GetMembreSIRET();
            _Facture["ac_rcs"] = metiermembre.RCS;
            _Facture["ac_ville"] = metiermembre.GetAdressesVille();
            ralrifen_Systeme.MetierPays Pays = ralrifen_Systeme.MetierPays.LoadFromPays(ctx, metiermembre.GetAdressesNoPays().ToString());
            _Facture["ac_pays"] = Pays.GetPaysPays();
        }
        /// <summary>
        /// Also sets no_rev_client from the store. The VAT, NAF and RCS values always come from the
        /// store's company.
        /// </summary>
        public void SetAcFromMagasin(ContexteMetier ctx, string NoMagasin)
        {
            norteRo.Metier.BaseSetup.MetierMagasin MetierMagasin = norteRo.Metier.BaseSetup.MetierMagasin.LoadFromMagasin(ctx, NoMagasin);
            norteRo.Metier.BaseSetup.MetierSociete MetierSociete = norteRo.Metier.BaseSetup.MetierSociete.LoadFromSocietes(ctx, MetierMagasin.GetMagasinNoSociete().ToString());
            _Facture["no_rev_client"] = MetierMagasin.GetMagasinNoRevEntiter();
            _Facture["ac_nom"] = MetierMagasin.GetMagasinNom();
            _Facture["ac_adresse1"] = MetierMagasin.GetMagasinAdresse1();
            _Facture["ac_adresse2"] = MetierMagasin.GetMagasinAdresse2();
            _Facture["ac_adresse3"] = MetierMagasin.GetMagasinAdresse3();
            _Facture["ac_code_poste"] = MetierMagasin.GetMagasinCodePostal();
            _Facture["ac_raisonsociale"] = MetierMagasin.GetMagasinSociete();
            _Facture["ac_tva_intra"] = MetierSociete.GetSocietesCodeTVAIntraCommunautaire();
            _Facture["ac_code_naf"] = MetierSociete.GetSocietesCodeNAF();
            // The SIRET comes from the store unless it is null or empty, in which case the
            // company's SIRET is used.
            if (MetierMagasin.Siret == null || MetierMagasin.Siret == "")
            {
                _Facture["ac_siret"] = MetierSociete.GetSocietesSiret();
            }
            else
            {
                _Facture["ac_siret"] = MetierMagasin.Siret;
            }
            _Facture["ac_rcs"] = MetierSociete.RCS;
            _Facture["ac_ville"] = MetierMagasin.GetMagasinVille();
            ralrifen_Systeme.MetierPays Pays = ralrifen_Systeme.MetierPays.LoadFromPays(ctx, MetierMagasin.GetMagasinNoPays().ToString());
            _Facture["ac_pays"] = Pays.GetPaysPays();
        }
        /// <summary>
        /// The company has no person name, so ac_nom is set to an empty string and the company name
        /// goes to ac_raisonsociale. no_rev_client is taken from the company.
        /// </summary>
        public void SetAcFromSociete(ContexteMetier ctx, string NoSociete)
        {
            norteRo.Metier.BaseSetup.MetierSociete MetierSociete = norteRo.Metier.BaseSetup.MetierSociete.LoadFromSocietes(ctx, NoSociete);
            _Facture["no_rev_client"] = MetierSociete.GetSocietesNoRevEntiter();
            _Facture["ac_nom"] = "";
            _Facture["ac_adresse1"] = MetierSociete.GetSocietesAdresse1();
            _Facture["ac_adresse2"] = MetierSociete.GetSocietesAdresse2();
            _Facture["ac_adresse3"] = MetierSociete.GetSocietesAdresse3();
            _Facture["ac_code_poste"] = MetierSociete.GetSocietesCodePostal();
            _Facture["ac_raisonsociale"] = MetierSociete.GetSocietesNom();
            _Facture["ac_tva_intra"] = MetierSociete.GetSocietesCodeTVAIntraCommunautaire();
            _Facture["ac_code_naf"] = MetierSociete.GetSocietesCodeNAF();
            _Facture["ac_siret"] = MetierSociete.GetSocietesSiret();
            _Facture["ac_rcs"] = MetierSociete.RCS;
            _Facture["ac_ville"] = MetierSociete.GetSocietesVille();
            ralrifen_Systeme.MetierPays Pays = ralrifen_Systeme.MetierPays.LoadFromPays(ctx, MetierSociete.GetSocietesNoPays().ToString());
            _Facture["ac_pays"] = Pays.GetPaysPays();
        }

        /// <summary>
        /// Takes the country from no_societee when it is set, otherwise from no_magasine. The
        /// setters at the end of the class keep only one of the two set.
        /// </summary>
        public long GetNoPays(ContexteMetier ContexteMetier)
        {
            if (_Facture["no_societee"] != null)
            {
                return norteRo.Metier.BaseSetup.MetierSociete.LoadFromSocietes(ContexteMetier, _Facture["no_societee"].ToString()).GetSocietesNoPays();
            }
            else{
                return norteRo.Metier.BaseSetup.MetierMagasin.LoadFromMagasin(ContexteMetier, _Facture["no_magasine"].ToString()).GetMagasinNoPays();
            }
        }


        #endregion AC

        #endregion Public Fonctions

        #region Clone Process

        /// <summary>
        /// Creates the _Facture record that every getter and setter in this class reads, and
        /// returns it as the only table of the clone.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Facture = new TClassTable(Parent, new Ref_Facture(), ContexteCMetier);

            return new TClassTable[] { _Facture
                                      };
        }
        
        #endregion Clone Process

        #region GET/SET

        /// <summary>
        /// Returns the _Type field held by the object, not a column of _Facture.
        /// </summary>
        public MetierFacture.TypeRecepteurFacture GetFactureTypeRecepteur()
        {
            return _Type;
        }
        /// <summary>
        /// These getters unbox the raw column values. The nullable ones return null for an empty
        /// column; the non-nullable casts below need the column to be filled.
        /// </summary>
        public long? GetFactureNoRevEntite() { return (long?)_Facture["no_rev_entite"]; }
        public long? GetFactureNoSociete() { return (long?)_Facture["no_societe"]; }
        public long? GetFactureNoSocieteE() { return (long?)_Facture["no_societee"]; }
        public long? GetFactureNoMembre() { return (long?)_Facture["no_membre"]; }
        public long? GetFactureNoFamilleClient() { return (long?)_Facture["no_familleclient"]; }
        public long? GetFactureNoMagasin() { return (long?)_Facture["no_magasin"]; }
        public long? GetFactureNoMagasinE() { return (long?)_Facture["no_magasine"]; }
        public long? GetFactureNoFacture() { return (long?)_Facture["no_facture"]; }
        public long? GetFactureNoLastFacture() { return (long?)_Facture["no_last_facture"]; }
        public long? GetFactureNoNewFacture() { return (long?)_Facture["t_no_new_facture"]; }
        public DateTime GetFactureDateExigibilite() { return (DateTime)(_Facture["dateexigibilite"]); }
        public DateTime GetFactureDateCreation() { return (DateTime)(_Facture["datecreation"]); }
        public DateTime? GetFactureDateImpression() { return (DateTime?)(_Facture["dateimpression"]); }
        public long GetFactureCodeFacture() { return (long)(_Facture["codefacture"]); }
        public string GetFactureCodeFSoc() { return _Facture["codefsoc"] as string; }
        public int GetFactureAnnee() { return System.Convert.ToInt32(_Facture["annee"]); }
        /// <summary>
        /// codefacture packs two counters: the low 14 bits (mask 0x3FFF) give the four-digit middle
        /// part and the remaining high bits give the six-digit last part. Example: 49194 is 3 ×
        /// 16384 + 42, so the number reads codefsoc, then annee, then "-0042-000003".
        /// </summary>
        public string GetFactureNumero() { return GetFactureCodeFSoc() + GetFactureAnnee() + "-" + (GetFactureCodeFacture() & 0x3FFF).ToString("0000") + "-" + (GetFactureCodeFacture() >> 14).ToString("000000"); }
        public int GetFactureNLigne() { return (int)(_Facture["n_ligne"]); }
        /// <summary>
        /// signature is a tab-separated string. Field 0 is compared with "O", and fields 1 and 2
        /// are returned either raw or through Crypte.CodeCleDebit. A signature with fewer than
        /// three fields makes these indexers throw.
        /// </summary>
        public string GetCodeCleFacture() { return logger.Crypte.CodeCleDebit(((string)(_Facture["signature"])).Split('\t')[2]); }
        public string GetCodeCleAvantFacturet() { return logger.Crypte.CodeCleDebit(((string)(_Facture["signature"])).Split('\t')[1]); }
        public string GetSignatureFacture() { return ((string)(_Facture["signature"])).Split('\t')[2]; }
        public string GetSignatureAvantFacture() { return ((string)(_Facture["signature"])).Split('\t')[1]; }
        public bool GetCodeCleFirstFacture() { return ((string)(_Facture["signature"])).Split('\t')[0] == "O"; }
        /// <summary>
        /// Carriage returns are removed before splitting on line feeds, so a note with CRLF or LF
        /// line ends gives one entry per line.
        /// </summary>
        public string[] GetFactureNote() { return ((string)(_Facture["note"])).Replace("\r", "").Split('\n'); }
        public decimal GetFacturePVTTC() { return (decimal)(_Facture["pvtttc"]); }
        public decimal GetFacturePVHT() { return (decimal)(_Facture["pvtht"]); }
        public bool GetFactureAnnulation() { return (bool)(_Facture["t_annulation"]); }
        /// <summary>
        /// A stored type always wins. When none is stored and the invoice is being created, the
        /// type is inferred. Any sale line gives VteDetail. Stock movements give VteEnGros when a
        /// member or client family is set, and VteInterne otherwise. An invoice with neither is
        /// VteInterne.
        /// </summary>
        public TypeFacture GetFactureType() {
            if (_Facture["type"] != null)
            {
                return (TypeFacture)(_Facture["type"]);
            }
            else {
                if (this.IsCreation() == true) {
                    if (_DicLigVte.Count > 0) {
                        return TypeFacture.VteDetail;
                    }
                    else if (_DicMvtMagasin.Count > 0)
                    {
                        if (GetFactureNoMembre() != null || GetFactureNoFamilleClient() != null)
                        {
                            return TypeFacture.VteEnGros;
                        }
                        else {
                            return TypeFacture.VteInterne;
                        }
                    }
                    return TypeFacture.VteInterne;
                }
                else {
                    return (TypeFacture)(_Facture["type"]);
                }
            }
           
        }
        public bool? GetModeEcole() { return (bool?)_Facture["modeecole"]; }

        /// <summary>
        /// Counts the linked mvtmagasinfacture and ligvtefacture rows that are not marked
        /// A_Supprimer. Example: three movements, one of them marked, plus two sale lines give 4.
        /// </summary>
        public int GetFactureNoLien()
        {
            int cptLigne = 0;

            foreach (var sub in _Facture.GetTables("mvtmagasinfacture"))
            {
                if (!sub.A_Supprimer)
                {
                    cptLigne = cptLigne + 1;
                }
            }
            foreach (var sub in _Facture.GetTables("ligvtefacture"))
            {
                if (!sub.A_Supprimer)
                {
                    cptLigne = cptLigne + 1;
                }
            }

            return cptLigne;
        }

        /// <summary>
        /// Raw reads of the ac_* fields that the SetAcFrom… methods write.
        /// </summary>
        public string GetFactureAcAddr1() { return (string)(_Facture["ac_adresse1"]); }
        public string GetFactureAcAddr2() { return (string)(_Facture["ac_adresse2"]); }
        public string GetFactureAcAddr3() { return (string)(_Facture["ac_adresse3"]); }
        public string GetFactureAcCodePoste() { return (string)(_Facture["ac_code_poste"]); }
        public string GetFactureAcPays() { return (string)(_Facture["ac_pays"]); }
        public string GetFactureAcVille() { return (string)(_Facture["ac_ville"]); }
        public string GetFactureAcNom() { return (string)(_Facture["ac_nom"]); }
        public string GetFactureAcRaisonSociale() { return (string)(_Facture["ac_raisonsociale"]); }
        public string GetFactureAcCodeNaf() { return (string)(_Facture["ac_code_naf"]); }
        public string GetFactureAcSiret() { return (string)(_Facture["ac_siret"]); }
        public string GetFactureAcTvaintra() { return (string)(_Facture["ac_tva_intra"]); }

        /// <summary>
        /// The Vd getters read the rev_entite sub-table of _Facture rather than the invoice's own
        /// columns.
        /// </summary>
        public string GetFactureVdRaisonSociale() { return (string)(_Facture.GetTable("rev_entite")["raisonsociale"]); }
        public string GetFactureVdCodeNaf() { return (string)(_Facture.GetTable("rev_entite")["code_naf"]); }
        public string GetFactureVdTvaintra() { return (string)(_Facture.GetTable("rev_entite")["tva_intra"]); }
        public string GetFactureVdSiret() { return (string)(_Facture.GetTable("rev_entite")["siret"]); }
        public string GetFactureVdAddr1() { return (string)(_Facture.GetTable("rev_entite")["adresse1"]); }
        public string GetFactureVdAddr2() { return (string)(_Facture.GetTable("rev_entite")["adresse2"]); }
        public string GetFactureVdAddr3() { return (string)(_Facture.GetTable("rev_entite")["adresse3"]); }
        public string GetFactureVdCodePoste() { return (string)(_Facture.GetTable("rev_entite")["code_poste"]); }
        public string GetFactureVdPays() { return (string)(_Facture.GetTable("rev_entite")["pays"]); }
        public string GetFactureVdVille() { return (string)(_Facture.GetTable("rev_entite")["ville"]); }
        public string GetFactureVdNom() { return (string)(_Facture.GetTable("rev_entite")["nom"]); }


        /// <summary>
        /// True when nolien equals t_nolien. Both columns are cast to int, so both must be filled.
        /// </summary>
        public bool IsFactureAllLien() { return (int)_Facture["nolien"] == (int)_Facture["t_nolien"]; }


        #endregion

        /// <summary>
        /// A null argument is ignored. Any value that is not a long throws, even a boxed int such
        /// as 5, so pass 5L.
        /// </summary>
        public void SetFactureNoMagasinE(Object No_Magasin)
        {
            if (No_Magasin != null)
            {
                if (No_Magasin is long)
                {
                    // no_societee is cleared as soon as a long is given, even when no_magasine
                    // does not change. This keeps the two keys from both being set through these
                    // setters.
                    _Facture["no_societee"] = null;
                    if (_Facture["no_magasine"] == null || (long)_Facture["no_magasine"] != ((long)No_Magasin))
                    {
                        // The store can change only while the invoice is being created. Once the
                        // invoice exists, a different store throws.
                        if (IsCreation())
                        {
                            // Sale lines and stock movements are cleared only when another store
                            // was already set. Setting the first store keeps any existing lines.
                            if (_Facture["no_magasine"] != null)
                            {
                                ClearLigVte();
                                ClearMvtMagasin();
                            }
                            _Facture["no_magasine"] = No_Magasin;
                        }
                        else { throw new UEG_Exception(logger.ErrorCode.UNDEFINED_SQL_ERROR, LoadResources.LoadPack.Translate("Impossible de modifier une facture ! Erreur de développement !")); }
                    }
                }
                else
                {
                    throw new UEG_Exception(logger.ErrorCode.INVALID_SQL_PARAMETER, LoadResources.LoadPack.Translate("Le numéro de magasin doit être un long ou null"));
                }
            }
        }

        /// <summary>
        /// Works like SetFactureNoMagasinE. It clears no_magasine, accepts only a long or null,
        /// throws outside creation, and on a real change clears existing lines before storing the
        /// new company.
        /// </summary>
        public void SetFactureNoSocieteE(Object No_Societe)
        {
            if (No_Societe != null)
            {
                if (No_Societe is long)
                {
                    _Facture["no_magasine"] = null;
                    if (_Facture["no_societee"] == null || (long)_Facture["no_societee"] != ((long)No_Societe))
                    {
                        if (IsCreation())
                        {
                            if (_Facture["no_societee"] != null)
                            {
                                ClearLigVte();
                                ClearMvtMagasin();
                            }
                            _Facture["no_societee"] = No_Societe;
                        }
                        else { throw new UEG_Exception(logger.ErrorCode.UNDEFINED_SQL_ERROR, LoadResources.LoadPack.Translate("Impossible de modifier une facture ! Erreur de développement !")); }
                    }
                }
                else
                {
                    throw new UEG_Exception(logger.ErrorCode.INVALID_SQL_PARAMETER, LoadResources.LoadPack.Translate("Le numéro de société doit être un long ou null"));
                }
            }
        }
    }
}
