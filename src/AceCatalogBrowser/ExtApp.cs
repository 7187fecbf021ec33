/*
 * Hooks the catalog browser into AutoCAD's load and unload cycle. Initialize subscribes to system
 * variable changes, caches TILEMODE and constructs the task dialog, file dialog and
 * associate-symbol host objects. Terminate shuts down AppModule and then releases those hosts in
 * the reverse of their construction order. sysvarChanged forwards CLEANSCREENSTATE changes to
 * PaletteHost, so the palette can hide and reappear with the clean-screen toggle.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Electrical;
using Autodesk.Electrical.SharedControl;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class ExtApp : IExtensionApplication
    {
        public void Initialize()
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SystemVariableChanged += new SystemVariableChangedEventHandler(sysvarChanged);
            // If TILEMODE cannot be read, bTilemode keeps its default of true.
            try
            {
                bTilemode = 1 == int.Parse(Application.GetSystemVariable("TILEMODE").ToString());
            }
            catch(Autodesk.AutoCAD.Runtime.Exception)
            {
            }

            // prepare for early host-service dependency
            TaskDialogAceHost taskDlgHost = new TaskDialogAceHost();
            FileDialogAceHost fileDlgHost = new FileDialogAceHost();
            AssociateSymbolAceHost associateSymbolHost = new AssociateSymbolAceHost();
        }

        public void Terminate()
        {
            AppModule.Terminate();
            AssociateSymbolHost.ReleaseInstance();
            FileDialogHost.ReleaseInstance();
            TaskDialogHost.ReleaseInstance();
        }

        private void sysvarChanged(object sender, SystemVariableChangedEventArgs e)
        {
            // Notifications without Changed set are ignored.
            if (!e.Changed)
            {
                return;
            }
            switch (e.Name)
            {
                case "CLEANSCREENSTATE":
                    PaletteHost.SendCleanScreen();
                    break;
                case "TILEMODE":
                    bTilemode = (1 == int.Parse(Application.GetSystemVariable("TILEMODE").ToString()));
                    break;
            }
        }

        private bool bTilemode = true;

    }
}
