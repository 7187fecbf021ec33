/*
 * Tests how the catalog browser palette works with the active project and AutoCAD. OpenCatalog
 * passes project settings in the form "+[n]value", and the shared CatalogGridEnv is then read back
 * through Env. Other tests drive the palette through button clicks, typed commands, system
 * variables and document events, then check its visibility, title, help topic and the Lisp globals
 * it sets. The last test compares each TaskDialogType against lines in TaskDialogs.txt.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Windows;
using Autodesk.Electrical.AceCatalogBrowser;
using Autodesk.Electrical.SharedControl;
using Xunit;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class PaletteTests
{
    /// <summary>
    /// Opens a two-row catalog; the CR-2 row leaves its symbol and assembly empty and puts LIST in
    /// the fifth value.
    /// </summary>
    static string OpenCatalog(params string[] projectSettings) => Host.Open(Host.Catalog("palette.xml",
        Host.Row("CR", "CR-1", "HCR1", "ASM"), Host.Row("CR", "CR-2", "", "", "LIST")), projectSettings);

    static CatalogGridEnv Env => CatalogGridViewModel.GetInstance(true).CatalogEnvironment;

    [Fact]
    public void AssemblyDetailsAskForTheRowsBillOfMaterials()
    {
        OpenCatalog();
        Assert.Contains("wd_bomr_do_q_bom ((5005,MFG)(5005,CR-1)(5005,ASM)(5019,)(5005,CR)(5019,)(5019,))", Host.Click("Assembly", 0));
        // CR-2's LIST value takes the slot that holds ASM for CR-1.
        Assert.Contains("wd_bomr_do_q_bom ((5005,MFG)(5005,CR-2)(5005,LIST)(5019,)", Host.Click("Assembly", 1));
    }

    [Fact]
    public void SwitchingToTheAlternateCatalogAndBackTellsLisp()
    {
        string alternate = Host.Catalog("alternate.xml", Host.Row("PB", "ALT-1", ""));
        // Setting 1 is the library folder, 23 turns the alternate catalog on and 24 names its
        // file.
        OpenCatalog("+[1]" + Host.Dir, "+[23]1", "+[24]" + alternate);
        Host.Click("Catalog");
        Assert.Equal("ALT-1", Host.Grid.Rows[0].Cells["CATALOG"].Value);
        Assert.Equal("((5016,-1)(5005," + alternate + ")(5017,-1))", Host.Lisp("GBL_wd_last_get_cat_lukup_fnam"));
        // Each Catalog click toggles between the two catalogs, and GBL_wd_use_alt_catmdb is
        // flipped in both directions.
        Assert.Equal("((5021,-1))", Host.Lisp("GBL_wd_use_alt_catmdb"));
        Host.Click("Catalog");
        Assert.Equal("((5016,-1)(5005," + Acad.CatalogFile + ")(5017,-1))", Host.Lisp("GBL_wd_last_get_cat_lukup_fnam"));
        Assert.Equal("((5019,-1))", Host.Lisp("GBL_wd_use_alt_catmdb"));
    }

    [Fact]
    public void ProjectSettingsGoIntoTheCatalogEnvironment()
    {
        // Setting 1 is split at ';' into library paths, and setting 23 of 0 leaves the secondary
        // path empty even though 24 names a file.
        OpenCatalog("+[1]/lib/a;/lib/b", "+[6]2", "+[23]0", "+[24]/alt.xml");
        Assert.Equal(new[] { "/lib/a", "/lib/b" }, Env.LibraryFullPaths);
        Assert.Equal(CatalogGridEnv.MiscCatMode.Catalog, Env.MiscCatPreference);
        Assert.Equal("", Env.SecondaryDbFullPath);
        Assert.Equal(Acad.CatalogFile, Env.PrimaryDbFullPath);

        // A second project changes the mode from 2 to 1 and turns on setting 23, so MiscCatChanged
        // is set and /alt.xml becomes the secondary catalog.
        Host.Project("+[1]/lib/c", "+[6]1", "+[23]1", "+[24]/alt.xml");
        PaletteHost.ApplyActiveProjectSettings();
        Assert.True(Env.MiscCatChanged);
        Assert.Equal("/alt.xml", Env.SecondaryDbFullPath);
        Assert.Equal(new[] { "/lib/c" }, Env.LibraryFullPaths);
        string value = null;
        // With no active project, the setting lookup reports false.
        Host.Answering("ace_getactiveproject", args => null, () => Assert.False(AceMgdUtils.ProjectUtil.GetProjectSetting(1, ref value)));

        Host.Reset();
        // After Reset, applying the settings again writes its confirmation line to the output.
        Assert.Contains("AssociateSymbolHost: active project settings applied", Host.Output(PaletteHost.ApplyActiveProjectSettings));
    }

    [Fact]
    public void HelpAndEditModeFollowTheMode()
    {
        OpenCatalog();
        Assert.Contains("Help: ACE_Help CatalogBrowserDialog", Host.Click("Help"));
        Host.Click("Edit");
        Assert.Equal("Catalog Browser - Edit Mode", Host.Palette.Name);
        Assert.Contains("Help: ACE_Help CatalogBrowserEditModeDialog", Host.Click("Help"));
        Host.Click("Edit");
        Assert.Equal("Catalog Browser", Host.Palette.Name);
    }

    [Fact]
    public void ThePaletteFollowsAutoCAD()
    {
        OpenCatalog();
        // Closing an undocked palette hides it; docked on the left, it stays visible and only the
        // browser is disabled.
        PaletteHost.CloseCatalogBrowserPalette();
        Assert.False(Host.Palette.Visible);
        Host.Type("AECOMPONENT");
        Assert.True(Host.Palette.Visible);

        Host.Palette.DockEnabled = DockSides.Left;
        PaletteHost.CloseCatalogBrowserPalette();
        Assert.True(Host.Palette.Visible);
        Assert.False(Host.Browser.Enabled);
        Host.Type("AEFOOTPRINT");
        Assert.True(Host.Browser.Enabled);

        Host.Type("SETVAR CLEANSCREENSTATE 1");
        Assert.False(Host.Palette.Visible);
        Host.Type("SETVAR CLEANSCREENSTATE 0");
        Assert.True(Host.Palette.Visible);

        Acad.DocumentManager.MdiActiveDocument.CloseAndDiscard();
        Assert.False(Host.Palette.Visible);
        Acad.DocumentManager.Add("Drawing2.dwg");
        Assert.True(Host.Palette.Visible);

        // The plugin keeps the tile mode in a private field, so the test reads it by reflection.
        FieldInfo tilemode = typeof(ExtApp).GetField("bTilemode", BindingFlags.NonPublic | BindingFlags.Instance);
        Host.Type("SETVAR TILEMODE 0");
        Assert.False((bool)tilemode.GetValue(Host.Plugin));
        Host.Type("SETVAR TILEMODE 1");
        Assert.True((bool)tilemode.GetValue(Host.Plugin));
    }

    [Fact]
    public void EveryTaskDialogTypeGivesItsDialog()
    {
        const string message = "{0}\u0D05B\u0D05C";
        // Each line of TaskDialogs.txt beside the test assembly holds a TaskDialogType name, a
        // space, and the expected output.
        foreach (string expected in File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(PaletteTests).Assembly.Location), "TaskDialogs.txt")))
        {
            var type = (TaskDialogHost.TaskDialogType)System.Enum.Parse(typeof(TaskDialogHost.TaskDialogType), expected.Split(' ')[0]);
            // The duplicated-entry dialog is given "Pins" as its text instead of the shared
            // message.
            string output = Host.Output(() => TaskDialogHost.Popup(System.IntPtr.Zero, type == TaskDialogHost.TaskDialogType.InvalidEntry_DuplicatedEntry ? "Pins" : message, type));
            Assert.Equal(expected.Substring(expected.IndexOf(' ') + 1), output.TrimEnd('\n').Replace('\u0D05', '#'));
        }
    }
}
