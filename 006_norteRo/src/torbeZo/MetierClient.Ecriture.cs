using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace torbeZo
{
    /// <summary>
    /// The customer as it is written: the member (membre) with his client family
    /// (familleclient: creation date, store) and the family's address (adresses), read and written
    /// with him (a new family and address are inserted before him and he takes their numbers),
    /// his cards, their codes and his mailing lists (MetierMembre.CartesEtDiffusions).
    /// </summary>
    public partial class MetierClient
    {
        TClassTable _FamilleClient;
        TClassTable _Adresses;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            TClassTable[] ret = base.NewClass(Parent, ContexteCMetier);
            _FamilleClient = new TClassTable(LigneMembre, new TRefTable("familleclient"), ContexteCMetier);
            _Adresses = new TClassTable(_FamilleClient, new TRefTable("adresses"), ContexteCMetier);
            return ret;
        }

        #region Chargement / création

        /// <summary>
        /// The customer whose card has this code (else whose card has this number); an empty
        /// customer (no member number) when there is none.
        /// </summary>
        public static new MetierClient LoadCode(ContexteMetier Contexte, string Code)
        {
            long? no = NoMembreDuCode(Contexte, Code);
            return no == null ? new MetierClient() : LoadFromClient(Contexte, no.Value);
        }

        /// <summary>The first live customer of this e-mail address; an empty customer when there is none.</summary>
        public static new MetierClient LoadMail(ContexteMetier Contexte, string Mail)
        {
            string mail = (Mail ?? "").Trim();
            List<long> nos = mail == "" ? new List<long>() : Contexte.SqlList<long>(
                "SELECT no_membre FROM membre WHERE lower(mail) = lower({0}) AND quarantaine = 0 ORDER BY no_membre LIMIT 1", mail);
            return nos.Count == 0 ? new MetierClient() : LoadFromClient(Contexte, nos[0]);
        }

        /// <summary>
        /// A new customer, head of a new client family created today in the store of the context,
        /// with an address in the default country (all written by the next Sauvegarde).
        /// </summary>
        public static new MetierClient CreateClient(ContexteMetier Contexte)
        {
            var ret = new MetierClient();
            ret.SetMembreSexe(Sexe.NonDefini);
            ret.SetMembreChef(true);
            ret.SetFamilleClientDateCreate(DateTime.Now);
            if (long.TryParse(Convert.ToString(Contexte.RepNoMagasin), out long magasin) && magasin != 0)
                ret.SetFamilleClientNoMagasin(magasin);
            if (long.TryParse(Contexte.UserParams?.LocalComportement?.PaysDefaut ?? "", out long pays) && pays != 0)
                ret.SetAdressesNoPays(pays);
            return ret;
        }

        #endregion

        /// <summary>The live members of the client's family ("NOM Prénom"), the head first.</summary>
        public List<string> GetMembresFamille(ContexteMetier Contexte)
        {
            return Contexte.SqlList<string>("SELECT trim(COALESCE(nom, '') || ' ' || COALESCE(prenom, '')) FROM membre WHERE no_familleclient = {0} AND quarantaine = 0 ORDER BY chef DESC, no_membre",
                GetFamilleClientNoFamilleClient() ?? -1L);
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> ret = base.ListCheckData(ContexteMetier);
            // A customer without a family gets a new one, written with him.
            if (_FamilleClient.IsCreation)
            {
                if (_FamilleClient["date_create"] == null) SetFamilleClientDateCreate(DateTime.Now);
                ret.Remove(9);
            }
            return ret;
        }

        #region Accès

        // The values given are read back by the getters of the customer as read (_Lu).
        void Membre(string Colonne, object Valeur) { LigneMembre[Colonne] = Valeur; _Lu[Colonne] = Valeur; }
        void Famille(string Colonne, object Valeur) { _FamilleClient[Colonne] = Valeur; _Lu[Colonne] = Valeur; }
        void Adresse(string Colonne, object Valeur) { _Adresses[Colonne] = Valeur; _Lu[Colonne] = Valeur; }
        static string Nettoie(string s) => (s ?? "").Trim();

        public long? GetFamilleClientNoFamilleClient()
        {
            object no = _FamilleClient["no_familleclient"] ?? LigneMembre["no_familleclient"];
            return no == null ? (long?)null : Convert.ToInt64(no);
        }

        /// <summary>Creation date of the client family (DateTime.MinValue when none).</summary>
        public DateTime GetFamilleClientDateCreate() => _FamilleClient["date_create"] == null ? DateTime.MinValue : Convert.ToDateTime(_FamilleClient["date_create"]);
        public string GetAdressesTel1() => Convert.ToString(_Adresses["tel1"]) ?? "";
        public string GetAdressesFax() => Convert.ToString(_Adresses["fax"]) ?? "";

        public void SetFamilleClientDateCreate(DateTime Date) => Famille("date_create", Date);
        public void SetFamilleClientNoMagasin(long No_Magasin) => Famille("no_magasin", No_Magasin);
        public void SetFamilleClientLibelle(string s) => Famille("libelle", Nettoie(s));

        public void SetMembreRaisonSocial(string s) => Membre("raisonsociale", Nettoie(s));
        public void SetMembreTVAIntra(string s) => Membre("tva_intra", Nettoie(s));
        public void SetMembreNAF(string s) => Membre("code_naf", Nettoie(s));
        public void SetMembreSIRET(string s) => Membre("siret", Nettoie(s));
        /// <summary>The password of the customer's web account, as given (a hash).</summary>
        public void SetMembreMotDePasse(string s) => LigneMembre["motdepasse"] = s ?? "";

        public void SetAdressesAdresse1(string s) => Adresse("adresse1", Nettoie(s));
        public void SetAdressesAdresse2(string s) => Adresse("adresse2", Nettoie(s));
        public void SetAdressesAdresse3(string s) => Adresse("adresse3", Nettoie(s));
        public void SetAdressesCodePostal(string s) => Adresse("code_postal", Nettoie(s));
        public void SetAdressesVille(string s) => Adresse("ville", Nettoie(s));
        public void SetAdressesNoPays(long No_Pays) => Adresse("no_pays", No_Pays);
        public void SetAdressesTel1(string s) => Adresse("tel1", Nettoie(s));
        public void SetAdressesFax(string s) => Adresse("fax", Nettoie(s));

        #endregion
    }
}
