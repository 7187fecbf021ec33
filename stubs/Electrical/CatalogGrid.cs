// Stand-in for AutoCAD Electrical's catalog grid (Autodesk.Electrical.SharedControl, its WrapperNonBrowser host control
// and AceDataStore). Its catalog database is a DataSet XML file: one table per family code, one row per part, with the
// columns CATALOG, MANUFACTURER, DESCRIPTION, ASSEMBLYCODE, ASSEMBLYLIST, TEXTVALUE, WEBLINK and SYMBOL2D.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AceDataStore;

namespace AceDataStore
{
    public class CatalogStore
    {
        internal const string Symbol2D = "SYMBOL2D";

        public string FileName { get; set; }

        public DataSet Data { get; private set; }

        public void connect()
        {
            try
            {
                var data = new DataSet();
                data.ReadXml(FileName);
                Data = data.Tables.Count > 0 && data.Tables.Cast<DataTable>().All(t => t.Columns.Contains("CATALOG")) ? data : null;
            }
            catch (Exception)
            {
                Data = null;
            }
        }

        public void disconnect() => Data = null;
    }
}

namespace Autodesk.Electrical.SharedControl
{
    public class CatLkupData
    {
        public string Family { get; set; }
        public string Mfg { get; set; }
        public string CatalogNum { get; set; }
        public string AssemblyCode { get; set; }
        public string DBFileName { get; set; }
    }

    public class BrowseCmdData
    {
    }

    public class RowInfo
    {
        internal RowInfo(DataRow row)
        {
            string Field(string name) => row.Table.Columns.Contains(name) && !row.IsNull(name) ? row[name].ToString() : "";
            FamilyName = row.Table.TableName;
            CatalogNum = Field("CATALOG");
            Mfg = Field("MANUFACTURER");
            Desc = Field("DESCRIPTION");
            AssemblyCode = Field("ASSEMBLYCODE");
            AssemblyList = Field("ASSEMBLYLIST");
            TextVal = Field("TEXTVALUE");
            Weblink = Field("WEBLINK");
        }

        public string FamilyName { get; }
        public string CatalogNum { get; }
        public string Mfg { get; }
        public string Desc { get; }
        public string AssemblyCode { get; }
        public string AssemblyList { get; }
        public string TextVal { get; }
        public string Weblink { get; }

        internal bool Matches(DataRow row)
        {
            var other = new RowInfo(row);
            return other.CatalogNum == CatalogNum && other.Mfg == Mfg && other.AssemblyCode == AssemblyCode;
        }
    }

    /// <summary>A 2D symbol: a block (a DWG file), or a command with its flag.</summary>
    public class SymbolData
    {
        public enum SymbolType { Dwg, TwoPole, ThreePole, Plc, Custom }

        public SymbolData(string name, string flag)
        {
            IsCommand = flag != null;
            if (IsCommand)
            {
                Command = name;
                Flag = flag;
            }
            else
            {
                BlockName = name;
            }
            Type = IsCommand ? SymbolType.Custom : SymbolType.Dwg;
        }

        public bool IsCommand { get; }
        public string Command { get; }
        public string Flag { get; }
        public string BlockName { get; set; }
        public SymbolType Type { get; }
        public string ImagePath { get; set; }

        public string FormatSymbolName() => IsCommand ? Command + "|" + Flag : BlockName;

        internal static SymbolData Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string[] parts = text.Split('|');
            return new SymbolData(parts[0], parts.Length > 1 ? parts[1] : null);
        }
    }

    public class CatalogGridEnv
    {
        public enum MiscCatMode { All = 0, Misc = 1, Catalog = 2 }
        public enum FileSearchMode { PUBLIC_PREFERRED }

        public string PrimaryDbFullPath { get; set; }
        public string SecondaryDbFullPath { get; set; }
        public string TemplateDbFullPath { get; set; }
        public bool MiscCatChanged { get; set; }
        public MiscCatMode MiscCatPreference { get; set; }
        public Collection<string> LibraryFullPaths { get; set; }
        public bool IsInventorMode { get; set; }
        public bool IsDisplay2DSymbols { get; set; }
        public FileSearchMode DwgFileSearchMode { get; set; }
    }

    public class CatalogGridViewModel
    {
        private static CatalogGridViewModel _instance;

        public static CatalogGridViewModel GetInstance(bool create) => _instance ?? (create ? _instance = new CatalogGridViewModel() : null);

        public CatalogGridEnv CatalogEnvironment { get; } = new CatalogGridEnv();
        public CatalogStore CatalogStore { get; } = new CatalogStore();
        public bool CachingComplete { get; set; }
        public bool EditMode { get; set; }
        public bool FavoriteMode { get; set; }
    }

    /// <summary>The rows of one family table of the open catalog.</summary>
    public class CatalogGrid : DataGridView
    {
        public CatalogGrid()
        {
            BindingContext = new BindingContext();
            ReadOnly = true;
            AllowUserToAddRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
        }

        public event Action<bool, string> OnChangeDatabase;

        public DataView GetOldDataGridContext() => DataSource as DataView;

        public void Update2DSymRowData(string symbolName)
        {
            if (symbolName != null && CurrentRow?.DataBoundItem is DataRowView row)
            {
                row.Row[CatalogStore.Symbol2D] = symbolName;
            }
        }

        internal void ChangeDatabase(bool primary, string dbFile) => OnChangeDatabase?.Invoke(primary, dbFile);
    }
}

namespace Autodesk.Electrical.SharedControl.WrapperNonBrowser
{
    /// <summary>The catalog browser control: a toolbar, the family tables of the catalog and the rows of one of them.</summary>
    public class CatalogGridHostControl : UserControl
    {
        private readonly ICatalogControlHost _host;
        private readonly CatLkupData _lookup;
        private readonly CatalogGrid _grid = new CatalogGrid { Dock = DockStyle.Fill };
        private readonly ToolStripComboBox _families = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private bool _primary = true;

        public CatalogGridHostControl()
        {
        }

        public CatalogGridHostControl(ICatalogControlHost parent, bool lookupMode, CatLkupData catalogData)
        {
            _host = parent;
            _lookup = catalogData;
            var toolbar = new ToolStrip { Dock = DockStyle.Top };
            toolbar.Items.Add(_families);
            toolbar.Items.Add("Insert", null, (s, e) => Insert());
            toolbar.Items.Add("Browse", null, (s, e) => OnBrowseInsertSymbol(new BrowseCmdData(), GetSelectedCatalogItem()));
            toolbar.Items.Add("Assembly", null, (s, e) => OnAssemblyDetails(_families.Text, GetSelectedCatalogItem()));
            toolbar.Items.Add("Catalog", null, (s, e) => SwitchCatalog());
            toolbar.Items.Add("Edit", null, (s, e) => SwitchEditMode());
            toolbar.Items.Add("Help", null, (s, e) => { if (Model.EditMode) OnEditHelp(this, e); else OnHelp(this, e); });
            _families.SelectedIndexChanged += (s, e) => _grid.DataSource = Model.CatalogStore.Data?.Tables[_families.Text].DefaultView;
            _grid.CellDoubleClick += (s, e) => Insert();
            Controls.Add(_grid);
            Controls.Add(toolbar);
            GetCatalogGridEnv(Model.CatalogEnvironment);
            if (GetInitializationStatus())
            {
                Open(Model.CatalogEnvironment.PrimaryDbFullPath);
            }
        }

        private static CatalogGridViewModel Model => CatalogGridViewModel.GetInstance(true);

        public virtual bool IsThemed => false;

        public bool KeepFocus => false;

        public bool GetInitializationStatus() => File.Exists(Model.CatalogEnvironment.PrimaryDbFullPath);

        public bool ValidateDatabase() => Model.CatalogStore.Data != null;

        public CatalogGrid GetCatalogGridCtrl() => _grid;

        public RowInfo GetSelectedCatalogItem() => _grid.CurrentRow?.DataBoundItem is DataRowView row ? new RowInfo(row.Row) : null;

        public void ApplyActiveProjectSettings()
        {
            GetCatalogGridEnv(Model.CatalogEnvironment);
            Open(_primary ? Model.CatalogEnvironment.PrimaryDbFullPath : Model.CatalogEnvironment.SecondaryDbFullPath);
        }

        /// <summary>Shows the family and the rows that the lookup's data names.</summary>
        public void executeAutoSearch()
        {
            if (_lookup == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(_lookup.Family) && _families.Items.Contains(_lookup.Family))
            {
                _families.SelectedItem = _lookup.Family;
            }
            DataView view = _grid.GetOldDataGridContext();
            if (view != null)
            {
                view.RowFilter = string.Join(" AND ", new[] { Tuple.Create("MANUFACTURER", _lookup.Mfg), Tuple.Create("CATALOG", _lookup.CatalogNum), Tuple.Create("ASSEMBLYCODE", _lookup.AssemblyCode) }
                    .Where(f => !string.IsNullOrEmpty(f.Item2) && view.Table.Columns.Contains(f.Item1))
                    .Select(f => f.Item1 + " = '" + f.Item2.Replace("'", "''") + "'"));
            }
        }

        public void SaveConfigurations()
        {
        }

        public void OnShow()
        {
        }

        public void OnHide()
        {
        }

        public void OnThemeChange()
        {
        }

        public void OnClosing() => Model.CatalogStore.disconnect();

        protected virtual void GetCatalogGridEnv(CatalogGridEnv cgEnv) => cgEnv.MiscCatChanged = false;

        protected virtual void OnHelp(object sender, EventArgs e)
        {
        }

        protected virtual void OnEditHelp(object sender, EventArgs e)
        {
        }

        protected virtual void OnOptionsHelp(object sender, EventArgs e)
        {
        }

        protected virtual void OnInsertSymbol(SymbolData button, RowInfo catalogItemInfo)
        {
        }

        protected virtual void OnBrowseInsertSymbol(BrowseCmdData data, RowInfo catalogItemInfo)
        {
        }

        protected virtual void OnAssemblyDetails(string category, RowInfo catalogItemInfo)
        {
        }

        protected virtual void OnGetDwgIconPath(ref object icoPath, SymbolData symbol)
        {
        }

        protected virtual void OnGeneratePreviewImage(ref object imageSource, string imageFile)
        {
        }

        private void Open(string dbFile)
        {
            Model.CatalogStore.FileName = dbFile;
            Model.CatalogStore.connect();
            _families.Items.Clear();
            _grid.DataSource = null;
            foreach (DataTable table in Model.CatalogStore.Data?.Tables.Cast<DataTable>() ?? Enumerable.Empty<DataTable>())
            {
                if (!table.Columns.Contains(CatalogStore.Symbol2D))
                {
                    table.Columns.Add(CatalogStore.Symbol2D);
                }
                _families.Items.Add(table.TableName);
            }
            if (_families.Items.Count > 0)
            {
                _families.SelectedIndex = 0;
            }
        }

        private void Insert()
        {
            RowInfo row = GetSelectedCatalogItem();
            if (row == null)
            {
                return;
            }
            SymbolData symbol = SymbolData.Parse(((DataRowView)_grid.CurrentRow.DataBoundItem)[CatalogStore.Symbol2D] as string);
            if (symbol == null)
            {
                OnBrowseInsertSymbol(null, row);
                return;
            }
            OnInsertSymbol(symbol, row);
        }

        private void SwitchCatalog()
        {
            string dbFile = _primary ? Model.CatalogEnvironment.SecondaryDbFullPath : Model.CatalogEnvironment.PrimaryDbFullPath;
            if (string.IsNullOrEmpty(dbFile))
            {
                return;
            }
            _primary = !_primary;
            Open(dbFile);
            _grid.ChangeDatabase(_primary, dbFile);
        }

        private void SwitchEditMode()
        {
            Model.EditMode = !Model.EditMode;
            _host?.UpdateTitle(Model.EditMode);
        }
    }
}
