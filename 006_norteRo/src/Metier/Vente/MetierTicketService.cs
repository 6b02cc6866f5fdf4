/*
 * Defines a service type, stored as a ts_params row, whose display and notification options live
 * in a cInfoService object serialized as XML in the optionxml column. After each load, the XML is
 * parsed into InfoService, falling back to default options when parsing fails. The options are
 * written back as XML on variable update or through SauveXML. GestionVente loads every service
 * type that is not quarantined and indexes it by its no_critmod, so callers can look up the
 * service type attached to a critmod id.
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

namespace norteRo.Metier.Vente
{
  public partial class MetierTicketService : CMetier
  {
    public cInfoService InfoService { get { return _InfoService; } }
    cInfoService _InfoService = new cInfoService();

    public MetierTicketService()
    {
      TransactionClient = false;
      RepPriorities = RepCommon.Constantes.RepPriorities.Normal;
      EvApresLoad += delegate(object sender, ContexteMetierForLoadEventArgs e)
      {
        try
        {
          // Any exception, including a missing or malformed XML value, resets the options to
          // defaults instead of failing the load.
          _InfoService = SerializableXml<cInfoService>.LoadFromXML((string)_TicketService["optionxml"]);
        }
        catch
        {
          _InfoService = new cInfoService();
        }               
      };
      EvMiseAjourVariable += delegate(object Sender, MetierEventArgs e)
      {
        // Keeps optionxml in step with InfoService, so changes made through InfoService reach the
        // column.
        _TicketService["optionxml"] = _InfoService.ToXml();        
      };

    }
    TClassTable _TicketService;
    protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
    {
      _TicketService = new TClassTable(Parent, new Ref_TicketService(), ContexteCMetier);
      return new[] { _TicketService };
    }
    #region Accesseurs

    public string GetTicketServiceLibelle() { return (string)_TicketService["libelle"]; }
    public long? GetTicketServiceNoCritMod() { return (long?)_TicketService["no_critmod"]; }
    public long GetTicketServiceNoTSParams() { return (long)_TicketService["no_ts_params"]; }
    #endregion
    #region Modifcateurs
    public void SetTicketServiceLibelle(string Libelle) { _TicketService["libelle"] = Libelle.Trim().ToLower(); }
    public void SetTicketServiceNoCritMod(long? No_CritMod) { _TicketService["no_critmod"] = No_CritMod; }
    #endregion

    #region Referecne
    private class Ref_TicketService : TRefTable
    {
      public Ref_TicketService()
        : base("ts_params")
      {
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
          e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
        };
      }
    }
    #endregion

    public class GestionVente
    {
      /// <summary>
      /// Ids are collected first, then each service type is loaded with its own query. Run this
      /// once per instance: keys go through Dictionary.Add, so a second call, or two active service
      /// types sharing a no_critmod, throws ArgumentException.
      /// </summary>
      public void Load(ContexteMetier ContextMetier)
      {
        List<long> listnots = new List<long>();
        ContextMetier.SQLReader("SELECT no_ts_params FROM ts_params", data => { listnots.Add(data.DataReader.GetInt64(0)); });

        foreach (long nots in listnots)
        {
          MetierTicketService mts = MetierTicketService.LoadFromTicketService(ContextMetier, nots.ToString());
          // A deleted service (in quarantine) leaves its reference to the one that replaced it.
          if (Convert.ToInt32(mts._TicketService["quarantaine"]) != 0) continue;
          _DicMetierTicketService.Add((long)mts.GetTicketServiceNoCritMod(), mts);
        }

      }
      Dictionary<long, MetierTicketService> _DicMetierTicketService = new Dictionary<long, MetierTicketService>();
      public bool IsService(long No_CritMod)
      {
        return _DicMetierTicketService.ContainsKey(No_CritMod);
      }
      /// <summary>
      /// Returns null for a no_critmod with no active service type, the same case in which
      /// IsService returns false.
      /// </summary>
      public MetierTicketService GetMetierTicketService(long No_CritMod)
      {
        if (_DicMetierTicketService.ContainsKey(No_CritMod))
        {
          return _DicMetierTicketService[No_CritMod];
        }
        return null;
      }
    }

    public partial class cInfoService : SerializableXml<cInfoService>
    {
      public string Titre = "";
      public string[] TextTicket = new string[] { };
      public bool DemanderUneDate = false;
      public bool Suivi = false;
      public bool SMS = false;
      public bool Email = false;
      /// <summary>
      /// Values below 1 are raised to 1 on read and stored that way, so 0 or -2 reads back as 1.
      /// </summary>
      public int NombreDeCopy { get { if (_NombreDeCopy < 1) _NombreDeCopy = 1; return _NombreDeCopy; } set { _NombreDeCopy = value; } }
      int _NombreDeCopy = 1;

      public string SmsMessage = "";
    }
    [ErreurAttribut(
    @"1 : Le libellé de la saison est vide
                         2 : No_Critmod non définie")]
    public override List<int> ListCheckData(ContexteMetier ContexteMetier)
    {
      List<int> result = new List<int>();

      // Code 1 covers both null and empty labels; code 2 treats a zero no_critmod the same as a
      // missing one.
      if (GetTicketServiceLibelle() == "" || GetTicketServiceLibelle() == null)
      {
        result.Add(1);
      }
      if (_TicketService["no_critmod"] == null || (long)_TicketService["no_critmod"] == 0)
      {
        result.Add(2);
      }
      return result;
    }

    #region Accesseurs
    public void SauveXML()
    {//Hydrate les attributs dans la classe       
      _TicketService["optionxml"] = _InfoService.ToXml();
    }
    #endregion

    /// <summary>
    /// The id is a string placed directly in the where clause on ts_params.no_ts_params; callers in
    /// this code pass numeric ids through ToString.
    /// </summary>
    public static MetierTicketService LoadFromTicketService(ContexteMetier Contexte, string no_ts_params)
    {
      MetierTicketService ts = new MetierTicketService();
      ts.Load(Contexte, new[] { new ChampWhere("ts_params",
        string.Format("ts_params.no_ts_params = {0}", no_ts_params)) });
      return ts;
    }
  }
}
