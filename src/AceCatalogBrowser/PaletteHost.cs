/*
 * Hosts the catalog browser as a dockable AutoCAD palette set built around one CatalogControl.
 * Static entry points go through ShowModeless, which creates the palette on the first show request
 * and checks that the catalog database is present and valid. On failure it shows an error and
 * discards the palette. Static flags record whether the palette is open, whether a lookup hid it
 * and whether it was docked. This lets CloseCatalogBrowserPalette hide or disable it, and a later
 * lock-mode change by a listed command restore it. Document events, palette state events and the
 * clean-screen toggle also hide and reshow it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Electrical.SharedControl;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical;


namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class PaletteHost : PaletteSet, ICatalogControlHost
    {
        /// <summary>
        /// When DockEnabled equals this value, CloseCatalogBrowserPalette treats the palette as
        /// floating and hides it instead of disabling it.
        /// </summary>
        const int UndockedValue = 0xf000; //undocked palette
        private const int setMinWidth = 600;
        private const int setMinHeight = 300;

        private const int DefaultWidth = 700;
        private const int DefaultHeight = 370;
        
        /// <summary>
        /// Set when CloseCatalogBrowserPalette found the palette open; OpenCatalogBrowserPalette
        /// consumes and clears it.
        /// </summary>
        private static bool _lastStateOpen = false;
        /// <summary>
        /// Follows Show and Hide state events, and is also forced by the document handlers so the
        /// palette can be reshown later.
        /// </summary>
        private static bool _currentStateOpen = false;
        /// <summary>
        /// True when the palette was left in place with its control disabled instead of being
        /// hidden.
        /// </summary>
        private static bool _isPaletteDocked = false;

        /// <summary>
        /// Set on each document activation, and on the first state event that finds an active
        /// document.
        /// </summary>
        private Document _active_doc;
        
        /// <summary>
        /// A lock-mode change whose global command name matches an entry, via Util.ByCommandName,
        /// reopens a palette hidden for a lookup.
        /// </summary>
        private static List<string> m_suppressPaletteCmds = new List<string>(){"(C:AECOMPONENT",
                                                                                "(C:WD_REACT_EDPSYM",
                                                                                "(C:WD_REACT_EDSYM2",
                                                                                "(C:AECABLEMARKER",
                                                                                "(C:AEFOOTPRINT",
                                                                                "(C:AETSE",
                                                                                "(C:AEPLC",
                                                                                "(C:AECIRCBUILDER",
                                                                                "(C:AEEDITCOMPONENT",
                                                                                "(C:AEJUMPER",
                                                                                "(wd_inscat_main",
                                                                                "(C:WD_INSCAT_MAIN_WRAPPER",
                                                                                "(C:AEMULTICABLE",
                                                                                "(C:AEHYDRAULIC",
                                                                                "(C:AEPNEUMATIC",
                                                                                "(C:AEPID",
                                                                                "(c:wd_insym2",
                                                                                "(C:AECONDUITMARKER",
                                                                                "(C:AEMULTI",
                                                                                "(C:AELIMITSWITCHMENU",
                                                                                "(C:AEPILOTLIGHTSMENU",
                                                                                "(C:AEPUSHBUTTONSMENU",
                                                                                "(C:AERELAYMENU",
                                                                                "(C:AESELECTORSWITCHMENU"
                                                                                }
                                                                        ;
        /// <summary>
        /// The single palette; null until the first successful show request, and reset to null
        /// after a failed database check.
        /// </summary>
        private static PaletteHost m_host = null;

        /// <summary>
        /// Raised each time ShowModeless creates a palette that passes both database checks, with
        /// the new palette as sender.
        /// </summary>
        public static event EventHandler FirstRunESW;

        /// <summary>
        /// Assigned by each constructor call and not cleared in this class, so the icon-menu
        /// methods and ApplyActiveProjectSettings can reach it even while m_host is null.
        /// </summary>
        private static CatalogControl m_catalogBrowser = null;

        /// <summary>
        /// The palette set takes the AECATALOGOPEN name and a fixed GUID, which AutoCAD uses to
        /// keep its size, position and dock state between sessions.
        /// </summary>
        public PaletteHost()
            : base("AECATALOGOPEN",
                    new Guid("6BBD4F40-16AE-4718-B269-E4DDB68871E8"))
        {
            Name = SharedStringResource.catalogBrowserTitle;
            Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.ShowPropertiesMenu;
            MinimumSize = new System.Drawing.Size(setMinWidth, setMinHeight);
            // Passes this palette as the control's ICatalogControlHost, so the control can call
            // UpdateTitle and CloseWindow on it.
            m_catalogBrowser = new CatalogControl(this, false, null);
            Add(SharedStringResource.catalogBrowserTitle, m_catalogBrowser);
            // Hook up the StateChanged event
            this.StateChanged += new PaletteSetStateEventHandler(OnStateChange);
            this.PaletteSetDestroy += new PaletteSetDestroyEventHandler(OnDestroy);
            // These document-manager subscriptions are removed again in OnDestroy.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(OnDocumentToBeDestroyed);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(OnDocumentActivated);
        }

        internal static void CatalogBrowserOpen()
        {
            ShowModeless( true);
        }

        internal static void CatalogBrowserClose()
        {
            ShowModeless(false);
        }

        /// <summary>
        /// Does nothing until a palette control has been constructed.
        /// </summary>
        internal static void CatalogIconMenu()
        {
            if (null != m_catalogBrowser)
            {
                m_catalogBrowser.BrowseInsertSymbol();
            }
        }

        internal static void CatalogBrowseIconMenu()
        {
            if (null != m_catalogBrowser)
            {
                m_catalogBrowser.BrowseSelectSymbol();
            }
        }
        
        /// <summary>
        /// A floating palette, meaning DockEnabled is the undocked value or Top with no current
        /// dock side, is hidden. A docked one stays in place with its control disabled. In both
        /// cases the open state is kept in _lastStateOpen, and settings are saved and OnHide runs
        /// whether or not the palette was open.
        /// </summary>
        public static void CloseCatalogBrowserPalette()
        {
            _isPaletteDocked = false;
            if (_currentStateOpen)
            {
                _lastStateOpen = _currentStateOpen;
                if (m_host.DockEnabled == (DockSides)UndockedValue || 
                    (m_host.DockEnabled == DockSides.Top && m_host.Dock == DockSides.None))
                {
                    ShowModeless( false);
                }
                else
                {
                    _isPaletteDocked = true;
                    m_catalogBrowser.Enabled = false;
                }
            }
            if (null != m_catalogBrowser)
            {
                m_catalogBrowser.SaveConfigurations();
                m_catalogBrowser.OnHide();
            }
            // Attached whether or not the palette was open; OnDocumentLockModeChanged removes it
            // when a listed command changes the lock mode.
            Application.DocumentManager.DocumentLockModeChanged += new DocumentLockModeChangedEventHandler(OnDocumentLockModeChanged);
        }

        /// <summary>
        /// Restores what CloseCatalogBrowserPalette did, but only when _lastStateOpen is set. It
        /// re-enables a docked control or shows a hidden palette; OnShow runs either way.
        /// </summary>
        public static void OpenCatalogBrowserPalette()
        {
            if (_lastStateOpen)
            {
                _lastStateOpen = false;
                if (_isPaletteDocked)
                {
                    m_catalogBrowser.Enabled = true;
                }
                else
                {
                    ShowModeless( true);
                }
            }
            if (null != m_catalogBrowser)
            {
                m_catalogBrowser.OnShow();
            }
        }

        /// <summary>
        /// A palette is created only for a show request while m_host is null. A hide request with
        /// no palette returns at the null check. For example, a first AECATALOGOPEN against an
        /// invalid database builds the palette, fails ValidateDatabase, shows the error, closes it
        /// and leaves m_host null, so the next open tries again.
        /// </summary>
        private static void ShowModeless( bool bShow)
        {
            bool bPaletteInitServer = false;
            if (bShow && m_host == null)
            {
                bool bErr = false;
                m_host = new PaletteHost();

                // Initialization is checked first, and validity only after it succeeds, so at most
                // one error popup appears per attempt.
                if (!m_host.GetInitializationStatus())
                {
                    string sMsgText = SharedStringResource.taskDlgMissingDBCatDbHeader + '\u0D05' + SharedStringResource.taskDlgMissingDBCatDbMessage +
                                "\n\n" + SharedStringResource.taskDlgACEHelpMessage;
                    TaskDialogHost.Popup(IntPtr.Zero, sMsgText, TaskDialogHost.TaskDialogType.ERROR);
                    bErr = true;
                }
                
                if (!bErr)
                {
                    if (!m_host.ValidateDatabase())
                    {
                        string sMsgText = SharedStringResource.taskDlgInvalidCatDbHeader + '\u0D05' + SharedStringResource.taskDlgInvalidCatDbMessage +
                                        "\n\n" + SharedStringResource.taskDlgACEHelpMessage;
                        TaskDialogHost.Popup(IntPtr.Zero, sMsgText, TaskDialogHost.TaskDialogType.ERROR);
                        bErr = true;
                    }
                }

                if (bErr)
                {
                    m_host.Close();
                    m_host = null;
                    return;
                }
                else
                {
                    if (FirstRunESW != null)
                    {
                        FirstRunESW(m_host, new EventArgs());
                    }
                    bPaletteInitServer = true;
                }
            }

            if (m_host == null)
            {
                return;
            }

            // Setting Visible is what actually shows or hides the palette for every caller of this
            // method.
            m_host.Visible = bShow;
            if (bShow)
            {
                if (bPaletteInitServer)
                {
                    // The title is reapplied only on the show that created the palette.
                    m_host.Name = SharedStringResource.catalogBrowserTitle;
                }
            }
        }

        /// <summary>
        /// Falls back to AssociateSymbolHost when no palette control exists or its initialization
        /// failed.
        /// </summary>
        public static void ApplyActiveProjectSettings()
        {
            if (null != m_catalogBrowser && m_catalogBrowser.GetInitializationStatus())
            {
                m_catalogBrowser.ApplyActiveProjectSettings();
            }
            else
            {
                AssociateSymbolHost.ApplyActiveProjectSettings();
            }
        }

        /// <summary>
        /// Called only on a freshly constructed palette, after the constructor has set
        /// m_catalogBrowser.
        /// </summary>
        private bool GetInitializationStatus()
        {
            return m_catalogBrowser.GetInitializationStatus();
        }

        private bool ValidateDatabase()
        {
            return null != m_catalogBrowser ? m_catalogBrowser.ValidateDatabase() : false;
        }

        /// <summary>
        /// Removes each handler the constructor attached, after letting the control run its closing
        /// steps.
        /// </summary>
        void OnDestroy(object sender, EventArgs e)
        {
            m_catalogBrowser.OnClosing();
            this.StateChanged -= OnStateChange;
            this.PaletteSetDestroy -= OnDestroy;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed -= OnDocumentToBeDestroyed;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= OnDocumentActivated;
        }

        /// <summary>
        /// State events are ignored until an MDI document has been active; once _active_doc is
        /// cached, later events are handled even when no document is open.
        /// </summary>
        void OnStateChange(object sender, PaletteSetStateEventArgs e)
        {
            if (null == _active_doc)
            {
                if (null == Application.DocumentManager.MdiActiveDocument)
                {
                    return;
                }
                _active_doc = Application.DocumentManager.MdiActiveDocument;
            }
            
            if (e.NewState == StateEventIndex.Show)
            {
                _currentStateOpen = true;
            }
            else if (e.NewState == StateEventIndex.Hide)
            {
                _currentStateOpen = false;
            }
            else if (e.NewState == StateEventIndex.ThemeChange)
            {
                m_catalogBrowser.OnThemeChange();
            }
        }

        static void OnDocumentLockModeChanged(object sender, DocumentLockModeChangedEventArgs e)
        {
            // FindIndex returns -1 when no entry matches, so other commands leave the handler
            // attached and the palette hidden.
            int iIndex = m_suppressPaletteCmds.FindIndex(Util.ByCommandName(e.GlobalCommandName));
            if (-1 != iIndex)
            {
                Application.DocumentManager.DocumentLockModeChanged -= OnDocumentLockModeChanged;
                OpenCatalogBrowserPalette();
            }
        }

        /// <summary>
        /// When the last document is closing, a visible palette is hidden. The saved open flag is
        /// then written back, undoing any Hide event, so OnDocumentActivated can reshow the palette
        /// when a document is activated again.
        /// </summary>
        private void OnDocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            if (this.Visible && Application.DocumentManager.Count <= 1)
            {
                bool currentStateOpen = _currentStateOpen;
                ShowModeless( false);
                _currentStateOpen = currentStateOpen;
            }
        }

        private void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            // A null document hides a visible palette but marks it open, and a later non-null
            // activation reshows it. For example, closing the last drawing and opening a new one
            // brings the palette back.
            _active_doc = e.Document;
            if (null == e.Document && this.Visible)
            {
                _currentStateOpen = true;
                ShowModeless( false);
            }
            else if ((null != e.Document) && !this.Visible && _currentStateOpen)
            {
                ShowModeless( true);
            }
        }

        /// <summary>
        /// CLEANSCREENSTATE 1 hides a visible palette and records that it was visible. Any other
        /// value reshows it only if the clean-screen toggle hid it and it is still hidden. With no
        /// palette nothing happens.
        /// </summary>
        internal static void SendCleanScreen()
        {
            if (null != m_host)
            {
                int currentValue = int.Parse(Application.GetSystemVariable("CLEANSCREENSTATE").ToString());
                if (1 == currentValue)
                {
                    bVisibleBeforeCleanScreenOn = m_host.Visible;
                    if (m_host.Visible)
                    {
                        CatalogBrowserClose();
                        bVisibleBeforeCleanScreenOn = true;
                    }
                }
                else
                {
                    if (bVisibleBeforeCleanScreenOn)
                    {
                        bVisibleBeforeCleanScreenOn = false;
                        if (!m_host.Visible)
                        {
                            CatalogBrowserOpen();
                        }
                    }
                }
            }
        }

        #region ICatalogControlHost Implementation
        public void CloseWindow(bool bCancel)
        {
            // not applicable for this embedded control.
        }

        public void UpdateTitle(bool bEditMode)
        {
            if (bEditMode)
            {
               // The format receives the base title and the edit-mode suffix as its two arguments.
               Name = string.Format(SharedStringResource.catalogBrowserTitleEditFmt, SharedStringResource.catalogBrowserTitle, SharedStringResource.catalogBrowserTitleEditModeSuffix);
            }
            else
            {
                Name = SharedStringResource.catalogBrowserTitle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the PaletteSetWindow should attempt to
        /// to retain focus after the MDI Document window has received focus.
        /// When true, the MDI Document window will not receive focus.
        /// </summary>
        /// <value></value>
        public override bool KeepFocus
        {            
            // False when no control exists, so focus passes to the drawing window as usual.
            get {return null != m_catalogBrowser && m_catalogBrowser.KeepFocus;} 
        }

        #endregion ICatalogControlHost Implementation

        /// <summary>
        /// Read and written only by SendCleanScreen, to remember whether clean screen hid the
        /// palette.
        /// </summary>
        private static bool bVisibleBeforeCleanScreenOn = false;
    }
}
