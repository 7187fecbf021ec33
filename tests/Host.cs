/*
 * Plays AutoCAD's part for the tests. Its static constructor makes a unique temp folder, registers
 * the plug-in's commands and initializes the plug-in once. Tests write catalog XML and project
 * files into that folder, reopen the palette with AECATALOGOPEN, and then type commands or click
 * the palette's toolbar buttons while console output is captured. Reset clears PaletteHost's
 * private static state by reflection, so each Open starts from no palette. Lisp and SetLisp read
 * and write lisp symbols through accore.dll, and Answering swaps a lisp function's answer for the
 * length of an action.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical.AceCatalogBrowser;
using Autodesk.Electrical.SharedControl;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// What the example does for AutoCAD, for the tests: the plug-in loaded, a project and catalog that a test makes,
// the command line, the palette, and the lisp symbols.
static class Host
{
    /// <summary>
    /// A new GUID per run keeps separate test runs from sharing files.
    /// </summary>
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "catalog-tests-" + Guid.NewGuid().ToString("N"));
    public static readonly ExtApp Plugin = new ExtApp();

    static Host()
    {
        Directory.CreateDirectory(Dir);
        Acad.RegisterCommands(typeof(ExtApp).Assembly);
        Plugin.Initialize();
    }

    public static string Catalog(string name, params string[] rows)
    {
        string file = Path.Combine(Dir, name);
        // Rows are concatenated without XML escaping, so values must not contain characters such
        // as & or <. Each family element name becomes one table when the file is read as a
        // DataSet.
        File.WriteAllText(file, "<catalog>" + string.Concat(rows) + "</catalog>");
        return file;
    }

    /// <summary>
    /// The row holds each column the grid reads plus SYMBOL2D. The manufacturer is always "MFG" and
    /// the text value is always "TV".
    /// </summary>
    public static string Row(string family, string catalog, string symbol, string assemblyCode = "", string assemblyList = "") =>
        $"<{family}><CATALOG>{catalog}</CATALOG><MANUFACTURER>MFG</MANUFACTURER><DESCRIPTION>{catalog} part</DESCRIPTION>" +
        $"<ASSEMBLYCODE>{assemblyCode}</ASSEMBLYCODE><ASSEMBLYLIST>{assemblyList}</ASSEMBLYLIST><TEXTVALUE>TV</TEXTVALUE>" +
        $"<WEBLINK>http://example.invalid/{catalog}</WEBLINK><SYMBOL2D>{symbol}</SYMBOL2D></{family}>";

    public static void Project(params string[] settings)
    {
        Acad.ActiveProject = Path.Combine(Dir, "test.wdp");
        // This overwrites the same test.wdp each time, so only the latest settings apply.
        File.WriteAllLines(Acad.ActiveProject, settings);
    }

    /// <summary>A fresh palette opened with AECATALOGOPEN on the catalog; its output.</summary>
    public static string Open(string catalogFile, params string[] projectSettings)
    {
        Reset();
        // When no settings are given, one default line naming the test folder is written.
        Project(projectSettings.Length > 0 ? projectSettings : new[] { "+[1]" + Dir });
        Acad.CatalogFile = catalogFile;
        return Type("AECATALOGOPEN");
    }

    public static void Reset()
    {
        // The palette is closed first, while m_host still refers to it; the static fields are
        // nulled only after that.
        Palette?.Close();
        foreach (string field in new[] { "m_host", "m_catalogBrowser" })
        {
            Static(field).SetValue(null, null);
        }
        // These flags are set to false so that state left by an earlier test's palette does not
        // carry over to the next open.
        foreach (string field in new[] { "_currentStateOpen", "_lastStateOpen", "_isPaletteDocked", "bVisibleBeforeCleanScreenOn" })
        {
            Static(field).SetValue(null, false);
        }
    }

    public static PaletteHost Palette => (PaletteHost)Static("m_host").GetValue(null);
    public static CatalogControl Browser => (CatalogControl)Static("m_catalogBrowser").GetValue(null);
    public static CatalogGrid Grid => Browser.GetCatalogGridCtrl();

    /// <summary>
    /// GetField returns null for a name it cannot find, so a renamed field shows up as a
    /// NullReferenceException in Reset, Palette or Browser.
    /// </summary>
    static FieldInfo Static(string name) => typeof(PaletteHost).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>Types a line on the command line; gives what was printed.</summary>
    public static string Type(string line, string input = "") => Output(() => Acad.DocumentManager.MdiActiveDocument.Execute(line), input);

    /// <summary>Clicks a toolbar button of the palette's grid with the row selected, lets AutoCAD run what was sent; gives what was printed.</summary>
    public static string Click(string button, int row = 0, string input = "") => Output(() =>
    {
        // The row is selected before the button is pressed so that GetSelectedCatalogItem sees it.
        // DoEvents then runs the queued messages so their output is captured.
        Select(row);
        Press(button);
        Application.DoEvents();
    }, input);

    /// <summary>
    /// Single throws when the palette has no toolbar or no button with that text, or has more than
    /// one of either.
    /// </summary>
    public static void Press(string button) => Browser.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == button).PerformClick();

    public static void Select(int row) => Grid.CurrentCell = Grid.Rows[row].Cells[0];

    /// <summary>
    /// Console.Out and Console.In are restored in finally even when the action throws. Until then,
    /// a command that reads Console.In gets the lines of input and then null.
    /// </summary>
    public static string Output(Action action, string input = "")
    {
        TextWriter stdout = Console.Out;
        TextReader stdin = Console.In;
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(input));
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetIn(stdin);
        }
        return output.ToString();
    }

    [DllImport("accore.dll", CharSet = CharSet.Unicode)]
    static extern int acedGetSym(string name, out IntPtr value);
    [DllImport("accore.dll", CharSet = CharSet.Unicode)]
    static extern int acedPutSym(string name, IntPtr value);

    /// <summary>A lisp symbol's value as AutoCAD prints a result buffer.</summary>
    public static string Lisp(string name)
    {
        IntPtr value;
        // The symbol's value is read only when acedGetSym returns 5100 and gives a non-zero
        // pointer; in every other case Lisp returns null.
        return acedGetSym(name, out value) == 5100 && value != IntPtr.Zero ? ResultBuffer.Create(value, false).ToString() : null;
    }

    /// <summary>Runs the action while the lisp function answers as given.</summary>
    public static void Answering(string function, Func<ResultBuffer, ResultBuffer> answer, Action action)
    {
        // The previous answer, which may be null, is put back in finally, so a failing action does
        // not leave the replacement in place.
        var old = Acad.LispFunctions[function];
        Acad.LispFunctions[function] = answer;
        try
        {
            action();
        }
        finally
        {
            Acad.LispFunctions[function] = old;
        }
    }

    public static void SetLisp(string name, params TypedValue[] values) => acedPutSym(name, new ResultBuffer(values).UnmanagedObject);
}
