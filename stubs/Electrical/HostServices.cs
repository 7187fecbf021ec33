// Stand-in for AutoCAD Electrical's host services, shared strings and common definitions
// (Autodesk.Electrical.SharedControl, AceCommonWrapper, Autodesk.ACE): a service registers itself when it is
// constructed, and the static calls go to it.
using System;
using System.Data;
using System.Linq;
using AceDataStore;

namespace Autodesk.Electrical.SharedControl
{
    public abstract class TaskDialogHost
    {
        public enum TaskDialogType
        {
            ERROR,
            DuplicatedEntry,
            MissingField,
            NotCorrectDwgOrAcVersion,
            ConfirmSymbolAssociation,
            SymbolNotInCurrentSearchPath,
            CommandAlreadyRunning,
            InvalidEntry_CatalogDBAccessError,
            UnableToOpenWebLink,
            InvalidEntry_MaximumCharacterExceed,
            InvalidEntry_DuplicatedEntry,
            InvalidEntry_InvalidCharacter,
            InvalidEntry_InvalidPinList,
            InvalidEntry_InvalidLevel,
            InvalidEntry_InvalidTermWithPhyCnt,
            UnsupportedCommand,
            InvalidCopyCommand,
            DwgBlktoastCommandInProgress,
            DwgBlktoastTooEarlyToFinish
        }

        protected TaskDialogHost()
        {
            Instance = this;
        }

        public static TaskDialogHost Instance { get; private set; }

        public static int Popup(IntPtr hWndParent, string message, TaskDialogType type) =>
            Instance == null ? 0 : Instance.PopupInternal(hWndParent, message, type);

        public static void ReleaseInstance() => Instance = null;

        protected abstract int PopupInternal(IntPtr hWndParent, string message, TaskDialogType type);
    }

    public abstract class FileDialogHost
    {
        protected FileDialogHost()
        {
            Instance = this;
        }

        public static FileDialogHost Instance { get; private set; }

        public static void ReleaseInstance() => Instance = null;
    }

    public abstract class AssociateSymbolHost
    {
        protected AssociateSymbolHost()
        {
            Instance = this;
        }

        public static AssociateSymbolHost Instance { get; private set; }

        public static void ReleaseInstance() => Instance = null;

        /// <summary>Asks to confirm, then writes the symbol into the catalog row's 2D symbol.</summary>
        public static bool Associate(RowInfo catalogItemInfo, SymbolData symbol, BrowseCmdData data, DataView dataContext, bool insert = false)
        {
            if (Instance == null || TaskDialogHost.Popup(IntPtr.Zero, null, TaskDialogHost.TaskDialogType.ConfirmSymbolAssociation) != 1)
            {
                return false;
            }
            foreach (DataRowView row in dataContext.Cast<DataRowView>().Where(r => catalogItemInfo.Matches(r.Row)))
            {
                row.Row[CatalogStore.Symbol2D] = symbol.FormatSymbolName();
            }
            return true;
        }

        public static void ApplyActiveProjectSettings() => Console.WriteLine("AssociateSymbolHost: active project settings applied");
    }

    public static class AppModule
    {
        public static void Terminate() => CatalogGridViewModel.GetInstance(true).CatalogStore.disconnect();
    }

    public interface ICatalogControlHost
    {
        void CloseWindow(bool bCancel);
        void UpdateTitle(bool bEditMode);
    }

    public static class SharedStringResource
    {
        public const string catalogBrowserTitle = "Catalog Browser";
        public const string catalogBrowserTitleEditFmt = "{0} - {1}";
        public const string catalogBrowserTitleEditModeSuffix = "Edit Mode";
        public const string editCDRList = "CDR list";
        public const string editCol2DBlock = "2D Blocks";
        public const string editCol3DPart = "3D Part";
        public const string editColPins = "Pins";
        public const string taskDlgACEHelpMessage = "See the AutoCAD Electrical help for the catalog database.";
        public const string taskDlgCommandStillRunning = "Finish or cancel the running command, then try again.";
        public const string taskDlgCommandStillRunningTitle = "Command Still Running";
        public const string taskDlgDBAccessErrCatDbTitle = "Catalog Database Access Error";
        public const string taskDlgDuplicatedEntryHeader = "The entry already exists";
        public const string taskDlgDuplicatedEntryMessage1 = "{0} {1} is already in the catalog.";
        public const string taskDlgDuplicatedEntryMessage2 = " Assembly code: {0}.";
        public const string taskDlgDuplicatedEntryMessage3 = " Change the entry and save again.";
        public const string taskDlgDuplicatedEntryTitle = "Duplicated Entry";
        public const string taskDlgEditDuplicateEntryHeader = "Duplicated value";
        public const string taskDlgEditDuplicateEntryMessage = "The {0} list holds this value already.";
        public const string taskDlgExceedCharLengthHeader = "Too many characters";
        public const string taskDlgInvalidCatDbHeader = "The catalog database is not valid";
        public const string taskDlgInvalidCatDbMessage = "The catalog file cannot be read as a catalog database.";
        public const string taskDlgInvalidCharMessage = "Remove the character and try again.";
        public const string taskDlgInvalidCopyCmdHeader = "The copy is not possible";
        public const string taskDlgInvalidCopyCmdMessage = "Components cannot be copied between these drawings.";
        public const string taskDlgInvalidCopyCmdTitle = "Invalid Copy";
        public const string taskDlgInvalidEntryTitle = "Invalid Entry";
        public const string taskDlgInvalidLevelHeader = "The level is not valid";
        public const string taskDlgInvalidLevelMessage = "Enter a level number.";
        public const string taskDlgInvalidPinlistHeader = "The pin list is not valid";
        public const string taskDlgInvalidPinlistMessage = "Separate pins with commas.";
        public const string taskDlgInvalidTermWPCHeader = "The terminal is not valid";
        public const string taskDlgInvalidTermWPCMessage = "A terminal with a physical count needs a level.";
        public const string taskDlgMissingDBCatDbHeader = "The catalog database is missing";
        public const string taskDlgMissingDBCatDbMessage = "The catalog file was not found.";
        public const string taskDlgMissingFieldsHeader = "Required fields are empty";
        public const string taskDlgMissingFieldsTitle = "Missing Information";
        public const string taskDlgUnableToOpenWeblinkHeader = "The web link cannot be opened";
        public const string taskDlgUnableToOpenWeblinkMessage = "Check the link and the browser.";
        public const string taskDlgUnableToOpenWeblinkTitle = "Unable to Open Web Link";
    }
}

namespace Autodesk.Electrical.SharedControl.Resources
{
    public static class AceTaskDialogsRef
    {
        /// <summary>The resource that holds the task dialogs' definitions.</summary>
        public static object Source() => typeof(AceTaskDialogsRef).Assembly;
    }
}

namespace Autodesk.ACE
{
    public static class AceProduct
    {
    }
}

namespace AceCommonWrapper
{
    public static class Common
    {
        public const string ACE_HELPFILENAME = "ACE_Help";
    }

    /// <summary>AutoLISP's result codes.</summary>
    public enum AcLisType
    {
        LT_INT = 5003,
        LT_STRING = 5005,
        LT_LISTBEG = 5016,
        LT_LISTEND = 5017,
        LT_NIL = 5019,
        LT_T = 5021
    }
}
