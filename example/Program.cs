// The example does AutoCAD's part: it loads the Catalog Browser plug-in, registers its commands with the AutoCAD
// stand-in, sets the host's active project and catalog file (arguments, or the sample beside it), and runs each command
// typed on standard input while the palette's window stays live. At the end of input it unloads the plug-in.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Autodesk.Electrical.AceCatalogBrowser;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string sample = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "sample");
        Acad.ActiveProject = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(sample, "sample.wdp"));
        Acad.CatalogFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(sample, "catalog.xml"));

        var plugin = new ExtApp();
        plugin.Initialize();
        Acad.RegisterCommands(typeof(ExtApp).Assembly);

        // typed lines go to the command line, or to a command that asks for input (Console.In)
        var lines = new BlockingCollection<string>();
        TextReader stdin = Console.In;
        new Thread(() =>
        {
            string line;
            while ((line = stdin.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        Console.SetIn(new LineReader(lines));

        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            string typed;
            if (lines.TryTake(out typed))
            {
                Acad.DocumentManager.MdiActiveDocument?.Execute(typed);
            }
            else if (lines.IsCompleted)
            {
                timer.Stop();
                plugin.Terminate();
                Application.ExitThread();
            }
        };
        timer.Start();
        Application.Run();
    }

    class LineReader : TextReader
    {
        private readonly BlockingCollection<string> _lines;

        public LineReader(BlockingCollection<string> lines)
        {
            _lines = lines;
        }

        public override string ReadLine()
        {
            string line;
            return _lines.TryTake(out line, Timeout.Infinite) ? line : null;
        }
    }
}
