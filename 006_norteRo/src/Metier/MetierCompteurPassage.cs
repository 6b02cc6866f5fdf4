using System;
using System.Collections.Generic;
using System.ComponentModel;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier
{
  /// <summary>
  /// Métier Compteur de passage
  /// </summary>
  public class MetierCompteurPassage : CMetier
  {
    #region Description des champs
    // ========== Propriétés privées =========
    /// <summary>
    /// Liste des compteurs pour les TagMetas
    /// </summary>
    private Dictionary<string, CompteurPassage> _DicPassageMeta;
    /// <summary>
    /// Liste des compteurs de passages
    /// </summary>
    private TClassTables _CompteurPassages;
    /// <summary>
    /// Dictionnaire code_magasin => no_magasin
    /// </summary>
    private Dictionary<int, long> _DicMagasinMeta = new Dictionary<int, long>();

    /// <summary>
    /// Méthode d'écriture des compteurs de passages en écriture
    /// </summary>
    /// <param name="ContexteMetier"></param>
    /// <param name="passage"></param>
    private void SetPassage(ContexteMetier ContexteMetier, Passage passage)
    {
      // The tag index is built once per instance from the rows already loaded, so later calls
      // reuse it; only tags known to the central meta are kept, and the first row wins when two
      // rows share a tag.
      if (this._DicPassageMeta == null)
      {
        this._DicPassageMeta = new Dictionary<string, CompteurPassage>();
        foreach (var compteur in this.GetCompteurPassages())
        {
          if (ralrifen_Systeme.MetaCentral.TagExiste(compteur.TagMeta) && 
            !this._DicPassageMeta.ContainsKey(compteur.TagMeta))
          {
            this._DicPassageMeta.Add(compteur.TagMeta, compteur);
          }
        }

      }      
      // A passage whose tag the central meta does not know is ignored entirely: no row is created
      // or updated.
      if (ralrifen_Systeme.MetaCentral.TagExiste(passage.TagMeta))
      {
        // Store numbers are cached by store code so each code costs at most one query per
        // instance.
        if (!this._DicMagasinMeta.ContainsKey(passage.CodeMagasin))
        {
          var no_magasin = (long?)ContexteMetier.SQLReader($"SELECT no_magasin FROM magasin WHERE code_magasin = {passage.CodeMagasin}");
          // An unknown store code drops the passage without error, because No_Magasin would
          // otherwise stay empty and fail check 1 on save.
          if (no_magasin == null) return;
          this._DicMagasinMeta.Add(passage.CodeMagasin, no_magasin.Value);
        }
        // A tag with no loaded row gets a new row, so an import both inserts new counters and
        // updates existing ones.
        if (!this._DicPassageMeta.ContainsKey(passage.TagMeta))
        {
          this._DicPassageMeta.Add(passage.TagMeta, this.AddCompteurPassage());
          this._DicPassageMeta[passage.TagMeta].TagMeta = passage.TagMeta;

        }
        this._DicPassageMeta[passage.TagMeta].Sens = passage.Sens;
        this._DicPassageMeta[passage.TagMeta].Passage = passage.NbPassage;
        this._DicPassageMeta[passage.TagMeta].Date = passage.Date;
        this._DicPassageMeta[passage.TagMeta].Heure = passage.Heure;
        this._DicPassageMeta[passage.TagMeta].IdMachine = passage.IdMachine;
        this._DicPassageMeta[passage.TagMeta].IdCapteur = passage.IdCapteur;
        this._DicPassageMeta[passage.TagMeta].No_Magasin = this._DicMagasinMeta[passage.CodeMagasin];
        // A null or false quarantine flag maps to the normal state; only an explicit true gives
        // the blocking state.
        this._DicPassageMeta[passage.TagMeta].Quarantaine = passage.Quarantaine.HasValue && passage.Quarantaine.Value ? TypeQuarantaine.QUARANTAINE_BLOQUANTE : TypeQuarantaine.QUARANTAINE_NORMALE;


      }
    }

    #endregion
    #region Accesseurs
    public static ContexteMetier Contexte
    {
      get;
      private set;
    }
    #endregion
    #region Constructeurs
    /// <summary>
    /// Counters are saved without a client transaction and in blocks of 100 instructions.
    /// </summary>
    public MetierCompteurPassage()
    {
      this.TransactionClient = false;
      this.RepPriorities = Constantes.RepPriorities.MAX_PRIORITY;
      this.TailleBlockInstructions = 100;
    }
    #endregion
    #region NewClass
    //! <summary>
    //! Fonction qui crée la 'class' associée au métier
    //! </summary>
    protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
    {
      this._CompteurPassages = new TClassTables(Parent, new Ref_CompterPassage(), ContexteCMetier);

      return (new TClassTable[]
      {
        this._CompteurPassages
      });
    }
    /// <summary>
    /// Retourne la liste des compteurs de passages
    /// </summary>
    /// <returns></returns>
    public List<CompteurPassage> GetCompteurPassages()
    {
      var ret = new List<CompteurPassage>();
      // Each call wraps the current rows in new CompteurPassage objects, so rows added after the
      // call are not in the returned list.
      foreach (TClassTable compteur in this._CompteurPassages)
      {
        ret.Add(new CompteurPassage(compteur));
      }
      return ret;
    }
    /// <summary>
    /// Ajoute un compteur de passage
    /// </summary>
    /// <returns></returns>
    public CompteurPassage AddCompteurPassage()
    {
      return new CompteurPassage(this._CompteurPassages.AddNewClassTable());
    }    
    /// <summary>
    /// Information en read-only
    /// </summary>
    [Description("Informations sur le passage des clients en magasins")]
    public class Passage
    {
      internal long? No_CompterPassage;
      /// <summary>
      /// Date des passages
      /// </summary>
      [Description("Date des passages")]
      public DateTime Date = DateTime.MinValue;
      /// <summary>
      /// Heure des passages
      /// </summary>
      [Description("Heure des passages")]
      public DateTime Heure = DateTime.MinValue;
      /// <summary>
      /// Sens des passages
      /// </summary>
      [Description("Sens du passage")]
      public TSens Sens;
      /// <summary>
      /// Nombre de passage dans la période
      /// </summary>
      [Description("Nombre de passages sur la période")]
      public int NbPassage;
      /// <summary>
      /// Identifiant de la machine
      /// </summary>
      [Description("Identifiant de la machine")]
      public int IdMachine;
      /// <summary>
      /// Identifiant du capteur
      /// </summary>
      [Description("Identifiant du capteur")]
      public int IdCapteur;
      /// <summary>
      /// No Magasin
      /// </summary>
      [Description("Code du magasin sur les deux systèmes")]
      public int CodeMagasin;
      /// <summary>
      /// Quarantaine
      /// </summary>
      [Description("Etat de quarantaine")]
      public Boolean? Quarantaine;
      /// <summary>
      /// Date de la dernière modification
      /// </summary>
      [Description("Date en UTC de la dernière modification")]
      public DateTime? DateModif;
      /// <summary>
      /// Lien avec le méta-central
      /// </summary>
      [Description("Tag lien avec le Méta-Central")]
      public String TagMeta;
      /// <summary>
      /// Fonction static d'import des compteurs de passages
      /// </summary>
      /// <param name="ContexteMetier"></param>
      /// <param name="MetaComportement"></param>
      /// <param name="Passages"></param>
      public static Boolean Importation(ContexteMetier ContexteMetier, ralrifen_Systeme.MetaCentral.MetaComportement MetaComportement, List<Passage> Passages)
      {
        Boolean ret = false;
        ContexteMetier.Logs.Info($"Importation des collections : {Passages.Count}");
        var metas = new List<String>();
        // All tags are gathered first so the existing rows are loaded in a single query before any
        // passage is applied.
        foreach (var passage in Passages)
        {
          metas.Add(passage.TagMeta);
        }
        var metierpassage = MetierCompteurPassage.LoadFromTagMetas(ContexteMetier, metas);
        // When none of the tags exist yet, an empty instance is used so every passage becomes a
        // new row.
        if (metierpassage == null) metierpassage = new MetierCompteurPassage();


        foreach (var passage in Passages)
        {

          // The whole instance is saved after each passage, so earlier rows are saved again on
          // every iteration.
          metierpassage.SetPassage(ContexteMetier, passage);
          try
          {
            ContexteMetier.Logs.Info($"Importation de passage : {StringSQL.GenerationINCote(metas)}");
            // A failed save is logged and the loop goes on with the next passage; the return value
            // is true when at least one save failed.
            metierpassage.Sauvegarde(ContexteMetier, false);
          }
          catch (Exception e)
          {
            ContexteMetier.Logs.Error(e);
            ret = true;
          }
        }
        return ret;
      }

      /// <summary>
      /// Charge la liste des compteurs de passages pour faire l'export
      /// </summary>
      /// <param name="ContexteMetier"></param>
      /// <param name="EtatServeur"></param>
      /// <param name="DateRef"></param>
      /// <param name="action"></param>
      public static void ExportCompteurPassage(ContexteMetier ContexteMetier, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur, DateTime? DateRef, Action<List<Passage>> action)
      {
        ContexteMetier.Logs.Info("Exportation des compteurs de passages");
        List<Passage> compteurs = null;
        // The last date and row number of each page form the cursor for the next page, so rows
        // sharing a truncated timestamp are neither skipped nor repeated.
        long? noassage = null;
        do
        {
          compteurs = Load(ContexteMetier, EtatServeur, DateRef, noassage);
          if (compteurs != null)
          {
            ContexteMetier.Logs.Info($"Exportation des compteurs de passages : {compteurs.Count}");
            action.Invoke(compteurs);

            // The page is never empty here, because Load returns null instead of an empty list, so
            // the last element always exists.
            DateRef = compteurs[compteurs.Count - 1].DateModif;
            DateRef = DateRef?.AddTicks(-(DateRef.Value.Ticks % TimeSpan.TicksPerSecond));
            noassage = compteurs[compteurs.Count - 1].No_CompterPassage;
          }

        } while (compteurs != null);



      }
      /// <summary>
      /// Charge les compteurs de passages depuis la base de données
      /// </summary>
      /// <param name="ContexteMetier"></param>
      /// <param name="EtatServeur"></param>
      /// <param name="DateModif"></param>
      /// <param name="No_CompterPassage"></param>
      /// <returns></returns>
      public static List<Passage> Load(ContexteMetier ContexteMetier, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur, DateTime? DateModif = null, long? No_CompterPassage = null)
      {
        // With no date, the cursor starts at 1900-01-01 so every row is read from the start.
        if (!DateModif.HasValue) DateModif = new DateTime(1900, 1, 1);
        var passages = new List<Passage>();
        // Timestamps are truncated to the second in both the filter and the sort so the (date,
        // number) cursor keeps the same order; for example rows 12 and 15 at 10:00:00.4 and
        // 10:00:00.9 both sort at 10:00:00, and after row 12 only row 15 is read. Pages hold at
        // most 1000 rows, and only stores in the server's list are exported.
        ContexteMetier.SQLReader($@"SELECT c.sens, c.passage, c.date, c.heure, c.idmachine, c.idcapteur, ma.code_magasin, c.quarantaine != 0, c.t_lastmaj, c.no_compterpassage
FROM  compterpassage as c
LEFT JOIN magasin as MA USING(no_magasin)
WHERE (date_trunc('seconds', c.t_lastmaj) > '{StringSQL.FormatSQLDateTime(DateModif.Value)}' or (date_trunc('seconds', c.t_lastmaj) = '{StringSQL.FormatSQLDateTime(DateModif.Value)}' and c.no_compterpassage > {No_CompterPassage ?? 0}) ) and ma.code_magasin In({StringSQL.GenerationIN(EtatServeur.MetaComportement.Magasins)})
ORDER BY date_trunc('seconds', c.t_lastmaj), c.no_compterpassage limit 1000", 
data=> {
  // Pour éviter les oublis en recréant un index si des colonnes sont ajoutés ou supprimés sans relire les méthodes
  var i = 0;
  var passage = new Passage()
  {
    Sens = (TSens)data.DataReader.GetInt32(i++),
    NbPassage = data.DataReader.GetInt32(i++),
    Date = data.DataReader.GetDateTime(i++),
    Heure = data.DataReader.GetDateTime(i++),
    IdMachine = data.DataReader.GetInt32(i++),
    IdCapteur = data.DataReader.GetInt32(i++),
    CodeMagasin = data.DataReader.GetInt32(i++),
    Quarantaine = data.DataReader.GetBoolean(i++),
    DateModif = data.DataReader.GetDateTime(i++),
    TagMeta = ralrifen_Systeme.MetaCentral.GetTag(data.DataReader.GetInt64(i++), ralrifen_Systeme.MetaCentral.GetLicenceID(ContexteMetier)),
    No_CompterPassage = data.DataReader.GetInt64(i - 1)      
  };
  passages.Add(passage);
}
);
        // An empty page is returned as null, which the export loop uses as its stop signal.
        if (passages.Count == 0) return null;
        return passages;

      }
    }
    #endregion
    #region Requetes SQL
    /// <summary>
    /// Méthode statique permettant de charger depuis une liste de tagmetas
    /// </summary>
    /// <param name="Contexte"></param>
    /// <param name="tagmetas"></param>
    /// <returns></returns>
    public static MetierCompteurPassage LoadFromTagMetas(ContexteMetier Contexte, List<String> tagmetas)
    {
      var metierPassage = new MetierCompteurPassage();
      metierPassage.Load(Contexte, new ChampWhere("compterpassage", $@"compterpassage.tagmeta in({StringSQL.GenerationINCote(tagmetas)})", "", ""));
      // Null means no row matched any of the tags.
      if (metierPassage.IsCreation()) return null;
      return metierPassage;
    }

    #endregion
    #region CompteurPassage
    /// <summary>
    /// ClassTable rattaché à la classTable des compteurs de passage
    /// </summary>
    public class CompteurPassage : MetierData
    {
      private TClassTable _CompteurPassage;


      /// <summary>
      /// Numéro de magasin
      /// </summary>
      public long? No_Magasin
      {
        get
        {
          return ((long?)this._CompteurPassage["no_magasin"]);
        }
        set
        {
          this._CompteurPassage["no_magasin"] = value;
        }
      }
      /// <summary>
      /// Identifiant de la machine
      /// </summary>
      public int IdMachine
      {
        get
        {
          return ((int)this._CompteurPassage["idmachine"]);
        }
        set
        {
          this._CompteurPassage["idmachine"] = value;
        }
      }

      /// <summary>
      /// Identifient du capteur
      /// </summary>
      public int IdCapteur
      {
        get
        {
          return ((int)this._CompteurPassage["idcapteur"]);
        }
        set
        {
          this._CompteurPassage["idcapteur"] = value;
        }
      }


      /// <summary>
      /// Sens du compteur
      /// </summary>
      public TSens Sens
      {
        get
        {
          return ((TSens) this._CompteurPassage["sens"]);
        }
        set
        {
          this._CompteurPassage["sens"] = (int)value;          
        }
      }

      /// <summary>
      /// Date du compteur
      /// </summary>
      public DateTime? Date
      {
        get
        {
          return ((DateTime?)this._CompteurPassage["date"]);
        }
        set
        {
          // Only the day part is stored; the time of day is kept separately in the hour column.
          this._CompteurPassage["date"] = value == null ? (DateTime?)null : value.Value.Date;

        }
      }
      /// <summary>
      /// Heure du compteur
      /// </summary>
      public DateTime? Heure
      {
        get
        {
          return ((DateTime?)this._CompteurPassage["heure"]);
        }
        set
        {
          this._CompteurPassage["heure"] = value;

        }
      }

      /// <summary>
      /// Nombre de passage
      /// </summary>
      public int Passage
      {
        get
        {
          return ((int)this._CompteurPassage["passage"]);
        }
        set
        {
          this._CompteurPassage["passage"] = value;
        }
      }


      /// <summary>
      /// Quarantaine
      /// </summary>
      public TypeQuarantaine Quarantaine
      {
        get
        {
          return ((TypeQuarantaine)this._CompteurPassage["quarantaine"]);
        }
        set
        {
          this._CompteurPassage["quarantaine"] = (int)value;
        }
      }


      /// <summary>
      /// TagMeta lien pour la synchronisation
      /// </summary>
      public String TagMeta
      {
        get
        {
          return ((String)this._CompteurPassage["tagmeta"]);
        }
        set
        {
          this._CompteurPassage["tagmeta"] = value;
        }
      }
      #region Constructeurs

      internal CompteurPassage(TClassTable CompteurPassage) : base(CompteurPassage)
      {
        this._CompteurPassage = CompteurPassage;
      }
      #endregion
    }
    #endregion
    #region TRefTable
    /// <summary>
    /// Classe permettant de manipuler la table compterpassage
    /// </summary>
    private class Ref_CompterPassage : TRefTable
    {
      public Ref_CompterPassage() : base ("compterpassage")
      {
        this.TypeInsWrite = TypeInsWrite.READWRITE;
        // New rows start at zero count, bidirectional direction, machine and sensor 0, and
        // quarantine state 0, so the int getters never cast an empty value.
        this.EvConstruction += (sender, e) =>
        {
          e.Parent.SetLecture("quarantaine", 0);
          e.Parent["passage"] = 0;
          e.Parent["sens"] = 0;
          e.Parent["idmachine"] = 0;
          e.Parent["idcapteur"] = 0;

        };
      }
    }
    #endregion

    #region ENUM
    
    /// <summary>
    /// ENUM définissant le sens du passage
    /// </summary>
    public enum TSens
    {
      /// <summary>
      /// Entrées et sorties confondus
      /// </summary>
      [Description("Entrées et sorties")]
      Bidirectionnel = 0,
      /// <summary>
      /// Entrées
      /// </summary>
      [Description("Entrées")]
      Enter = 1,
      /// <summary>
      /// Sorties
      /// </summary>
      [Description("Sorties")]
      Sortie = 2
    }
    #endregion



    //! <summary>
    //! Vérifie les données à ne pas écraser
    //! </summary>
    //! <remarks>1  : Code magasin non défini</remarks>
    [Erreur(@"1 : Magasin non définie
                         2 : date non défini
                         3 : heure non définie")]

    override public List<int> ListCheckData(ContexteMetier ContexteMetier)
    {

      List<int> Liste = new List<int>();

      // The checks stop at the first row with any error, so at most one row's codes are returned,
      // for example [2, 3] when the first faulty row has neither a date nor an hour.
      foreach (var compteur in GetCompteurPassages())
      {
        if (!compteur.No_Magasin.HasValue) Liste.Add(1);
        if (!compteur.Date.HasValue) Liste.Add(2);
        if (!compteur.Heure.HasValue) Liste.Add(3);

        if (Liste.Count != 0) break;
      }
      return Liste;
    }

  }
}
