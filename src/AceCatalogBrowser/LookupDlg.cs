/*
 * Provides a modal WPF catalog lookup dialog driven from AutoLISP, plus a LISP function that only
 * checks the catalog database. The dialog hosts a Windows Forms CatalogControl through a
 * WindowsFormsHost and is owned by the AutoCAD main window. On load it strips its minimize and
 * maximize buttons and starts a one-shot 30 ms timer that triggers the control's auto search.
 * AECatLkup closes the palette, parses the LISP arguments, reconnects the catalog store, checks
 * the database, shows the dialog and turns the chosen row into a LISP result. The control
 * reference is static, so it points at the control of the most recently constructed dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Electrical.SharedControl;
using Autodesk.Electrical.SharedControl.Resources;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Interaction logic for LookupDlg.xaml
    /// </summary>
    public partial class LookupDlg : Window, ICatalogControlHost
    {
        /// <summary>
        /// The minimums sit below the 700 x 370 default, so the user can shrink the dialog only
        /// slightly.
        /// </summary>
        private const int setMinWidth = 680;
        private const int setMinHeight = 300;

        private const int DefaultWidth = 700;
        private const int DefaultHeight = 370;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        /// <summary>
        /// GWL_STYLE selects the window style bits; the two masks are the standard maximize-box and
        /// minimize-box flags.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_MAXIMIZEBOX = 0X10000;
        private const uint WS_MINIMIZEBOX = 0X20000;

        private static CatalogControl m_lookupBrowser = null;

        /// <summary>
        /// Passes null lookup data; LispValidateDB uses this form only to get a control it can
        /// validate.
        /// </summary>
        public LookupDlg() : this(null)
        {
        }

        public LookupDlg(CatLkupData catLkupData)
        {
            InitializeComponent();
            this.MinHeight = setMinHeight;
            this.MinWidth = setMinWidth;
            this.Height = DefaultHeight;
            this.Width = DefaultWidth;
            // Overwrites the static field, so from here on GetSelectedCatalogItem,
            // ValidateDatabase and both LISP functions act on this dialog's control.
            m_lookupBrowser = new CatalogControl(this, true, catLkupData);
            m_lookupBrowser.Height = DefaultHeight;
            m_lookupBrowser.Width = DefaultWidth;
            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = m_lookupBrowser;
            System.Windows.Controls.Grid.SetRow(host, 0);
            System.Windows.Controls.Grid.SetColumn(host, 0);
            grid_LookupBrowser.Children.Add(host);
            Autodesk.AutoCAD.Windows.Window mainWindow = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow;
            WindowInteropHelper wih = new WindowInteropHelper(this);
            // An owned window stays above its owner and minimizes with it, so the dialog cannot
            // fall behind AutoCAD.
            wih.Owner = mainWindow.Handle;
            // The style change and the auto search wait for Loaded, when the window has a handle
            // and the hosted control is in place.
            this.Loaded += Lookup_Loaded;
        }

        private System.Windows.Threading.DispatcherTimer _timer;

        /// <summary>
        /// Reads through the static field, so it returns the selection of the latest-built dialog's
        /// control.
        /// </summary>
        public RowInfo GetSelectedCatalogItem() {
            return m_lookupBrowser.GetSelectedCatalogItem();
        }

        private bool ValidateDatabase()
        {
            // Returns false instead of throwing when no control has been built.
            return m_lookupBrowser != null ? m_lookupBrowser.ValidateDatabase() : false;
        }

        void Lookup_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Cast to uint so the masks clear bits as unsigned values. For example, a style of
            // 0x16CF0000 loses 0x10000 and 0x20000 and becomes 0x16CC0000, which is cast back to
            // int for SetWindowLong.
            var value = (uint)(GetWindowLong(hwnd, GWL_STYLE));
            //Remove maximize and minimize controls.
            value = value & ~WS_MAXIMIZEBOX;
            value = value & ~WS_MINIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, (int)value);

            _timer = new System.Windows.Threading.DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, milliseconds) gives a 30 ms interval.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 30);
            _timer.Tick += new EventHandler(OnTimedEvent);
            _timer.Start();
        }

        private void OnTimedEvent(Object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once, so the auto search runs a single
            // time, shortly after the dialog appears.
            _timer.Stop();
            m_lookupBrowser.executeAutoSearch();
        }

        #region ICatalogControlHost Members

        public void CloseWindow(bool bCancel)
        {
            // bCancel false gives DialogResult true, the only outcome CatLkup turns into a return
            // buffer.
            DialogResult = !bCancel;
            Close();
        }

        public void UpdateTitle(bool bEditMode)
        {
            if (bEditMode)
            {
                // The format receives the base title and the edit-mode suffix as its two
                // arguments.
                Title = string.Format(SharedStringResource.catalogBrowserTitleEditFmt, SharedStringResource.catalogBrowserTitle, SharedStringResource.catalogBrowserTitleEditModeSuffix);
            }
            else
            {
                Title = SharedStringResource.catalogBrowserTitle;
            }
        }
        #endregion  ICatlogControlHost Members

        /// <summary>
        /// Returns null when called with no arguments, the text "1" when the database checks out,
        /// and nil after an error popup otherwise. The dialog is built only to create a
        /// CatalogControl and is never shown here.
        /// </summary>
        [LispFunction("AEValidateDB")]
        public static ResultBuffer LispValidateDB(ResultBuffer args)
        {
            if(null == args)
            {
                return null;
            }
            ResultBuffer resultbuf = new ResultBuffer();
            LookupDlg dlg = new LookupDlg();

            if (dlg.ValidateDatabase())
            {
                resultbuf.Add(new TypedValue((int)LispDataType.Text, "1"));
            }
            else
            {
                // Header, separator character, message, blank line and help text, laid out the
                // same way as the other catalog error messages here.
                string sMsgText = SharedStringResource.taskDlgInvalidCatDbHeader + '\u0D05' + SharedStringResource.taskDlgInvalidCatDbMessage +
                                   "\n\n" + SharedStringResource.taskDlgACEHelpMessage;
                TaskDialogHost.Popup(IntPtr.Zero, sMsgText, TaskDialogHost.TaskDialogType.ERROR);
                resultbuf.Add(new TypedValue((int)LispDataType.Nil));
            }

            if (null != m_lookupBrowser)
            {
                // Runs the control's closing steps even though its dialog was never shown or
                // closed.
                m_lookupBrowser.OnClosing();
            }
            return resultbuf;
        }
        
        /// <summary>
        /// Returns the lookup result built from the selected row, or null (nil to AutoLISP) on
        /// cancel or on a database error.
        /// </summary>
        [LispFunction("AECatLkup")]
        public static ResultBuffer CatLkup(ResultBuffer args)
        {
            // The palette is closed first. PaletteHost remembers whether it was open and restores
            // it when a listed command changes the document lock mode.
            PaletteHost.CloseCatalogBrowserPalette();
            CatLkupData catLkupData = new CatLkupData();
            LispUtil.processCatLookupInput(args, catLkupData);

            LookupDlg dlg = new LookupDlg(catLkupData);

            // Disconnecting and reconnecting the shared store before the checks below gives them a
            // new connection to read.
            CatalogGridViewModel.GetInstance(true).CatalogStore.disconnect();
            CatalogGridViewModel.GetInstance(true).CatalogStore.connect();
            ResultBuffer resultbuf = null;
            // A failed initialization shows the missing-database message and a failed validation
            // shows the invalid-database message; both leave the result null.
            if (m_lookupBrowser.GetInitializationStatus())
            {
                if (!dlg.ValidateDatabase())
                {
                    string sMsgText = SharedStringResource.taskDlgInvalidCatDbHeader + '\u0D05' + SharedStringResource.taskDlgInvalidCatDbMessage +
                                       "\n\n" + SharedStringResource.taskDlgACEHelpMessage;
                    TaskDialogHost.Popup(IntPtr.Zero, sMsgText, TaskDialogHost.TaskDialogType.ERROR);
                    // Leaves without showing the dialog or calling OnClosing on the control.
                    return resultbuf;
                }

                if (null != m_lookupBrowser)
                {
                    // Resets the shared view-model flags so the lookup starts outside edit and
                    // favorites mode, with caching marked incomplete.
                    CatalogGridViewModel.GetInstance(true).CachingComplete = false;
                    CatalogGridViewModel.GetInstance(true).EditMode = false;
                    CatalogGridViewModel.GetInstance(true).FavoriteMode = false;
                }

                // ShowModalWindow returns the dialog's DialogResult; false or null leaves
                // resultbuf null.
                bool? showDialog = Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(dlg);
                if (showDialog == true)
                {
                    RowInfo rowInfo = dlg.GetSelectedCatalogItem();
                    // The store's file name goes into the lookup data, so the returned buffer
                    // names the database the row came from.
                    string sSelItemStorage = CatalogGridViewModel.GetInstance(true).CatalogStore.FileName;
                    catLkupData.DBFileName = sSelItemStorage;
                    resultbuf = LispUtil.createLookupReturnBuf(catLkupData, rowInfo);
                }

                if (null != m_lookupBrowser)
                {
                    m_lookupBrowser.OnClosing();
                }
            }
            else
            {
                string sMsgText = SharedStringResource.taskDlgMissingDBCatDbHeader + '\u0D05' + SharedStringResource.taskDlgMissingDBCatDbMessage +
                                    "\n\n" + SharedStringResource.taskDlgACEHelpMessage;
                TaskDialogHost.Popup(IntPtr.Zero, sMsgText, TaskDialogHost.TaskDialogType.ERROR);
            }
            return resultbuf;
        }
    }
}
