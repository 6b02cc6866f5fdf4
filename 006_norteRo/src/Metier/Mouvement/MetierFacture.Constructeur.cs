/*
 * Wires the invoice business object's behaviour into three lifecycle events: after load, before
 * save, and after save but before commit. After load, it indexes the linked store movements and
 * sale lines by id and works out who receives the invoice. Before a first save, it stamps the
 * header metadata, resolves the issuing entity, and rebuilds the per-tax-code tvafacture rows and
 * the totals. Those come from the sale lines, from the store movements or, for a cancellation,
 * from the previous invoice, with signs flipped. After save, it queues the link, line, payment,
 * fee and signature instructions and sends them to the replicator as one batch. The two
 * dictionaries filled on load are the shared state: their key sets choose the invoice type and
 * feed every IN (...) clause later, so loading must come before saving.
 */
namespace norteRo.Metier.Mouvement
{
    using logger;
    using norteRo.Metier.BaseSetup;
    using RepCommon;
    using RepGestionBase;
    using RepGestionBase.Replication;
    using RepGestionSQL;
    using RepMetier;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using TemplateObjet.API;
    using TemplateObjet.ParamsControl;

    public partial class MetierFacture : CMetier
    {
        /// <summary>
        /// Maps each no_mvtmagasin found in the mvtmagasinfacture child tables to that row's
        /// MagicNumber; it is rebuilt on every load, and its key set drives the store-movement
        /// branches of both save handlers.
        /// </summary>
        private Dictionary<long, MagicNumber> _DicMvtMagasin = new Dictionary<long, MagicNumber>();
        /// <summary>
        /// Maps each no_ligvte found in the ligvtefacture child tables to that row's MagicNumber; a
        /// non-empty map makes the invoice a VteDetail and selects the sale-line queries below.
        /// </summary>
        private Dictionary<long, MagicNumber> _DicLigVte = new Dictionary<long, MagicNumber>();


        /// <summary>
        /// Only registers event handlers and two settings; none of the handlers run here, so the
        /// dictionaries stay empty until the first load event.
        /// </summary>
        public MetierFacture() : base()
        {
            // Marks the object as one whose saves run in a client transaction, so the pre-commit
            // handler below still runs inside it.
            TransactionClient = true;
            RepPriorities = RepCommon.Constantes.RepPriorities.UrgenceNormale;

            // Clearing first matters because the handler runs on every load; a reload would
            // otherwise hit Dictionary.Add on a key already present and throw.
            EvApresLoad += (sender, e) =>
            {
                _DicLigVte.Clear();
                _DicMvtMagasin.Clear();

                // Each key is parsed from the column's text, so the value must print as an
                // integer; a duplicate no_mvtmagasin among the child tables makes Add throw
                // ArgumentException.
                foreach (TClassTable table in _Facture.GetTables("mvtmagasinfacture"))
                    _DicMvtMagasin.Add(long.Parse(table["no_mvtmagasin"].ToString()), table.MagicNumber);

                // Same indexing for sale lines; a duplicate no_ligvte throws for the same reason.
                foreach (TClassTable table in _Facture.GetTables("ligvtefacture"))
                    _DicLigVte.Add(long.Parse(table["no_ligvte"].ToString()), table.MagicNumber);

                // The recipient kind is picked by precedence, first match wins: family, then
                // member, then store, then company, else Client. For example, an invoice carrying
                // both a member and a family number becomes Famille.
                if (GetFactureNoFamilleClient() != null)
                {
                    _Type = TypeRecepteurFacture.Famille;
                    return;
                }

                if (GetFactureNoMembre() != null)
                {
                    _Type = TypeRecepteurFacture.Client;
                    return;
                }

                if (GetFactureNoMagasin() != null)
                {
                    _Type = TypeRecepteurFacture.Magasin;
                    return;
                }

                if (GetFactureNoSociete() != null)
                {
                    _Type = TypeRecepteurFacture.Societe;
                    return;
                }

                // No recipient number at all still yields Client, so _Type is always assigned
                // after a load.
                _Type = TypeRecepteurFacture.Client;
            };
            // All the header work below runs only on creation; on later saves, only nolien at the
            // end of the handler is refreshed.
            EvAvantSauvegarde += (sender, e) =>
            {
                if (IsCreation())
                {
                    // Creation is refused outright in isolated mode, before any field is written.
                    if (e.ContexteMetier.IsolatedMode)
                        throw new UEG_Exception(150995096);

                    // Fixed header stamps; datecreation and heure both come from separate
                    // DateTime.Now calls, so they can differ by the time between the two calls.
                    _Facture["typeversion"] = 1;
                    _Facture["nomlogiciel"] = LoadResources.LoadPack.Nomlogiciel;
                    _Facture["datecreation"] = DateTime.Now;
                    _Facture["modeecole"] = e.ContexteMetier.ModeEcoleCaisse;
                    SetVersionProgramme();
                    // An empty profile number falls back to the literal "16384" so that long.Parse
                    // below always gets digits.
                    string no_profil = e.ContexteMetier.UserParams.No_Profil;
                    if (no_profil == "")
                        no_profil = "16384";

                    // Local time and UTC are both stored so the header keeps the offset in force
                    // at creation.
                    _Facture["heure"] = DateTime.Now;
                    _Facture["heureutc"] = DateTime.UtcNow;

                    // SQLReader's scalar result goes through Convert.ToInt64, so the profile row
                    // must exist and have a convertible no_rev_user.
                    long no_rev_user = Convert.ToInt64(e.ContexteMetier.SQLReader($"SELECT no_rev_user FROM profil WHERE no_profil = {long.Parse(no_profil)}"));
                    _Facture["no_rev_profil"] = no_rev_user;

                    // The year comes from GetFactureDateCreation, read after datecreation was
                    // stamped above.
                    _Facture["annee"] = GetFactureDateCreation().Year;

                    // Sale lines win over store movements: with both present the type is
                    // VteDetail. With only movements, a member or family recipient gives
                    // VteEnGros, otherwise VteInterne. With neither, type is left as it was.
                    if (_DicLigVte.Count > 0)
                        _Facture["type"] = (int)TypeFacture.VteDetail;
                    else if (_DicMvtMagasin.Count > 0)
                    {
                        if (GetFactureNoMembre() != null || GetFactureNoFamilleClient() != null)
                            _Facture["type"] = (int)TypeFacture.VteEnGros;
                        else
                            _Facture["type"] = (int)TypeFacture.VteInterne;
                    }

                    // The issuing entity comes from the issuing store if set, otherwise from the
                    // issuing company; with neither, the creation fails with
                    // InvalidOperationException before any tax row is touched.
                    if (GetFactureNoMagasinE() != null)
                    {
                        // The store is loaded to get its revision entity and its company, whose
                        // codefsoc is then copied onto the invoice.
                        MetierMagasin magasin = MetierMagasin.LoadFromMagasin(e.ContexteMetier, GetFactureNoMagasinE().ToString());
                        _Facture["no_rev_entite"] = magasin.GetMagasinNoRevEntiter();
                        // The rev_entite child table is re-read for the chosen revision so that it
                        // matches the no_rev_entite just written.
                        _Facture.GetTable("rev_entite").Read(e.ContexteMetier, new ChampWhere("rev_entite", "rev_entite.no_rev_entite = " + magasin.GetMagasinNoRevEntiter()));
                        MetierSociete societe = MetierSociete.LoadFromSocietes(e.ContexteMetier, magasin.GetMagasinNoSociete().ToString());
                        _Facture["codefsoc"] = societe.GetSocieteCodeFSoc();
                    }
                    else if (GetFactureNoSocieteE() != null)
                    {
                        MetierSociete societe = MetierSociete.LoadFromSocietes(e.ContexteMetier, GetFactureNoSocieteE().ToString());
                        _Facture["no_rev_entite"] = societe.GetSocietesNoRevEntiter();
                        _Facture.GetTable("rev_entite").Read(e.ContexteMetier, new ChampWhere("rev_entite", "rev_entite.no_rev_entite = " + societe.GetSocietesNoRevEntiter()));
                        _Facture["codefsoc"] = societe.GetSocieteCodeFSoc();
                    }
                    else
                        throw new InvalidOperationException();

                    // In school mode, the codefsoc taken from the company is replaced by a fixed
                    // marker, so the order of these two assignments matters.
                    if (e.ContexteMetier.ModeEcoleCaisse)
                        _Facture["codefsoc"] = "#ECO#";

                    _ForceAC(e.ContexteMetier);

                    // Existing tvafacture rows are deleted before being rebuilt, so the
                    // accumulation below never adds onto amounts from an earlier pass.
                    TClassTables tvafactures = (TClassTables)_Facture.GetTables("tvafacture");
                    foreach (TClassTable oldtva in tvafactures)
                        oldtva.Delete();

                    // coefannulation is +1 normally and -1 for a cancellation; it is applied to
                    // every per-rate row as it is accumulated, but to the header totals only once,
                    // at the end.
                    int coefannulation = 1;
                    if (Annulation)
                        coefannulation = -1;

                    // Groups the tax rows by code_tva so that every source row with the same code
                    // adds into a single tvafacture row.
                    Dictionary<string, TClassTable> dictvafacture = new Dictionary<string, TClassTable>();

                    // Running totals for the header; in a cancellation they accumulate with the
                    // previous invoice's signs and are flipped by coefannulation when written out.
                    decimal pvtht = 0;
                    decimal tva = 0;
                    decimal pvtttc = 0;
                    decimal ecotaxeht = 0;
                    decimal ecotaxettc = 0;
                    decimal remisettc = 0;
                    decimal remiseht = 0;
                    decimal acompte = 0;
                    decimal credit = 0;
                    decimal? fraismanuel = 0;
                    decimal? fraiscoef = 0;

                    // Defaults the line count to 0; only the cancellation path and the
                    // store-movement path overwrite it.
                    _Facture["n_ligne"] = 0;

                    // A cancellation copies the tax breakdown of the invoice returned by
                    // GetFactureNoLastFacture instead of reading the sale lines or the movements.
                    if (Annulation)
                    {
                        // Counts the previous invoice's tax rows; it becomes this invoice's
                        // n_ligne.
                        int cpt = 0;
                        e.ContexteMetier.SQLReader($@"SELECT pvtht, pvtttc, taxe1, code_tva,  remisettc, remiseht, remiseartttc, remiseartht, tva, ecotaxeht, ecotaxettc
                                        FROM  tvafacture                                      
                                        WHERE no_facture = {GetFactureNoLastFacture()}", (SQLReaderResult data) =>
                        {
                            cpt++;
                            pvtht += data.DataReader.GetDecimal(0);
                            pvtttc += data.DataReader.GetDecimal(1);
                            ecotaxeht += data.DataReader.GetDecimal(9);
                            ecotaxettc += data.DataReader.GetDecimal(10);

                            // Looks up or creates the per-code row. The casts below assume that a
                            // freshly created row already holds decimal values in those fields.
                            TClassTable tvafacture = null;
                            string ckey = data.DataReader.GetString(3);
                            decimal ctaxe1 = data.DataReader.GetDecimal(2);

                            if (!dictvafacture.ContainsKey(ckey))
                            {
                                tvafacture = tvafactures.AddNewClassTable();
                                tvafacture["taxe1"] = ctaxe1;
                                tvafacture["code_tva"] = data.DataReader.GetString(3);
                                dictvafacture.Add(ckey, tvafacture);
                            }
                            else
                                tvafacture = dictvafacture[ckey];

                            // Per-rate amounts are negated as they are added. For example, a
                            // previous row with pvtht 100 yields pvtht -100 here, while the header
                            // pvtht accumulates +100 and is written as -100.
                            tvafacture["remisettc"] = (decimal)tvafacture["remisettc"] + coefannulation * data.DataReader.GetDecimal(4);
                            tvafacture["remiseht"] = (decimal)tvafacture["remiseht"] + coefannulation * data.DataReader.GetDecimal(5);
                            tvafacture["remiseartttc"] = (decimal)tvafacture["remiseartttc"] + coefannulation * data.DataReader.GetDecimal(6);
                            tvafacture["remiseartht"] = (decimal)tvafacture["remiseartht"] + coefannulation * data.DataReader.GetDecimal(7);
                            tvafacture["tva"] = (decimal)tvafacture["tva"] + coefannulation * data.DataReader.GetDecimal(8);
                            tva += data.DataReader.GetDecimal(8);
                            tvafacture["ecotaxeht"] = (decimal)tvafacture["ecotaxeht"] + coefannulation * data.DataReader.GetDecimal(9);
                            tvafacture["ecotaxettc"] = (decimal)tvafacture["ecotaxettc"] + coefannulation * data.DataReader.GetDecimal(10);
                            tvafacture["pvtttc"] = (decimal)tvafacture["pvtttc"] + coefannulation * data.DataReader.GetDecimal(1);
                            tvafacture["pvtht"] = (decimal)tvafacture["pvtht"] + coefannulation * data.DataReader.GetDecimal(0);

                            // Header discounts combine the global discount and the per-article
                            // discount columns.
                            remisettc += data.DataReader.GetDecimal(4) + data.DataReader.GetDecimal(6);
                            remiseht += data.DataReader.GetDecimal(5) + data.DataReader.GetDecimal(7);
                        });

                        // COALESCE keeps GetDecimal from hitting NULL; the previous invoice's net
                        // amount is taken as credit, so a cancelled VteDetail ends with montantnet
                        // = -credit.
                        e.ContexteMetier.SQLReader($@"SELECT COALESCE(acompte, 0), COALESCE(montantnet, 0), COALESCE(frais, 0)
                                        FROM  facture                                      
                                        WHERE no_facture = {GetFactureNoLastFacture()}", (SQLReaderResult data) =>
                        {
                            acompte = data.DataReader.GetDecimal(0);
                            credit = data.DataReader.GetDecimal(1);
                            // The previous invoice's fees land in Frais and are negated once after
                            // this branch.
                            Frais = data.DataReader.GetDecimal(2);
                        });

                        // The cancellation's line count equals the number of tax rows read from
                        // the previous invoice.
                        _Facture["n_ligne"] = cpt;
                    }
                    else
                    {
                        //On regarde si le montant n'est pas nul == consigne
                        if (_DicLigVte.Count > 0)
                        {
                            // The sum of payments on the sale lines, excluding the listed payment
                            // types, decides the direction. A NULL sum (no payments) or a sum of 0
                            // or less sets sens to -1.
                            decimal? sommereglement = (decimal?)e.ContexteMetier.SQLReader($"SELECT sum(rg) FROM modreg as rg LEFT JOIN reglement as r USING(no_reglement) LEFT JOIN ligvte as l USING(no_ligvte) WHERE rg.no_ligvte IN({RepCommon.StringSQL.GenerationIN(_DicLigVte.Keys)})  and r.type_reg NOT IN('rc', 'rr', 'rp', 'eh', 'ep', 'er', 'epa' , 'era')");
                            if (sommereglement == null || sommereglement <= 0)
                                _Facture["sens"] = -1;

                            // cpt counts rows with a non-zero pvtht, and cptdif counts rows whose
                            // school-mode flag differs from the current context.
                            int cpt = 0;
                            int cptdif = 0;
                            e.ContexteMetier.SQLReader($@"SELECT  d.pvtht, d.pvtttc, d.taxe1, d.code_tva, d.remisettc, d.remiseht, d.remiseartttc, d.remiseartht, d.tva,  d.ecotaxeht, d.ecotaxettc, l.modeecole FROM tvavte as d LEFT JOIN ligvte as l USING(no_ligvte)  WHERE d.no_ligvte IN({RepCommon.StringSQL.GenerationIN(_DicLigVte.Keys)})", (SQLReaderResult data) =>
                            {
                                // code_tva is both the grouping key and the test below; the first
                                // character is indexed, so the code must be non-empty.
                                string ctaux = data.DataReader.GetString(3);

                                //Ceux de valeur 0 ne doivent pas etre comptabilise 
                                if (ctaux[0] <= '9')
                                {
                                    // Zero-amount rows are summed but not counted, so a sale made
                                    // only of zero-priced lines leaves cpt at 0.
                                    cpt = data.DataReader.GetDecimal(0) == decimal.Zero ? cpt : cpt + 1;
                                    pvtht += data.DataReader.GetDecimal(0);
                                    pvtttc += data.DataReader.GetDecimal(1);
                                    ecotaxeht += data.DataReader.GetDecimal(9);
                                    ecotaxettc += data.DataReader.GetDecimal(10);
                                    remisettc += data.DataReader.GetDecimal(4) + data.DataReader.GetDecimal(6);
                                    remiseht += data.DataReader.GetDecimal(5) + data.DataReader.GetDecimal(7);
                                    tva += data.DataReader.GetDecimal(8);
                                }
                                else
                                {
                                    //il s'agit de la ligne les frais de service doivent etre compte pour la tva pour le calcul du montant total.
                                    pvtht += data.DataReader.GetDecimal(0);
                                    pvtttc += data.DataReader.GetDecimal(1);
                                }

                                // Every row, fee rows included, still feeds its own per-code
                                // tvafacture row, even though fee rows only feed pvtht and pvtttc
                                // in the header totals above.
                                TClassTable tvafacture = null;
                                string ckey = ctaux;
                                decimal ctaxe1 = data.DataReader.GetDecimal(2);

                                if (!dictvafacture.ContainsKey(ckey))
                                {
                                    tvafacture = tvafactures.AddNewClassTable();
                                    tvafacture["taxe1"] = ctaxe1;
                                    tvafacture["code_tva"] = data.DataReader.GetString(3);
                                    dictvafacture.Add(ckey, tvafacture);
                                }
                                else
                                    tvafacture = dictvafacture[ckey];

                                tvafacture["remisettc"] = (decimal)tvafacture["remisettc"] + coefannulation * data.DataReader.GetDecimal(4);
                                tvafacture["remiseht"] = (decimal)tvafacture["remiseht"] + coefannulation * data.DataReader.GetDecimal(5);
                                tvafacture["remiseartttc"] = (decimal)tvafacture["remiseartttc"] + coefannulation * data.DataReader.GetDecimal(6);
                                tvafacture["remiseartht"] = (decimal)tvafacture["remiseartht"] + coefannulation * data.DataReader.GetDecimal(7);
                                tvafacture["tva"] = (decimal)tvafacture["tva"] + coefannulation * data.DataReader.GetDecimal(8);
                                tvafacture["ecotaxeht"] = (decimal)tvafacture["ecotaxeht"] + coefannulation * data.DataReader.GetDecimal(9);
                                tvafacture["ecotaxettc"] = (decimal)tvafacture["ecotaxettc"] + coefannulation * data.DataReader.GetDecimal(10);
                                tvafacture["pvtttc"] = (decimal)tvafacture["pvtttc"] + coefannulation * data.DataReader.GetDecimal(1);
                                tvafacture["pvtht"] = (decimal)tvafacture["pvtht"] + coefannulation * data.DataReader.GetDecimal(0);

                                // A line whose modeecole differs from the current ModeEcoleCaisse
                                // is counted, so school and regular lines cannot end up on the
                                // same invoice.
                                if (data.DataReader.GetBoolean(11) != e.ContexteMetier.ModeEcoleCaisse)
                                    cptdif++;
                            });

                            // The check runs only after the whole read, so one mismatched line
                            // anywhere rejects the creation.
                            if (cptdif != 0)
                                throw new UEG_Exception(150995097);

                            //il est possible que des ligne soit negative et des lignes soit positive au inverse
                            if (cpt == 0 && ((int?)_Facture["sens"] == 1 || sommereglement == 0))
                                _Facture["sens"] = 0;

                            // Second payment pass: the listed advance and refund types lower
                            // acompte, while rc and ec add to credit, which VteDetail invoices use
                            // as their net amount.
                            e.ContexteMetier.SQLReader($"SELECT rg, r.type_reg FROM modreg as d LEFT JOIN reglement as r USING(no_reglement) LEFT JOIN ligvte as l USING(no_ligvte) WHERE d.no_ligvte IN({RepCommon.StringSQL.GenerationIN(_DicLigVte.Keys)}) and r.type_reg IN('he', 'ep', 'ec', 'er', 'epa', 'era', 'rc', 'rp', 'rr') ", (SQLReaderResult data) =>
                            {
                                switch (data.DataReader.GetString(1).ToLower())
                                {
                                    case "he":
                                    case "rp":
                                    case "ep":
                                    case "rr":
                                    case "er":
                                    case "epa":
                                    case "era":
                                        acompte -= data.DataReader.GetDecimal(0);
                                        break;
                                    case "rc":
                                    case "ec":
                                        credit += data.DataReader.GetDecimal(0);   //C'est toujours un débit
                                        break;
                                    default:
                                        break;
                                }
                            });
                        }

                        // Store movements are allowed only outside school mode and reuse the same
                        // error code as a mode mismatch.
                        if (_DicMvtMagasin.Count > 0)
                        {
                            if (e.ContexteMetier.ModeEcoleCaisse)
                                throw new UEG_Exception(150995097);

                            // Counts every movement detail row, whatever its amount, and becomes
                            // n_ligne.
                            int cpt = 0;
                            // Amounts are signed by -t_sens. For example, pvht 10, qt_mvt 3 and
                            // t_sens -1 give pvtht 30, while t_sens 1 gives -30.
                            e.ContexteMetier.SQLReader($@"SELECT pvht * qt_mvt * -t_sens, pvttc * qt_mvt * -t_sens, t_taxe1, t_code_tva, t_tva * qt_mvt * -t_sens, COALESCE(fraiscoef, 0)
                                        FROM mvtdet 
                                        LEFT JOIN mvtlig USING(no_mvtlig)  
                                        LEFT JOIN mvtmagasin USING(no_mvtmagasin)
                                        LEFT JOIN mvtent USING(no_mvtent)
                                        WHERE no_mvtmagasin IN({RepCommon.StringSQL.GenerationIN(_DicMvtMagasin.Keys)})", (SQLReaderResult data) =>
                            {
                                // fraiscoef is overwritten by each row, and each row adds |pvtht *
                                // fraiscoef| to the fees. For example, pvtht -30 with coefficient
                                // 0.1 adds 3.
                                fraiscoef = data.DataReader.GetDecimal(5);
                                fraismanuel += Math.Abs(data.DataReader.GetDecimal(0) * fraiscoef.Value);

                                cpt++;

                                TClassTable tvafacture = null;

                                // When IsAcrifTVA holds, real tax codes and amounts are kept per
                                // code; otherwise everything goes into one code "0" bucket with
                                // taxe1 1 and no tax.
                                if (IsAcrifTVA(e.ContexteMetier))
                                {
                                    pvtht += data.DataReader.GetDecimal(0);
                                    pvtttc += data.DataReader.GetDecimal(1);
                                    string ckey = data.DataReader.GetString(3);
                                    decimal ctaxe1 = data.DataReader.GetDecimal(2);
                                    if (!dictvafacture.ContainsKey(ckey))
                                    {
                                        tvafacture = tvafactures.AddNewClassTable();
                                        tvafacture["taxe1"] = ctaxe1;
                                        tvafacture["code_tva"] = data.DataReader.GetString(3);
                                        // Discount fields are zeroed on creation because movements
                                        // carry no discounts, yet the later code reading
                                        // tvafacture rows expects decimals there.
                                        tvafacture["remisettc"] = (decimal)0;
                                        tvafacture["remiseht"] = (decimal)0;
                                        tvafacture["remiseartttc"] = (decimal)0;
                                        tvafacture["remiseartht"] = (decimal)0;
                                        dictvafacture.Add(ckey, tvafacture);
                                    }
                                    else
                                        tvafacture = dictvafacture[ckey];

                                    tvafacture["tva"] = (decimal)tvafacture["tva"] + coefannulation * data.DataReader.GetDecimal(4);
                                    tva += data.DataReader.GetDecimal(4);
                                    tvafacture["pvtttc"] = (decimal)tvafacture["pvtttc"] + coefannulation * data.DataReader.GetDecimal(1);
                                    tvafacture["pvtht"] = (decimal)tvafacture["pvtht"] + coefannulation * data.DataReader.GetDecimal(0);
                                }
                                else
                                {
                                    // Without per-rate tax, the HT amount is used for both totals,
                                    // so pvtttc equals pvtht for this part.
                                    pvtht += data.DataReader.GetDecimal(0);
                                    pvtttc += data.DataReader.GetDecimal(0);

                                    string ckey = "0";
                                    decimal ctaxe1 = 1;

                                    if (!dictvafacture.ContainsKey(ckey))
                                    {
                                        tvafacture = tvafactures.AddNewClassTable();
                                        tvafacture["taxe1"] = ctaxe1;
                                        tvafacture["code_tva"] = "0";
                                        tvafacture["remisettc"] = (decimal)0;
                                        tvafacture["remiseht"] = (decimal)0;
                                        tvafacture["remiseartttc"] = (decimal)0;
                                        tvafacture["remiseartht"] = (decimal)0;
                                        tvafacture["tva"] = (decimal)0;
                                        dictvafacture.Add(ckey, tvafacture);
                                    }
                                    else
                                        tvafacture = dictvafacture[ckey];

                                    tva += 0;
                                    tvafacture["pvtttc"] = (decimal)tvafacture["pvtttc"] + coefannulation * data.DataReader.GetDecimal(0);
                                    tvafacture["pvtht"] = (decimal)tvafacture["pvtht"] + coefannulation * data.DataReader.GetDecimal(0);
                                }
                            });

                            // Stored before the fees are added; the header fees of each distinct
                            // mvtent behind the movements are then added onto the per-row fees.
                            _Facture["n_ligne"] = cpt;
                            fraismanuel = fraismanuel + (decimal)e.ContexteMetier.SQLReader($"SELECT COALESCE(SUM(COALESCE(frais, 0)), 0) FROM mvtent WHERE no_mvtent IN(SELECT distinct no_mvtent FROM mvtmagasin WHERE no_mvtmagasin IN({RepCommon.StringSQL.GenerationIN(_DicMvtMagasin.Keys)}))");
                            // Rounded to the user's configured number of decimals before going to
                            // CalculFrais.
                            fraismanuel = Math.Round(fraismanuel.Value, e.ContexteMetier.UserParams.LocalComportement.TailleDecimal);
                        }
                    }
                    
                    // CalculFrais gets pvtht, pvtttc and tva by ref, so anything it changes flows
                    // into the header totals written below. coefannulation is always 1 on this
                    // branch.
                    if (!Annulation)
                        Frais = coefannulation * CalculFrais(e.ContexteMetier, (TypeFacture)_Facture["type"], ref pvtht, ref pvtttc, ref tva, (int)_Facture["sens"], fraismanuel.Value, coefannulation, dictvafacture);
                    else
                        Frais = -Frais;

                    ((TClassTables)tvafactures).Sort((x, y) => ((decimal)x["taxe1"]).CompareTo((decimal)y["taxe1"]));

                    int r = 0;
                    StringBuilder montantpartaux = new StringBuilder();
                    foreach (TClassTable ctva in tvafactures)
                    {
                        ctva["code_ligne"] = ++r;
                        // Each entry is formatted taxe1:pvtttc followed by '|'; the last separator
                        // is trimmed when the string is stored.
                        montantpartaux.Append($"{RepGestionBase.Signature.FormatNF525DocumentTaxe((decimal)ctva["taxe1"])}:{RepGestionBase.Signature.FormatNF525DocumentDecimal((decimal)ctva["pvtttc"])}|");
                    }

                    // The sign is applied once here. For example, in a cancellation, a previous
                    // pvtttc of 120 becomes -120 on this header.
                    _Facture["pvtht"] = coefannulation * pvtht;
                    _Facture["tva"] = coefannulation * tva;
                    _Facture["pvtttc"] = coefannulation * pvtttc;
                    _Facture["ecotaxeht"] = coefannulation * ecotaxeht;
                    _Facture["ecotaxettc"] = coefannulation * ecotaxettc;
                    _Facture["acompte"] = coefannulation * acompte;
                    _Facture["remisettc"] = coefannulation * remisettc;
                    _Facture["remiseht"] = coefannulation * remiseht;

                    // A retail invoice's net amount is the credit payments collected above, while
                    // other types use fees plus the TTC total.
                    if ((int)_Facture["type"] == (int)TypeFacture.VteDetail)
                        _Facture["montantnet"] = coefannulation * credit;
                    else
                        _Facture["montantnet"] = Frais + coefannulation * pvtttc;

                    _Facture["montantpartaux"] = montantpartaux.ToString().TrimEnd('|');

                    // A net amount of 0 or less is due on the creation date; a positive amount
                    // whose due date is not after creation is pushed to the next day.
                    if ((decimal)_Facture["montantnet"] <= 0)
                        SetFactureDateExigibilite(GetFactureDateCreation());
                    else if (GetFactureDateExigibilite() <= GetFactureDateCreation())
                        SetFactureDateExigibilite(GetFactureDateCreation().AddDays(1));
                }

                // Runs on every save, creation or not.
                _Facture["nolien"] = GetFactureNoLien();
            };

            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                // Collects every insert and update for this save so that they go to the replicator
                // together in a single call.
                Instructions ins = new Instructions();
                // Passed by ref to AddLigneFacture, so numbering continues from sale lines into
                // movement lines and ends as the fee line's nligne.
                int cptLigne = 0;
                string[] pc = new string[0];
                string libelleProduit = "";
                string unite = "";
                decimal qt_vte = 0;

                // Maps no_ligvte to the MagicField of its facturelien, so that the payment rows
                // inserted later point to the same link.
                Dictionary<long, MagicField> dicLigVte = new Dictionary<long, MagicField>();
                MagicField no_facturelien = null;

                int coefannulation = 1;
                if (Annulation)
                    coefannulation = -1;

                if (_DicLigVte.Count > 0)
                {
                    // Starts at 0, so the first row's no_ligvte, if non-zero, always opens a new
                    // link.
                    long? oldno_ligne = 0;

                    string sql = "";
                    // A cancellation rebuilds the lines from the previous invoice's facturelien
                    // and facturelig rows, not from the current sales tables.
                    if (Annulation)
                    {
                        sql = $@"SELECT fl.no_ligvte, fl.no_magasin, l.no_detvte, l.qt_vte, l.pvuht, l.pvtht, l.pvuttc, l.pvtttc,l.tva, l.taxe1, l.taxe2, l.dateliv, l.code, 
                     l.ecotaxe, l.ecotaxeht, l.ecotaxettc, l.taxe1_1, l.taxe1_2, l.valeur_taxe1_1, l.valeur_taxe1_2, l.unite, l.code_modele, l.niveau1, l.niveau2, l.niveau3, l.niveau4, l.categorie1, l.categorie2, l.categorie3, l.categorie4, l.taille, l.coderef, l.marque, l.codeclassification as codeclass, l.classificationlibelle as libelleclass, l.libelleproduit as libligne, l.remiseht, l.remisettc, l.code_tva, l.garantielegale, l.garantiedure, l.service
FROM facturelien as fl 
LEFT JOIN facturelig as l USING(no_facturelien)
WHERE fl.no_facture = {GetFactureNoLastFacture()} 
ORDER BY fl.no_ligvte, fl.no_magasin, l.no_detvte";
                    }
                    else
                    {
                        // Live sale lines with product hierarchy, brand and classification; the
                        // discount columns add global and per-article discounts, and ecotaxe is
                        // derived from a non-zero ecotaxeht.
                        sql = $@"SELECT l.no_ligvte, e.no_magasin, d.no_detvte, d.qt_vte, d.pvuht, d.pvtht, d.pv as pvuttc, d.pvtttc, d.tva, d.taxe1, d.taxe2, e.date_vte as dateliv, d.code, 
                     d.ecotaxeht != 0 as ecotaxe, d.ecotaxeht, d.ecotaxettc, d.taxe1_1, d.taxe1_2, d.valeur_taxe1_1, d.valeur_taxe1_2, lp.unite, lp.tailleenvente as tailleunite, m.code_modele, n1.libelle as niveau1, n2.libelle as niveau2, n3.libelle as niveau3, n4.libelle as niveau4, c1.libelle as categorie1, c2.libelle as categorie2, c3.libelle as categorie3, c4.libelle as categorie4, lt.libelle as taille, coderef(m.coderef, c.coderef) as coderef, ma.nom as marque, cl.t_coderef as codeclass, cl.libelle as libelleclass, lp.libelle as libligne, d.remiseht + d.remiseartht as remiseht, d.remise + d.remiseartttc as remisettc, d.code_tva, d.garantielegale, d.garantiedure, d.service
FROM ligvte as l 
LEFT JOIN entvte as e USING(no_entvte) 
LEFT JOIN detvte as d USING(no_ligvte) 
LEFT JOIN article as a USING(no_article)
LEFT JOIN libtaille as lt USING(no_libtaille)
LEFT JOIN critmod as c on(c.no_critmod = a.no_critmod)
LEFT JOIN modele as m USING(no_modele)
LEFT JOIN niveau1 as n1 USING(no_niveau1)
LEFT JOIN niveau2 as n2 USING(no_niveau2)
LEFT JOIN niveau3 as n3 USING(no_niveau3)
LEFT JOIN niveau4 as n4 USING(no_niveau4)
LEFT JOIN categorie1 as c1 USING(no_categorie1)
LEFT JOIN categorie2 as c2 USING(no_categorie2)
LEFT JOIN categorie3 as c3 USING(no_categorie3)
LEFT JOIN categorie4 as c4 USING(no_categorie4)
LEFT JOIN libelleproduit as lp USING(no_libelleproduit)
LEFT JOIN classification as cl on(cl.no_classification = m.no_classification or d.no_classification = cl.no_classification)
LEFT JOIN marque as ma USING(no_marque)
WHERE l.no_ligvte IN({RepCommon.StringSQL.GenerationIN(_DicLigVte.Keys)}) 
ORDER BY no_ligvte, e.no_magasin, no_detvte";
                    }
                    int cptnormal = 0;
                    int cptservice = 0;
                    // Rows are ordered by no_ligvte, so all details of one sale line follow each
                    // other and share one facturelien insert.
                    e.ContexteMetier.SQLReader(sql, (SQLReaderResult data) =>
                    {
                        long val = data.DataReader.GetInt64(0);
                        // A change of no_ligvte opens a link: it reuses the sale line's MagicField
                        // if one is already in the map, otherwise it creates and stores one, then
                        // queues the facturelien insert.
                        if (oldno_ligne != val)
                        {
                            oldno_ligne = val;

                            if (dicLigVte.ContainsKey(val))
                                no_facturelien = dicLigVte[val];
                            else
                            {
                                no_facturelien = new MagicField("no_facturelien");
                                dicLigVte.Add(val, no_facturelien);
                            }

                            long no_magasin = data.DataReader.GetInt64(1);
                            ins.Add(new InsInsertMagic("facturelien", _Facture.GetMagicField("no_facture"), no_facturelien, new Field("no_ligvte", val), new Field("no_magasin", no_magasin)));
                        }

                        // A sale line with no detail rows gets a link but no invoice line.
                        if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("no_detvte")))
                        {
                            libelleProduit = data.DataReader.GetString(data.DataReader.GetOrdinal("libligne"));
                            string cunite = data.DataReader.GetString(data.DataReader.GetOrdinal("unite"));

                            SystemeMetrique metrique = 0;
                            // An integer unit is a metric code: the quantity is converted using
                            // the size in units, and the full metric symbol becomes the unit. Any
                            // other unit text is kept as is, with the raw decimal quantity.
                            if (FormatString.IsEntier(cunite))
                            {
                                metrique = (SystemeMetrique)Convert.ToInt32(cunite);
                                qt_vte = ConvertionMetrique.Qte(metrique, data.DataReader.GetInt32(data.DataReader.GetOrdinal("qt_vte")), data.DataReader.GetInt32(data.DataReader.GetOrdinal("tailleunite")));
                                unite = ConvertionMetrique.SymboleMetriqueFull(metrique);
                            }
                            else
                            {
                                qt_vte = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("qt_vte"));
                                unite = cunite;
                            }

                            // Service and regular lines are counted separately to set typeservice
                            // after the read.
                            if (data.DataReader.GetBoolean(data.DataReader.GetOrdinal("service")))
                                cptservice++;
                            else
                                cptnormal++;


                            // Amounts, quantities and tax values are multiplied by coefannulation,
                            // while unit prices and rates keep their sign. The next-to-last
                            // argument is null because sale lines have no movement detail; the
                            // last one is no_detvte.
                            ins.Add(AddLigneFacture(e.ContexteMetier,
                                ref cptLigne,
                                no_facturelien,
                                data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau1")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau2")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau3")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau4")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie1")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie2")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie3")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie4")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("taille")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("coderef")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("marque")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("codeclass")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("libelleclass")),
                                libelleProduit,
                                coefannulation * qt_vte,
                                unite,
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvuht")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvtht")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvuttc")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvtttc")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("remiseht")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("remisettc")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("tva")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("code_tva")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe1")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe2")),
                                data.DataReader.GetDateTime(data.DataReader.GetOrdinal("dateliv")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("code")),
                                data.DataReader.GetBoolean(data.DataReader.GetOrdinal("ecotaxe")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("ecotaxeht")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("ecotaxettc")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe1_1")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe1_2")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("valeur_taxe1_1")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("valeur_taxe1_2")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("garantielegale")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("garantiedure")),
                                data.DataReader.GetBoolean(data.DataReader.GetOrdinal("service")),
                                null,
                                data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_detvte"))));
                        }
                    });

                    // 2 means only service lines, 1 a mix, and 0 only regular lines or no line at
                    // all.
                    _Facture["typeservice"] = 0;
                    if (cptnormal == 0 && cptservice > 0)
                        _Facture["typeservice"] = 2;
                    else if (cptservice == 0 && cptnormal > 0)
                        _Facture["typeservice"] = 0;
                    else if (cptservice > 0 && cptnormal > 0)
                        _Facture["typeservice"] = 1;

                    // The header is already saved when this runs, so typeservice has to be sent as
                    // an update in the same batch.
                    ins.Add(new InsUpdateMagic("facture", new Field[] { new Field("typeservice", (int)_Facture["typeservice"]) }, _Facture.GetMagicField("no_facture")));


                    // Copies the payments of the sale lines, excluding the listed types and any
                    // rev_reglement row whose flag has bit 4096 set; a cancellation instead reads
                    // the previous invoice's facturemodreg rows.
                    sql = $"SELECT d.rg, r.type_reg, r.libelle, d.no_modreg, d.no_ligvte FROM modreg as d LEFT JOIN rev_reglement as r USING(no_rev_reglement) LEFT JOIN ligvte as l USING(no_ligvte) WHERE d.no_ligvte IN({RepCommon.StringSQL.GenerationIN(_DicLigVte.Keys)}) and r.type_reg NOT IN('ep', 'ec', 'er', 'epa', 'era', 'rc', 'rp', 'rr') and r.flag & 4096 != 4096 ORDER BY d.no_modreg";
                    if (Annulation)
                        sql = $"SELECT d.rg, d.type_reg, d.libelle, d.no_modreg, fl.no_ligvte FROM facturemodreg as d LEFT JOIN facturelien as fl USING(no_facturelien)  WHERE  fl.no_facture = {GetFactureNoLastFacture()} ORDER BY d.no_modreg";

                    e.ContexteMetier.SQLReader(sql, (SQLReaderResult data) =>
                    {
                        // Reuses the link MagicField created for the same sale line above; a line
                        // absent from that map gets a new field.
                        long clingvte = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_ligvte"));

                        if (dicLigVte.ContainsKey(clingvte))
                            no_facturelien = dicLigVte[clingvte];
                        else
                        {
                            no_facturelien = new MagicField("no_facturelien");
                            dicLigVte.Add(clingvte, no_facturelien);
                        }

                        // Payment amounts are negated for a cancellation, and the original
                        // no_modreg is kept on each copied row.
                        ins.Add(new InsInsertMagic("facturemodreg",
                            no_facturelien,
                            new Field("rg", coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("rg"))),
                            new Field("type_reg", data.DataReader.GetString(data.DataReader.GetOrdinal("type_reg"))),
                            new Field("libelle", data.DataReader.GetString(data.DataReader.GetOrdinal("libelle"))),
                            new Field("no_modreg", data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_modreg")))));
                    });
                }

                if (_DicMvtMagasin.Count > 0)
                {
                    // Here a new link field is created on every change of no_mvtmagasin, with no
                    // lookup map, since no payment rows refer to movements.
                    long? oldno_ligne = 0;

                    string sql = "";

                    if (Annulation)
                    {
                        sql = $@"SELECT fl.no_mvtmagasin, fl.no_magasin, l.no_mvtdet, l.qt_vte, l.pvuht, l.pvtht, l.pvuttc, l.pvtttc,l.tva, l.taxe1, l.taxe2, l.dateliv, l.code, 
                     l.ecotaxe, l.ecotaxeht, l.ecotaxettc, l.taxe1_1, l.taxe1_2, l.valeur_taxe1_1, l.valeur_taxe1_2, l.unite, l.code_modele, l.niveau1, l.niveau2, l.niveau3, l.niveau4, l.categorie1, l.categorie2, l.categorie3, l.categorie4, l.taille, l.coderef, l.marque, l.codeclassification as codeclass, l.classificationlibelle as libelleclass, l.libelleproduit as libligne, l.remiseht, l.remisettc, l.code_tva
FROM facturelig as l
LEFT JOIN facturelien as fl USING(no_facturelien)
WHERE  fl.no_facture = {GetFactureNoLastFacture()} 
ORDER BY fl.no_ligvte, fl.no_magasin, l.no_mvtdet";
                    }
                    else
                    {
                        // Quantities and amounts take the sign -t_sens; the code subquery picks,
                        // per article, the code with the highest type among types below 2 or from
                        // 14 up.
                        sql = $@"SELECT no_mvtmagasin, mm.no_magasin, no_mvtdet, qt_mvt * -t_sens as qt_vte, pvht as pvuht, pvht * qt_mvt * -t_sens as pvtht, pvttc as pvuttc, qt_mvt * pvttc * -t_sens as pvtttc,  t_tva * qt_mvt * -t_sens as tva, t_taxe1 as taxe1, t_taxe2 as taxe2,
                       mm.datevaleur as dateliv, (SELECT code FROM code LEFT JOIN critcode as cc USING(no_code) WHERE cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille and (type < 2 or type >= 14) ORDER BY type desc LIMIT 1) as code, m.unite, m.tailleenachat as tailleunite, m.code_modele, n1.libelle as niveau1, n2.libelle as niveau2, n3.libelle as niveau3, n4.libelle as niveau4, c1.libelle as categorie1, c2.libelle as categorie2, c3.libelle as categorie3, c4.libelle as categorie4, lt.libelle as taille, coderef(m.coderef, c.coderef) as coderef, ma.nom as marque, cl.t_coderef as codeclass, cl.libelle as libelleclass, m.libelle || ' ' || c.libelle as libligne, t_code_tva as code_tva 
FROM mvtdet 
LEFT JOIN article as a USING(no_article)
LEFT JOIN libtaille as lt USING(no_libtaille)
LEFT JOIN critmod as c USING(no_critmod)
LEFT JOIN modele as m USING(no_modele)
LEFT JOIN niveau1 as n1 USING(no_niveau1)
LEFT JOIN niveau2 as n2 USING(no_niveau2)
LEFT JOIN niveau3 as n3 USING(no_niveau3)
LEFT JOIN niveau4 as n4 USING(no_niveau4)
LEFT JOIN categorie1 as c1 USING(no_categorie1)
LEFT JOIN categorie2 as c2 USING(no_categorie2)
LEFT JOIN categorie3 as c3 USING(no_categorie3)
LEFT JOIN categorie4 as c4 USING(no_categorie4)
LEFT JOIN classification as cl USING(no_classification)
LEFT JOIN marque as ma USING(no_marque)
LEFT JOIN mvtlig USING(no_mvtlig)   
LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)
WHERE no_mvtmagasin IN({RepCommon.StringSQL.GenerationIN(_DicMvtMagasin.Keys)})
ORDER BY no_mvtmagasin, mm.no_magasin, no_mvtdet";
                    }


                    e.ContexteMetier.SQLReader(sql, (SQLReaderResult data) =>
                    {
                        // Column 0 may be NULL; a null value counts as its own group, and since
                        // oldno_ligne starts at 0, a first null row still opens a link.
                        long? val = null;
                        if (!data.DataReader.IsDBNull(0))
                            val = data.DataReader.GetInt64(0);

                        if (oldno_ligne != val)
                        {
                            oldno_ligne = val;
                            no_facturelien = new MagicField("no_facturelien");
                            long no_magasin = data.DataReader.GetInt64(1);
                            ins.Add(new InsInsertMagic("facturelien", _Facture.GetMagicField("no_facture"), no_facturelien, new Field("no_mvtmagasin", val), new Field("no_magasin", no_magasin)));
                        }

                        libelleProduit = data.DataReader.GetString(data.DataReader.GetOrdinal("libligne"));

                        string cunite = data.DataReader.GetString(data.DataReader.GetOrdinal("unite"));
                        SystemeMetrique metrique = 0;
                        if (FormatString.IsEntier(cunite))
                        {
                            metrique = (SystemeMetrique)Convert.ToInt32(cunite);
                            qt_vte = ConvertionMetrique.Qte(metrique, data.DataReader.GetInt32(data.DataReader.GetOrdinal("qt_vte")), data.DataReader.GetInt32(data.DataReader.GetOrdinal("tailleunite")));
                            unite = ConvertionMetrique.SymboleMetriqueFull(metrique);
                        }
                        else
                        {
                            qt_vte = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("qt_vte"));
                            unite = cunite;
                        }

                        // Movement lines carry no discounts, no ecotaxe, no warranties and no
                        // service flag. taxe1 and tva are reused as the first sub-tax and its
                        // value, and no_mvtdet takes the slot where sale lines pass null.
                        ins.Add(AddLigneFacture(e.ContexteMetier,
                                ref cptLigne,
                                no_facturelien,
                                data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau1")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau2")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau3")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("niveau4")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie1")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie2")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie3")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("categorie4")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("taille")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("coderef")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("marque")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("codeclass")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("libelleclass")),
                                libelleProduit,
                                coefannulation * qt_vte,
                                unite,
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvuht")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvtht")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvuttc")),
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvtttc")),
                                0,
                                0,
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("tva")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("code_tva")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe1")),
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe2")),
                                data.DataReader.GetDateTime(data.DataReader.GetOrdinal("dateliv")),
                                data.DataReader.GetString(data.DataReader.GetOrdinal("code")),
                                false,
                                0,
                                0,
                                data.DataReader.GetDecimal(data.DataReader.GetOrdinal("taxe1")),
                                0,
                                coefannulation * data.DataReader.GetDecimal(data.DataReader.GetOrdinal("tva")),
                                0,
                                "",
                                "",
                                false,
                                data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_mvtdet")),
                                null));
                    });
                }

                // The fee instructions come after every line so that nligne equals the final
                // cptLigne, and the fee link is queued before the fee line.
                if (InstrutionFraisService != null)
                {
                    InstrutionFraisService.Fields.Add(new Field("nligne", cptLigne));
                    ins.Add(InstrutionFraisServiceLien);
                    ins.Add(InstrutionFraisService);
                }

                // The signature instruction is queued last, after all the rows it covers, and the
                // whole batch is sent for immediate handling.
                ins.Add(new InsSignerVente("facture", _Facture.GetMagicField("no_facture")));
                e.ContexteMetier.SendToReplicateur(ins, RepPriorities, RepCommon.Constantes.JobTypes.EnvoiImmediat, pc, false);
            };
        }
    }
}
