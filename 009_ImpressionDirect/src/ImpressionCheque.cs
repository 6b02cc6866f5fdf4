using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace ImpressionDirect
{
    /// <summary>
    /// Prints the front of a customer's cheque on the cheque printer (slip station of an ESC/POS
    /// printer): the amount in figures and in words, the payee, the place and the date.
    /// </summary>
    public static class ImpressionCheque
    {
        /// <summary>Settings of the cheque printer.</summary>
        public class ParamCheque
        {
            public static ParamCheque Parametres = new ParamCheque();

            /// <summary>
            /// The port of the cheque printer: the station's (ParamIDirect.OptionIDirect.PortCheque),
            /// else the user parameter PortCheque.
            /// </summary>
            public PortImprimante GetPortCheque(ContexteMetier Contexte)
            {
                if (ParamIDirect.OptionIDirect.PortCheque.IsParametrage)
                    return ParamIDirect.OptionIDirect.PortCheque;
                return Contexte?.UserParams?.GetString("PortCheque") ?? "";
            }
        }

        /// <summary>Selects the slip station (ESC c 0 4).</summary>
        static readonly byte[] SelectCheque = { 0x1B, 0x63, 0x30, 0x04 };
        /// <summary>Ejects the slip.</summary>
        static readonly byte[] Ejecte = { 0x0C };

        /// <summary>The lines printed on the cheque.</summary>
        public static List<string> Lignes(OptionCheque Option)
        {
            var fr = CultureInfo.GetCultureInfo("fr-FR");
            return new List<string>
            {
                ("**" + Option.Montant.ToString("N2", fr) + "**").PadLeft(40),
                MontantEnLettres(Option.Montant),
                Option.OrdreCheque ?? "",
                (Option.Ville ?? "") + ", le " + Option.Date.ToString("dd/MM/yyyy", fr),
            };
        }

        /// <summary>Prints the cheque on that port; an unset port is an error.</summary>
        public static void ImprimerCheque(PortImprimante Port, OptionCheque Option)
        {
            if (Port == null || !Port.IsParametrage)
                throw new InvalidOperationException("Port de l'imprimante de chèques non paramétré");
            var p = new CodePos { NomPort = Port };
            p.Open();
            try
            {
                p.Command(CodePos.InitPrint);
                p.Command(SelectCheque);
                p.CommandCodePage();
                foreach (string l in Lignes(Option))
                    p.WriteLn(l);
                p.Command(Ejecte);
            }
            finally
            {
                p.Close();
            }
        }

        static readonly string[] Unites = { "zéro", "un", "deux", "trois", "quatre", "cinq", "six", "sept", "huit", "neuf", "dix",
            "onze", "douze", "treize", "quatorze", "quinze", "seize", "dix-sept", "dix-huit", "dix-neuf" };
        static readonly string[] Dizaines = { "", "", "vingt", "trente", "quarante", "cinquante", "soixante", "soixante", "quatre-vingt", "quatre-vingt" };

        /// <summary>
        /// The amount in French words, euros then cents ("cent vingt-trois euros et quarante-cinq
        /// centimes").
        /// </summary>
        public static string MontantEnLettres(decimal Montant)
        {
            Montant = Math.Round(Math.Abs(Montant), 2);
            long euros = (long)Math.Truncate(Montant);
            int centimes = (int)((Montant - euros) * 100);
            string s = Nombre(euros) + (euros > 1 ? " euros" : " euro");
            if (centimes > 0)
                s += " et " + Nombre(centimes) + (centimes > 1 ? " centimes" : " centime");
            return s;
        }

        static string Nombre(long n)
        {
            if (n < 20) return Unites[n];
            if (n < 100)
            {
                long d = n / 10, u = n % 10;
                if (d == 7 || d == 9) { u += 10; }
                string t = Dizaines[d];
                if (u == 0) return d == 8 ? t + "s" : t;
                if ((u == 1 || u == 11) && d != 8 && d != 9) return t + " et " + Unites[u];
                return t + "-" + Unites[u];
            }
            if (n < 1000)
            {
                long c = n / 100, r = n % 100;
                string t = c == 1 ? "cent" : Unites[c] + " cent";
                if (r == 0) return c > 1 ? t + "s" : t;
                return t + " " + Nombre(r);
            }
            if (n < 1000000)
            {
                long m = n / 1000, r = n % 1000;
                string t = m == 1 ? "mille" : Nombre(m) + " mille";
                return r == 0 ? t : t + " " + Nombre(r);
            }
            {
                long m = n / 1000000, r = n % 1000000;
                string t = Nombre(m) + (m > 1 ? " millions" : " million");
                return r == 0 ? t : t + " " + Nombre(r);
            }
        }
    }
}
