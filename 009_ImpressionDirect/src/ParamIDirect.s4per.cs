using System;
using TemplateObjet.ParamsControl;

namespace ImpressionDirect
{
    public partial class ParamIDirect
    {
        /// <summary>
        /// (s4per) Port of the customer display (empty: none); env POLARIS_PORT_AFFICHEUR gives
        /// the default.
        /// </summary>
        public Port.TOptionPort PortAfficheur = Environment.GetEnvironmentVariable("POLARIS_PORT_AFFICHEUR") ?? "";

        /// <summary>(s4per) Port of the cheque printer (empty: cheques are not printed).</summary>
        public PortImprimante PortCheque = Environment.GetEnvironmentVariable("POLARIS_PORT_CHEQUE") ?? "";

        /// <summary>(s4per) Port of the till journal roll (empty: no journal is printed).</summary>
        public PortImprimante PortBand = Environment.GetEnvironmentVariable("POLARIS_PORT_BANDE") ?? "";

        /// <summary>(s4per) Print a ticket for each internal prepaid card sold.</summary>
        public bool EditeTicketCP_Carte;

        /// <summary>(s4per) Reads the ports of the till's devices from the station's parameter values.</summary>
        public void AppliquerCaisse(IParamsValues Valeurs)
        {
            PortAfficheur = Valeurs.GetString("PortAfficheur") ?? "";
            PortCheque = Valeurs.GetString("PortCheque") ?? "";
            PortBand = Valeurs.GetString("PortBand") ?? "";
            EditeTicketCP_Carte = Valeurs.GetBool("EditeTicketCP_Carte");
        }
    }
}
