/*
 * Tests the saving of preview images from DWG thumbnails and the catalog lookup that Lisp calls.
 * Dwg writes a small synthetic file whose header points to one thumbnail, stored as a BMP or PNG.
 * PreviewUtils must scale that thumbnail onto a background colour in each requested format, for
 * one file or for a whole folder tree. Near compares pixels loosely because JPEG output is lossy.
 * The lookup test runs the round trip: Lisp arguments fill a CatLkupData, a CatalogControl
 * searches with it, and the selected row is turned back into a result buffer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AceMgdUtils;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical.AceCatalogBrowser;
using Autodesk.Electrical.SharedControl;
using Xunit;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class PreviewAndLookupTests
{
    static readonly byte[] Sentinel = { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9D, 0x57, 0xCA, 0x3F, 0x9D, 0x44, 0x10, 0x2B };

    /// <summary>A file shaped as a DWG: its header points at a preview section with a header entry and the thumbnail.</summary>
    static string Dwg(string path, Color color, int width, int height, byte code)
    {
        var stream = new MemoryStream();
        using (var bitmap = new Bitmap(width, height))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            // Code 6 stores a PNG; any other code stores a BMP.
            bitmap.Save(stream, code == 6 ? ImageFormat.Png : ImageFormat.Bmp);
        }
        // The 14 bytes skipped are the BMP file header.
        byte[] image = stream.ToArray().Skip(code == 6 ? 0 : 14).ToArray(); // a DWG holds a BMP as a DIB
        // The section starts at 0x20 (32) and the image data record at 32 + 39 = 71; the image
        // itself follows four bytes later at 75.
        const int section = 0x20, data = section + 21 + 18;
        var dwg = new byte[data + 4 + image.Length];
        System.Text.Encoding.ASCII.GetBytes("AC1032").CopyTo(dwg, 0);
        // The int at 0x0D gives the section offset.
        BitConverter.GetBytes(section).CopyTo(dwg, 0x0D);
        Sentinel.CopyTo(dwg, section);
        dwg[section + 20] = 2;
        dwg[section + 21] = 1;
        BitConverter.GetBytes(data).CopyTo(dwg, section + 22);
        BitConverter.GetBytes(4).CopyTo(dwg, section + 26);
        dwg[section + 30] = code;
        // The entry gives the image's offset (data + 4) and its length.
        BitConverter.GetBytes(data + 4).CopyTo(dwg, section + 31);
        BitConverter.GetBytes(image.Length).CopyTo(dwg, section + 35);
        image.CopyTo(dwg, data + 4);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, dwg);
        return path;
    }

    /// <summary>
    /// Passes when the summed R, G and B differences are under 60, which leaves room for JPEG loss.
    /// </summary>
    static bool Near(Color actual, Color expected) => Math.Abs(actual.R - expected.R) + Math.Abs(actual.G - expected.G) + Math.Abs(actual.B - expected.B) < 60;

    [Fact]
    public void PreviewsOfBmpAndPngThumbnailsAreDrawnOnTheBackgroundAndSaved()
    {
        string bmp = Dwg(Path.Combine(Host.Dir, "bmp.dwg"), Color.Red, 8, 8, 2);
        string png = Dwg(Path.Combine(Host.Dir, "png.dwg"), Color.Blue, 8, 4, 6);
        foreach (var format in new[] { ImageFormatType.Jpeg, ImageFormatType.kPNG })
        {
            string image = Path.Combine(Host.Dir, "preview-" + format);
            Assert.True(PreviewUtils.SavePreviewImage(bmp, image, new Size(44, 44), format, Color.White));
            using (var saved = new Bitmap(image))
            {
                Assert.Equal(new Size(44, 44), saved.Size);
                Assert.True(Near(saved.GetPixel(22, 22), Color.Red));
            }
            Assert.True(PreviewUtils.SavePreviewImage(png, image, new Size(44, 44), format, Color.White));
            using (var saved = new Bitmap(image))
            {
                Assert.True(Near(saved.GetPixel(22, 22), Color.Blue));
                // The 8x4 PNG is scaled into the 44x44 square keeping its shape, so row 3 is still
                // background; a stretched fill would turn it blue.
                Assert.True(Near(saved.GetPixel(22, 3), Color.White)); // the thumbnail keeps its shape
            }
        }
        File.WriteAllText(Path.Combine(Host.Dir, "plain.dwg"), "AC1032 with no preview section");
        // A file with no preview section gives false.
        Assert.False(PreviewUtils.SavePreviewImage(Path.Combine(Host.Dir, "plain.dwg"), Path.Combine(Host.Dir, "none.png"), new Size(44, 44), ImageFormatType.kPNG, Color.White));

        // the icon's write check: a temp file left by an earlier check means no write access, not an I/O error
        string folder = Path.Combine(Host.Dir, "icons");
        Directory.CreateDirectory(folder);
        File.WriteAllText(folder + "\\temp.tmp", "");
        var check = typeof(CatalogControl).GetMethod("hasWriteAccessToFolder", BindingFlags.NonPublic | BindingFlags.Instance);
        // GetUninitializedObject skips the constructor, so no control is built just to call this
        // private method.
        object control = FormatterServices.GetUninitializedObject(typeof(CatalogControl));
        Assert.False((bool)check.Invoke(control, new object[] { Path.Combine(folder, "a.dwg") }));
        File.Delete(folder + "\\temp.tmp");
        Assert.True((bool)check.Invoke(control, new object[] { Path.Combine(folder, "a.dwg") }));
    }

    [Fact]
    public void PreviewsAreSavedBesideEveryDwgOfAFolderTree()
    {
        string root = Path.Combine(Host.Dir, "tree");
        Dwg(Path.Combine(root, "a.dwg"), Color.Red, 8, 8, 2);
        Dwg(Path.Combine(root, "sub", "b.dwg"), Color.Blue, 8, 8, 6);
        // Writes a .tif beside each .dwg, including those in subfolders.
        PreviewUtils.SavePreviewImagesRecursively(root, new Size(20, 20), ImageFormatType.kTIF, Color.White);
        using (var image = new Bitmap(Path.Combine(root, "sub", "b.tif")))
        {
            Assert.True(Near(image.GetPixel(10, 10), Color.Blue));
        }
        Assert.True(File.Exists(Path.Combine(root, "a.tif")));
    }

    /// <summary>
    /// A host that does nothing, which is all the lookup control needs here.
    /// </summary>
    class LookupHost : ICatalogControlHost
    {
        public void CloseWindow(bool bCancel) { }
        public void UpdateTitle(bool bEditMode) { }
    }

    [Fact]
    public void CatalogLookupTakesLispArgumentsAndGivesTheChosenRowBack()
    {
        Host.Reset();
        Host.Project("+[1]" + Host.Dir);
        Acad.CatalogFile = Host.Catalog("lookup.xml", Host.Row("PB", "PB-1", ""), Host.Row("CR", "CR-1", ""), Host.Row("CR", "CR-2", "", "ASM"));
        Assert.Equal(Acad.CatalogFile, LispUtil.getCatalogFile());
        // When wd_get_cat_lukup_fnam answers nil, getCatalogFile gives an empty string.
        Host.Answering("wd_get_cat_lukup_fnam", args => null, () => Assert.Equal("", LispUtil.getCatalogFile()));

        var data = new CatLkupData();
        // The arguments are family CR, manufacturer MFG, nil and assembly ASM, so the auto search
        // keeps only CR-2: PB-1 has the wrong family, and CR-1 has no assembly.
        LispUtil.processCatLookupInput(new ResultBuffer(new TypedValue(5005, "CR"), new TypedValue(5005, "MFG"), new TypedValue(5019), new TypedValue(5005, "ASM")), data);
        var lookup = new CatalogControl(new LookupHost(), true, data);
        lookup.executeAutoSearch();
        var grid = lookup.GetCatalogGridCtrl();
        Assert.Equal(new object[] { "CR-2" }, grid.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => r.Cells["CATALOG"].Value));
        // Setting the current cell makes row 0 the selected catalog item.
        grid.CurrentCell = grid.Rows[0].Cells[0];

        data.DBFileName = CatalogGridViewModel.GetInstance(true).CatalogStore.FileName;
        // The return buffer lists the manufacturer, catalog number, assembly, family and catalog
        // file.
        Assert.Equal("((5005,MFG)(5005,CR-2)(5005,ASM)(5005,CR)(5005," + Acad.CatalogFile + "))", LispUtil.createLookupReturnBuf(data, lookup.GetSelectedCatalogItem()).ToString());
        // With no selected item, no buffer is returned.
        Assert.Null(LispUtil.createLookupReturnBuf(data, null));
    }
}
