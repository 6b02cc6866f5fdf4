using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ImpressionDirect;
using LienSGBDM;
using LoadResources;
using RepGestionBase;

namespace Clients
{
    /// <summary>
    /// The loyalty cards. PrintCarte prints cards on the Eltron card printer
    /// (ParamIDirect.OptionIDirect.PortEltronCarte), in EPL2: the member's title and names, the
    /// card type, and the card's code (the code the till reads) as text and as a Code 128 barcode.
    /// </summary>
    public partial class ListeCartes
    {
        /// <summary>Prints the cards of these numbers (empty entries are skipped).</summary>
        public static void PrintCarte(Form Fenetre, string[] NoCartes)
        {
            var cartes = new List<long>();
            foreach (var s in NoCartes ?? new string[0])
                if (long.TryParse((s ?? "").Trim(), out long n)) cartes.Add(n);
            if (cartes.Count == 0) return;
            var epl = new StringBuilder();
            SGBDM.Action(Fenetre, c =>
            {
                foreach (long no in cartes) epl.Append(CommandesCarte(c, no));
            }, t =>
            {
                if (epl.Length > 0)
                    ParamIDirect.EnvoiPort(ParamIDirect.OptionIDirect.PortEltronCarte, Encoding.GetEncoding(850).GetBytes(epl.ToString()));
            });
        }

        /// <summary>The EPL2 commands of one card ("" when the card does not exist).</summary>
        public static string CommandesCarte(ContexteMetier Contexte, long NoCarte)
        {
            string ret = "";
            Contexte.SQLReader(@"SELECT COALESCE(m.ident, ''), COALESCE(m.nom, ''), COALESCE(m.prenom, ''), COALESCE(t.libelle, ''),
 COALESCE((SELECT co.code FROM codecarte cc JOIN code co ON co.no_code = cc.no_code WHERE cc.no_carte = c.no_carte AND cc.quarantaine = 0 AND co.quarantaine = 0 AND co.type = {1} ORDER BY cc.no_codecarte DESC LIMIT 1), c.no_carte::text)
FROM carte c LEFT JOIN membre m ON m.no_membre = c.no_membre LEFT JOIN typecarte t ON t.no_typecarte = c.no_typecarte
WHERE c.no_carte = {0}", r =>
            {
                if (!r.DataReader.Read()) return;
                string nom = (r.DataReader.GetString(0) + " " + r.DataReader.GetString(1) + " " + r.DataReader.GetString(2)).Trim();
                string type = r.DataReader.GetString(3);
                int x = !ParamIDirect.OptionIDirect.EltronCarte ? 40 : 20;
                var sb = new StringBuilder();
                sb.Append("\nN\nq640\nQ400,24\n");
                sb.Append(Texte(x, 40, 4, type));
                sb.Append(Texte(x, 110, 3, nom));
                string code = r.DataReader.GetString(4);
                sb.Append(Texte(x, 170, 3, code));
                sb.Append("B" + x + ",230,0,1,3,6,100,N,\"" + code + "\"\n");
                sb.Append("P1\n");
                ret = sb.ToString();
            }, NoCarte, RepCommon.ConditionCode.CodeCarteClient);
            return ret;
        }

        static string Texte(int x, int y, int police, string texte)
        {
            return "A" + x + "," + y + ",0," + police + ",1,1,N,\"" + (texte ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"\n";
        }
    }
}
