using System;
using System.Collections.Generic;
using RepGestionBase;

namespace torbeZo
{
    public partial class MetierClient
    {
        // A member read to be written on a document (invoice buyer): the member
        // (table membre: name, company data) and the address of his client family
        // (familleclient.no_adresses -> adresses).
        readonly Dictionary<string, object> _Lu = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public MetierClient() { }

        const string SqlClient = @"SELECT m.no_membre, m.nom, m.prenom, m.raisonsociale, m.tva_intra, m.code_naf, m.siret, m.rcs,
 a.adresse1, a.adresse2, a.adresse3, a.code_postal, a.ville, a.no_pays, a.raisonsociale AS a_raisonsociale
FROM membre AS m LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)
LEFT JOIN adresses AS a ON (a.no_adresses = fc.no_adresses) ";

        static MetierClient Lire(ContexteMetier Contexte, string Where, object Valeur)
        {
            var c = new MetierClient();
            Contexte.SQLReader(SqlClient + Where, r =>
            {
                if (r.DataReader.Read())
                    for (int i = 0; i < r.DataReader.FieldCount; i++)
                        c._Lu[r.DataReader.GetName(i)] = r.DataReader.IsDBNull(i) ? null : r.DataReader.GetValue(i);
            }, Valeur);
            // The member's row too, for the getters of MetierMembre (name, phones, mail).
            if (c._Lu.TryGetValue("no_membre", out object no) && no != null) c.Load(Contexte, new RepMetier.ChampWhere("membre", "membre.no_membre = " + Convert.ToInt64(no)));
            return c;
        }

        /// <summary>The member of that number (empty values when there is none).</summary>
        public static MetierClient LoadFromClient(ContexteMetier Contexte, long No_Membre)
        {
            return Lire(Contexte, "WHERE m.no_membre = {0}", No_Membre);
        }

        /// <summary>
        /// The head of the client family (membre.chef), or its first member when none is
        /// marked head.
        /// </summary>
        public static MetierClient LoadChefFromFamille(ContexteMetier Contexte, long No_FamilleClient)
        {
            return Lire(Contexte, "WHERE m.no_familleclient = {0} AND m.quarantaine = 0 ORDER BY m.chef DESC, m.no_membre LIMIT 1", No_FamilleClient);
        }

        string Texte(string c) => _Lu.TryGetValue(c, out object v) && v != null ? Convert.ToString(v).Trim() : "";

        /// <summary>First name and name ("Jean Dupont").</summary>
        public string GetMembreFullName() => (TemplateObjet.API.FormatString.StylePrenom(Texte("prenom")) + " " + Texte("nom").ToUpper()).Trim();
        public string GetMembreRaisonSocial() => Texte("raisonsociale");
        public string GetMembreTVAIntra() => Texte("tva_intra");
        public string GetMembreNAF() => Texte("code_naf");
        public string GetMembreSIRET() => Texte("siret");
        public string RCS => Texte("rcs");
        public string GetAdressesAdresse1() => Texte("adresse1");
        public string GetAdressesAdresse2() => Texte("adresse2");
        public string GetAdressesAdresse3() => Texte("adresse3");
        public string GetAdressesCodePostal() => Texte("code_postal");
        public string GetAdressesVille() => Texte("ville");
        public string GetAdressesRaisonSociale() => Texte("a_raisonsociale");
        public long GetAdressesNoPays() => _Lu.TryGetValue("no_pays", out object v) && v != null ? Convert.ToInt64(v) : 0L;
    }
}
