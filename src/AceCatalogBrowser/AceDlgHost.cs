/*
 * Shows the catalog browser's task dialogs and supplies host classes to the shared control
 * library. TaskDialogAceHost turns a TaskDialogType and a caller's message string into a dialog
 * definition name plus a dictionary of title, header and message text. It then builds the dialog
 * from that definition and shows it over the given window, or over AutoCAD's main window when none
 * is given. Several cases split the message on a separator character and use the pieces as format
 * arguments or as literal text, so callers must pack the parts in the order each case reads them.
 * FileDialogAceHost adds nothing to its base, and AssociateSymbolAceHost adds one static property.
 */
using System;
using System.Collections.Generic;
using Autodesk.ACE;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Electrical.SharedControl;
using Autodesk.Electrical.SharedControl.Resources;
using Autodesk.Windows;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Supplies the task dialog behaviour for the shared control library by overriding
    /// PopupInternal; all state is local to each call.
    /// </summary>
    internal class TaskDialogAceHost : TaskDialogHost
    {
        #region Task Dialog
        /// <summary>
        /// Dictionary keys under which each case stores its text; the string values, not the
        /// constant names, are what reach the dialog definition.
        /// </summary>
        private const string TaskDialogTitle = "window_title";
        private const string TaskDialogHeader = "main_instruction";
        private const string TaskDialogMessage = "content_text";
        private const string TaskDialogAccept = "accept_option";
        private const string TaskDialogReject = "reject_option";
        /// <summary>
        /// Chooses a definition name and fills the dictionary according to type, then shows the
        /// dialog and returns whatever Show returns.
        /// </summary>
        protected override int PopupInternal(IntPtr hWndParent, string message, TaskDialogType type)
        {
            Dictionary<string, string> datacontext = new Dictionary<string, string>();
            string xamlfile = string.Empty;
            switch (type)
            {
                #region Duplicated Entry
                case TaskDialogType.DuplicatedEntry:
                    {
                        xamlfile = "CatalogBrowser.BlankOkDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgDuplicatedEntryTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgDuplicatedEntryHeader);
                        // Expects "part0<sep>part1[<sep>part2]". With two parts the text is
                        // Message1 formatted with both plus Message3; a third part also appends
                        // Message2 formatted with it. Fewer than two parts makes msgarr[1] throw
                        // IndexOutOfRangeException.
                        string[] msgarr = message.Split(new char[] { '\u0D05' });
                        string msg = string.Format(SharedStringResource.taskDlgDuplicatedEntryMessage1, msgarr[0], msgarr[1]);
                        if (msgarr.Length > 2)
                        {
                            msg += string.Format(SharedStringResource.taskDlgDuplicatedEntryMessage2, msgarr[2]);
                        }
                        msg += SharedStringResource.taskDlgDuplicatedEntryMessage3;
                        datacontext.Add(TaskDialogMessage, msg);
                    }
                    break;
                #endregion

                #region Missing Mandatory Information
                case TaskDialogType.MissingField:
                    {
                        xamlfile = "CatalogBrowser.BlankOkDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgMissingFieldsTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgMissingFieldsHeader);
                        // The caller's message is shown unchanged, so it must already be
                        // display-ready.
                        datacontext.Add(TaskDialogMessage, message);
                    }
                    break;
                #endregion

                #region Correct DWG file / AutoCAD Version
                case TaskDialogType.NotCorrectDwgOrAcVersion:
                    {
                        // Here the pieces are used verbatim: the first is the title, the second
                        // the header, and an optional third the body. At least two pieces are
                        // required.
                        string[] msgarr = message.Split(new char[] { '\u0D05' });

                        xamlfile = "CatalogBrowser.BlankOkDialog";
                        datacontext.Add(TaskDialogTitle, msgarr[0]);
                        datacontext.Add(TaskDialogHeader, msgarr[1]);
                        if (msgarr.Length > 2)
                        {
                            datacontext.Add(TaskDialogMessage, msgarr[2]);
                        }
                        else
                        {
                            // With no third piece the message key still gets a value, so the
                            // definition always receives all three keys.
                            datacontext.Add(TaskDialogMessage, "");
                        }
                    }
                    break;
                #endregion

                #region Confirm Symbol Association
                case TaskDialogType.ConfirmSymbolAssociation:
                    {
                        // No keys are added in this case, so the dictionary reaches CreateFromFile
                        // empty and all text comes from the definition itself.
                        xamlfile = "CatalogBrowser.ConfirmAssociate";
                    }
                    break;
                #endregion

                #region Symbol not in Current Search Path
                case TaskDialogType.SymbolNotInCurrentSearchPath:
                    {
                        xamlfile = "CatalogBrowser.SymbolNotInSearchPath";
                    }
                    break;
                #endregion

                #region Command Still Running
                case TaskDialogType.CommandAlreadyRunning:
                // Both command states share one definition and the same fixed resource text; the
                // incoming message is ignored.
                case TaskDialogType.DwgBlktoastCommandInProgress:
                    {
                        xamlfile = "CatalogBrowser.CommandStillRunning";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgCommandStillRunningTitle);
                        datacontext.Add(TaskDialogHeader, string.Empty);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgCommandStillRunning);
                    }
                    break;
                #endregion

                #region Invalid Entry: Database Access Error Catalog.db
                case TaskDialogType.InvalidEntry_CatalogDBAccessError:
                case TaskDialogType.ERROR:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";

                        // The first piece becomes the header and the second the body; any further
                        // pieces are ignored, and a message with no separator throws.
                        string[] msgarr = message.Split(new char[] { '\u0D05' });

                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgDBAccessErrCatDbTitle);
                        datacontext.Add(TaskDialogHeader, msgarr[0]);
                        datacontext.Add(TaskDialogMessage, msgarr[1]);
                    }
                    break;
                #endregion

                #region Unable to Open Web Link
                case TaskDialogType.UnableToOpenWebLink:
                    {
                        xamlfile = "CatalogBrowser.BlankOkDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgUnableToOpenWeblinkTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgUnableToOpenWeblinkHeader);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgUnableToOpenWeblinkMessage);
                    }
                    break;
                #endregion

                #region Invalid Entry: Maximum Character Exceeded
                case TaskDialogType.InvalidEntry_MaximumCharacterExceed:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";

                        string[] msgarr = message.Split(new char[] { '\u0D05' });
                        // The first piece is itself a format string and the second its argument:
                        // "{0} is too long<sep>Name" yields "Name is too long". Braces in the
                        // first piece that are not valid placeholders make string.Format throw
                        // FormatException.
                        string errormessage = string.Format(msgarr[0], msgarr[1]);
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidEntryTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgExceedCharLengthHeader);
                        datacontext.Add(TaskDialogMessage, errormessage);
                    }
                    break;
                #endregion

                #region Invalid Entry: Duplicated Entry
                case TaskDialogType.InvalidEntry_DuplicatedEntry:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";
                        string entryField = string.Empty;
                        // The message names the edited column; matching ignores case under the
                        // current culture, so "pins" selects the Pins label. An unmatched name
                        // leaves entryField empty, and the formatted message then has an empty
                        // slot.
                        if (message.Equals("2D Blocks", StringComparison.CurrentCultureIgnoreCase))
                        {
                            entryField = SharedStringResource.editCol2DBlock;
                        }
                        else if (message.Equals("3D Part", StringComparison.CurrentCultureIgnoreCase))
                        {
                            entryField = SharedStringResource.editCol3DPart;
                        }
                        else if (message.Equals("Pins", StringComparison.CurrentCultureIgnoreCase))
                        {
                            entryField = SharedStringResource.editColPins;
                        }
                        else if (message.Equals("CDR", StringComparison.CurrentCultureIgnoreCase))
                        {
                            entryField = SharedStringResource.editCDRList;
                        }
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidEntryTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgEditDuplicateEntryHeader);
                        datacontext.Add(TaskDialogMessage, string.Format(SharedStringResource.taskDlgEditDuplicateEntryMessage, entryField));
                    }
                    break;
                #endregion

                #region Invalid Entry: Invalid Character
                case TaskDialogType.InvalidEntry_InvalidCharacter:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";

                        string[] msgarr = message.Split(new char[] { '\u0D05' });
                        // Built the same way as the maximum-length case, but the formatted text
                        // becomes the header rather than the body.
                        string errormessage = string.Format(msgarr[0], msgarr[1]);
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidEntryTitle);
                        datacontext.Add(TaskDialogHeader, errormessage);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgInvalidCharMessage);
                    }
                    break;
                #endregion

                #region Invalid Entry: Invalid Pin List
                case TaskDialogType.InvalidEntry_InvalidPinList:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidEntryTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgInvalidPinlistHeader);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgInvalidPinlistMessage);
                    }
                    break;
                #endregion

                #region Invalid Entry: Invalid Level
                case TaskDialogType.InvalidEntry_InvalidLevel:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidEntryTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgInvalidLevelHeader);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgInvalidLevelMessage);
                    }
                    break;
                #endregion

                #region Invalid Entry: Invalid Terminal with Physical Count
                case TaskDialogType.InvalidEntry_InvalidTermWithPhyCnt:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidEntryTitle);
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgInvalidTermWPCHeader);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgInvalidTermWPCMessage);
                    }
                    break;
                #endregion

                case TaskDialogType.UnsupportedCommand:
                // Both types share one definition and pass an empty dictionary.
                case TaskDialogType.DwgBlktoastTooEarlyToFinish:
                    {
                        xamlfile = "CatalogBrowser.UnsupportedCommand";
                    }
                    break;

                #region Invalid CAE Copy between A360 and Pro Command
                case TaskDialogType.InvalidCopyCommand:
                    {
                        xamlfile = "CatalogBrowser.BlankCloseDialog";
                        datacontext.Add(TaskDialogTitle, SharedStringResource.taskDlgInvalidCopyCmdTitle); 
                        datacontext.Add(TaskDialogHeader, SharedStringResource.taskDlgInvalidCopyCmdHeader);
                        datacontext.Add(TaskDialogMessage, SharedStringResource.taskDlgInvalidCopyCmdMessage);
                    }
                    break;
                #endregion
                // For any type not listed, xamlfile stays empty and the dictionary stays empty,
                // and both are still passed to CreateFromFile.
                default:
                    break;
            }

            IntPtr documentWindowHandle = hWndParent;
            // A zero handle means the caller has no owner window, so AutoCAD's main window is used
            // instead.
            if (IntPtr.Zero == documentWindowHandle)
            {
                documentWindowHandle = Application.MainWindow.Handle;
            }

            // The definition named by xamlfile is loaded from the source that AceTaskDialogsRef
            // provides, and its text is bound from datacontext.
            TaskDialog td = TaskDialog.CreateFromFile(AceTaskDialogsRef.Source(), xamlfile, datacontext);
            return td.Show(documentWindowHandle);
        }
        #endregion
    }

    /// <summary>
    /// Adds nothing to FileDialogHost; all behaviour is inherited.
    /// </summary>
    internal class FileDialogAceHost : FileDialogHost
    {
    }

    /// <summary>
    /// The property is static, so one value is shared across all instances and callers and stays
    /// until something overwrites it.
    /// </summary>
    internal class AssociateSymbolAceHost : AssociateSymbolHost
    {
        /// <summary>The catalog row of the symbol insertion in progress.</summary>
        public static RowInfo ActiveCommandCatalogInfo { get; set; }
    }
}
