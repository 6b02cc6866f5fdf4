using System;
using System.Collections.Generic;
using System.Threading;
using LoadResources;
using logger;

namespace TemplateObjet
{
    /// <summary>
    /// A processing in progress: its title, steps and progress (<see cref="Stats"/>), its journal
    /// (<see cref="Logs"/>), what it is doing now (<see cref="Doing"/>) and its cancellation.
    /// Processings nest: a child's journal lines also go to its parent, and cancelling a parent
    /// cancels its children.
    /// </summary>
    public partial class ProgressTraitment : IDisposable
    {
        static long _LastID;

        /// <summary>Unique number of the processing</summary>
        public readonly ulong ID = (ulong)Interlocked.Increment(ref _LastID);

        LString _Title;
        ProgressTraitment _Parent;
        CancellationTokenSource _Cts = new CancellationTokenSource();
        volatile bool _Canceled;
        readonly List<string> _Activities = new List<string>();
        ULog _Logs;

        public ProgressTraitment() : this(null, null, null) { }

        public ProgressTraitment(LString Title) : this(Title, null, null) { }

        /// <param name="Title">Titre du traitement</param>
        /// <param name="Parent">Traitement parent (null : aucun)</param>
        /// <param name="ContextData">Données passées au traitement</param>
        public ProgressTraitment(LString Title, ProgressTraitment Parent, object ContextData)
        {
            _Title = Title ?? LString.From("");
            _Logs = new ULog(_Title.Source);
            _Logs.Parent = ULog.AppLog;
            _Logs.DebugMode = ULog.AppLog.DebugMode;
            this.ContextData = ContextData;
            if (Parent != null)
                this.Parent = Parent;
        }

        public LString Title
        {
            get => _Title;
            set => _Title = value ?? LString.From("");
        }

        /// <summary>Données passées au traitement</summary>
        public object ContextData { get; set; }
        /// <summary>Données rendues par le traitement</summary>
        public object ContextReturnData { get; set; }

        /// <summary>Etapes et avancement</summary>
        public ProgressStats Stats { get; } = new ProgressStats();

        /// <summary>Journal du traitement (ses lignes vont aussi au journal du parent)</summary>
        public ULog Logs
        {
            get => _Logs;
            protected set => _Logs = value ?? _Logs;
        }

        /// <summary>
        /// Parent processing: the journal lines go up to it and its cancellation reaches this one.
        /// </summary>
        public ProgressTraitment Parent
        {
            get => _Parent;
            set
            {
                if (ReferenceEquals(value, this)) return;
                _Parent = value;
                _Logs.Parent = value != null ? value.Logs : ULog.AppLog;
                if (value != null)
                    _Logs.DebugMode = value.Logs.DebugMode;
            }
        }

        /// <summary>
        /// Token cancelled with the processing: its own until it has a parent, then the parent's
        /// (so cancelling the root reaches every child); an already cancelled token once this
        /// processing is cancelled.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                if (_Canceled) return new CancellationToken(true);
                return _Parent != null ? _Parent.CancellationToken : _Cts.Token;
            }
        }

        /// <summary>True once this processing or one of its parents is cancelled</summary>
        public bool IsCanceled
        {
            get
            {
                for (var p = this; p != null; p = p._Parent)
                    if (p._Canceled) return true;
                return false;
            }
        }

        /// <summary>Cancellation asked by the user</summary>
        public void UserCancel() => Cancel();

        /// <summary>Cancels the processing (and its children)</summary>
        public void Cancel()
        {
            if (_Canceled) return;
            _Canceled = true;
            try { _Cts.Cancel(); } catch (ObjectDisposedException) { }
            OnCancel();
        }

        /// <summary>Called once when the processing is cancelled (e.g. to stop a running command)</summary>
        protected virtual void OnCancel() { }

        /// <summary>Throws CancelException when the processing (or a parent) is cancelled</summary>
        public void CancelCheck()
        {
            if (IsCanceled)
                throw new CancelException(false) { SystemAbort = AnnulationSysteme };
        }

        /// <summary>Sleeps, waking to stop when cancelled. False if cancelled.</summary>
        public bool CancelableSleep(int Milliseconds)
        {
            if (Milliseconds <= 0) return !IsCanceled;
            bool cancelled = CancellationToken.WaitHandle.WaitOne(Milliseconds);
            if (cancelled || IsCanceled)
                throw new CancelException(false) { SystemAbort = AnnulationSysteme };
            return true;
        }

        /// <summary>
        /// Enters the monitor of Obj, waiting at most TimeOut ms (-1 without limit) and throwing
        /// CancelException if the processing is cancelled meanwhile. False when the time ran out.
        /// </summary>
        public bool CancelableEnterMonitor(object Obj, int TimeOut)
        {
            DateTime start = DateTime.UtcNow;
            for (; ; )
            {
                CancelCheck();
                int wait = 100;
                if (TimeOut >= 0)
                {
                    int left = TimeOut - (int)(DateTime.UtcNow - start).TotalMilliseconds;
                    if (left <= 0)
                        return Monitor.TryEnter(Obj);
                    if (left < wait) wait = left;
                }
                if (Monitor.TryEnter(Obj, wait))
                    return true;
            }
        }

        sealed class DoingScope : IDisposable
        {
            readonly ProgressTraitment _Owner;
            bool _Done;
            public DoingScope(ProgressTraitment owner) { _Owner = owner; }
            public void Dispose()
            {
                if (_Done) return;
                _Done = true;
                lock (_Owner._Activities)
                    if (_Owner._Activities.Count > 0)
                        _Owner._Activities.RemoveAt(_Owner._Activities.Count - 1);
            }
        }

        /// <summary>
        /// Notes what the processing is doing until the returned object is disposed:
        /// using (tt.Doing("Chargement de {0}", x)) { ... }
        /// </summary>
        public IDisposable Doing(string Format, params object[] Args)
        {
            string text = (Args == null || Args.Length == 0) ? LoadPack.Translate(Format) : LoadPack.StringFormat(Format, Args);
            lock (_Activities)
                _Activities.Add(text);
            _Logs.Debug(text);
            return new DoingScope(this);
        }

        /// <summary>What the processing is doing now ("" when nothing)</summary>
        public string CurrentActivity
        {
            get { lock (_Activities) return _Activities.Count > 0 ? _Activities[_Activities.Count - 1] : ""; }
        }

        /// <summary>
        /// The processing's activities and titles, innermost first, up to the root processing.
        /// </summary>
        public List<string> DumpProcessLog()
        {
            var rc = new List<string>();
            for (var p = this; p != null; p = p._Parent)
            {
                lock (p._Activities)
                    for (int i = p._Activities.Count - 1; i >= 0; i--)
                        rc.Add(p._Activities[i]);
                rc.Add(p.Title?.ToString() ?? "");
            }
            return rc;
        }

        /// <summary>
        /// Switch of the journal to a named one until disposed (the previous journal receives its
        /// lines and is put back at the end).
        /// </summary>
        public partial class LogSwitch : IDisposable
        {
            readonly ProgressTraitment _Owner;
            readonly ULog _Previous;
            public readonly ULog Log;
            bool _Done;

            public LogSwitch(ProgressTraitment Owner, string Name)
            {
                _Owner = Owner;
                _Previous = Owner._Logs;
                Log = new ULog(Name) { Parent = _Previous, DebugMode = _Previous.DebugMode };
                Owner._Logs = Log;
            }

            public void Dispose()
            {
                if (_Done) return;
                _Done = true;
                if (_Owner != null) _Owner._Logs = _Previous;
                _Fin?.Invoke();
            }

            readonly Action _Fin;

            /// <summary>
            /// A journal opened elsewhere (a business context's), closed by Fin at the end.
            /// </summary>
            public LogSwitch(ULog Log, Action Fin)
            {
                this.Log = Log;
                _Fin = Fin;
            }
        }

        public LogSwitch UseLog(string Name) => new LogSwitch(this, Name);

        public override string ToString() => Title?.ToString() ?? "";

        /// <summary>
        /// Ends the processing. Its cancellation source is kept (it holds no timer), so children
        /// and callers may still read the token afterwards.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
