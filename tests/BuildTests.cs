using System.Linq;
using Autodesk.Electrical.AceCatalogBrowser;
using Autodesk.Electrical.SharedControl;
using Xunit;

public class BuildTests
{
    [Fact]
    public void InitializeRegistersTheHostServicesAndTerminateReleasesThem()
    {
        ExtApp plugin = Host.Plugin; // Initialize ran when the host loaded it
        Assert.IsType<TaskDialogAceHost>(TaskDialogHost.Instance);
        Assert.IsType<FileDialogAceHost>(FileDialogHost.Instance);
        Assert.IsType<AssociateSymbolAceHost>(AssociateSymbolHost.Instance);
        plugin.Terminate();
        Assert.Null(TaskDialogHost.Instance);
        Assert.Null(FileDialogHost.Instance);
        Assert.Null(AssociateSymbolHost.Instance);
        // load the services again for the other tests; a second Initialize would watch system variables twice
        new TaskDialogAceHost();
        new FileDialogAceHost();
        new AssociateSymbolAceHost();
    }

    [Fact]
    public void CatalogOpenShowsThePaletteWithTheCatalogRowsAndCloseHidesIt()
    {
        Host.Open(Host.Catalog("open.xml", Host.Row("PB", "PB-1", "HPB11"), Host.Row("PB", "PB-2", "")));
        Assert.True(Host.Palette.Visible);
        Assert.Equal(new[] { "PB-1", "PB-2" }, new[] { 0, 1 }.Select(i => Host.Grid.Rows[i].Cells["CATALOG"].Value));
        Host.Type("AECATALOGCLOSE");
        Assert.False(Host.Palette.Visible);
    }

    [Fact]
    public void AMissingOrInvalidCatalogPopsItsDialogAndLeavesNoPalette()
    {
        string missing = Host.Open(Host.Dir + "/none.xml");
        Assert.Contains("CatalogBrowser.BlankCloseDialog: Catalog Database Access Error | The catalog database is missing", missing);
        Assert.Null(Host.Palette);
        System.IO.File.WriteAllText(Host.Dir + "/bad.xml", "no catalog");
        string invalid = Host.Open(Host.Dir + "/bad.xml");
        Assert.Contains("The catalog database is not valid", invalid);
        Assert.Null(Host.Palette);
    }
}
