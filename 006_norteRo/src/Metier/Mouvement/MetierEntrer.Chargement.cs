/*
 * Static factories that build a MetierEntrer in command mode (table entcde) or reception mode
 * (table entmvt) and fill it by passing Load a WHERE fragment on that header table. The loaders
 * select headers by one id, by a store list plus a multi-group value, or by a whole multi-group,
 * optionally narrowed to listed ids. CreateReceptionMeta turns a tag into command ids and hands
 * them to CreateReception. ImportAEParDIC builds a reception from a nested quantity dictionary
 * inside a transaction, saving as it goes, then commits; a handler attached to the transaction
 * closes the document and logs the resulting receipts.
 */
#region Includes

using RepGestionBase;
using RepMetier;
using RepCommon;
using RepGestionSQL;
using RepClient;
using System;
using System.Collections.Generic;

using LoadResources;
using TemplateObjet;

#endregion Includes

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        //Creation d'une reception liée à metacde
        public static MetierEntrer CreateReceptionMeta(ContexteMetier ContexteMetier, string TagMetaCde = null)
        {
            // Stays null when no tag is given, so CreateReception is then called without any
            // command ids.
            List<long> No_Entcdes = null;
            if (TagMetaCde != null && TagMetaCde != "")
            {
                // Single quotes in the tag are doubled so the value stays inside the SQL string
                // literal.
                No_Entcdes = ContexteMetier.SqlList<long>(string.Format("SELECT no_entcde FROM entcde WHERE tagmeta = '{0}'", TagMetaCde.Replace("'", "''")));
                return CreateReception(ContexteMetier, No_Entcdes);
            }
            else
                return CreateReception(ContexteMetier);
        }
        public static MetierEntrer LoadCommand(ContexteMetier ContexteMetier, long No_EntCde)
        {
            MetierEntrer _Metier = null;
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Cde, ContexteMetier.UserParams);
            // Ids are formatted as longs, so no quoting is needed in the filter.
            _Metier.Load(ContexteMetier, new ChampWhere("entcde", String.Format("entcde.no_entcde = {0}", No_EntCde)));
            return _Metier;
        }
        public static MetierEntrer LoadCommand(ContexteMetier ContexteMetier, List<long> No_Magasins, long entmult)
        {
            MetierEntrer _Metier = null;
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Cde, ContexteMetier.UserParams);
            // GenerationIN turns the store ids into the IN list; only commands of those stores
            // within the given multi-group are loaded.
            _Metier.Load(ContexteMetier, new ChampWhere("entcde", String.Format("entcde.no_magasin IN({0}) and entcde.entmulti = {1}", StringSQL.GenerationIN(No_Magasins), entmult)));
            return _Metier;
        }
        public static MetierEntrer LoadCommandMulti(ContexteMetier ContexteMetier, long entmulti, List<long> No_Ents = null)
        {
            string EntCdeList = "";
            // With a null list the filter keeps every command of the multi-group; otherwise it is
            // narrowed to the listed command ids.
            if (No_Ents != null)
            {
                EntCdeList = string.Format(" and entcde.no_entcde IN({0})", StringSQL.GenerationIN(No_Ents));
            }
            MetierEntrer _Metier = null;
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Cde, ContexteMetier.UserParams);
            _Metier.Load(ContexteMetier, new ChampWhere("entcde", String.Format("entcde.entmulti = {0}{1}", entmulti, EntCdeList)));
            return _Metier;
        }
        public static MetierEntrer LoadCommandMultiEnt(ContexteMetier ContexteMetier, long No_EntCde)
        {
            MetierEntrer _Metier = null;
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Cde, ContexteMetier.UserParams);
            // The subquery finds the multi-group of the given command, so every command sharing
            // that group is loaded, not just the one id.
            _Metier.Load(ContexteMetier, new ChampWhere("entcde", String.Format("entcde.entmulti IN(SELECT entmulti FROM entcde where no_entcde = {0})", No_EntCde)));
            return _Metier;
        }

        public static MetierEntrer LoadReception(ContexteMetier ContexteMetier, long No_EntMvt)
        {
            MetierEntrer _Metier = null;
            // Reception mode reads from entmvt, the movement header table, instead of entcde.
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
            _Metier.Load(ContexteMetier, new ChampWhere("entmvt", String.Format("entmvt.no_entmvt = {0}", No_EntMvt)));
            return _Metier;
        }
        public static MetierEntrer LoadReception(ContexteMetier ContexteMetier, List<long> No_Magasins, long entmult)
        {
            MetierEntrer _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
            _Metier.Load(ContexteMetier, new ChampWhere("entmvt", String.Format("entmvt.no_magasin IN({0}) and entmvt.entmulti = {1}", StringSQL.GenerationIN(No_Magasins), entmult)));
            return _Metier;
        }
        public static MetierEntrer LoadReceptionMulti(ContexteMetier ContexteMetier, long entmulti, List<long> No_Ents = null)
        {
            string EntList = "";
            if (No_Ents != null)
            {
                // Same narrowing as the command variant, applied to entmvt ids.
                EntList = string.Format(" and entmvt.no_entmvt IN({0})", StringSQL.GenerationIN(No_Ents));
            }
            MetierEntrer _Metier = null;
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
            _Metier.Load(ContexteMetier, new ChampWhere("entmvt", String.Format("entmvt.entmulti = {0}{1}", entmulti, EntList)));
            return _Metier;
        }
        public static MetierEntrer LoadReceptionMultiEnt(ContexteMetier ContexteMetier, long No_EntMvt)
        {
            MetierEntrer _Metier = null;
            _Metier = new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
            // Loads every reception sharing the multi-group of the given reception.
            _Metier.Load(ContexteMetier, new ChampWhere("entmvt", String.Format("entmvt.entmulti IN(SELECT entmulti FROM entmvt where no_entmvt = {0})", No_EntMvt)));
            return _Metier;
        }
        public static MetierEntrer ImportAEParDIC(ContexteMetier ContexteMetier, long no_magasin, Dictionary<long, Dictionary<long, int>> dicMvt, string Libelle)
        {
            // Inner dictionary: outer key is passed to AddLigne, inner key to AddDetail, inner
            // value is the quantity.
            MetierEntrer entrer = CreateReception(ContexteMetier);           
            entrer.SetAllFlagType(TypeMvt.Entree | TypeMvt.AE);

            entrer.SetAllLibelle(Libelle);
            entrer.SetAllDateEnt(DateTime.Now);
            // Add, update and delete flags are all set so the saves inside the loop write headers,
            // lines and details.
            entrer.SetAllFlagMaj(OpMaj.Add | OpMaj.Update | OpMaj.Delete | OpMaj.DeleteDetail);
            // The handler runs only when this transaction raises EvCloture, after the rows are
            // saved.
            ContexteMetier.Transaction(true).EvCloture += (object sender, ContexteMetier.ContextEventCommitArgs e) => 
            {                
                entrer.Cloture(ContexteMetier);
                // Lists every receipt code in the same multi-groups as the created headers, with
                // the collection label from a left join.
                ContexteMetier.SQLReader(string.Format("SELECT DISTINCT e.code_ent, co.libelle FROM entmvt AS e LEFT JOIN collection AS co USING(no_collection) WHERE e.entmulti IN(SELECT entmulti FROM entmvt WHERE no_entmvt IN({0}))",
                    StringSQL.GenerationIN(entrer.GetNoEntetes())), 
                    (SQLReaderResult data) =>
                    {
                        // One log line per receipt row returned.
                        ContexteMetier.Logs.Info(LoadPack.StringFormat("Création ou modification du bon de réception N° {0} de la collection {1}", ProcedureFormatage.PCode(ContexteMetier.UserParams, null, data.DataReader.GetInt64(0)), data.DataReader.GetString(1)));
                    }
                );
            };
            try
            {
                entrer.AddEntete(no_magasin, null);
                foreach (var item in dicMvt)
                {
                    // Only the first line returned by AddLigne receives the details.
                    var ligne = entrer.AddLigne(ContexteMetier, null, item.Key)[0];
                    foreach (var detail in item.Value)
                    {
                        var det = ligne.AddDetail(ContexteMetier, null, detail.Key);
                        det.Qte = detail.Value;
                        // The purchase price is taken from the detail's APamp value.
                        det.PA = det.APamp;
                    }
                    
                    // Saves after each outer entry, so each line is written before the next one is
                    // added.
                    entrer.Sauvegarde(ContexteMetier);
                }
                // Flags are cleared so the final save does not repeat those writes.
                entrer.SetAllFlagMaj(OpMaj.None);
                entrer.Sauvegarde(ContexteMetier);
                ContexteMetier.Commit();
            }
            catch (CancelException)
            {
                // A cancellation is rolled back quietly and the method still returns the
                // reception.
                ContexteMetier.RollBack();
            }
            catch (Exception e)
            {
                // Any other exception rolls back the transaction and is then rethrown to the
                // caller.
                ContexteMetier.RollBack();
                throw e;
            }
            return entrer;
        }
    }
}
