/*
 * Tests how the catalog browser's Insert and Browse buttons turn a grid row into Lisp data and
 * AutoCAD commands. Each test opens a three-row catalog, sometimes replaces a Lisp function or
 * global, then clicks a button. It checks the captured command-line output and the list stored in
 * GBL_inscat_main_wrapper_params. Replaced Lisp functions are put back afterwards so later tests
 * see the default empty pin lookup. The TESTINSERT command below lets a test press Insert while
 * another command is still running.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Electrical.AceCatalogBrowser;
using Xunit;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class InsertTests
{
    /// <summary>
    /// Lisp nil as it appears in a printed result buffer; Text builds one (5005,…) entry for each
    /// value given.
    /// </summary>
    const string Nil = "(5019,)";

    static string Text(params string[] values) => string.Concat(values.Select(v => "(5005," + v + ")"));

    /// <summary>
    /// Builds and opens a catalog of three rows: PB-1 has a symbol and an assembly, PB-2 has no
    /// symbol, and the TRMS row's symbol holds a '|'.
    /// </summary>
    static void OpenCatalog() => Host.Open(Host.Catalog("insert.xml",
        Host.Row("PB", "PB-1", "HPB11", "ASM"), Host.Row("PB", "PB-2", ""), Host.Row("TRMS", "T-1", "wd_term|1", "ASM")));

    [Fact]
    public void InsertingADwgRowSendsTheInsertionCommandWithTheRowAndItsPins()
    {
        OpenCatalog();
        // Gives the pin lookup two pins, "1" and "2"; the finally block restores a lookup that
        // returns only nil.
        Acad.LispFunctions["wd_pins_luk4_pinlist"] = args => new ResultBuffer(new TypedValue(5005, "1"), new TypedValue(5005, "2"));
        try
        {
            string output = Host.Output(() =>
            {
                Host.Select(0);
                Host.Press("Insert");
                // The active command info is already set when Press returns, but it is cleared
                // only after DoEvents runs the queued command.
                Assert.Equal("PB-1", AssociateSymbolAceHost.ActiveCommandCatalogInfo.CatalogNum);
                Application.DoEvents();
            });
            Assert.Contains("Command: wd_inscat_main_wrapper", output);
            Assert.Null(AssociateSymbolAceHost.ActiveCommandCatalogInfo);
        }
        finally
        {
            Acad.LispFunctions["wd_pins_luk4_pinlist"] = args => new ResultBuffer(new TypedValue(5019));
        }
        // The two pins appear as their own inner list after the catalog triple PB-1, MFG, ASM.
        Assert.Equal("((5016,)(5005,S)" + Nil + "(5005,1)(5003,2)" + Nil +
            "(5016,)" + Text("PB-1 part", "HPB11", "S", "N", "PB-1", "MFG", "ASM", "TV") + Nil + "(5017,)" +
            "(5016,)" + Text("PB-1", "MFG", "ASM") + "(5016,)" + Text("1", "2") + "(5017,)" + Text("TV", "", "http://example.invalid/PB-1") +
            "(5017,)(5005,1)(5017,))", Host.Lisp("GBL_inscat_main_wrapper_params"));
        // a pin lookup that answers nothing: the insertion goes on without pins
        Host.Answering("wd_pins_luk4_pinlist", args => null, () => Assert.Contains("Command: wd_inscat_main_wrapper", Host.Click("Insert", 0)));
    }

    [Fact]
    public void InsertionErrorsPopTheirDialogs()
    {
        OpenCatalog();
        // Registers TESTINSERT from this assembly so it can be typed.
        Acad.RegisterCommands(typeof(InsertTests).Assembly);
        string running = Host.Type("TESTINSERT");
        Assert.Contains("TaskDialog CatalogBrowser.CommandStillRunning", running);
        Assert.DoesNotContain("wd_inscat_main_wrapper", running);

        // A wrapper return of "1" makes Insert report UnsupportedCommand; it is set back to "0"
        // before the assertion so a failure does not leave it set.
        Host.SetLisp("GBL_main_wrapper_ret", new TypedValue(5005, "1"));
        string tooEarly = Host.Click("Insert");
        Host.SetLisp("GBL_main_wrapper_ret", new TypedValue(5005, "0"));
        Assert.Contains("TaskDialog CatalogBrowser.UnsupportedCommand", tooEarly);
        Assert.DoesNotContain("UnsupportedCommand", Host.Click("Insert"));
    }

    [Fact]
    public void ACommandSymbolSendsTheLegacyInsertion()
    {
        OpenCatalog();
        // Selects the TRMS family in the toolbar's single combo box, so row 0 is the terminal T-1.
        var families = Host.Browser.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripComboBox>().Single();
        families.SelectedItem = "TRMS";
        string output = Host.Click("Insert", 0);
        Assert.Contains("Command: wd_inscat_main_wrapper", output);
        // The legacy FPT list carries fourteen text fields and then 18 empty ones, and the symbol
        // "wd_term|1" is split at the '|' into two entries.
        string info = Text("", "", "", "", "", "MFG", "T-1", "ASM", "", "", "", "", "", "TRMS") + string.Concat(Enumerable.Repeat("(5005,)", 18));
        Assert.Equal("((5016,)(5005,FPT)(5016,)" + info + "(5017,)(5016,)" + Text("wd_term", "1") + "(5017,)(5003,2)" +
            Text("", "TV", "http://example.invalid/T-1", "2") + "(5017,))", Host.Lisp("GBL_inscat_main_wrapper_params"));
    }

    [Fact]
    public void BrowsingARowWithoutSymbolInsertsTheIconMenuPickFromTheLibraries()
    {
        OpenCatalog();
        // An empty HPB11.dwg in the library folder is enough for the pick to resolve to a file
        // path.
        File.WriteAllText(Path.Combine(Host.Dir, "HPB11.dwg"), "");
        Host.SetLisp("GBL_wd_symdef", new TypedValue(5005, "H"));
        // Row 1 (PB-2) has no symbol, so Insert opens the icon menu; the typed pick is VPB11, and
        // with GBL_wd_symdef "H" it is stored as HPB11.dwg.
        string output = Host.Click("Insert", 1, "VPB11\n");
        int[] order = new[] { "Command: (wd_sym_bypass_INSUNITS)", "Command: AECATALOGICONMENU", "Block name:",
            "TaskDialog CatalogBrowser.ConfirmAssociate", "Command: (wd_sym_restore_INSUNITS)", "Command: wd_inscat_main_wrapper" }.Select(m => output.IndexOf(m)).ToArray();
        // Each step must appear after the one before; since the first index is at least 0 and each
        // later index is larger, every step was found.
        Assert.True(order[0] >= 0 && order.Zip(order.Skip(1), (a, b) => a < b).All(x => x), output);
        string dwg = Path.Combine(Host.Dir, "HPB11.dwg");
        Assert.Equal(dwg, Host.Grid.Rows[1].Cells["SYMBOL2D"].Value);
        // Backslashes in the path are doubled in the printed Lisp data.
        Assert.Contains("(5003,1)" + Nil + "(5016,)(5005,PB-2 part)(5005," + dwg.Replace("\\", "\\\\") + ")", Host.Lisp("GBL_inscat_main_wrapper_params"));

        Host.Click("Browse", 1, "HPB11\n");
        Assert.Contains("(5003,2)", Host.Lisp("GBL_inscat_main_wrapper_params"));
    }

    [Fact]
    public void BrowseIconMenuPutsThePickIntoTheSelectedRow()
    {
        OpenCatalog();
        Host.SetLisp("GBL_wd_symdef", new TypedValue(5005, "V"));
        Host.Select(1);
        // With GBL_wd_symdef "V", the pick HPB22 is stored as VPB22, and no library file resolves
        // it to a path.
        Host.Type("AECATALOGBROWSEICONMENU", "HPB22\n");
        Assert.Equal("VPB22", Host.Grid.Rows[1].Cells["SYMBOL2D"].Value);
    }
}

public class TestCommands
{
    /// <summary>
    /// Presses Insert while this modal command is still active, which must produce the
    /// CommandStillRunning dialog.
    /// </summary>
    [CommandMethod("Tests", "TESTINSERT", "TESTINSERT", CommandFlags.Modal)]
    public void InsertWhileACommandRuns() => Host.Press("Insert");
}
