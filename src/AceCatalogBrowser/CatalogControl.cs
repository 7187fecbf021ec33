/*
 * Hosts the catalog grid inside AutoCAD and turns a chosen catalog row plus a symbol choice into
 * an insertion request for the LISP side. An insertion builds a nested LISP list in a ResultBuffer
 * and stores it in the global GBL_inscat_main_wrapper_params through acedPutSym. It then queues
 * the wd_inscat_main_wrapper command and watches document lock-mode changes so it can read the
 * wrapper's result global afterwards. Browsing for a symbol spans two steps joined by the fields
 * m_iconMenuSymbolData, m_browseCmdData and m_browseRowInfo, which a CommandEnded handler
 * consumes. Icon lookup finds or regenerates 44x44 JPEG previews, and the grid environment is
 * filled from project settings and LISP globals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using System.Data;
using System.IO;
using System.Windows.Media.Imaging;
using System.Reflection;
using Autodesk.Electrical.SharedControl;
using AceMgdUtils;
using AceDataStore;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Security;

using Autodesk.Electrical.SharedControl.WrapperNonBrowser;
using AceCommonWrapper;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class CatalogControl : CatalogGridHostControl
    {

        /// <summary>
        /// Scale mode passed to the LISP insertion list; Default is sent as nil, the other members
        /// as their integer value (Global as 1, Drawing as 2).
        /// </summary>
        protected enum SymbolScale
        {
            Default = 0,
            Global = 1,
            Drawing = 2
        }

        /// <summary>
        /// Value name read under the product's machine registry key by getPublicFolder to locate
        /// the public folder that holds generated preview images.
        /// </summary>
        private const String REGISTRY_PUBLICFOLD    = "PublicAeFolder";

        /// <summary>
        /// Manifest resource names of the embedded preview images used by OnGetDwgIconPath for
        /// symbols that are not drawing files.
        /// </summary>
        private const String TWOPOLEIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalog2PoleIns.jpg";
        private const String THREEPOLEIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalog3PoleIns.jpg";
        private const String PLCIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalogPLCIns.jpg";
        private const String CUSTOMIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalogCustomIns.jpg";

        /// <summary>
        /// Command whose end triggers OnDocCmdEnded; OnBrowseInsertSymbol queues it when no browse
        /// data is supplied.
        /// </summary>
        private const string ICON_MENU_CMD_NAME = "AECATALOGICONMENU";

        /// <summary>
        /// Single-letter orientation prefixes; BrowseSymbolInfo swaps a block name's first letter
        /// between them, and insertSymbol prefixes a family name with the horizontal one.
        /// </summary>
        private const string HORIZONTAL_SYMBOL_PREFIX = "H";
        private const string VERTICAL_SYMBOL_PREFIX = "V";

        /// <summary>
        /// Misc-mode setting seen on the previous GetCatalogGridEnv call; it starts at 0, so a
        /// first call that reads a nonzero mode already reports a change.
        /// </summary>
        private int prevMiscModeState = 0;

        /// <summary>
        /// Symbol picked by the icon menu, kept between BrowseInsertSymbol and OnDocCmdEnded;
        /// BrowseSelectSymbol also writes it.
        /// </summary>
        private SymbolData m_iconMenuSymbolData;
        /// <summary>
        /// Browse data and catalog row stored by OnBrowseInsertSymbol before the icon menu command
        /// runs, then read and cleared by OnDocCmdEnded.
        /// </summary>
        private BrowseCmdData m_browseCmdData;
        private RowInfo m_browseRowInfo;

        /*
         * PInvoke functions for calling acedPutSym & acedGetSym interchangeable based on AutoCAD 32/64-bit
         */
        [DllImport("accore.dll", EntryPoint = "_acedPutSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        extern static private int acedPutSymx86(string args, IntPtr result);
        /// <summary>
        /// The 64-bit exports carry no leading underscore, while the 32-bit cdecl exports above use
        /// the decorated name, so each function is declared twice.
        /// </summary>
        [DllImport("accore.dll", EntryPoint = "acedPutSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        extern static private int acedPutSymx64(string args, IntPtr result);
        [DllImport("accore.dll", EntryPoint = "_acedGetSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        extern static private int acedGetSymx86(string args, out IntPtr result);
        [DllImport("accore.dll", EntryPoint = "acedGetSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        extern static private int acedGetSymx64(string args, out IntPtr result);

        /// <summary>
        /// Command names compared against DocumentLockModeChanged events in
        /// OnDocumentLockModeChanged to tell when the insertion wrapper command has taken its lock.
        /// </summary>
        private static List<string> m_symbolInsertionCmds = new List<string>() { 
            
            "(C:WD_INSCAT_MAIN_WRAPPER"
            
        };

        /// <summary>
        /// Picks the entry point by pointer size: IntPtr.Size is 4 only in a 32-bit process, so the
        /// underscore-decorated export is used there and the plain name otherwise.
        /// </summary>
        private static int acedPutSym(string args, IntPtr result)
        {    
            if (IntPtr.Size == 4)
            {
                return acedPutSymx86(args, result);
            }
            else
            {
                return acedPutSymx64(args, result);
            }   
        }


        /// <summary>
        /// Same pointer-size dispatch as acedPutSym; result receives an unmanaged result-buffer
        /// pointer that the callers wrap with ResultBuffer.Create.
        /// </summary>
        private static int acedGetSym(string args, out IntPtr result)
        {
            if (IntPtr.Size == 4)
            {
                return acedGetSymx86(args, out result);
            }
            else
            {
                return acedGetSymx64(args, out result);
            }
        }

        public CatalogControl()
        {
        }

        public CatalogControl(ICatalogControlHost parent, bool lookupMode = false, CatLkupData catalogData = null) 
            : base(parent, lookupMode, catalogData)
        {
            // When base initialization fails the constructor stops here, so project settings are
            // not applied and OnChangeDatabase is never attached to the grid.
            if (!GetInitializationStatus())
            {
                return;
            }

            ApplyActiveProjectSettings();

            var catGrid = GetCatalogGridCtrl();
            // Lets the grid push a database switch back into the LISP globals that
            // OnChangeDatabase sets.
            catGrid.OnChangeDatabase += OnChangeDatabase;
        }

        protected override void OnHelp(Object sender, EventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp( AceCommonWrapper.Common.ACE_HELPFILENAME, "CatalogBrowserDialog" );
        }

        protected override void OnEditHelp(Object sender, EventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(AceCommonWrapper.Common.ACE_HELPFILENAME, "CatalogBrowserEditModeDialog");
        }

        protected override void OnOptionsHelp(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// CMDNAMES holds the names of active commands, so an empty or null value means the editor
        /// is idle and an insertion may be queued.
        /// </summary>
        private bool anyCmdRunning(){
            String runningCmd = (String)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDNAMES");
            // if any command is running, the name will be available
            if (string.IsNullOrEmpty(runningCmd)){
                return false;
            }
            return true;
        }

        protected override void OnInsertSymbol(SymbolData button, RowInfo catalogItemInfo) 
        {
            // Insertions started from the grid use the drawing scale, sent to LISP as the integer
            // 2.
            insertSymbol(button, catalogItemInfo, SymbolScale.Drawing);
        }

        /// <summary>
        /// Acts only when the icon menu command ends; it unsubscribes first so it fires once per
        /// subscription made by BrowseInsertSymbol.
        /// </summary>
        public void OnDocCmdEnded(object sender, CommandEventArgs e) {
            if (e.GlobalCommandName == ICON_MENU_CMD_NAME) {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                doc.CommandEnded -= OnDocCmdEnded;

                // The stored fields are copied to locals before insertSymbol runs, then cleared;
                // when no symbol was picked the method returns early and the stored row and browse
                // data are left as they are.
                SymbolData tmpSymStore = m_iconMenuSymbolData;
                var tmpBrowseData = m_browseCmdData;
                var tmpRowInfo = m_browseRowInfo;

                if (tmpSymStore == null) {
                    return;
                }
                // Browsed insertions finishing through this handler use the global scale (integer
                // 1), unlike direct grid insertions.
                insertSymbol(tmpSymStore, tmpRowInfo, SymbolScale.Global, true, tmpBrowseData);
                m_iconMenuSymbolData = null;
                m_browseCmdData = null;
                m_browseRowInfo = null;
            }
        }

        /// <summary>
        /// Routes a symbol choice to one of two LISP builders: command-type symbols go to
        /// SendLegacyInsertionCommand, drawing symbols to SendInsertSymbolCommand; with browse set,
        /// the symbol is first associated with the catalog row and insertion stops if association
        /// fails.
        /// </summary>
        private void insertSymbol(SymbolData symData, RowInfo catalogItemInfo, SymbolScale scale, Boolean browse = false, BrowseCmdData browsedData = null)
        {
            // if any command is already running, show error message
            if (anyCmdRunning()){ 
                // Queuing another command while one is active would interleave with it, so the
                // user is told and nothing is sent.
                TaskDialogHost.Popup(System.IntPtr.Zero, null, TaskDialogHost.TaskDialogType.DwgBlktoastCommandInProgress);
                return;
            }
            if (symData.IsCommand)
            {
                if (string.IsNullOrEmpty(symData.Command)) 
                    return;

                if (browse)
                {
                    DataView dataContext = GetCatalogGridCtrl().GetOldDataGridContext();
                    if (!AssociateSymbolHost.Associate(catalogItemInfo, symData, browsedData, dataContext))
                        return;
                }   
     
                SendLegacyInsertionCommand(symData, catalogItemInfo, scale);
                return;
            }

            if (browse)
            {
                //for Browse, we do get xref drawing names but either holdering full path, partial path or just a file
                //name 'without' .dwg extension. Time to figure out the correct dwg holding symbol in loaded libraries.

                var libPaths = CatalogGridViewModel.GetInstance( true ).CatalogEnvironment.LibraryFullPaths;
                
                // Library lookup needs a file name with extension; for example "HPB11" becomes
                // "HPB11.dwg" while "HPB11.dwg" stays unchanged.
                var localSymName = symData.BlockName.EndsWith(".dwg") ? symData.BlockName : symData.BlockName + ".dwg";
                String found;

                // Library paths are tried in order and the first folder holding the file wins;
                // with paths C:\L1 and C:\L2 and the file only in C:\L2, BlockName becomes
                // C:\L2\HPB11.dwg. With no hit, BlockName keeps its incoming value.
                foreach (String libPath in libPaths)
                {
                    found = Path.Combine(libPath, localSymName);                    
                    if (File.Exists(found))
                    {
                        found = found.Replace("\\", @"\\");                        
                        symData.BlockName = found;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(symData.BlockName)) 
			        return;
                symData.BlockName = symData.BlockName.Replace(@"\\", "\\");
                DataView dataContext = GetCatalogGridCtrl().GetOldDataGridContext();
                if (!AssociateSymbolHost.Associate(catalogItemInfo, symData, browsedData, dataContext, true))
                        return;
            }

            // Pins are fetched now because SendInsertSymbolCommand splices them into the
            // cross-reference list after its third entry.
            Collection<string> pinList = getPinListInfo(catalogItemInfo.Mfg, catalogItemInfo.CatalogNum, catalogItemInfo.AssemblyCode);
            
            // Element order is read positionally by the LISP wrapper: description, block name, two
            // fixed flags, catalog number, manufacturer, assembly code, text value, and a final
            // null that prepareCommandParam turns into nil.
            Collection<string> insertSymList = new Collection<string>();
            insertSymList.Add(catalogItemInfo.Desc);
            insertSymList.Add(symData.BlockName);
            insertSymList.Add("S");
            insertSymList.Add("N");
            insertSymList.Add(catalogItemInfo.CatalogNum);
            insertSymList.Add(catalogItemInfo.Mfg);
            insertSymList.Add(catalogItemInfo.AssemblyCode);
            insertSymList.Add(catalogItemInfo.TextVal);
            insertSymList.Add(null);

            Collection<string> prepopuXRefList = new Collection<string>();
            string hFamily = "";
            // When the block name does not contain the family name (case-insensitive), the family
            // is sent with the horizontal prefix; for family "pb" and block "HCR1" hFamily is
            // "HPB", while block "HPB11" leaves it empty.
            if (!symData.BlockName.ToUpperInvariant().Contains(catalogItemInfo.FamilyName.ToUpperInvariant())) // heuristic
            {
                hFamily = HORIZONTAL_SYMBOL_PREFIX + catalogItemInfo.FamilyName.ToUpperInvariant();
            }
            // Six entries in this order; SendInsertSymbolCommand inserts the pin list after
            // AssemblyCode, the third entry.
            prepopuXRefList.Add(catalogItemInfo.CatalogNum); 
            prepopuXRefList.Add(catalogItemInfo.Mfg);
            prepopuXRefList.Add(catalogItemInfo.AssemblyCode);
            prepopuXRefList.Add(catalogItemInfo.TextVal);
            prepopuXRefList.Add(hFamily);
            prepopuXRefList.Add(catalogItemInfo.Weblink); 

            // Sends symbol type "S", no main dialog, with the edit dialog shown, and the caller's
            // scale.
            SendInsertSymbolCommand("S", false, true, scale, insertSymList, prepopuXRefList, pinList, catalogItemInfo);            
        }

        /// <summary>
        /// Records the row as the active command's catalog info and waits for the wrapper command
        /// to take its document lock; OnDocumentLockModeChanged undoes both.
        /// </summary>
        private void OnBeginSymbolInsertionCommand(RowInfo catalogItemInfo)
        {
            AssociateSymbolAceHost.ActiveCommandCatalogInfo = catalogItemInfo;
            Application.DocumentManager.DocumentLockModeChanged += OnDocumentLockModeChanged;
        }

        private void OnDocumentLockModeChanged(Object sender, DocumentLockModeChangedEventArgs e)
        {           
            // Only a lock change from the insertion wrapper command ends the wait; other commands'
            // lock changes leave the subscription in place.
            if (m_symbolInsertionCmds.FindIndex(Util.ByCommandName(e.GlobalCommandName)) != -1)
            {
                Application.DocumentManager.DocumentLockModeChanged -= OnDocumentLockModeChanged;
                AssociateSymbolAceHost.ActiveCommandCatalogInfo = null;

                // By this point the wrapper has set GBL_main_wrapper_ret; a value of "1" triggers
                // the too-early notice.
                if (!isSymCommandSupported())
                {
                    TaskDialogHost.Popup(IntPtr.Zero, null, TaskDialogHost.TaskDialogType.DwgBlktoastTooEarlyToFinish);
                }
            }
        }

        public void BrowseInsertSymbol() 
        {
            // Reads the icon menu's choice right away; the INSUNITS restore is queued and
            // OnDocCmdEnded later inserts the stored symbol once the icon menu command ends.
            m_iconMenuSymbolData = BrowseSymbolInfo();            
            String cmd = "(wd_sym_restore_INSUNITS) ";
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            acDoc.SendStringToExecute(cmd, true, false, false);
            acDoc.CommandEnded += OnDocCmdEnded;
        }

        protected override void OnBrowseInsertSymbol(BrowseCmdData data, RowInfo catalogItemInfo)
        {
            // The bypass call is queued before either branch, so INSUNITS handling is changed
            // before the icon menu command or the direct insertion runs.
            if (!anyCmdRunning()){
                String cmd = "(wd_sym_bypass_INSUNITS) ";
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                acDoc.SendStringToExecute(cmd, true, false, false);

                // Without browse data the choice is deferred: the row is stored (the browse data
                // stored here is null) and the icon menu command is queued for OnDocCmdEnded to
                // finish.
                if (data == null)
                {
                    m_browseCmdData = data;
                    m_browseRowInfo = catalogItemInfo;
                    cmd = ICON_MENU_CMD_NAME + " ";
                    acDoc.SendStringToExecute(cmd, true, false, false);
                    return;
                }      

                // With browse data the LISP icon menu is called directly, and a cancelled choice
                // (null) ends the request.
                SymbolData browsedSymbol = BrowseSymbolInfo();

                if (browsedSymbol == null) return;

                insertSymbol(browsedSymbol, catalogItemInfo, SymbolScale.Drawing, true, data);
                return;
            }           
            TaskDialogHost.Popup(IntPtr.Zero, null, TaskDialogHost.TaskDialogType.DwgBlktoastCommandInProgress);                        
        }

        /// <summary>
        /// Sets icoPath to a JPEG path for drawing symbols or to an embedded BitmapImage for the
        /// other symbol types; for drawings the lookup order is the drawing's own Images subfolder,
        /// then the hashed public folder, then regeneration.
        /// </summary>
        protected override void OnGetDwgIconPath(ref Object icoPath, SymbolData symbol)
        {
            if (symbol.Type == SymbolData.SymbolType.Dwg)
            {
                // Without a drawing path no lookup or regeneration happens and icoPath keeps
                // whatever the caller passed.
                if (string.IsNullOrEmpty(symbol.ImagePath)) return;

                String imagePath = symbol.ImagePath;
                String blockName = Path.GetFileNameWithoutExtension(imagePath);
                String folder = Path.GetDirectoryName(imagePath);

                if (!string.IsNullOrEmpty(blockName) && !string.IsNullOrEmpty(folder))
                {
                    // For D:\Lib\HPB11.dwg this looks for D:\Lib\Images\HPB11.jpg.
                    String symbolImagePath = folder + "\\Images\\" + blockName + ".jpg";
                    if (File.Exists(symbolImagePath))
                    {
                        icoPath = symbolImagePath;
                    }
                    else // look for image in public images folder
                    {
                        // getPublicImageFolder creates its hashed folder if missing, so this
                        // lookup also creates that directory.
                        symbolImagePath = getPublicImageFolder(imagePath) + blockName + ".jpg";
                        if (File.Exists(symbolImagePath))
                        {
                            icoPath = symbolImagePath;
                        }                       
                    }
                }

                // if the preview image exist, check whether it is old or not. 
                // if it is old, re-generate it.
                if (!string.IsNullOrEmpty(icoPath as string))
                {
                    // A preview older than its drawing is discarded so it is regenerated below;
                    // for example, a drawing saved after its JPEG was written clears icoPath.
                    DateTime imageCreateDate = File.GetLastWriteTime(icoPath as string);
                    DateTime symbolCreateDate = File.GetLastWriteTime(imagePath);
                    if (symbolCreateDate > imageCreateDate)
                    {
                        icoPath = string.Empty;
                    }
                }

                if (string.IsNullOrEmpty(icoPath as string))
                {
                    // Tests write access to the drawing's own folder, not the Images subfolder,
                    // which is then created if needed.
                    if (hasWriteAccessToFolder(imagePath))
                    {
                        string destimg = folder + "\\Images\\" + blockName + ".jpg";
                        if (!Directory.Exists(Path.GetDirectoryName(destimg)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(destimg));
                        }
                        // Previews are 44x44 JPEGs on an opaque white background, the same size
                        // OnGeneratePreviewImage uses.
                        AceMgdUtils.PreviewUtils.SavePreviewImage(imagePath, destimg, new System.Drawing.Size(44, 44), AceMgdUtils.ImageFormatType.Jpeg, Color.FromArgb(255, 255, 255, 255));
                        icoPath = destimg;
                        return;
                    }
                    else
                    {
                        // Falls back to the public folder when the drawing's folder is read-only;
                        // if neither is writable, icoPath stays empty.
                        if (hasWriteAccessToFolder(getPublicImageFolder(imagePath))) 
                        {
                            string destimg = getPublicImageFolder(imagePath) + blockName + ".jpg";
                            AceMgdUtils.PreviewUtils.SavePreviewImage(imagePath, destimg, new System.Drawing.Size(44, 44), AceMgdUtils.ImageFormatType.Jpeg, Color.FromArgb(255, 255, 255, 255));
                            icoPath = destimg;
                            return;
                        }
                    }
                }
            }
            else
            {
                var tmp = string.Empty;

                switch (symbol.Type)
                {
                    case SymbolData.SymbolType.TwoPole:
                        tmp = TWOPOLEIMAGE;
                        break;
                    case SymbolData.SymbolType.ThreePole:
                        tmp = THREEPOLEIMAGE;
                        break;
                    case SymbolData.SymbolType.Plc:
                        tmp = PLCIMAGE;
                        break;
                    default:
                        tmp = CUSTOMIMAGE;
                        break;
                }

                // OnLoad makes the BitmapImage decode the whole stream inside EndInit, which is
                // why the stream can be closed right after.
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(tmp);
                BitmapImage src = new BitmapImage();
                src.BeginInit();
                src.CacheOption = BitmapCacheOption.OnLoad;
                src.StreamSource = stream;
                src.EndInit();
                stream.Close();

                icoPath = src;
            }
        }

        /// <summary>
        /// Calls the LISP function wd_bomr_do_q_bom with a positional list: manufacturer, catalog
        /// number, assembly code (or AssemblyList when the code is empty), nil, category, nil, nil.
        /// </summary>
        protected override void OnAssemblyDetails(string category, RowInfo catalogItemInfo)
        {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, "wd_bomr_do_q_bom"));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, catalogItemInfo.Mfg));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, catalogItemInfo.CatalogNum));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, string.IsNullOrEmpty(catalogItemInfo.AssemblyCode) ? catalogItemInfo.AssemblyList : catalogItemInfo.AssemblyCode));
            rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, category));
            rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            try
            {
                // AutoCAD runtime exceptions from the LISP call are swallowed, so a failing lookup
                // shows nothing to the user.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(rb);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
        }

        /// <summary>
        /// Tests the parent directory of the argument: for D:\Lib\HPB11.dwg it probes D:\Lib, and
        /// for a public folder path ending in a separator, such as P\Images\abc\, it probes
        /// P\Images\abc itself.
        /// </summary>
        private bool hasWriteAccessToFolder(string folderPath)
        {
            // set the default result as false, but go and check whether it is writable 
             bool result = false;
            

            // decompose the folderpath a single folder which may not exisit in local machine if you are in the network 
            var folder = Path.GetDirectoryName(folderPath);

            // get the full path for the temp file 
            string filepath = folder + "\\temp.tmp";

            // Exisitng folderpath is the input of this function, It should exisit before you trying to genetrate image 
            if (Directory.Exists(folder))
            {
                // CreateNew throws IOException if temp.tmp already exists, so a leftover probe
                // file makes this return false.
                try
                {
                    // Create a temp file at the draw symbol location
                    using (FileStream fs = new FileStream(filepath, FileMode.CreateNew,
                      FileAccess.Write))
                        fs.WriteByte(0xff);
                    // if the temp file is crated successfully without exeption you have right to save 
                    // Check if we can delete the file 
                    if (File.Exists(filepath))
                    {
                        // delete the file and set the flag
                        File.Delete(filepath);
                        result = true;
                    }
                }
                catch (SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
            }
            // return 
            return result;
        }

        /// <summary>
        /// Maps each drawing folder to its own subfolder under the public Images folder, named by
        /// the folder path's hash, so equal block names from different libraries do not collide.
        /// </summary>
        private string getPublicImageFolder(string imageFile) 
        {
            string folder = Path.GetDirectoryName(imageFile);
            string hash = calculateHash(folder);
            string publicImgFolder = getPublicFolder() + "Images\\" + hash + "\\";
            if (!Directory.Exists(publicImgFolder))
            {
                Directory.CreateDirectory(publicImgFolder);
            }
            return publicImgFolder; 
        }

        /// <summary>
        /// Returns the MD5 of the ASCII bytes as lowercase hex: 16 bytes give a 32-character name.
        /// </summary>
        private string calculateHash(string input)
        {
            MD5 md5 = MD5.Create();

            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sb = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads the public folder path from the product's machine registry key; an empty string is
        /// returned when the key or value is missing or access fails.
        /// </summary>
        private string getPublicFolder() 
        {
            string publicFolder = string.Empty;
            RegistryKey lm = Registry.LocalMachine;
            string ProductRegRootKey = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.MachineRegistryProductRootKey;
            // Drops everything from the last colon on; for example "Key\Sub:Suffix" becomes
            // "Key\Sub".
            ProductRegRootKey = ProductRegRootKey.Substring(0, ProductRegRootKey.LastIndexOf(':'));

            if (lm == null)
            {
                return "";
            }
            try
            {
                RegistryKey productKey = null;
                if ((productKey = lm.OpenSubKey(ProductRegRootKey, false)) != null)
                {
                    object publicFolderKey = productKey.GetValue(REGISTRY_PUBLICFOLD);
                    if (publicFolderKey != null)
                    {
                        publicFolder = publicFolderKey.ToString();
                        productKey.Close();
                    }
                }
            }
            catch (Exception)
            {
                
            }

            lm.Close();

            return publicFolder;
        }

        public override bool IsThemed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Asks LISP for the item's pins and parses the returned buffer's text form; a null
        /// argument is sent as an empty string, and the collection is empty when nothing usable
        /// comes back.
        /// </summary>
        private Collection<string> getPinListInfo(string mfg, string catalogNum, string assemblyCode)
        {
            char[] charsToTrim = { '(', ')' };

            // Each pin element's text starts with the numeric string type code and a comma; that
            // prefix marks a pin value.
            string lispPinKeyWord = ((int)AcLisType.LT_STRING).ToString() + ',';
            Collection<string> result = new Collection<string>();;

            // get pin list from actual runtime info
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, "wd_pins_luk4_pinlist"));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, mfg ?? ""));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, catalogNum ?? ""));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, assemblyCode ?? ""));
            string pinlist = Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(rb)?.ToString();

            if (!string.IsNullOrEmpty(pinlist))
            {
                // If the text contains the numeric nil type code anywhere, the result stays empty.
                if (!pinlist.Contains(((int)AcLisType.LT_NIL).ToString()))
                {
                
                    pinlist = pinlist.Trim(charsToTrim);

                    // For text of the form (K,A1)(K,A2) with K the string type code, trimming and
                    // splitting on parentheses yields "K,A1", "" and "K,A2", and the loop keeps A1
                    // and A2.
                    String[] pins = pinlist.Split(charsToTrim);
                    if (pins != null && pins.Length > 0)
                    {
                        for (int i = 0; i < pins.Length; i++)
                        {
                            String pin = pins[i];
                            pin = pin.Trim();
                            if (!string.IsNullOrEmpty(pin) && pin.StartsWith(lispPinKeyWord))
                            {
                                pin = pin.Substring(lispPinKeyWord.Length);
                                pin = pin.Trim();
                                result.Add(pin);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the grid environment from project settings after the base fills its defaults; a
        /// null environment is ignored.
        /// </summary>
        protected override void GetCatalogGridEnv(CatalogGridEnv cgEnv)
        {
            if (cgEnv == null)
            {
                return;
            }

            base.GetCatalogGridEnv(cgEnv);

            // Get 'public libs'
            String publicFolder = "";
            AceMgdUtils.ProjectUtil.GetProjectSetting(1, ref publicFolder);

            // Get alternative user catalog
            int usingAlternateCatalog = 0;
            string alternateCatalogPath = "";
            // The alternate catalog path is read only when the setting read here equals 1;
            // otherwise SecondaryDbFullPath is empty.
            AceMgdUtils.ProjectUtil.GetProjectSetting(23, ref usingAlternateCatalog);
            if (usingAlternateCatalog == 1)
            {
                AceMgdUtils.ProjectUtil.GetProjectSetting(24, ref alternateCatalogPath);
            }

            // Get currently selected part of the misc database
            int switch_modes = 0;
            AceMgdUtils.ProjectUtil.GetProjectSetting(6, ref switch_modes);
            // MiscCatChanged is only ever set to true here, never reset, and only when the mode
            // differs from the previous call.
            if (prevMiscModeState != switch_modes)
            {
                cgEnv.MiscCatChanged = true;
            }
            prevMiscModeState = switch_modes;

            cgEnv.PrimaryDbFullPath = LispUtil.getCatalogFile();
            cgEnv.SecondaryDbFullPath = alternateCatalogPath;
            cgEnv.MiscCatPreference = (CatalogGridEnv.MiscCatMode)switch_modes;

            // The public-library setting string is split into the folder list that insertSymbol
            // searches for browsed drawings.
            cgEnv.LibraryFullPaths = Util.ParseLibPaths(publicFolder);
            cgEnv.IsInventorMode = false;                 
            
            cgEnv.IsDisplay2DSymbols = true;
            cgEnv.DwgFileSearchMode = CatalogGridEnv.FileSearchMode.PUBLIC_PREFERRED;
            cgEnv.TemplateDbFullPath = GetTemplateDbFullPath();
        }

        /// <summary>
        /// Builds the template catalog path from the host executable's folder and the current
        /// language; for C:\App\host.exe and language en-US it returns
        /// C:\App\Acade\en-US\DB\default_cat.mdb.
        /// </summary>
        private static String GetTemplateDbFullPath()
        {
            string currentLanguage = AceMgdUtils.General.GetCurrentLanguage();
            string strModuleName = Process.GetCurrentProcess().MainModule.FileName;
            int nIndex = strModuleName.LastIndexOf('\\');
            string strAppPath = strModuleName.Substring(0, nIndex + 1);
            string ASAFolder = strAppPath + "Acade\\" + currentLanguage + "\\";
            return ASAFolder + "DB\\default_cat.mdb";
        }

        /// <summary>
        /// Runs the LISP icon menu and returns the picked symbol, or null when the result is
        /// missing or its first element is not a string.
        /// </summary>
        protected virtual SymbolData BrowseSymbolInfo()
        {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, "c:AEICONMENU"));

            ResultBuffer rtn = Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke( rb );

            SymbolData result = null;
            if (rtn != null)
            {
                TypedValue[] list = rtn.AsArray();
                if ( list.Length >= 1 && list[0].TypeCode == (int)AcLisType.LT_STRING ) // first arg has to be: Block name
                {
                    string blockName = (string)list[0].Value;
                    // A second string element is passed to SymbolData with the block name and no
                    // orientation fix-up is made.
                    if (list.Length >= 2 && list[1].TypeCode == (int)AcLisType.LT_STRING) 
                    {
                        result = new SymbolData(blockName, (string)list[1].Value);
                    }
                    else
                    {
                        // Aligns the block's first letter with the current orientation global:
                        // with GBL_wd_symdef "H", block "VPB11" becomes "HPB11"; with "V", "hpb11"
                        // becomes "Vpb11". The prefix test upper-cases the block name, but the
                        // global must match exactly.
                        string actualBlockOrientation = GetLispGlobal("GBL_wd_symdef");

                        if (actualBlockOrientation.Equals(HORIZONTAL_SYMBOL_PREFIX) && blockName.ToUpper().StartsWith(VERTICAL_SYMBOL_PREFIX))
                        {
                            blockName = HORIZONTAL_SYMBOL_PREFIX + blockName.Substring(1);
                        }
                        else if (actualBlockOrientation.Equals(VERTICAL_SYMBOL_PREFIX) && blockName.ToUpper().StartsWith(HORIZONTAL_SYMBOL_PREFIX))
                        {
                            blockName = VERTICAL_SYMBOL_PREFIX + blockName.Substring(1);
                        }

                        result = new SymbolData(blockName, null);
                    }
                }
                // Disposed only on this path; a null buffer needs no cleanup.
                rtn.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Builds the list (symbolType showDlg showEditDlg scale nil (insertSymList) (xref list
        /// with pins) "1"), where flags are "1" or nil and scale is an integer or nil.
        /// </summary>
        protected virtual void SendInsertSymbolCommand(string symbolType, bool showDlg, bool showEditDlg, SymbolScale scale, Collection<string> insertSymList, Collection<string> prepopuXRefList, Collection<string> pinList, RowInfo catalogItemInfo)
        {
            // Issue lisp function to insert symbol
            ResultBuffer rb = new ResultBuffer();

            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));
            
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, symbolType ?? ""));
            if (showDlg)
            {
                rb.Add(new TypedValue((int)AcLisType.LT_STRING, "1"));
            }
            else
            {
                rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            }
            if (showEditDlg)
            {
                rb.Add(new TypedValue((int)AcLisType.LT_STRING, "1"));
            }
            else
            {
                rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            }
            if (scale == SymbolScale.Default)
            {
                rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            }
            else
            {
                rb.Add(new TypedValue((int)AcLisType.LT_INT, (int)scale));
            }
            // Fixed nil slot between the scale and the symbol list.
            rb.Add(new TypedValue((int)AcLisType.LT_NIL));

            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));
            
            foreach (String token in insertSymList)   // p-list
            {
                prepareCommandParam(ref rb, token);
            }

            rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));
            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));

            {                
                //prepopuXRefList
                int pos = 0;
                foreach (String info in prepopuXRefList)   // p-list
                {
                    prepareCommandParam(ref rb, info);
                    // With the six-entry list from insertSymbol the nested list becomes
                    // CatalogNum, Mfg, AssemblyCode, pins, TextVal, family, Weblink; the pin slot
                    // is a sub-list, or nil when there are no pins.
                    if (pos == 2) // pin list follows the third entry
                    {
                        if (pinList != null && pinList.Count > 0)
                        {
                            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));
                            foreach (String token in pinList)   // p-list
                            {
                                prepareCommandParam(ref rb, token);
                            }
                            rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));
                        }
                        else
                        {
                            rb.Add(new TypedValue((int)AcLisType.LT_NIL));
                        }
                    }
                    pos++;
                }

                rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));
                rb.Add(new TypedValue((int)AcLisType.LT_STRING, "1"));
                rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));

                // The parameters travel through this LISP global instead of command arguments, so
                // it must be set before the command string is queued.
                acedPutSym("GBL_inscat_main_wrapper_params", rb.UnmanagedObject);

                string strBuffer = "wd_inscat_main_wrapper";
                strBuffer += " ";
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                acDoc.SendStringToExecute(strBuffer, true, false, false);

                // Registered after queuing; SendStringToExecute does not run the command at once,
                // so the lock-mode handler is in place before the wrapper takes its lock.
                OnBeginSymbolInsertionCommand(catalogItemInfo);
            }
        }

        /// <summary>
        /// Maps a null parameter to nil and any other value to a string element, which is how
        /// insertSymbol's trailing null reaches LISP as nil.
        /// </summary>
        void prepareCommandParam(ref ResultBuffer rb, String param)
        {
            if (param == null)
            {
                rb.Add(new TypedValue((int)AcLisType.LT_NIL));
                return;
            }
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, param ?? ""));
        }

        /// <summary>
        /// Returns the first text element of a LISP global, or an empty string when the global is
        /// unset, not text, or the read throws, so callers can compare the result without a null
        /// check.
        /// </summary>
        static string GetLispGlobal( string varName )
        {
            bool exceptionCaugtCheckThroughFlag = false;
            string resultPath = string.Empty;
            try
            {
                IntPtr lispVarResult = IntPtr.Zero;
                int errStatus = acedGetSym(varName, out lispVarResult);
                if (errStatus == (int)Autodesk.AutoCAD.EditorInput.PromptStatus.OK && lispVarResult != IntPtr.Zero)
                {
                    ResultBuffer result = ResultBuffer.Create(lispVarResult, true);
                    ResultBufferEnumerator rbe = result.GetEnumerator();
                    while (rbe.MoveNext())
                    {
                        TypedValue tv = rbe.Current;
                        if (tv.TypeCode == (int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text)
                        {
                            resultPath = rbe.Current.Value.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception )
            {
                exceptionCaugtCheckThroughFlag = true;
            }
            finally
            {
                if (exceptionCaugtCheckThroughFlag)
                {
                    resultPath = string.Empty;
                }
            }
            return resultPath;
        }

        /// <summary>
        /// Returns false only when reading the global throws or its first element's text is "1"; an
        /// unset global counts as success.
        /// </summary>
        private bool isSymCommandSupported() {
            string resultPath = string.Empty;
            try
            {
                IntPtr lispVarResult = IntPtr.Zero;
                int errStatus = acedGetSym("GBL_main_wrapper_ret", out lispVarResult);
                if (errStatus == (int)Autodesk.AutoCAD.EditorInput.PromptStatus.OK && lispVarResult != IntPtr.Zero)
                {
                    ResultBuffer result = ResultBuffer.Create(lispVarResult, true);
                    ResultBufferEnumerator rbe = result.GetEnumerator();
                    rbe.MoveNext();
                    resultPath = rbe.Current.Value.ToString();
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (resultPath == "1") // 1 means failed
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Builds the command-type layout (symGlobal (32 part-info strings) (command flag) scale
        /// version text weblink "2"), where the trailing "2" takes the place of the "1" that
        /// SendInsertSymbolCommand sends.
        /// </summary>
        private void SendLegacyInsertionCommand(SymbolData info, RowInfo catalogItemInfo, SymbolScale scale) 
        {
            // TRMS family items use "FPT"; every other family uses "FP".
            string symGlobal = catalogItemInfo.FamilyName == "TRMS" ? "FPT" : "FP";
            string prefSymbolVer = GetLispGlobal("GBL_WD_M");

            // Positions are fixed: Mfg at index 5, CatalogNum at 6, AssemblyCode at 7, FamilyName
            // at 13, and every other of the 32 slots is empty.
            Collection<string> insertSymList = new Collection<string>();
            Collection<string> cmdArgs = new Collection<string>();            
           
            insertSymList.Add(""); //no info
            insertSymList.Add(""); //no info
            insertSymList.Add(""); //no info
            insertSymList.Add(""); //no info
            insertSymList.Add("");//no info
            insertSymList.Add(catalogItemInfo.Mfg);
            insertSymList.Add(catalogItemInfo.CatalogNum);
            insertSymList.Add(catalogItemInfo.AssemblyCode);
            insertSymList.Add(""); //no info
            insertSymList.Add("");//no info
            insertSymList.Add(""); //no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add(catalogItemInfo.FamilyName);
            insertSymList.Add("");
            insertSymList.Add(""); //no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info
            insertSymList.Add("");//no info

            // Doubling backslashes keeps the LISP path intact after LISP unescapes it; C:\x\y.lsp
            // is sent as C:\\x\\y.lsp.
            cmdArgs.Add(info.Command.Replace("\\", @"\\") ?? ""); //escape backslashes in lisp file path
            cmdArgs.Add(info.Flag ?? "");

            ResultBuffer rb = new ResultBuffer();

            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));

            rb.Add(new TypedValue((int)AcLisType.LT_STRING, symGlobal ?? ""));

            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));
            foreach (String token in insertSymList) // PInfo - mfg,catnum,assmcod... etc
            {
                rb.Add(new TypedValue((int)AcLisType.LT_STRING, token ?? ""));
            }
            rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));

            rb.Add(new TypedValue((int)AcLisType.LT_LISTBEG));
            foreach (String token in cmdArgs) // CmdArgs - lsppath args
            {
                rb.Add(new TypedValue((int)AcLisType.LT_STRING, token ?? ""));
            }
            rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));

            // Scale
            if (scale == SymbolScale.Default)
            {
                rb.Add(new TypedValue((int)AcLisType.LT_NIL));
            }
            else
            {
                rb.Add(new TypedValue((int)AcLisType.LT_INT, (int)scale));
            }

            rb.Add(new TypedValue((int)AcLisType.LT_STRING, prefSymbolVer ?? ""));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, catalogItemInfo.TextVal ?? ""));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, catalogItemInfo.Weblink ?? ""));
            rb.Add(new TypedValue((int)AcLisType.LT_STRING, "2"));
            rb.Add(new TypedValue((int)AcLisType.LT_LISTEND));

            // Same global and wrapper command as SendInsertSymbolCommand, so only the list layout
            // tells the two insertion kinds apart.
            acedPutSym("GBL_inscat_main_wrapper_params", rb.UnmanagedObject);

            string strBuffer = "wd_inscat_main_wrapper";
            strBuffer += " ";

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            acDoc.SendStringToExecute(strBuffer, true, false, false);
            OnBeginSymbolInsertionCommand(catalogItemInfo);
        }

        protected override void OnGeneratePreviewImage(ref object imageSource, string imageFile)
        {
            imageSource = AceMgdUtils.PreviewUtils.GetPreviewBitmapSource(imageFile, new System.Drawing.Size(44, 44), Color.FromArgb(255, 255, 255, 255));
        }

        /// <summary>
        /// Runs when the grid switches catalog database; it stores the file as a one-element list
        /// and sets GBL_wd_use_alt_catmdb to nil for the primary database or T for the alternate.
        /// </summary>
        protected void OnChangeDatabase(bool primary, string dbFile) 
        {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)(AcLisType.LT_LISTBEG), -1));
            rb.Add(new TypedValue((int)(AcLisType.LT_STRING), dbFile));
            rb.Add(new TypedValue((int)(AcLisType.LT_LISTEND), -1));
            acedPutSym("GBL_wd_last_get_cat_lukup_fnam", rb.UnmanagedObject);
            
            // change the target table
            rb = new ResultBuffer();
            if (primary)
            {
                rb.Add(new TypedValue((int)(AcLisType.LT_NIL), -1));
            }
            else
            {
                rb.Add(new TypedValue((int)(AcLisType.LT_T), -1));
            }
            acedPutSym("GBL_wd_use_alt_catmdb", rb.UnmanagedObject);
        }

        /// <summary>
        /// Updates the grid's 2D symbol cell from an icon menu choice without inserting; a
        /// cancelled menu passes null to the grid, and the choice also overwrites the field that
        /// OnDocCmdEnded reads.
        /// </summary>
        public void BrowseSelectSymbol() 
        {
            m_iconMenuSymbolData = BrowseSymbolInfo();
            String symbolTagName = null;
            if (m_iconMenuSymbolData != null)
            {
                symbolTagName = m_iconMenuSymbolData.FormatSymbolName();
            }
            ((CatalogGrid)GetCatalogGridCtrl()).Update2DSymRowData(symbolTagName);
        }
    }
}
