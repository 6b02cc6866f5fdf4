using System;
using TemplateObjet.ParamsControl;

namespace ImpressionDirect
{
    public partial class ParamIDirect
    {
        /// <summary>
        /// Port of the customer display (empty: none); env POLARIS_PORT_AFFICHEUR gives
        /// the default.
        /// </summary>
        public Port.TOptionPort PortAfficheur = Environment.GetEnvironmentVariable("POLARIS_PORT_AFFICHEUR") ?? "";

        /// <summary>Port of the cheque printer (empty: cheques are not printed).</summary>
        public PortImprimante PortCheque = Environment.GetEnvironmentVariable("POLARIS_PORT_CHEQUE") ?? "";

        /// <summary>Port of the till journal roll (empty: no journal is printed).</summary>
        public PortImprimante PortBand = Environment.GetEnvironmentVariable("POLARIS_PORT_BANDE") ?? "";

        /// <summary>Print a ticket for each internal prepaid card sold.</summary>
        public bool EditeTicketCP_Carte;

        /// <summary>Reads the ports of the till's devices from the station's parameter values.</summary>
        public void AppliquerCaisse(IParamsValues Valeurs)
        {
            PortAfficheur = PortDe(Valeurs, "PortAfficheur", "POLARIS_PORT_AFFICHEUR");
            PortCheque = PortDe(Valeurs, "PortCheque", "POLARIS_PORT_CHEQUE");
            PortBand = PortDe(Valeurs, "PortBand", "POLARIS_PORT_BANDE");
            EditeTicketCP_Carte = Valeurs.GetBool("EditeTicketCP_Carte");
        }

        /// <summary>A port as set in the parameter, else the environment's default ("" none).</summary>
        static string PortDe(IParamsValues Valeurs, string Parametre, string Environnement)
        {
            string v = Valeurs.GetString(Parametre);
            return !string.IsNullOrWhiteSpace(v) ? v : Environment.GetEnvironmentVariable(Environnement) ?? "";
        }
    }
}
