// Stand-in for AutoCAD's palettes and main window (Autodesk.AutoCAD.Windows) and its task dialogs (Autodesk.Windows):
// a palette set is a WinForms window; help and task dialogs are echoed on the command line, and a task dialog answers OK.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 0x2,
        ShowAutoHideButton = 0x4,
        ShowCloseButton = 0x8
    }

    [Flags]
    public enum DockSides
    {
        None = 0,
        Top = 0x1000,
        Bottom = 0x2000,
        Left = 0x4000,
        Right = 0x8000
    }

    public enum StateEventIndex
    {
        Show = 0,
        Hide = 1,
        ThemeChange = 5
    }

    public delegate void PaletteSetStateEventHandler(object sender, PaletteSetStateEventArgs e);
    public delegate void PaletteSetDestroyEventHandler(object sender, EventArgs e);

    public class PaletteSetStateEventArgs : EventArgs
    {
        public PaletteSetStateEventArgs(StateEventIndex newState)
        {
            NewState = newState;
        }

        public StateEventIndex NewState { get; }
    }

    public class PaletteSet : Form
    {
        /// <summary>
        /// This stub makes a plain WinForms window: the tool ID is ignored, and Dock and
        /// DockEnabled are stored without docking anything.
        /// </summary>
        public PaletteSet(string name, Guid toolId)
        {
            Text = name;
            Size = new Size(700, 370);
        }

        public new string Name
        {
            get { return Text; }
            set { Text = value; }
        }

        public PaletteSetStyles Style { get; set; }

        public DockSides DockEnabled { get; set; } = (DockSides)0xf000;

        public new DockSides Dock { get; set; } = DockSides.None;

        public virtual bool KeepFocus => false;

        public event PaletteSetStateEventHandler StateChanged;
        public event PaletteSetDestroyEventHandler PaletteSetDestroy;

        public new bool Visible
        {
            get { return base.Visible; }
            set
            {
                if (base.Visible == value)
                {
                    return;
                }
                base.Visible = value;
                StateChanged?.Invoke(this, new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
            }
        }

        public void Add(string name, Control control)
        {
            // The name is ignored and no tab is made, unlike AutoCAD, where each added control
            // becomes a named palette tab.
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }

        public new void Close()
        {
            PaletteSetDestroy?.Invoke(this, EventArgs.Empty);
            Dispose();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // the close button hides a palette set
            e.Cancel = true;
            Visible = false;
        }
    }

    public class Window
    {
        private readonly Control _control = new Control();

        public IntPtr Handle => _control.Handle;

        internal void Post(Action action)
        {
            // the window gets its handle before anything is posted to it
            _ = _control.Handle;
            _control.BeginInvoke(action);
        }
    }
}

namespace Autodesk.Windows
{
    public class TaskDialog
    {
        private readonly string _name;
        private readonly Dictionary<string, string> _data;

        private TaskDialog(string name, Dictionary<string, string> data)
        {
            _name = name;
            _data = data;
        }

        public static TaskDialog CreateFromFile(object source, string name, Dictionary<string, string> data) => new TaskDialog(name, data);

        /// <summary>Echoes the dialog on the command line and answers OK (1).</summary>
        public int Show(IntPtr owner)
        {
            Console.WriteLine("TaskDialog " + _name + ": " + string.Join(" | ", _data.Values));
            return 1;
        }
    }
}
