using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Port
{
    /// <summary>
    /// The customer display of the till (a two-line, 20-character pole display in ESC/POS, on
    /// ParamIDirect.OptionIDirect.PortAfficheur). The sale screen queues what to show
    /// (QueueVente); a background thread writes each entry to the port in turn. Out of a sale
    /// (ModeVente false) it shows the welcome message.
    /// </summary>
    public partial class Afficheur
    {
        /// <summary>What the display shows for a sold line or for the total of the sale.</summary>
        public class DonneeVente
        {
            /// <summary>An entry for the total (PrixTotal, RestTotal still due) rather than a line.</summary>
            public bool Total;
            public string Text = "";
            public int Qte;
            public decimal Prix;
            public decimal PrixTotal;
            public decimal RestTotal;
            public string Symbole = "";

            /// <summary>The two lines shown, Largeur characters each.</summary>
            public string[] Lignes(int Largeur)
            {
                string montant = PrixTotal.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + (string.IsNullOrEmpty(Symbole) ? "" : " " + Symbole.Trim());
                string ligne2;
                if (Total)
                    ligne2 = montant;
                else
                {
                    ligne2 = Qte + " x " + Prix.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + " = " + montant;
                    // Too long for the line: the amount alone.
                    if (ligne2.Length > Largeur)
                        ligne2 = montant;
                }
                return new[] { Cadre(Text, Largeur, false), Cadre(ligne2, Largeur, true) };
            }

            static string Cadre(string Texte, int Largeur, bool ADroite)
            {
                Texte = (Texte ?? "").Replace('\r', ' ').Replace('\n', ' ');
                if (Texte.Length > Largeur) Texte = Texte.Substring(0, Largeur);
                return ADroite ? Texte.PadLeft(Largeur) : Texte.PadRight(Largeur);
            }
        }

        /// <summary>Entries waiting to be shown, oldest first (safe to use from any thread).</summary>
        public class FileVente
        {
            readonly Queue<DonneeVente> _File = new Queue<DonneeVente>();
            readonly Afficheur _Afficheur;

            internal FileVente(Afficheur Afficheur) { _Afficheur = Afficheur; }

            public int Count { get { lock (_File) return _File.Count; } }

            public void Enqueue(DonneeVente Donnee)
            {
                lock (_File) _File.Enqueue(Donnee);
                _Afficheur.Reveil();
            }

            public void Clear()
            {
                lock (_File) _File.Clear();
            }

            internal DonneeVente Dequeue()
            {
                lock (_File) return _File.Count > 0 ? _File.Dequeue() : null;
            }
        }

        /// <summary>Characters per line of the display.</summary>
        public const int Largeur = 20;

        /// <summary>Clears the display and puts the cursor home (ESC/POS CLR).</summary>
        public static readonly byte[] Efface = { 0x0C };

        /// <summary>Shown out of a sale.</summary>
        public string MessageAccueil = "Bienvenue";

        public readonly FileVente QueueVente;

        readonly Func<TOptionPort> _Port;
        readonly AutoResetEvent _Signal = new AutoResetEvent(false);
        Thread _Thread;
        bool _ModeVente;
        bool _AccueilAffiche;

        public Afficheur(Func<TOptionPort> Port)
        {
            _Port = Port;
            QueueVente = new FileVente(this);
        }

        /// <summary>A sale is going on; set back to false, the display shows the welcome message.</summary>
        public bool ModeVente
        {
            get { return _ModeVente; }
            set
            {
                _ModeVente = value;
                if (!value)
                {
                    _AccueilAffiche = false;
                    Reveil();
                }
            }
        }

        /// <summary>The bytes that show two lines.</summary>
        public static byte[] Commande(string[] Lignes)
        {
            var b = new List<byte>(Efface);
            foreach (string l in Lignes)
                foreach (char c in l)
                    foreach (char c2 in ImpressionDirect.CodePos.ConvertChar(c))
                        b.Add((byte)c2);
            return b.ToArray();
        }

        internal void Reveil()
        {
            lock (this)
            {
                if (_Thread == null)
                {
                    _Thread = new Thread(Boucle) { IsBackground = true, Name = "Afficheur" };
                    _Thread.Start();
                }
            }
            _Signal.Set();
        }

        void Boucle()
        {
            while (true)
            {
                _Signal.WaitOne();
                try
                {
                    DonneeVente d;
                    while ((d = QueueVente.Dequeue()) != null)
                        Montre(d.Lignes(Largeur));
                    if (!_ModeVente && !_AccueilAffiche)
                    {
                        _AccueilAffiche = true;
                        Montre(new[] { (MessageAccueil ?? "").PadRight(Largeur).Substring(0, Largeur), new string(' ', Largeur) });
                    }
                }
                catch (Exception ex)
                {
                    logger.ULog.AppLog.Warning(ex, "Afficheur client");
                }
            }
        }

        void Montre(string[] Lignes)
        {
            TOptionPort port = _Port();
            if (port != null)
                port.Envoi(Commande(Lignes));
        }
    }
}
