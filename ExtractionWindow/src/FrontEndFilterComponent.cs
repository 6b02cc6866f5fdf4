using System.ComponentModel;
using Filters;
using LienSGBDM;
using RepClient;
using RepGestionSQL;

namespace ExtractionWindow
{
    /// <summary>
    /// Filter component of the program's windows ("filtrage en FO"): reads through the program's
    /// connection pool (SGBDM.ListeConnexions) with the current user's parameters, and carries the
    /// filters forced on the user's session (UserParams.XmlFilter): FilterQuery(sql) then
    /// SQLFilter gives the condition that limits the query to the rows the user may see.
    /// </summary>
    public partial class FrontEndFilterComponent : UserFilterComponent
    {
        public FrontEndFilterComponent()
            : base(SGBDM.ListeConnexions, Parametre.CurrentUser.Params, Parametre.CurrentUser.Params.XmlFilter ?? "", (IContainer)null)
        {
        }

        public override RepStream GetRepLink()
        {
            return SGBDM.Replicateur;
        }
    }
}
