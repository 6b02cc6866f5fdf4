using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier.Util;
using TemplateObjet;

namespace norteRo.Metier.Vente
{
  public partial class MetierTicketService
  {
    ReferenceMetier _ReferenceMetier;

    /// <summary>
    /// The receipt of the sale itself printed as a ticket of service (no service record): whether
    /// it is the till's receipt, the store and till it comes from, and whether the till is in
    /// school mode (the print is then marked as a specimen).
    /// </summary>
    public MetierTicketService(bool TicketCaisse, string No_Magasin, string Caisse, bool ModeEcole)
      : this()
    {
      this.TicketCaisse = TicketCaisse;
      this.No_Magasin = No_Magasin ?? "";
      this.Caisse = Caisse ?? "";
      this.ModeEcole = ModeEcole;
    }

    public bool TicketCaisse { get; private set; }
    public string No_Magasin { get; private set; } = "";
    public string Caisse { get; private set; } = "";
    public bool ModeEcole { get; private set; }

    /// <summary>The reference of the service record (written through the context that synchronises it).</summary>
    public ReferenceMetier GetReferenceMetier()
    {
      if (_ReferenceMetier == null)
        _ReferenceMetier = new ReferenceMetier("TicketService", IsLoaded ? (long?)GetTicketServiceNoTSParams() : null, this);
      return _ReferenceMetier;
    }

    public TicketServiceParams GetTicketServiceParams() => new TicketServiceParams(this);

    /// <summary>
    /// Sets up a message generated for the service: it comes from the service record, and takes
    /// the title of the service as its text when it has none.
    /// </summary>
    public void InitGenerationMessage(TTMessageMetier Message)
    {
      Message.SetOrigine("ts_params", GetReferenceMetier().No);
      if (Message.GetMessage().Trim() == "")
        Message.SetMessage(InfoService.Titre);
    }

    /// <summary>The parameters of a service as the messages generated for it use them.</summary>
    public class TicketServiceParams
    {
      readonly MetierTicketService _Service;

      public TicketServiceParams(MetierTicketService Service)
      {
        _Service = Service;
      }

      public MetierTicketService GetMetierParams() => _Service;

      /// <summary>
      /// Records on the service the last message created for it (ts_params.no_ttmessage), through
      /// the context that synchronises the service.
      /// </summary>
      public void UpdateCreationTTMessage(ReferenceMetier Message)
      {
        ReferenceMetier service = _Service.GetReferenceMetier();
        if (service.No == null)
          throw new InvalidOperationException("Service sans numéro");
        service.GetContexte().SqlList<long>("UPDATE ts_params SET no_ttmessage = {0}, t_lastmodif = now() WHERE no_ts_params = {1} RETURNING no_ts_params",
          Message.No, service.No.Value);
      }
    }

    public partial class cInfoService
    {
      /// <summary>Weighings the customer is told of (a sale integrated from another site carries them).</summary>
      public List<string> NotifyPesees = new List<string>();

      /// <summary>A copy of the options (changes to it leave these alone).</summary>
      public cInfoService Clone() => SerializableXml<cInfoService>.LoadFromXML(ToXml());
    }
  }
}
