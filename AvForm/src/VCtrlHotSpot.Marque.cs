using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Marks a control whose entry is refused: the control is outlined in red and its message
    /// (an id of the program's messages, shown as the id: the texts are not in the repository)
    /// pops up beside it, until Close.
    /// </summary>
    public partial class VCtrlHotSpot
    {
        readonly Control _Control;
        readonly ToolTip _Bulle = new ToolTip { IsBalloon = true, ToolTipIcon = ToolTipIcon.Warning };
        readonly Color _Fond;

        /// <summary>The message id shown (0 for a text of its own).</summary>
        public readonly int IdMessage;

        public bool IsOpen { get; private set; }

        public VCtrlHotSpot(Control Control, int IdMessage) : this(Control, "[" + IdMessage + "]")
        {
            this.IdMessage = IdMessage;
        }

        /// <summary>Marks the control with a text of its own.</summary>
        public VCtrlHotSpot(Control Control, string Texte)
        {
            _Control = Control;
            this.Texte = Texte ?? "";
            _Fond = Control.BackColor;
            Control.BackColor = Color.MistyRose;
            _Bulle.SetToolTip(Control, Texte);
            if (Control.IsHandleCreated && Control.Visible)
                _Bulle.Show(Texte, Control, 0, Control.Height);
            IsOpen = true;
        }

        /// <summary>The text shown: the message id in brackets, or the text given.</summary>
        public readonly string Texte;

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            _Bulle.Hide(_Control);
            _Bulle.Dispose();
            _Control.BackColor = _Fond;
        }
    }
}
