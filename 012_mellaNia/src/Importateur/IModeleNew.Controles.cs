/*
 * Two checks on an incoming model, both run against the database, for the model importer.
 * _ControleModification reads the stored critmod row joined to its model, country, level, size
 * grid and property columns. It sets the model, critmod and colis-grid change flags on the
 * StructureModele, copies stored identifiers back onto it, calls _CalculPhoto, and returns whether
 * anything changed. _ControlGencod looks up the model's codes in the selected stores and sets
 * DejaImporter when every code is already present with the expected size, critmod and one row per
 * store.
 */
namespace mellaNia.Importateur
{
    using RepGestionBase;
    using RepGestionSQL;
    using RepCommon;
    using logger;
    using norteRo.Metier.BaseSetup;
    using mellaNia.Common;
    using mellaNia.Utilitaire;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;

    public partial class IModeleNew : Extracteur, IModeleRef
    {
        /// <summary>
        /// Compares stModele with the stored row for no_critmod, sets ModifModele and ModifCritmod,
        /// and fills stored ids (levels, size grid, model, critmod, photo sequence, colis grid)
        /// into stModele. Returns true when ModifModele, ModifPhoto or ModifCritmod is set after
        /// _CalculPhoto has run.
        /// </summary>
        private bool _ControleModification(ContexteMetier contextemetier, long no_critmod, StructureModele stModele)
        {
            long? nullable;
            // Builds ", m.propriete1, ..., m.propriete60" after the 38 fixed columns, so model
            // property y is read at ordinal 0x25 + y (38 to 97).
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= 60; i++)
            {
                sb.Append(", m.propriete" + i.ToString());
            }
            StringBuilder sb2 = new StringBuilder();
            // Appends c.propriete1..40 after the model properties, so critmod property i is read
            // at ordinal 0x61 + i (98 to 137).
            for (int i = 1; i <= 40; i++)
            {
                sb2.Append(", c.propriete" + i.ToString());
            }
            bool isnull = false;
            long? no_colisgrille = null;
            // no_critmod is formatted into the SQL text. If the callback does not run, the flags
            // keep their incoming values, isnull stays false and no_colisgrille stays null, so
            // GrilleColis.No ends up null below.
            contextemetier.SQLReader(string.Format("SELECT c.no_collection, c.no_saison, c.libelle, m.code_modele, m.libelle, m.no_sous_famille, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, n1.libelle, n2.libelle, n3.libelle, n4.libelle, m.no_grille_taille, c.pm, m.no_modele, c.no_critmod, c.no_sequencephoto, c.tag, c.vrac, c.no_colisgrille, m.encombrement, m.poids, m.volume, m.ecotaxeht, c.zonage, m.zonage, m.codedouane, m.no_pays, polaris_unaccent(COALESCE(p.pays, '')), n1.no_niveau1, n2.no_niveau2, n3.no_niveau3, n4.no_niveau4,g.libelle,m.garantielegale,m.garantiedure{1}{2}  FROM critmod AS c LEFT JOIN modele AS m USING(no_modele) LEFT JOIN pays as p USING(no_pays) LEFT JOIN niveau1 AS n1 USING(no_niveau1) LEFT JOIN niveau2 AS n2 USING(no_niveau2) LEFT JOIN niveau3 AS n3 USING(no_niveau3) LEFT JOIN niveau4 AS n4 USING(no_niveau4) LEFT JOIN grille_taille as g USING(no_grille_taille) WHERE c.no_critmod = '{0}'", no_critmod, sb.ToString(), sb2.ToString()), data =>
            {
                long? nullable1;
                // Model-level flag: set when any of these model columns differs. The customs code
                // is compared case-insensitively, and the other strings must match exactly.
                stModele.ModifModele = !((stModele.Code_Modele == data.DataReader.GetString(3))
                    && (stModele.LibelleModele == data.DataReader.GetString(4))
                    && (stModele.Classification.No == data.DataReader.GetInt64(5))
                    && (stModele.Categorie1.No == data.DataReader.GetInt64(6))
                    && (stModele.Categorie2.No == data.DataReader.GetInt64(7))
                    && (stModele.Categorie3.No == data.DataReader.GetInt64(8))
                    && (stModele.Categorie4.No == data.DataReader.GetInt64(9))
                    && (stModele.ZoneModele == data.DataReader.GetString(0x1b))
                    && (stModele.CodeDouane.ToLower() == data.DataReader.GetString(0x1c).ToLower())
                    && (stModele.garantielegale == data.DataReader.GetString(0x24))
                    && (stModele.garantiedure == data.DataReader.GetString(0x25)));
                // Each of the 60 properties is compared as a string. A mismatch only ORs true into
                // the flag and never clears it.
                for (int y = 1; y <= 60; y++)
                {
                    stModele.ModifModele |= stModele.ProprieteModele[y - 1] != data.DataReader.GetString(0x25 + y);
                }
                // Country is checked only when the stored no_pays is not NULL. A null incoming
                // Pays.No then counts as a change.
                if (!data.DataReader.IsDBNull(0x1d))
                {
                    nullable1 = stModele.Pays.No;
                    if ((nullable1 != null) ? (nullable1.GetValueOrDefault() != data.DataReader.GetInt64(0x1d)) : true)
                    {
                        stModele.ModifModele = true;
                    }
                }
                // m.volume is read as an int array holding length, width and height. NULL becomes
                // {0, 0, 0}, so incoming dimensions of "0" count as unchanged.
                int[] numArray = null;
                if (!data.DataReader.IsDBNull(0x18))
                {
                    numArray = (int[]) data.DataReader.GetValue(0x18);
                }
                else
                {
                    numArray = new[] { 0, 0, 0 };
                }
                // When an incoming level label equals the stored label, the stored level id is
                // copied in. Otherwise Niveau.No keeps its incoming value.
                if (stModele.Niveau1.LibellePolaris == data.DataReader.GetString(10))
                {
                    stModele.Niveau1.No = new long?(data.DataReader.GetInt64(0x1f));
                }
                if (stModele.Niveau2.LibellePolaris == data.DataReader.GetString(11))
                {
                    stModele.Niveau2.No = new long?(data.DataReader.GetInt64(0x20));
                }
                if (stModele.Niveau3.LibellePolaris == data.DataReader.GetString(12))
                {
                    stModele.Niveau3.No = new long?(data.DataReader.GetInt64(0x21));
                }
                if (stModele.Niveau4.LibellePolaris == data.DataReader.GetString(13))
                {
                    stModele.Niveau4.No = new long?(data.DataReader.GetInt64(0x22));
                }
                // Critmod-level flag: set when any critmod field differs, including the four level
                // labels. A null Vrac compares as false.
                stModele.ModifCritmod = !((stModele.LibelleCritere == data.DataReader.GetString(2))
                    && (stModele.TagCritere == data.DataReader.GetString(0x13))
                    && (stModele.Collection.No == data.DataReader.GetInt64(0))
                    && (stModele.Saison.No == data.DataReader.GetInt64(1))
                    && (stModele.Niveau1.LibellePolaris == data.DataReader.GetString(10))
                    && (stModele.Niveau2.LibellePolaris == data.DataReader.GetString(11))
                    && (stModele.Niveau3.LibellePolaris == data.DataReader.GetString(12))
                    && (stModele.Niveau4.LibellePolaris == data.DataReader.GetString(13))
                    && (stModele.Vrac.GetValueOrDefault() == data.DataReader.GetBoolean(20))
                    && (stModele.Indices == data.DataReader.GetString(0x16))
                    && (stModele.Poids == data.DataReader.GetString(0x17))
                    && (stModele.ZoneCritmod == data.DataReader.GetString(0x1a)));
                if (numArray != null)
                {
                    // Dimensions are compared as strings. For example, stored {120, 80, 45}
                    // matches Longueurs "120", Largeurs "80" and Hauteurs "45", and "120.0" would
                    // count as a change.
                    stModele.ModifCritmod = (((stModele.Longueurs != Convert.ToString(numArray[0])) || (stModele.Largeurs != Convert.ToString(numArray[1]))) || (stModele.Hauteurs != Convert.ToString(numArray[2]))) || stModele.ModifCritmod;
                }
                for (int i2 = 1; i2 <= 40; i2++)
                {
                    stModele.ModifCritmod |= stModele.ProprieteCritmod[i2 - 1] != data.DataReader.GetString(0x61 + i2);
                }
                // With the ecotaxe import field active, a different ecotaxe (NULL read as 0) marks
                // the model changed. Otherwise the stored value overwrites stModele.Ecotaxe, so
                // the incoming one is discarded.
                if (this._InfoImportation[ChampDImportation.ecotaxe].Actif)
                {
                    decimal num;
                    num = 0M;
                    if (!data.DataReader.IsDBNull(0x19))
                    {
                        num = data.DataReader.GetDecimal(0x19);
                    }
                    stModele.ModifModele = stModele.ModifModele || ((decimal) num) != stModele.Ecotaxe;
                }
                else
                {
                    decimal num2;
                    num2 = 0M;
                    if (!data.DataReader.IsDBNull(0x19))
                    {
                        num2 = data.DataReader.GetDecimal(0x19);
                    }
                    stModele.Ecotaxe = num2;
                }
                // The stored colis grid id is kept for after the callback, because the comparison
                // needs the grid numbers resolved from supplier labels first.
                isnull = data.DataReader.IsDBNull(0x15);
                no_colisgrille = isnull ? null : new long?(data.DataReader.GetInt64(0x15));
                // These values are copied from the row after the comparisons and take no part in
                // any flag.
                stModele.GrilleTaille.No = new long?(data.DataReader.GetInt64(14));
                stModele.GrilleTaille.LibellePolaris = data.DataReader.GetString(0x23);
                stModele.Pm = data.DataReader.GetBoolean(15);
                stModele.No_Modele = new long?(data.DataReader.GetInt64(0x10));
                stModele.No_CritMod = new long?(data.DataReader.GetInt64(0x11));
                // A NULL photo sequence leaves No_SequencePhoto without a value.
                if (!data.DataReader.IsDBNull(0x12))
                {
                    stModele.No_SequencePhoto = new long?(data.DataReader.GetInt64(0x12));
                    return;
                }
                stModele.No_SequencePhoto = new long?();
            }
            );
            // Each non-empty supplier label is resolved to a colis grid number. Null or empty
            // labels leave No untouched. Only GrilleColis enters the comparison below, while the
            // other four keep their resolved numbers.
            if ((stModele.GrilleColis.LibelleFourn != null) && (stModele.GrilleColis.LibelleFourn != ""))
            {
                MetierColis colis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis.LibelleFourn);
                stModele.GrilleColis.No = colis.GetColisGrilleNoColisGrille();
            }
            if ((stModele.GrilleColis1.LibelleFourn != null) && (stModele.GrilleColis1.LibelleFourn != ""))
            {
                MetierColis metierColis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis1.LibelleFourn);
                stModele.GrilleColis1.No = metierColis.GetColisGrilleNoColisGrille();
            }
            if ((stModele.GrilleColis2.LibelleFourn != null) && (stModele.GrilleColis2.LibelleFourn != ""))
            {
                MetierColis metierColis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis2.LibelleFourn);
                stModele.GrilleColis2.No = metierColis.GetColisGrilleNoColisGrille();
            }
            if ((stModele.GrilleColis3.LibelleFourn != null) && (stModele.GrilleColis3.LibelleFourn != ""))
            {
                MetierColis metierColis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis3.LibelleFourn);
                stModele.GrilleColis3.No = metierColis.GetColisGrilleNoColisGrille();
            }
            if ((stModele.GrilleColis4.LibelleFourn != null) && (stModele.GrilleColis4.LibelleFourn != ""))
            {
                MetierColis metierColis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis4.LibelleFourn);
                stModele.GrilleColis4.No = metierColis.GetColisGrilleNoColisGrille();
            }
            StructureModele stModele2 = stModele;
            bool flag3;
            // An already-set ModifCritmod stays true. Otherwise the flag is set when the resolved
            // GrilleColis.No differs from the stored id, and a stored NULL counts as a change only
            // if a number was resolved. For example, stored 7 with resolved 7 gives false, and
            // stored NULL with resolved 7 gives true.
            if (!stModele.ModifCritmod)
            {
                if (!isnull)
                {
                    nullable = stModele.GrilleColis.No;
                    flag3 = nullable != no_colisgrille;
                }
                else
                {
                    flag3 = stModele.GrilleColis.No.HasValue;
                }
            }
            else
            {
                flag3 = true;
            }
            stModele2.ModifCritmod = flag3;
            // After the comparison GrilleColis.No takes the stored value (or null), so the number
            // resolved from the label is dropped.
            if (!isnull)
            {
                stModele.GrilleColis.No = no_colisgrille;
            }
            else
            {
                nullable = null;
                stModele.GrilleColis.No = nullable;
            }
            // _CalculPhoto runs before the return, which reads ModifPhoto alongside the two flags
            // set here.
            this._CalculPhoto(contextemetier, stModele);
            return ((stModele.ModifModele || stModele.ModifPhoto) || stModele.ModifCritmod);
        }

        /// <summary>
        /// Checks whether every code in listegencod already exists, with the right size and
        /// critmod, in each queried store. Stores the answer in stModele.DejaImporter and returns
        /// it.
        /// </summary>
        private bool _ControlGencod(ContexteMetier contextemetier, List<string> listegencod, StructureModele stModele)
        {
            // The model's own stores are used when it has any, otherwise _ListMagasin. The same
            // choice sets the expected row count per code further down.
            string magasins = "";
            if (stModele.NoMagasins.Count > 0)
            {
                magasins = StringSQL.GenerationIN((IEnumerable<long>)stModele.NoMagasins.Select(x => x.No.Value).ToList<long>());
            }
            else
            {
                magasins = StringSQL.GenerationIN(this._ListMagasin);
            }
            // An empty store list raises UEG_Exception instead of running a query with an empty
            // IN().
            if (magasins == "")
            {
                throw new UEG_Exception(0x100006E, new object[0]);
            }
            // Code type by priority: CodePolaris, then CodeBizarre, then CodeDoublon, else plain
            // gencod.
            TTypeDeCode eCodePolaris = TTypeDeCode.ecGencod;
            if (this._InfoImportation[OptionImportion.CodePolaris].TBool == TBool.True)
            {
                eCodePolaris = TTypeDeCode.ecCodePolaris;
            }
            else if (this._InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True)
            {
                eCodePolaris = TTypeDeCode.ecCodeBizarre;
            }
            else if (this._InfoImportation[OptionImportion.CodeDoublon].TBool == TBool.True)
            {
                eCodePolaris = TTypeDeCode.ecCodeDouble;
            }
            // doublonSupport follows the CodeDoublon option alone, so it holds even when
            // CodePolaris or CodeBizarre picked the code type.
            bool doublonSupport = this._InfoImportation[OptionImportion.CodeDoublon].TBool == TBool.True;
            Dictionary<string, int> enregistrement = new Dictionary<string, int>();
            int erreur = 0;
            // Each code yields one row per matching article in the listed stores. Because the
            // article join is a LEFT JOIN, a size with no article in any of them still yields one
            // row with NULL no_article.
            contextemetier.SQLReader(string.Format("SELECT co.code, cc.no_libtaille, lt.libelle, a.no_article, cc.no_critmod FROM code AS co LEFT JOIN critcode AS cc ON(cc.no_code = co.no_code) LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) LEFT JOIN article AS a ON(a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin IN({2})) WHERE co.code IN({0}) AND co.type = '{1}'", StringSQL.GenerationINCote(listegencod), (int)eCodePolaris, magasins), delegate (SQLReaderResult data) {
                string codeC = data.DataReader.GetString(0).Trim();
                // Codes the model has no size entry for are ignored and are not counted.
                if (stModele._Tailles.ContainsKey(codeC))
                {
                    if (!enregistrement.ContainsKey(codeC))
                    {
                        enregistrement.Add(codeC, 0);
                    }
                    enregistrement[codeC]++;
                    // No article in the listed stores for this code and size counts as an error.
                    if (data.DataReader.IsDBNull(3))
                    {
                        erreur++;
                    }
                    // The stored size label must equal the size expected for this code in
                    // _Tailles.
                    if (data.DataReader.GetString(2) != stModele._Tailles[data.DataReader.GetString(0).Trim()].Taille)
                    {
                        erreur++;
                    }
                    if (stModele.No_CritMod != data.DataReader.GetInt64(4))
                    {
                        if (doublonSupport)
                        {
                            // With duplicate codes allowed, a row belonging to another critmod is
                            // skipped. This return leaves only this row's callback, and its count
                            // and any errors above stay recorded.
                            return;
                        }
                        erreur++;
                    }
                }
            }
            );
            foreach (int element in enregistrement.Values)
            {
                // Each code must appear once per queried store. For example, with 3 stores
                // a code seen twice adds an error. The count is taken against the model's own
                // stores when it has any, otherwise against _ListMagasin.
                if (element != ((stModele.NoMagasins.Count > 0) ? stModele.NoMagasins.Count : this._ListMagasin.Count))
                {
                    erreur++;
                }
            }
            // For example, 2 codes with 3 stores, each code seen 3 times and no errors, gives
            // true. If one code is missing from the database, 1 recorded code against 2 listed
            // gives false.
            stModele.DejaImporter = (enregistrement.Count == listegencod.Count) && (erreur == 0);
            if (stModele.DejaImporter)
            {
                return true;
            }
            return false;
        }
    }
}
