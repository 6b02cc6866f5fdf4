using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    /// <summary>
    /// Progress of a processing: its steps, the current step and how many items of it are done.
    /// </summary>
    public partial class ProgressStats
    {
        readonly List<ProgressStep> _Steps = new List<ProgressStep>();
        readonly object _Sync = new object();
        int _CurrentStepIndex = -1;
        double _CurrentNbToDo;
        double _CurrentNbMade;

        /// <summary>Raised whenever the progress changes</summary>
        public event EventHandler Changed;

        public IList<ProgressStep> Steps { get { lock (_Sync) return _Steps.ToArray(); } }

        public void AddStep(ProgressStep step)
        {
            lock (_Sync) _Steps.Add(step);
            Invalidate();
        }

        public void ClearSteps()
        {
            lock (_Sync)
            {
                _Steps.Clear();
                _CurrentStepIndex = -1;
                _CurrentNbMade = 0;
                _CurrentNbToDo = 0;
            }
            Invalidate();
        }

        /// <summary>Index of the current step (-1 before the first)</summary>
        public int CurrentStepIndex { get { lock (_Sync) return _CurrentStepIndex; } }

        public ProgressStep CurrentStep
        {
            get
            {
                lock (_Sync)
                    return (_CurrentStepIndex >= 0 && _CurrentStepIndex < _Steps.Count) ? _Steps[_CurrentStepIndex] : null;
            }
        }

        /// <summary>
        /// Goes to step Index with NbToDo items to do (0 when unknown), its done count at 0.
        /// </summary>
        public void ChangeToStep(int Index, double NbToDo)
        {
            lock (_Sync)
            {
                _CurrentStepIndex = Index;
                _CurrentNbToDo = NbToDo;
                _CurrentNbMade = 0;
                var s = (Index >= 0 && Index < _Steps.Count) ? _Steps[Index] : null;
                if (s != null)
                {
                    s.NbToDo = NbToDo;
                    s.NbMade = 0;
                }
            }
            Invalidate();
        }

        public double CurrentNbToDo
        {
            get { lock (_Sync) return _CurrentNbToDo; }
            set { lock (_Sync) { _CurrentNbToDo = value; var s = CurrentStep; if (s != null) s.NbToDo = value; } Invalidate(); }
        }

        public double CurrentNbMade
        {
            get { lock (_Sync) return _CurrentNbMade; }
            set { lock (_Sync) { _CurrentNbMade = value; var s = CurrentStep; if (s != null) s.NbMade = value; } Invalidate(); }
        }

        /// <summary>Done fraction of the current step, 0 to 1 (0 when the count is unknown)</summary>
        public double CurrentRatio
        {
            get
            {
                lock (_Sync)
                    return _CurrentNbToDo > 0 ? Math.Min(1d, _CurrentNbMade / _CurrentNbToDo) : 0d;
            }
        }

        /// <summary>Tells the watchers that the progress changed</summary>
        public void Invalidate()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
