// The example does AutoCAD's part: it loads the Catalog Browser plug-in, registers its commands with the AutoCAD
// stand-in, sets the host's active project and catalog file (arguments, or the sample beside it), and runs each command
// typed on standard input while the palette's window stays live. At the end of input it unloads the plug-in.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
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

        var ui = new Control();
        IntPtr handle = ui.Handle;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string typed = line;
                ui.Invoke((Action)(() => Acad.DocumentManager.MdiActiveDocument?.Execute(typed)));
            }
            ui.Invoke((Action)(() => { plugin.Terminate(); Application.ExitThread(); }));
        }) { IsBackground = true }.Start();
        Application.Run();
    }
}
