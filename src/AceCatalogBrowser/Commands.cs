/*
 * Registers four transparent AutoCAD commands that control the catalog browser palette. The open
 * and close commands first pass their own name to the native sendCommandCIP export in
 * AceUtils.dll, then ask PaletteHost to show or hide the palette. The two icon-menu commands go
 * straight to PaletteHost, which acts only once a catalog control has been built.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Electrical;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class Commands
    {
        /// <summary>
        /// Imported with the Cdecl calling convention and Unicode strings; neither caller checks
        /// the boolean result.
        /// </summary>
        [DllImport("AceUtils.dll", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern bool sendCommandCIP(string args);
        private static bool firstInvoke_ = true;

        [CommandMethod("AceCatalogCommands", "AECATALOGOPEN", "AECATALOGOPEN", CommandFlags.Transparent)]
        public void CatalogOpen()
        {
            // The native call comes before the palette is shown, so it runs even when PaletteHost
            // then refuses to open the palette because the catalog database is missing or invalid.
            sendCommandCIP("AECATALOGOPEN");
            if (firstInvoke_)
            {
                firstInvoke_ = false;
            }
            PaletteHost.CatalogBrowserOpen();
        }

        [CommandMethod("AceCatalogCommands", "AECATALOGCLOSE", "AECATALOGCLOSE", CommandFlags.Transparent)]
        public void CatalogClose()
        {
            sendCommandCIP("AECATALOGCLOSE");
            PaletteHost.CatalogBrowserClose();
        }

        /// <summary>
        /// NoHistory keeps this command out of the repeat-last-command history, as with the browse
        /// variant below.
        /// </summary>
        [CommandMethod("AceCatalogCommands", "AECATALOGICONMENU", "AECATALOGICONMENU", CommandFlags.Transparent | CommandFlags.NoHistory)]
        public void CatalogIconMenu()
        {
            PaletteHost.CatalogIconMenu();
        }

        [CommandMethod("AceCatalogCommands", "AECATALOGBROWSEICONMENU", "AECATALOGBROWSEICONMENU", CommandFlags.Transparent | CommandFlags.NoHistory)]
        public void CatalogBrowseIconMenu()
        {
            PaletteHost.CatalogBrowseIconMenu();
        }
    }
}
