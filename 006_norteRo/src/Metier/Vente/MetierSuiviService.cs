/*
 * Tracks one service intervention, stored as a ts_suivis row, through its sending, return and
 * pickup stages, with model and size references attached as ts_critmod child rows. Date setters
 * truncate to the day and fill earlier empty stages. ChangeEtat loads a record, applies the given
 * dates and saves it. Before each save, the stored return date is captured into _DateRetour. After
 * the save, if that value was empty and a return date is now set, the linked MetierTicketService
 * options decide whether the client is notified by SMS or e-mail. ListCheckData enforces a client,
 * a service type, a creation date, a store and a tracked service type.
 */
using System.Collections.Generic;
using RepGestionSQL;
using RepMetier;
using LoadResources;
using System;
using RepGestionBase;
using TemplateObjet;
using ralrifen_Systeme;
using RepGestionBase.Replication;
using torbeZo;
using norteRo.Metier.BaseSetup;
using RepCommon;
using static RepCommon.Constantes;
using norteRo.Metier.Client;

namespace norteRo.Metier.Vente
{
  public class MetierSuiviService : CMetier
  {
    /// <summary>
    /// Shared between the before-save and after-save handlers. It must be captured before the save,
    /// while the old value of dateretour is available, so the after-save handler can tell whether
    /// the return date was just set.
    /// </summary>
    DateTime? _DateRetour;

    public MetierSuiviService()
    {
      TransactionClient = false;
      RepPriorities = RepCommon.Constantes.RepPriorities.Normal;
      EvApresLoad += delegate (object sender, ContexteMetierForLoadEventArgs e)
                     {
                     };
      EvMiseAjourVariable += delegate(object Sender, MetierEventArgs e)
      {
      };
      EvAvantSauvegarde += delegate(object sender, ContexteMetierEventArgs e)
      {
        // Reads the recorded old value, not the current one, so a return date set during this edit
        // is seen as empty here.
        _DateRetour = (DateTime?)_SuiviService.GetOldValue("dateretour");
      };
      EvApresSauvegarde += delegate(object sender, ContexteMetierNoReturnsEventArgs e)
      {
        // Notification happens only on the change from no return date to one. A later save with
        // the date already stored sends nothing, and so does clearing the date.
        if (!_DateRetour.HasValue)
        {
          if (GetTSSuivieDateRetour() !=null)
          {
            MetierTicketService mts = MetierTicketService.LoadFromTicketService(e.ContexteMetier, GetTSSuivieNoTSParams().ToString());
            // The service type's options choose the channels. With both SMS and Email off, no
            // client or store is loaded.
            if (mts.InfoService.SMS || mts.InfoService.Email)
            {
              MetierClient client = MetierClient.LoadFromClient(e.ContexteMetier, GetTSSuivieNoMembre());
              MetierMagasin leMagasin = MetierMagasin.LoadFromMagasin(e.ContexteMetier, GetTSSuivieNoMagasin().ToString());
              // The text combines the store name and the service label in upper case with the
              // formatted intervention number. The body comes from GetPublicPostageClient, filled
              // from the SmsMessage template for this member, intervention and store.
              if (!client.SendMessage(e.ContexteMetier, 
                mts.InfoService.Email, 
                mts.InfoService.SMS,
                string.Format("[{1}] Intervention({2}) : {0}", 
                  Signature.FormatNF525DocumentNoInterne(GetTSSuivieNoTSSuivis()), leMagasin.GetMagasinNom().ToUpper(), mts.GetTicketServiceLibelle().ToUpper()),
                  MetierMailing.GetPublicPostageClient(e.ContexteMetier, mts.InfoService.SmsMessage
                  ,null
                  ,null
                  ,GetTSSuivieNoMembre()
                  ,Signature.FormatNF525DocumentNoInterne(GetTSSuivieNoTSSuivis())
                  ,GetTSSuivieNoMagasin()
                  )
                  ,
                null))
              {
                // A failed send does not abort the save; it only logs a warning with the client's
                // name, e-mail and phone. The phone is Tel2 unless Tel2 is the empty string, in
                // which case Tel1 is used.
                e.ContexteMetier.Logs.Warning(LoadPack.StringFormat("Impossible d'informer le client {0} {1} Tel : [{2}],  E-Mail : [{3}]", client.GetMembreNom().ToUpper(), client.GetMembrePrenom(), client.GetMembreTel2() != "" ? client.GetMembreTel2() : client.GetMembreTel1(), client.GetMembreMail()));
              }
            }
          }
        }
      };
    }
    TClassTable _SuiviService;
    protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
    {
      _SuiviService = new TClassTable(Parent, new Ref_TS_Suivis(), ContexteCMetier);
      return new[] { _SuiviService };
    }

    #region Accesseurs
    public DateTime GetTSSuivieDateCreation() { return (DateTime)_SuiviService["datecreation"]; }
    public DateTime? GetTSSuivieDateEnvoie() { return (DateTime?)_SuiviService["dateenvoie"]; }
    public DateTime? GetTSSuivieDateRetour() { return (DateTime?)_SuiviService["dateretour"]; }
    public DateTime? GetTSSuivieDateRecuperation() { return (DateTime?)_SuiviService["daterecuperation"]; }
    public long? GetTSSuivieNoDetVte() { return (long?)_SuiviService["no_detvte"]; }
    public long GetTSSuivieNoMembre() { return (long)_SuiviService["no_membre"]; }
    public long GetTSSuivieNoTSParams() { return (long)_SuiviService["no_ts_params"]; }
    public long GetTSSuivieNoMagasin() { return (long)_SuiviService["no_magasin"]; }
    public long GetTSSuivieNoTSSuivis() { return (long)_SuiviService["no_ts_suivis"]; }
    public decimal GetTSSuiviePVT() { return (decimal)_SuiviService["pvt"]; }
    public bool GetTSSuivieReglementFait() { return (bool)_SuiviService["reglementfait"]; }
    public string GetTSSuivieNoteClient() { return (string)_SuiviService["noteclient"]; }

    /// <summary>
    /// Splits on line feeds, giving one entry per line; an empty note gives a single empty string.
    /// </summary>
    public string[] GetTSSuivieNoteClients() { return ((string)_SuiviService["noteclient"]).Split('\n'); }
    public string GetTSSuivieNoteService() { return (string)_SuiviService["noteservice"]; }
    public string[] GetTSSuivieNoteServices() { return ((string)_SuiviService["noteservice"]).Split('\n'); }

    /// <summary>
    /// Notes must not be null, because Trim is called on them.
    /// </summary>
    public void SetTSSuivieNoteClient(string NoteClient) { _SuiviService["noteclient"] = NoteClient.Trim(); }
    public void SetTSSuivieNoteService(string NoteService) { _SuiviService["noteservice"] = NoteService.Trim(); }
    public void SetTSSuiviePVT(decimal pvt) { _SuiviService["pvt"] = pvt; }
    public void SetTSSuivieDateCreation(DateTime? datecreation) { if (datecreation.HasValue) datecreation = datecreation.Value.Date; _SuiviService["datecreation"] = datecreation; }
    public void SetTSSuivieDateEnvoie(DateTime? dateenvoie) { if (dateenvoie.HasValue) dateenvoie = dateenvoie.Value.Date; _SuiviService["dateenvoie"] = dateenvoie; }
    /// <summary>
    /// Like every date setter, this keeps only the day. It also fills dateenvoie with the same day
    /// when that field is still empty, so setting a return on a record never sent records it as
    /// sent that day.
    /// </summary>
    public void SetTSSuivieDateRetour(DateTime? dateretour) { if (dateretour.HasValue) dateretour = dateretour.Value.Date; if (_SuiviService["dateenvoie"] == null) SetTSSuivieDateEnvoie(dateretour); _SuiviService["dateretour"] = dateretour; }
    /// <summary>
    /// Chains through SetTSSuivieDateRetour, so on a fresh record, setting only the pickup date
    /// fills the return and send dates with the same day. Stages that are already filled are kept.
    /// </summary>
    public void SetTSSuivieDateRecuperation(DateTime? daterecuperation) { if (daterecuperation.HasValue) daterecuperation = daterecuperation.Value.Date; if (_SuiviService["dateretour"] == null) SetTSSuivieDateRetour(daterecuperation); _SuiviService["daterecuperation"] = daterecuperation; }
    public void SetTSSuivieNoMembre(long? No_Membre) { _SuiviService["no_membre"] = No_Membre; }
    public void SetTSSuivieNoDetVte(long? No_DetVte) { _SuiviService["no_detvte"] = No_DetVte; }
    public void SetTSSuivieNoMagasin(long? No_Magasin) { _SuiviService["no_magasin"] = No_Magasin; }
    public void SetTSSuivieReglementFait(bool reglementfait) { _SuiviService["reglementfait"] = reglementfait; }
    public void SetTSSuivieNoTSParams(long? no_ts_params) { _SuiviService["no_ts_params"] = no_ts_params; }
    #endregion

    #region TS_critmod
    public MagicNumber AddCritmod(ContexteMetier ContexteMetier, long no_critmod, long no_libtaille)
    {
      // Adds a new child row to the ts_critmod collection and reads its critmod and libtaille
      // sub-tables from the given ids. The new row then carries the model, levels and size read
      // from those tables.
      TClassTable t_critmod = _SuiviService.GetTables("ts_critmod").AddNewClassTable();
      t_critmod.GetTable("critmod").Read(ContexteMetier, new[]{new ChampWhere("critmod", string.Format("critmod.no_critmod = {0}", no_critmod))});
      t_critmod.GetTable("libtaille").Read(ContexteMetier, new[]{new ChampWhere("libtaille", string.Format("libtaille.no_libtaille = {0}", no_libtaille))});
      // The returned MagicNumber belongs to the newly added child row.
      return t_critmod.MagicNumber;
    }

    /// <summary>
    /// Read view over one ts_critmod child row; GetReferences builds one per row.
    /// </summary>
    public class Reference : MetierData
    {
      internal readonly TClassTable _ts_critmod;
      internal readonly MetierSuiviService _MetierSuiviService;
      internal Reference(MetierSuiviService MetierSuiviService, TClassTable ts_critmod)
        : base(ts_critmod)
      {
        _MetierSuiviService = MetierSuiviService;
        _ts_critmod = ts_critmod;
      }

      /// <summary>
      /// Returns five strings in a fixed order: the model code, then the labels of levels 1 to 4
      /// read from the tables attached to critmod.
      /// </summary>
      public string[] InfoModele
      {
        get
        {
          TClassTable t_critmod = _ts_critmod.GetTable("critmod");
          //Récupération du code du modèle
          string code_modele = (string)t_critmod.GetTable("modele")["code_modele"];
          //Récupération des libellés des niveaux
          string libelle_n1 = (string)t_critmod.GetTable("niveau1")["libelle"];
          string libelle_n2 = (string)t_critmod.GetTable("niveau2")["libelle"];
          string libelle_n3 = (string)t_critmod.GetTable("niveau3")["libelle"];
          string libelle_n4 = (string)t_critmod.GetTable("niveau4")["libelle"];
          return new string[] { code_modele, libelle_n1, libelle_n2, libelle_n3, libelle_n4 };
        }
      }
      /// <summary>
      /// Returns two nullable ints: first the coderef of the model, then the coderef stored on
      /// critmod itself.
      /// </summary>
      public object[] CodeRef
      {
        get
        {
          TClassTable t_critmod = _ts_critmod.GetTable("critmod");
          //Récupération du code du modèle
          int? coderef_modele = (int?)t_critmod.GetTable("modele")["coderef"];
          //Récupération du code_ref de la couleur
          int? coderef_couleur = (int?)t_critmod["coderef"];
          return new object[] { coderef_modele, coderef_couleur };
        }
      }

      /// <summary>
      /// The size label is read from the libtaille table attached by AddCritmod.
      /// </summary>
      public string Taille
      {
        get
        {
          string libelle = (string)_ts_critmod.GetTable("libtaille")["libelle"];
          return libelle;
        }
      }

      public void Delete()
      {
        _ts_critmod.Delete();
      }
    }

    private class Ref_TS_Suivis : TRefTable
    {
      public Ref_TS_Suivis()
        : base("ts_suivis")
      {
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
          // Each new record starts with today's date, without time, as its creation date, which
          // satisfies check 3 of ListCheckData unless it is cleared.
          e.Parent["datecreation"] = DateTime.Now.Date;

          // Attaches the ts_critmod child collection that AddCritmod fills and GetReferences
          // walks.
          new TClassTables(e.Parent, new Ref_TS_CritMod());
        };
      }
    }
    #endregion

    #region Critmod
    private class Ref_TS_CritMod : TRefTable
    {
      public Ref_TS_CritMod()
        : base("ts_critmod")
      {
        TypeInsWrite = RepMetier.TypeInsWrite.InsOnlyWrite;
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          new TClassTable(e.Parent, new Ref_CritMod());
          new TClassTable(e.Parent, new Ref_LibTaille());
        };
      }
    }
    private class Ref_CritMod : TRefTable
    {
      public Ref_CritMod()
        : base("critmod")
      {
        TypeRW = TypeRW.Write;
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          // All columns are first set to read, then only the key, the four level keys and coderef
          // are set to write. Ref_Modele, Ref_Niveau and Ref_LibTaille follow the same pattern
          // with their own columns.
          e.Parent.Comportement.ForceAll(TypeRW.Read);
          e.Parent.Comportement.Force(TypeRW.Write, "no_critmod", "no_niveau1", "no_niveau2", "no_niveau3", "no_niveau4", "coderef");
          new TClassTable(e.Parent, new Ref_Modele());
          // Ref_Niveau builds the table names niveau1 to niveau4, which match the names
          // Reference.InfoModele passes to GetTable.
          new TClassTable(e.Parent, new Ref_Niveau(1));
          new TClassTable(e.Parent, new Ref_Niveau(2));
          new TClassTable(e.Parent, new Ref_Niveau(3));
          new TClassTable(e.Parent, new Ref_Niveau(4));
        };
      }
    }
    private class Ref_Modele : TRefTable
    {
      public Ref_Modele()
        : base("modele")
      {
        TypeRW = TypeRW.Write;
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          e.Parent.Comportement.ForceAll(TypeRW.Read);
          e.Parent.Comportement.Force(TypeRW.Write, "no_modele", "code_modele", "coderef");
        };
      }
    }
    private class Ref_Niveau : TRefTable
    {
      /// <summary>
      /// The byte is appended to both the table name and its key column, so 3 gives table niveau3
      /// with key no_niveau3.
      /// </summary>
      public Ref_Niveau(byte no)
        : base("niveau" + no.ToString())
      {
        TypeRW = TypeRW.Write;
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          e.Parent.Comportement.ForceAll(TypeRW.Read);
          e.Parent.Comportement.Force(TypeRW.Write, "no_niveau" + no.ToString(), "libelle");
        };
      }
    }
    private class Ref_LibTaille : TRefTable
    {
      public Ref_LibTaille()
        : base("libtaille")
      {
        TypeRW = TypeRW.Write;
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          e.Parent.Comportement.ForceAll(TypeRW.Read);
          e.Parent.Comportement.Force(TypeRW.Write, "no_libtaille", "libelle");
        };
      }
    }
    #endregion

    public List<Reference> GetReferences()
    {
      List<Reference> result = new List<Reference>();
      // One Reference is built for each row yielded by A_Afficher on the ts_critmod collection, in
      // that order.
      foreach (var tpi_vte in _SuiviService.GetTables("ts_critmod").A_Afficher)
      {
        Reference tspref = new Reference(this, tpi_vte);
        result.Add(tspref);
      }
      return result;
    }

    public static MetierSuiviService LoadFromSuiviService(ContexteMetier Contexte, long no_ts_suivis)
    {
      MetierSuiviService ts = new MetierSuiviService();
      ts.Load(Contexte, new[]{new ChampWhere("ts_suivis", 
        string.Format("ts_suivis.no_ts_suivis = {0}", no_ts_suivis))});
      return ts;
    }

    [ErreurAttribut(
        @"1 : La saisie d'un client est obligatoire
2 : le type de service est obligatoire
3 : la date de création est oubligatoire
4 : Le magasin n'est pas définie
5 : le service n'est pas suivi")]
    public override List<int> ListCheckData(ContexteMetier ContexteMetier)
    {
      // Codes are appended in checking order, so a record missing its client and store gives [1,
      // 4]; an empty list means the data is valid.
      List<int> result = new List<int>();

      if (_SuiviService["no_membre"] == null)
      {
        result.Add(1);
      }
      if (_SuiviService["no_ts_params"] == null)
      {
        result.Add(2);
      }
      else
      {
        // Checks the old value under "no_ts_params"; when it is null or differs the service type is
        // reloaded and its tracking flag is tested.
        if (_SuiviService.GetOldValue("no_ts_params") == null || (long)_SuiviService["no_ts_params"] != (long)_SuiviService.GetOldValue("no_ts_params"))
        {
          // Code 5 is tested only when the type is new or changed, so edits that keep the same
          // type skip loading the service type.
          MetierTicketService mts = MetierTicketService.LoadFromTicketService(ContexteMetier, GetTSSuivieNoTSParams().ToString());
          if (!mts.InfoService.Suivi)
          {
            result.Add(5);
          }
        }
      }
      if (_SuiviService["datecreation"] == null)
      {
        result.Add(3);
      }
      if (_SuiviService["no_magasin"] == null)
      {
        result.Add(4);
      }

      return result;
    }

    /// <summary>
    /// Applies the same dates to every id in turn. Each id string goes through Convert.ToInt64, so
    /// a non-numeric entry throws FormatException and stops the loop, while records processed
    /// earlier stay saved.
    /// </summary>
    public static void ChangeEtat(ContexteMetier ContexteMetier, string[] No_Ts_suivis, DateTime? dateenvoie = default(DateTime?), DateTime? dateretour = default(DateTime?), DateTime? daterecuperation = default(DateTime?))
    {
      foreach (var nots in No_Ts_suivis)
      {
        ChangeEtat(ContexteMetier, Convert.ToInt64(nots), dateenvoie, dateretour, daterecuperation);
      }
    }

    public static void ChangeEtat(ContexteMetier ContexteMetier, long No_Ts_suivi, DateTime? dateenvoie = default(DateTime?), DateTime? dateretour = default(DateTime?), DateTime? daterecuperation = default(DateTime?))
    {
      // Only non-null arguments are applied, in send, return, pickup order. Because the cascading
      // setters fill only empty stages, an explicit send date passed together with a return date
      // is kept.
      MetierSuiviService suivi = MetierSuiviService.LoadFromSuiviService(ContexteMetier, No_Ts_suivi);
      if (dateenvoie != null) suivi.SetTSSuivieDateEnvoie(dateenvoie.Value);
      if (dateretour != null) suivi.SetTSSuivieDateRetour(dateretour.Value);
      if (daterecuperation != null) suivi.SetTSSuivieDateRecuperation(daterecuperation.Value);
      // Saving runs the save handlers, so setting a return date here on a record that had none can
      // notify the client.
      suivi.Sauvegarde(ContexteMetier, false);
    }
  }
}
