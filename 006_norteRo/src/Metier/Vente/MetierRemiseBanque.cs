/*
 * Models a bank remittance header stored in the entremisebanque table and links a list of
 * remisebanque rows to it. Callers set the account, date, code and label through the accessors and
 * may assign NoRemiseBanques. During save, before commit, those row ids are sent to the replicator
 * as one mass update on remisebanque, keyed by this header's principal field. ListCheckData
 * reports a missing account, date or label, and LoadMetierRemiseBanque fills an instance from one
 * header id.
 */
using System;
using System.Collections.Generic;
using RepMetier;
using LoadResources;
using RepGestionSQL;
using RepGestionBase.Replication;
using ralrifen_Systeme;
using RepGestionBase;
using torbeZo;
using TemplateObjet;
using Newtonsoft.Json;
using IOLicence;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Client;

namespace norteRo.Metier.Vente
{
  public class MetierRemiseBanque : CMetier
  {
    public MetierRemiseBanque()
    {
      TransactionClient = true;
      RepPriorities = RepCommon.Constantes.RepPriorities.Preferential;

      // Runs inside the save transaction, so the replicator instructions are sent before the
      // header is committed. The instruction list is sent even when no row ids were set; in that
      // case it is empty.
      EvApresSauvegardeAvantCommit += delegate (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
      {
        Instructions ListeInstructions = new Instructions();
        if ((NoRemiseBanques != null) && (NoRemiseBanques.Count > 0))
        {
          ListeInstructions.Add(new InstructionUpdateMasse("remisebanque", new Field[] { GetPrincipalMagicField("no_entremisebanque") }, NoRemiseBanques));
        }
        e.ContexteMetier.SendToReplicateur(1, ListeInstructions, RepPriorities);
      };
    }

    TClassTable _EntRemiseBanque;
    protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
    {
      _EntRemiseBanque = new TClassTable(Parent, new Ref_EntRemiseBanque(), ContexteCMetier);
      return new[] { _EntRemiseBanque };
    }
    #region remises en banque
    /// <summary>
    /// The list is kept in the table object under the remisebanque key. Reading is internal, so
    /// only this assembly reads the ids, as the save handler does.
    /// </summary>
    public List<string> NoRemiseBanques
    {
      internal get { return (List<string>)_EntRemiseBanque["remisebanque"]; }
      set { _EntRemiseBanque["remisebanque"] = value; }
    }
    #endregion

    #region Accesseur
    public long? NoEntRemiseBanque
    {
      get { return (long?)_EntRemiseBanque["no_entremisebanque"]; }
    }
    public long? NoCompteBanque
    {
      get { return (long?)_EntRemiseBanque["no_comptebanque"]; }
      set { _EntRemiseBanque["no_comptebanque"] = value; }
    }
    public DateTime? Date
    {
      get { return (DateTime?)_EntRemiseBanque["date"]; }
      // Only the day part is kept, so a value at 14:30 is stored as midnight of the same day.
      set { if (value.HasValue) _EntRemiseBanque["date"] = value.Value.Date; else _EntRemiseBanque["date"] = null; }
    }

    public string CodeRemise
    {
      get { return (string)_EntRemiseBanque["code_remise"]; }
      // The value must not be null, because Trim is called on it. Input " AB12 " is stored as
      // "ab12"; Libelle follows the same rule.
      set { _EntRemiseBanque["code_remise"] = value.Trim().ToLower(); }
    }

    public string Libelle
    {
      get { return (string)_EntRemiseBanque["libelle"]; }
      set { _EntRemiseBanque["libelle"] = value.Trim().ToLower(); }
    }
    #endregion

    #region Loads
    public static MetierRemiseBanque LoadMetierRemiseBanque(ContexteMetier Contexte, long no_entremisebanque)
    {
      MetierRemiseBanque mtb = new MetierRemiseBanque();
      // The id is formatted into the where clause on entremisebanque.no_entremisebanque, so the
      // header is selected by that id alone.
      mtb.Load(Contexte, new[] { new ChampWhere("entremisebanque", string.Format("entremisebanque.no_entremisebanque = {0}", no_entremisebanque)) });
      return mtb;
    }
    #endregion

    [ErreurAttribut(
        @"1 : Aucun compte de banque rélié
                         2 : la date n'est pas définie
                         3 : Le libellé n'est pas saisie")]
    public override List<int> ListCheckData(ContexteMetier ContexteMetier)
    {
      // Each failed rule adds its code independently, so a record missing everything yields [1, 2,
      // 3], and an empty list means the data passes.
      List<int> result = new List<int>();

      // Codes 1, 2 and 3 are checked here.
      if (NoCompteBanque == null)
      {
        result.Add(1);
      }
      if (Date == null)
      {
        result.Add(2);
      }
      if (string.IsNullOrEmpty(Libelle))
      {
        result.Add(3);
      }

      return result;
    }

    private class Ref_EntRemiseBanque : TRefTable
    {
      public Ref_EntRemiseBanque()
        : base("entremisebanque")
      {
        // No extra behavior is attached at construction; this reference only binds the
        // entremisebanque table.
        EvConstruction += delegate (object sender, EventArgsConstruction e)
        {
        };
      }
    }
  }
}
