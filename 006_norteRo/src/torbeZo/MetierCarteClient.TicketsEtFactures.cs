using System;

namespace torbeZo
{
    public partial class MetierCarteClient
    {
        /// <summary>
        /// The club the card belongs to, as the receipts of the till print it: the web site where
        /// the holder of a prepaid card follows his balance (user parameter ParamsClubWebSitePrepaye).
        /// </summary>
        public class Club
        {
            readonly string _WebSitePrepaye;

            public Club(string WebSitePrepaye)
            {
                _WebSitePrepaye = WebSitePrepaye ?? "";
            }

            public string GetWebSitePrepaye() => _WebSitePrepaye;
        }

        /// <summary>The member has an e-mail address (receipts and invoices can be mailed to him).</summary>
        public bool IsMail
        {
            get
            {
                string mail = GetMembreMail1().Trim();
                return IsMembre() && mail.Length > 2 && mail.IndexOf('@') > 0 && mail.IndexOf('@') < mail.Length - 1;
            }
        }

        /// <summary>
        /// An invoice can be made out to the member: he has a name (or a company name) and the
        /// address of his family (first line, postcode and town).
        /// </summary>
        public bool IsFacture()
        {
            if (!IsMembre())
                return false;
            bool nom = GetMembreNom().Trim() != "" || GetMembreRaisonSocial().Trim() != "";
            return nom && GetMembreAdresse1().Trim() != "" && GetMembreCodePostal().Trim() != "" && GetMembreVille().Trim() != "";
        }

        /// <summary>The family (customer) of the card's member; null when the card has no member.</summary>
        public long? GetCarteClientFamilleClient() => IsMembre() ? Long(M("no_familleclient")) : null;

        public Club GetClub() => new Club(Parametre.CurrentUser.Params.GetString("ParamsClubWebSitePrepaye"));
    }
}
