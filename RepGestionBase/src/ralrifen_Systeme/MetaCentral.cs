using System;
using System.Collections.Generic;
using RepGestionBase;

namespace ralrifen_Systeme
{
    /// <summary>
    /// Tags of the central data (MetaCentral): an object shared between sites carries in its
    /// "tagmeta" column the tag of the site (licence) that created it: "LICENCEID:no" for master
    /// data keyed by their number, "LICENCEID:Kkeytlr" for documents keyed by their keytlr.
    /// Importing a tagged object looks it up by tag to find the local number. Tags are kept in
    /// lower case (every setter of a tagmeta column lowers it), so they are built and compared so.
    /// </summary>
    public static partial class MetaCentral
    {
        /// <summary>Separator between the licence and the key in a tag.</summary>
        public const string Separateur = ":";
        /// <summary>Mark of a tag keyed by keytlr.</summary>
        public const string MarqueKeytlr = "K";

        /// <summary>What an import takes from the central data.</summary>
        public partial class MetaComportement
        {
            /// <summary>Store codes the import is limited to (null or empty: every store).</summary>
            public List<string> Magasins;
            /// <summary>Apply to every store even when the document names one.</summary>
            public bool ForceAllMagasin;
            /// <summary>Prefix added to the codes of the imported objects.</summary>
            public string Prefix = "";
            /// <summary>Check the categories 1 to 4, the levels 1 to 4 and the classification of imported models.</summary>
            public bool TestCat1, TestCat2, TestCat3, TestCat4;
            public bool TestNiv1, TestNiv2, TestNiv3, TestNiv4;
            public bool Testclassif;
        }

        /// <summary>State of the exchange with one server: its licence, what to import, last document tag seen.</summary>
        public partial class EtatServeur
        {
            public string ServeurLicenceID = "";
            public MetaComportement MetaComportement = new MetaComportement();
            public string TagMouvement;
        }

        /// <summary>Licence of this site (empty when the program runs without licence).</summary>
        public static string GetLicenceID(ContexteMetier ContexteMetier)
        {
            return ContexteMetier?.IOLicence?.LicenceID ?? "";
        }

        /// <summary>Tag of an object of number No created by the site LicenceID.</summary>
        public static string GetTag(long? No, string LicenceID)
        {
            return ((LicenceID ?? "") + Separateur + No).ToLower();
        }

        /// <summary>Tag of a document of key Keytlr created by the site LicenceID.</summary>
        public static string GetTagKeyTlr(long Keytlr, string LicenceID)
        {
            return ((LicenceID ?? "") + Separateur + MarqueKeytlr + Keytlr).ToLower();
        }

        /// <summary>Start of every tag of the site LicenceID (for a LIKE 'start%').</summary>
        public static string GetTagLike(string LicenceID)
        {
            return ((LicenceID ?? "") + Separateur).ToLower();
        }

        /// <summary>True when the tag is set.</summary>
        public static bool TagExiste(string Tag)
        {
            return !string.IsNullOrEmpty(Tag);
        }

        /// <summary>Keytlr of a document tag of the site LicenceID (null when the tag is not one).</summary>
        public static long? GetKeytlr(string Tag, string LicenceID)
        {
            string debut = GetTagLike(LicenceID) + MarqueKeytlr;
            long keytlr;
            if (Tag != null && Tag.StartsWith(debut, StringComparison.OrdinalIgnoreCase) && long.TryParse(Tag.Substring(debut.Length), out keytlr))
                return keytlr;
            return null;
        }

        /// <summary>
        /// Local number (no_table) of the row of Table tagged Tag, else null; when a tag is given
        /// but no row carries it and Message is given, Message (formatted with the tag) goes to the
        /// log as a warning (every caller goes on with null: default collection, reception without
        /// order...).
        /// </summary>
        public static long? GetNoInterne(ContexteMetier ContexteMetier, string Tag, string Table, string Message)
        {
            long? no = null;
            if (TagExiste(Tag))
            {
                foreach (long n in ContexteMetier.SqlList<long>("SELECT no_" + Table + " FROM " + Table + " WHERE tagmeta = {0} LIMIT 1", Tag.Trim().ToLower()))
                    no = n;
            }
            if (no == null && TagExiste(Tag) && !string.IsNullOrEmpty(Message))
                ContexteMetier.Logs.Warning(Message, Tag);
            return no;
        }

        /// <summary>Same as GetNoInterne for documents (keyed by keytlr tags).</summary>
        public static long? GetNoInterneKeytlr(ContexteMetier ContexteMetier, string Tag, string Table, string Message)
        {
            return GetNoInterne(ContexteMetier, Tag, Table, Message);
        }

        /// <summary>Tag of the last document (greatest keytlr) imported from the site LicenceID.</summary>
        public static string MaxTagMouvement(ContexteMetier ContexteMetier, string LicenceID)
        {
            long? max = null;
            foreach (string table in new[] { "entcde", "entmvt" })
                foreach (string tag in ContexteMetier.SqlList<string>("SELECT tagmeta FROM " + table + " WHERE tagmeta LIKE {0}", (GetTagLike(LicenceID) + MarqueKeytlr).ToLower() + "%"))
                {
                    long? k = GetKeytlr(tag, LicenceID);
                    if (k.HasValue && (max == null || k > max)) max = k;
                }
            return max.HasValue ? GetTagKeyTlr(max.Value, LicenceID) : null;
        }
    }
}
