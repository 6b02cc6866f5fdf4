using System;
using System.Threading;
using System.Windows.Forms;
using TemplateObjet;

namespace DesignProgress
{
    public delegate void TraitmentProcEventHandler(Traitment Source, ProgressStats Stats);

    public delegate void TraitmentCompleteEventHandler(Traitment Source, Exception Error, ref bool ExceptionHandled);

    /// <summary>
    /// A treatment run from a screen: TraitmentProc runs on a background thread while the window
    /// given is blocked, a progress window appears when it lasts longer than QuietTime (ms), then
    /// TraitmentComplete runs on the window's thread with the error if any. An error left
    /// unhandled is shown to the user.
    /// </summary>
    public partial class Traitment : ProgressTraitment
    {
        private Control _Owner;
        private Form _ProgressWindow;
        private volatile bool _Running;

        public Traitment()
        {
        }

        public Traitment(string titre) : base(titre)
        {
        }

        /// <summary>Text of the progress window (the treatment's title).</summary>
        public string Titre
        {
            get { return Title == null ? "" : Title.ToString(); }
            set { Title = value ?? ""; }
        }

        /// <summary>Time (ms) the treatment may run before the progress window appears.</summary>
        public int QuietTime { get; set; } = 500;

        /// <summary>Values handed to BeginExecute after the window.</summary>
        public object[] ContextDatas { get; private set; } = new object[0];

        public event TraitmentProcEventHandler TraitmentProc;

        public event TraitmentCompleteEventHandler TraitmentComplete;

        /// <summary>True while the treatment runs.</summary>
        public bool Running
        {
            get { return _Running; }
        }

        /// <summary>Starts the treatment in the background; the window given stays blocked until it ends.</summary>
        public void BeginExecute(Control windowToBlock, params object[] contextDatas)
        {
            _Owner = windowToBlock;
            ContextDatas = contextDatas ?? new object[0];
            _Running = true;
            Form form = windowToBlock == null ? null : windowToBlock.FindForm();
            if (form != null)
                form.UseWaitCursor = true;
            Thread th = new Thread(Run);
            th.IsBackground = true;
            th.Name = "Traitment " + Titre;
            th.Start();
            if (windowToBlock != null && windowToBlock.IsHandleCreated)
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = Math.Max(QuietTime, 1);
                timer.Tick += delegate
                {
                    timer.Stop();
                    timer.Dispose();
                    if (_Running)
                        ShowProgressWindow(form);
                };
                timer.Start();
            }
        }

        /// <summary>Runs the treatment on the calling thread (procedure then completion).</summary>
        public void Execute(params object[] contextDatas)
        {
            ContextDatas = contextDatas ?? new object[0];
            _Running = true;
            Exception error = Appeler();
            Complete(error);
        }

        /// <summary>Calls the procedure; gives back its error (null when none) and ends the run.</summary>
        private Exception Appeler()
        {
            Exception error = null;
            try
            {
                if (TraitmentProc != null)
                    TraitmentProc(this, Stats);
            }
            catch (Exception e)
            {
                error = e;
            }
            _Running = false;
            return error;
        }

        private void Run()
        {
            Exception error = Appeler();
            Control owner = _Owner;
            if (owner != null && owner.IsHandleCreated && !owner.IsDisposed)
            {
                try
                {
                    owner.BeginInvoke(new Action(delegate { Complete(error); }));
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            Complete(error);
        }

        private void Complete(Exception error)
        {
            CloseProgressWindow();
            Form form = _Owner == null || _Owner.IsDisposed ? null : _Owner.FindForm();
            if (form != null && !form.IsDisposed)
                form.UseWaitCursor = false;
            else
                form = null;
            bool handled = false;
            if (TraitmentComplete != null)
                TraitmentComplete(this, error, ref handled);
            if (error != null && !handled)
                MessageBox.Show(form, error.Message, Titre == "" ? LoadResources.LoadPack.Translate("Erreur") : Titre, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void ShowProgressWindow(Form owner)
        {
            if (_ProgressWindow != null)
                return;
            Form w = new Form();
            w.FormBorderStyle = FormBorderStyle.FixedDialog;
            w.ControlBox = false;
            w.ShowInTaskbar = false;
            w.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            w.ClientSize = new System.Drawing.Size(320, 70);
            w.Text = Titre == "" ? LoadResources.LoadPack.Translate("Traitement en cours...") : Titre;
            ProgressBar bar = new ProgressBar();
            bar.Style = ProgressBarStyle.Marquee;
            bar.SetBounds(12, 24, 296, 20);
            w.Controls.Add(bar);
            // The text and the steps of the treatment (what the user must read or do meanwhile).
            Label texte = new Label { AutoSize = false };
            texte.SetBounds(12, 50, 296, 60);
            w.Controls.Add(texte);
            EventHandler maj = delegate
            {
                if (w.IsDisposed) return;
                if (w.InvokeRequired) { try { w.BeginInvoke(new Action(delegate { texte.Text = TexteEtapes(); })); } catch (InvalidOperationException) { } return; }
                texte.Text = TexteEtapes();
            };
            maj(null, EventArgs.Empty);
            Stats.Changed += maj;
            w.FormClosed += delegate { Stats.Changed -= maj; };
            Button annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler") };
            annuler.SetBounds(233, 114, 75, 23);
            annuler.Click += delegate { UserCancel(); annuler.Enabled = false; };
            w.Controls.Add(annuler);
            w.ClientSize = new System.Drawing.Size(320, 146);
            _ProgressWindow = w;
            if (owner != null && !owner.IsDisposed) w.Show(owner); else w.Show();
        }

        /// <summary>Closes the progress window (the treatment may go on).</summary>
        public void CloseProgressWindow()
        {
            Form w = _ProgressWindow;
            _ProgressWindow = null;
            if (w != null && !w.IsDisposed)
                w.Close();
        }
    }
}
