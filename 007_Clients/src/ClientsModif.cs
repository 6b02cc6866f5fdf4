using System.Windows.Forms;

namespace Clients
{
    /// <summary>
    /// The client (family) record panel. The member panel shares its rule on the RGPD
    /// authorisations: a field the station's parameters do not authorise is disabled.
    /// </summary>
    public partial class ClientsModif : TemplateRecord.RecordMetier
    {
        /// <summary>
        /// Enables the controls of a personal-data field when its authorisation parameter
        /// (AutorisationRGPD...) is on. A parameter never set leaves the field authorised.
        /// </summary>
        public static void EnableParametre(string Parametre, params Control[] Controles)
        {
            var p = global::Parametre.CurrentUser.Params;
            string valeur = p?.GetString(Parametre);
            bool autorise = string.IsNullOrEmpty(valeur) || p.GetBool(Parametre);
            foreach (var c in Controles)
                if (c != null) c.Enabled = autorise && c.Enabled;
        }
    }
}
