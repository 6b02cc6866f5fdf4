using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using logger.Chiffrement;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// NF525 signature of a sale document just written in the same batch (invoice:
    /// table facture, duplicate: table duplicata). The signed text joins the document's values
    /// (PEMUtils.CalculChaineASigner, ',') with "O"/"N" (first document of its chain or not) and
    /// the signature of the previous document of the same chain; the row's column signature gets
    /// "O|N \t previous signature \t signature".
    ///
    /// Without the signing key (Signature.Cle null: the hidden resource Polaris.logs.key is not in
    /// this repository) the instruction fails, so the whole batch that writes the document is
    /// cancelled: no document is left unsigned.
    /// </summary>
    public partial class InsSignerVente : Instruction
    {
        public readonly MagicField Cle;

        /// <summary>The values of each table that are signed, in order (the chain: previous rows of the same table).</summary>
        static readonly Dictionary<string, string[]> Colonnes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "facture", new[] { "montantpartaux", "pvtttc", "pvtht", "datecreation", "codefsoc", "annee", "codefacture", "type", "sens" } },
            { "duplicata", new[] { "no_facture", "ticket", "type_impression", "heure", "no_rev_user", "version" } },
        };

        public InsSignerVente(string Table, MagicField Cle) : base(Table)
        {
            this.Cle = Cle;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            if (!Colonnes.TryGetValue(Table, out var cols))
                throw new logger.UEG_Exception(logger.ErrorsLibrary.SignatureNF525Impossible, LoadResources.LoadPack.StringFormat("Signature NF525 : table {0} non signée", Table));
            var key = Signature.Cle;
            if (key == null)
                throw new logger.UEG_Exception(logger.ErrorsLibrary.SignatureNF525Impossible,
                    LoadResources.LoadPack.StringFormat("Signature NF525 impossible : la clé de signature ({0}) est absente, le document n'est pas enregistré", Signature.NomRessourceCle));
            long no = Convert.ToInt64(Cle.GetValeur(), CultureInfo.InvariantCulture);
            var valeurs = new List<string>();
            using (var cmd = X.Commande("SELECT " + string.Join(", ", cols) + " FROM " + Table + " WHERE no_" + Table + " = " + no))
            using (var r = cmd.ExecuteReader())
            {
                if (!r.Read())
                    throw new logger.UEG_Exception(logger.ErrorsLibrary.SignatureNF525Impossible, LoadResources.LoadPack.StringFormat("Signature NF525 : document {0} introuvable", no));
                for (int i = 0; i < cols.Length; i++)
                    valeurs.Add(Valeur(r.GetValue(i)));
            }
            string precedente = null;
            using (var cmd = X.Commande("SELECT signature FROM " + Table + " WHERE no_" + Table + " <> " + no + " AND signature IS NOT NULL AND signature <> '' ORDER BY no_" + Table + " DESC LIMIT 1"))
            {
                object o = cmd.ExecuteScalar();
                if (o != null && !(o is DBNull))
                    precedente = Convert.ToString(o).Split('\t').ElementAtOrDefault(2);
            }
            string premier = precedente == null ? "O" : "N";
            valeurs.Add(premier);
            valeurs.Add(precedente ?? "");
            string sig = logger.Chiffrement.Base64URLExtension.ToBase64UrlString(key.Signer(logger.Chiffrement.PEMUtils.CalculChaineASigner(',', valeurs.ToArray())));
            X.MettreAJour(Table, new[] { new Field("signature", premier + "\t" + (precedente ?? "") + "\t" + sig) },
                cmd => "no_" + Table + " = " + no);
        }

        static string Valeur(object v)
        {
            if (v == null || v is DBNull) return "";
            if (v is DateTime d) return d.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (v is decimal m) return Signature.FormatNF525DocumentDecimal(m);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
