/*
 * Runs the main window of a desktop database console, with a tree of database objects on the left,
 * a table grid and a query tab on the right, and a message list below. The constructor sets up
 * window-state persistence, a Pipe connection and a DbEditor that holds the DataSet, the open
 * database and the selected node, and it keeps the license file and registry copies of the license
 * in step. Expanding or loading a table rebuilds its schema nodes and registers a
 * SqlCeTableAdapter under the table name. Loading data fills a new DataTable through
 * ThreadAdapter, and EndLoadTableData then binds it and hooks row events that write edits back
 * through that adapter. Queries flow the same way through ThreadRowset into EndLoadRowsetData,
 * RowLoaded events from both paths drive the progress bar, and tree nodes can be dragged onto the
 * query box or the table grid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Dallerex.SqlCeConsole
{

    /// <summary>
    /// Holds the UI state for one open database at a time; ClearAll resets that state before a new
    /// database is created or opened and after a disconnect.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
	{
		#region Private Designer Declatations
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem mnuFileExit;
		private System.Windows.Forms.MenuItem mnuFileConnect;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.StatusBar statBar;
		private System.Windows.Forms.Panel panLeft;
		private System.Windows.Forms.Splitter splitVert;
		private System.Windows.Forms.Panel panRight;
		private System.Windows.Forms.ImageList imlDB;
		private System.Windows.Forms.ContextMenu mnuTreeDB;
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem mnuTreeLoadData;
		private System.Windows.Forms.ImageList imlToolBar;
		private System.Windows.Forms.ToolBarButton tbbRunSQL;
		private System.Windows.Forms.ToolBarButton tbbOpen;
		private System.Windows.Forms.ToolBarButton tbbSep1;
		private System.Windows.Forms.ImageList imlTabGrids;
		private System.Windows.Forms.ToolBarButton tbbNew;
		private System.Windows.Forms.MenuItem mnuFileNew;
        private System.Windows.Forms.MenuItem mnuTreeCreateTable;
        private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mnuCreateTable;
		private System.Windows.Forms.MenuItem mnuTreeLoadSchema;
		private System.Windows.Forms.PropertyGrid propGrid;
		private System.Windows.Forms.Splitter splitLeft;
		private System.Windows.Forms.TreeView treeDB;
		private System.Windows.Forms.TabControl tabInfo;
		private System.Windows.Forms.Splitter splitRight;
		private System.Windows.Forms.TabControl tabGrids;
		private System.Windows.Forms.TabPage tabTable;
		private System.Windows.Forms.TabPage tabSQL;
		private System.Windows.Forms.DataGrid gridTable;
		private System.Windows.Forms.TextBox txtSQL;
		private System.Windows.Forms.Splitter splitSQL;
		private System.Windows.Forms.DataGrid gridSQL;
		private System.Windows.Forms.TabPage tabMsg;
		private System.Windows.Forms.ListView listMsg;
		private System.Windows.Forms.ColumnHeader colHdrErrSrc;
		private System.Windows.Forms.ColumnHeader colHdrErrDesc;

		private System.Windows.Forms.ImageList imlMsg;
		private System.Windows.Forms.MenuItem mnuTreeCreateIndex;
		private System.Windows.Forms.ColumnHeader colHdrType;
		private System.Windows.Forms.MenuItem mnuRunQuery;
		private System.Windows.Forms.Timer timerError;
        private System.Windows.Forms.MenuItem mnuTreeDrop;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem mnuTreeProperties;
        private System.Windows.Forms.MenuItem mnuTreeCreate;
        private System.Windows.Forms.MenuItem mnuTreeCreateFK;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuHelp;
        private System.Windows.Forms.MenuItem mnuHelpAbout;
        private System.Windows.Forms.MenuItem mnuTool;
        private System.Windows.Forms.MenuItem mnuToolCopyGrid;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem mnuTreeCopy;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.StatusBarPanel sbpText;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.MenuItem mnuToolCopyTable;
        private System.Windows.Forms.MenuItem mnuToolOptions;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem mnuHelpLicense;
        private System.Windows.Forms.MenuItem mnuHelpContents;
        private System.Windows.Forms.MenuItem mnuHelpIndex;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.ContextMenu mnuListMsg;
        private System.Windows.Forms.MenuItem mnuListMsgClear;
        private System.Windows.Forms.MenuItem mnuClearMessages;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.ImageList imlTreeDrag;
        #endregion

        /// <summary>
        /// Maps a table name to the SqlCeTableAdapter built for it in LoadTableSchema.
        /// BeginLoadTableData and AdapterOf read it, a rename removes the old name's entry, and
        /// ClearAll empties it.
        /// </summary>
        private System.Collections.Hashtable m_mapAdapter;
        /// <summary>
        /// Holds the DataSet, the open database and the tree's selected node; menu handlers read
        /// the selection through it rather than from treeDB, and treeDB_AfterSelect keeps it
        /// current.
        /// </summary>
        private DbEditor m_editor;
        private MessageList m_msgList;
        private PersistWindowState m_windowState;
        private System.Windows.Forms.ContextMenu mnuGridTable;
        private System.Windows.Forms.MenuItem mnuGridTableViewContents;
        /// <summary>
        /// Last table loaded into the Table grid and what Copy Grid copies on that tab;
        /// EndLoadTableData also compares against it to discard a fill whose table has since been
        /// replaced or cleared.
        /// </summary>
        private System.Data.DataTable m_dataTable = null;
        /// <summary>
        /// Result table of the last successful query, kept so that Copy Grid can read it on the
        /// Query tab.
        /// </summary>
        private System.Data.DataTable m_dataQuery = null;
        /// <summary>
        /// Node whose data is being loaded; EndLoadTableData changes its icons and shows its tag
        /// once the fill completes.
        /// </summary>
        private TreeNode m_nodeLoad = null;
        /// <summary>
        /// Re-entrancy guard for the row write-back handlers: while it is true, RowChanged and
        /// RowDeleting return at once, so events raised during an adapter Update are not written
        /// back a second time.
        /// </summary>
        private bool m_bUpdateRow = false;

        private Dallerex.DesktopSqlCe.License m_license = null;
        private Dallerex.DesktopSqlCe.Pipe m_pipe = null;
        /// <summary>
        /// Timeout handed to the pipe at construction; the Options dialog starts from this value
        /// and, on OK, replaces it both here and on the pipe.
        /// </summary>
        private int m_nTimeout = 20000;

        /// <summary>
        /// Tree node being dragged. It is set in treeDB_ItemDrag and cleared there once DoDragDrop
        /// returns, so a drop target sees null when the dragged data did not start in the tree.
        /// </summary>
        private System.Windows.Forms.TreeNode m_nodeDrag = null;

		public MainForm()
		{
			//
			//  Windows Form Designer support
			//
			InitializeComponent();

            // Create the window state
            m_windowState = new Dallerex.SqlCeConsole.PersistWindowState();
            // Parent and RegistryPath tell PersistWindowState which window to track and under
            // which key its state is kept; the handlers attached below receive that key through
            // its load and save events.
            m_windowState.Parent = this;
            m_windowState.RegistryPath = "Software\\Dallerex\\SqlCeConsole\\MainForm";
            m_windowState.LoadStateEvent += 
                new PersistWindowState.WindowStateDelegate(FormLoadState);
            m_windowState.SaveStateEvent += 
                new PersistWindowState.WindowStateDelegate(FormSaveState);

            // Construct remote connection object
            m_pipe = new Dallerex.DesktopSqlCe.Pipe();
            m_pipe.EnableInstall = true;            
            m_pipe.Timeout = m_nTimeout;

            // construct the collection
            m_mapAdapter = new System.Collections.Hashtable();
            
            // Create the message list object
            m_msgList = new MessageList(listMsg);

            // Create the database editor
            m_editor = new DbEditor(this, m_pipe);

            // Set the license
            LicenseFile lf = new LicenseFile();
            // CreateSubKey opens the key if it already exists and creates it otherwise, so the
            // values stored below persist between runs.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Dallerex\\SqlCeConsole\\License");

            // When the license file loaded, its user name and key overwrite the registry copy;
            // otherwise a non-empty user name saved in the registry, with its key, is written back
            // into the file.
            if (lf.IsLoaded)
            {
                rk.SetValue("User", lf.UserName);
                rk.SetValue("Key", lf.Key);
            }
            else
            {
                // GetValue returns the given default when a value is missing, so both strings are
                // non-null here; an empty user name means there is nothing to restore and the file
                // is left unchanged.
                string szUser = (string)rk.GetValue("User", "");
                string szKey = (string)rk.GetValue("Key", "");

                if (szUser.Length != 0)
                {
                    lf.UserName = szUser;
                    lf.Key = szKey;
                    lf.Save();
                }
            }

            // Create the license object
            m_license = new Dallerex.DesktopSqlCe.License(lf.UserName, lf.Key);

            // A valid license is handed to the pipe; otherwise the remaining evaluation days
            // decide whether the window may create or open databases.
            if (m_license.IsValid)
            {
                m_pipe.License = m_license;                
            }
            else
            {
                // Check the evaluation period
                if (Dallerex.DesktopSqlCe.SqlCeApi.ExpireLeft() == 0)
                {
                    // With no days left, New and Open on the toolbar and File menu, Connect and
                    // the whole Tools menu are disabled before the constructor returns; the Help
                    // menu, including the License dialog, stays enabled.
                    this.Text += " - Evaluation period expired";
                    tbbNew.Enabled = false;
                    tbbOpen.Enabled = false;
                    mnuTool.Enabled = false;
                    mnuFileNew.Enabled = false;
                    mnuFileOpen.Enabled = false;
                    mnuFileConnect.Enabled = false;
                    return;
                }
                else
                {
                    // The title gains the days left, for example " - Evaluation (12 days left)";
                    // ExpireLeft is called a second time to build this text.
                    this.Text += " - Evaluation (" + Dallerex.DesktopSqlCe.SqlCeApi.ExpireLeft().ToString() + " days left)";
                }
            }
        }

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns the image lists and the error timer created in
				// InitializeComponent, so disposing it releases them with the form.
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void FormLoadState(object sender, RegistryKey key)
        {
        }

        private void FormSaveState(object sender, RegistryKey key)
        {
        }

        /// <summary>
        /// Resets the per-database views. Both grids lose their styles and data before the DataSet
        /// tables are removed, the adapters of the old database are dropped, and the tree and
        /// property grid are emptied. Nulling m_dataTable also makes EndLoadTableData ignore a fill
        /// that is still running.
        /// </summary>
        private void ClearAll()
        {
            gridTable.TableStyles.Clear();
            gridTable.DataSource = null;
            gridTable.CaptionText = "";

            gridSQL.TableStyles.Clear();
            gridSQL.DataSource = null;

            // Copy Grid has nothing left to copy.
            m_dataTable = null;
            m_dataQuery = null;

            m_mapAdapter.Clear();

            // Tables.Clear removes the DataTable objects themselves, so a later load can add a
            // table under a name that was used before.
            m_editor.DataSet.Tables.Clear();
            m_editor.DataSet.Clear();

            treeDB.Nodes.Clear();
            propGrid.SelectedObject = null;
        }

        /// <summary>
        /// Exposes treeDB outside the form; DbEditor receives this form at construction.
        /// </summary>
        public System.Windows.Forms.TreeView TreeView
        {
            get
            {
                return treeDB;
            }
        }

        public MessageList MessageList
        {
            get
            {
                return m_msgList;
            }
        }

        public System.Windows.Forms.ProgressBar ProgressBar
        {
            get
            {
                return this.progressBar;
            }
        }

        /// <summary>
        /// Logs the exception in the message list, the same path the form's own handlers use for
        /// failures.
        /// </summary>
        public void ShowException(Exception exc)
        {
            m_msgList.Add(exc);
        }

        /// <summary>
        /// Tree building is done by the editor, which holds the database the tree shows.
        /// </summary>
        public void PopulateTree()
        {
            m_editor.PopulateTree();
        }

        /// <summary>
        /// Sets the progress bar from a row position and a total. A total of zero is treated as
        /// unknown, and the maximum becomes the next whole thousand above the position: nPos 2500
        /// gives nMax 3000, nPos 999 gives 1000, and nPos 3000 gives 4000, so the maximum always
        /// stays above the position.
        /// </summary>
        public void Progress(int nPos, int nMax)
        {
            // The bar's minimum is 1, so for an unknown total a zero position is raised to 1; the
            // call (0, 0) shows 1 of 1000.
            if (nMax == 0)
            {
                nMax = (nPos / 1000) * 1000 + 1000;

                if (nPos == 0)
                    nPos = 1;                
            }

            // When a total is passed, the position must lie from 1 to that total, because a Value
            // outside Minimum and Maximum is rejected by the ProgressBar.
            progressBar.Minimum = 1;
            progressBar.Maximum = nMax;
            progressBar.Value = nPos;
        }

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileNew = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuFileConnect = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.mnuTool = new System.Windows.Forms.MenuItem();
            this.mnuToolCopyGrid = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.mnuCreateTable = new System.Windows.Forms.MenuItem();
            this.mnuToolCopyTable = new System.Windows.Forms.MenuItem();
            this.mnuRunQuery = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.mnuClearMessages = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.mnuToolOptions = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuHelpContents = new System.Windows.Forms.MenuItem();
            this.mnuHelpIndex = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.mnuHelpLicense = new System.Windows.Forms.MenuItem();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.tbbNew = new System.Windows.Forms.ToolBarButton();
            this.tbbOpen = new System.Windows.Forms.ToolBarButton();
            this.tbbSep1 = new System.Windows.Forms.ToolBarButton();
            this.tbbRunSQL = new System.Windows.Forms.ToolBarButton();
            this.imlToolBar = new System.Windows.Forms.ImageList(this.components);
            this.sbpText = new System.Windows.Forms.StatusBarPanel();
            this.statBar = new System.Windows.Forms.StatusBar();
            this.panLeft = new System.Windows.Forms.Panel();
            this.treeDB = new System.Windows.Forms.TreeView();
            this.mnuTreeDB = new System.Windows.Forms.ContextMenu();
            this.mnuTreeLoadData = new System.Windows.Forms.MenuItem();
            this.mnuTreeLoadSchema = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuTreeCreate = new System.Windows.Forms.MenuItem();
            this.mnuTreeCreateTable = new System.Windows.Forms.MenuItem();
            this.mnuTreeCreateIndex = new System.Windows.Forms.MenuItem();
            this.mnuTreeCreateFK = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.mnuTreeCopy = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.mnuTreeDrop = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.mnuTreeProperties = new System.Windows.Forms.MenuItem();
            this.imlDB = new System.Windows.Forms.ImageList(this.components);
            this.splitLeft = new System.Windows.Forms.Splitter();
            this.propGrid = new System.Windows.Forms.PropertyGrid();
            this.splitVert = new System.Windows.Forms.Splitter();
            this.panRight = new System.Windows.Forms.Panel();
            this.tabGrids = new System.Windows.Forms.TabControl();
            this.tabTable = new System.Windows.Forms.TabPage();
            this.gridTable = new ConsoleDataGrid();
            this.mnuGridTable = new System.Windows.Forms.ContextMenu();
            this.mnuGridTableViewContents = new System.Windows.Forms.MenuItem();
            this.tabSQL = new System.Windows.Forms.TabPage();
            this.gridSQL = new ConsoleDataGrid();
            this.splitSQL = new System.Windows.Forms.Splitter();
            this.txtSQL = new System.Windows.Forms.TextBox();
            this.imlTabGrids = new System.Windows.Forms.ImageList(this.components);
            this.splitRight = new System.Windows.Forms.Splitter();
            this.tabInfo = new System.Windows.Forms.TabControl();
            this.tabMsg = new System.Windows.Forms.TabPage();
            this.listMsg = new System.Windows.Forms.ListView();
            this.colHdrType = new System.Windows.Forms.ColumnHeader();
            this.colHdrErrSrc = new System.Windows.Forms.ColumnHeader();
            this.colHdrErrDesc = new System.Windows.Forms.ColumnHeader();
            this.mnuListMsg = new System.Windows.Forms.ContextMenu();
            this.mnuListMsgClear = new System.Windows.Forms.MenuItem();
            this.imlMsg = new System.Windows.Forms.ImageList(this.components);
            this.timerError = new System.Windows.Forms.Timer(this.components);
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.imlTreeDrag = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sbpText)).BeginInit();
            this.panLeft.SuspendLayout();
            this.panRight.SuspendLayout();
            this.tabGrids.SuspendLayout();
            this.tabTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridTable)).BeginInit();
            this.tabSQL.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSQL)).BeginInit();
            this.tabInfo.SuspendLayout();
            this.tabMsg.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuTool,
            this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFileNew,
            this.mnuFileOpen,
            this.mnuFileConnect,
            this.menuItem2,
            this.mnuFileExit});
            this.mnuFile.Text = "&File";
            this.mnuFile.Popup += new System.EventHandler(this.mnuFile_Popup);
            // 
            // mnuFileNew
            // 
            this.mnuFileNew.Index = 0;
            this.mnuFileNew.Text = "New";
            this.mnuFileNew.Click += new System.EventHandler(this.mnuFileNew_Click);
            // 
            // mnuFileOpen
            // 
            this.mnuFileOpen.Index = 1;
            this.mnuFileOpen.Text = "&Open...";
            this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
            // 
            // mnuFileConnect
            // 
            this.mnuFileConnect.Index = 2;
            this.mnuFileConnect.Text = "&Connect";
            this.mnuFileConnect.Click += new System.EventHandler(this.mnuFileConnect_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Index = 4;
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuTool
            // 
            this.mnuTool.Index = 1;
            this.mnuTool.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuToolCopyGrid,
            this.menuItem5,
            this.mnuCreateTable,
            this.mnuToolCopyTable,
            this.mnuRunQuery,
            this.menuItem4,
            this.mnuClearMessages,
            this.menuItem11,
            this.mnuToolOptions});
            this.mnuTool.Text = "&Tools";
            this.mnuTool.Popup += new System.EventHandler(this.mnuTool_Popup);
            // 
            // mnuToolCopyGrid
            // 
            this.mnuToolCopyGrid.Index = 0;
            this.mnuToolCopyGrid.Text = "&Copy Grid";
            this.mnuToolCopyGrid.Click += new System.EventHandler(this.mnuToolCopyGrid_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 1;
            this.menuItem5.Text = "-";
            // 
            // mnuCreateTable
            // 
            this.mnuCreateTable.Index = 2;
            this.mnuCreateTable.Text = "Create &Table...";
            this.mnuCreateTable.Click += new System.EventHandler(this.mnuCreateTable_Click);
            // 
            // mnuToolCopyTable
            // 
            this.mnuToolCopyTable.Index = 3;
            this.mnuToolCopyTable.Text = "Copy Table...";
            this.mnuToolCopyTable.Click += new System.EventHandler(this.mnuCopyTable_Click);
            // 
            // mnuRunQuery
            // 
            this.mnuRunQuery.Enabled = false;
            this.mnuRunQuery.Index = 4;
            this.mnuRunQuery.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.mnuRunQuery.Text = "Run Query";
            this.mnuRunQuery.Click += new System.EventHandler(this.mnuRunQuery_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 5;
            this.menuItem4.Text = "-";
            // 
            // mnuClearMessages
            // 
            this.mnuClearMessages.Index = 6;
            this.mnuClearMessages.Text = "Clear Messages";
            this.mnuClearMessages.Click += new System.EventHandler(this.mnuClearMessages_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 7;
            this.menuItem11.Text = "-";
            // 
            // mnuToolOptions
            // 
            this.mnuToolOptions.Index = 8;
            this.mnuToolOptions.Text = "Options...";
            this.mnuToolOptions.Click += new System.EventHandler(this.mnuToolOptions_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 2;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuHelpContents,
            this.mnuHelpIndex,
            this.menuItem9,
            this.mnuHelpAbout,
            this.menuItem8,
            this.mnuHelpLicense});
            this.mnuHelp.Text = "&Help";
            // 
            // mnuHelpContents
            // 
            this.mnuHelpContents.Index = 0;
            this.mnuHelpContents.Text = "&Contents...";
            this.mnuHelpContents.Click += new System.EventHandler(this.mnuHelpContents_Click);
            // 
            // mnuHelpIndex
            // 
            this.mnuHelpIndex.Index = 1;
            this.mnuHelpIndex.Text = "&Index...";
            this.mnuHelpIndex.Click += new System.EventHandler(this.mnuHelpIndex_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 2;
            this.menuItem9.Text = "-";
            // 
            // mnuHelpAbout
            // 
            this.mnuHelpAbout.Index = 3;
            this.mnuHelpAbout.Text = "&About...";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 4;
            this.menuItem8.Text = "-";
            // 
            // mnuHelpLicense
            // 
            this.mnuHelpLicense.Index = 5;
            this.mnuHelpLicense.Text = "&License...";
            this.mnuHelpLicense.Click += new System.EventHandler(this.mnuHelpLicense_Click);
            // 
            // toolBar
            // 
            this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tbbNew,
            this.tbbOpen,
            this.tbbSep1,
            this.tbbRunSQL});
            this.toolBar.ButtonSize = new System.Drawing.Size(16, 16);
            this.toolBar.DropDownArrows = true;
            this.toolBar.ImageList = this.imlToolBar;
            this.toolBar.Location = new System.Drawing.Point(0, 0);
            this.toolBar.Name = "toolBar";
            this.toolBar.ShowToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(560, 28);
            this.toolBar.TabIndex = 0;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // tbbNew
            // 
            this.tbbNew.ImageIndex = 0;
            this.tbbNew.ToolTipText = "Create a new SQL CE database";
            // 
            // tbbOpen
            // 
            this.tbbOpen.ImageIndex = 1;
            this.tbbOpen.ToolTipText = "Open a SQL CE Database";
            // 
            // tbbSep1
            // 
            this.tbbSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbRunSQL
            // 
            this.tbbRunSQL.Enabled = false;
            this.tbbRunSQL.ImageIndex = 2;
            this.tbbRunSQL.ToolTipText = "Run SQL Command";
            // 
            // imlToolBar
            // 
            this.imlToolBar.ImageSize = new System.Drawing.Size(16, 16);
            this.imlToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlToolBar.ImageStream")));
            this.imlToolBar.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // sbpText
            // 
            this.sbpText.Text = "Ready";
            this.sbpText.Width = 200;
            // 
            // statBar
            // 
            this.statBar.Location = new System.Drawing.Point(0, 411);
            this.statBar.Name = "statBar";
            this.statBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sbpText});
            this.statBar.ShowPanels = true;
            this.statBar.Size = new System.Drawing.Size(560, 22);
            this.statBar.TabIndex = 1;
            // 
            // panLeft
            // 
            this.panLeft.Controls.Add(this.treeDB);
            this.panLeft.Controls.Add(this.splitLeft);
            this.panLeft.Controls.Add(this.propGrid);
            this.panLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panLeft.Location = new System.Drawing.Point(0, 28);
            this.panLeft.Name = "panLeft";
            this.panLeft.Size = new System.Drawing.Size(200, 383);
            this.panLeft.TabIndex = 2;
            // 
            // treeDB
            // 
            this.treeDB.AllowDrop = true;
            this.treeDB.ContextMenu = this.mnuTreeDB;
            this.treeDB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeDB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeDB.ImageList = this.imlDB;
            this.treeDB.LabelEdit = true;
            this.treeDB.Location = new System.Drawing.Point(0, 0);
            this.treeDB.Name = "treeDB";
            this.treeDB.Size = new System.Drawing.Size(200, 250);
            this.treeDB.TabIndex = 2;
            this.treeDB.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeDB_MouseDown);
            this.treeDB.DragOver += new System.Windows.Forms.DragEventHandler(this.treeDB_DragOver);
            this.treeDB.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeDB_AfterSelect);
            this.treeDB.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeDB_AfterLabelEdit);
            this.treeDB.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeDB_BeforeExpand);
            this.treeDB.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeDB_DragEnter);
            this.treeDB.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeDB_ItemDrag);
            this.treeDB.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeDB_BeforeLabelEdit);
            this.treeDB.DragLeave += new System.EventHandler(this.treeDB_DragLeave);
            this.treeDB.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.treeDB_GiveFeedback);
            // 
            // mnuTreeDB
            // 
            this.mnuTreeDB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuTreeLoadData,
            this.mnuTreeLoadSchema,
            this.menuItem1,
            this.mnuTreeCreate,
            this.menuItem7,
            this.mnuTreeCopy,
            this.menuItem3,
            this.mnuTreeDrop,
            this.menuItem6,
            this.mnuTreeProperties});
            this.mnuTreeDB.Popup += new System.EventHandler(this.mnuTreeDB_Popup);
            // 
            // mnuTreeLoadData
            // 
            this.mnuTreeLoadData.Index = 0;
            this.mnuTreeLoadData.Text = "Load Data";
            this.mnuTreeLoadData.Click += new System.EventHandler(this.mnuTreeLoadData_Click);
            // 
            // mnuTreeLoadSchema
            // 
            this.mnuTreeLoadSchema.Index = 1;
            this.mnuTreeLoadSchema.Text = "Load Schema";
            this.mnuTreeLoadSchema.Click += new System.EventHandler(this.mnuTreeLoadSchema_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";
            // 
            // mnuTreeCreate
            // 
            this.mnuTreeCreate.Index = 3;
            this.mnuTreeCreate.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuTreeCreateTable,
            this.mnuTreeCreateIndex,
            this.mnuTreeCreateFK});
            this.mnuTreeCreate.Text = "Create";
            // 
            // mnuTreeCreateTable
            // 
            this.mnuTreeCreateTable.Index = 0;
            this.mnuTreeCreateTable.Text = "Table...";
            this.mnuTreeCreateTable.Click += new System.EventHandler(this.mnuTreeCreateTable_Click);
            // 
            // mnuTreeCreateIndex
            // 
            this.mnuTreeCreateIndex.Index = 1;
            this.mnuTreeCreateIndex.Text = "Index...";
            this.mnuTreeCreateIndex.Click += new System.EventHandler(this.mnuTreeCreateIndex_Click);
            // 
            // mnuTreeCreateFK
            // 
            this.mnuTreeCreateFK.Index = 2;
            this.mnuTreeCreateFK.Text = "Foreign Key...";
            this.mnuTreeCreateFK.Click += new System.EventHandler(this.mnuTreeCreateFK_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 4;
            this.menuItem7.Text = "-";
            // 
            // mnuTreeCopy
            // 
            this.mnuTreeCopy.Index = 5;
            this.mnuTreeCopy.Text = "Copy...";
            this.mnuTreeCopy.Click += new System.EventHandler(this.mnuTreeCopy_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 6;
            this.menuItem3.Text = "-";
            // 
            // mnuTreeDrop
            // 
            this.mnuTreeDrop.Index = 7;
            this.mnuTreeDrop.Text = "Drop";
            this.mnuTreeDrop.Click += new System.EventHandler(this.mnuTreeDrop_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 8;
            this.menuItem6.Text = "-";
            // 
            // mnuTreeProperties
            // 
            this.mnuTreeProperties.Index = 9;
            this.mnuTreeProperties.Text = "Properties";
            this.mnuTreeProperties.Click += new System.EventHandler(this.mnuTreeProperties_Click);
            // 
            // imlDB
            // 
            this.imlDB.ImageSize = new System.Drawing.Size(16, 16);
            this.imlDB.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlDB.ImageStream")));
            this.imlDB.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // splitLeft
            // 
            this.splitLeft.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitLeft.Location = new System.Drawing.Point(0, 250);
            this.splitLeft.Name = "splitLeft";
            this.splitLeft.Size = new System.Drawing.Size(200, 3);
            this.splitLeft.TabIndex = 1;
            this.splitLeft.TabStop = false;
            // 
            // propGrid
            // 
            this.propGrid.CommandsVisibleIfAvailable = true;
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.propGrid.LargeButtons = false;
            this.propGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propGrid.Location = new System.Drawing.Point(0, 253);
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(200, 130);
            this.propGrid.TabIndex = 0;
            this.propGrid.Text = "propertyGrid1";
            this.propGrid.ViewBackColor = System.Drawing.SystemColors.Window;
            this.propGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // splitVert
            // 
            this.splitVert.Location = new System.Drawing.Point(200, 28);
            this.splitVert.Name = "splitVert";
            this.splitVert.Size = new System.Drawing.Size(3, 383);
            this.splitVert.TabIndex = 3;
            this.splitVert.TabStop = false;
            // 
            // panRight
            // 
            this.panRight.Controls.Add(this.tabGrids);
            this.panRight.Controls.Add(this.splitRight);
            this.panRight.Controls.Add(this.tabInfo);
            this.panRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panRight.Location = new System.Drawing.Point(203, 28);
            this.panRight.Name = "panRight";
            this.panRight.Size = new System.Drawing.Size(357, 383);
            this.panRight.TabIndex = 4;
            // 
            // tabGrids
            // 
            this.tabGrids.Controls.Add(this.tabTable);
            this.tabGrids.Controls.Add(this.tabSQL);
            this.tabGrids.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabGrids.ImageList = this.imlTabGrids;
            this.tabGrids.Location = new System.Drawing.Point(0, 0);
            this.tabGrids.Name = "tabGrids";
            this.tabGrids.SelectedIndex = 0;
            this.tabGrids.Size = new System.Drawing.Size(357, 252);
            this.tabGrids.TabIndex = 2;
            this.tabGrids.SelectedIndexChanged += new System.EventHandler(this.tabGrids_SelectedIndexChanged);
            // 
            // tabTable
            // 
            this.tabTable.Controls.Add(this.gridTable);
            this.tabTable.ImageIndex = 0;
            this.tabTable.Location = new System.Drawing.Point(4, 23);
            this.tabTable.Name = "tabTable";
            this.tabTable.Size = new System.Drawing.Size(349, 225);
            this.tabTable.TabIndex = 0;
            this.tabTable.Text = "Table";
            // 
            // gridTable
            // 
            this.gridTable.AllowDrop = true;
            this.gridTable.ContextMenu = this.mnuGridTable;
            this.gridTable.DataMember = "";
            this.gridTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTable.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridTable.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
            this.gridTable.HeaderFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridTable.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.gridTable.Location = new System.Drawing.Point(0, 0);
            this.gridTable.Name = "gridTable";
            this.gridTable.Size = new System.Drawing.Size(349, 225);
            this.gridTable.TabIndex = 0;
            this.gridTable.DragOver += new System.Windows.Forms.DragEventHandler(this.gridTable_DragOver);
            this.gridTable.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridTable_DragDrop);
            this.gridTable.DragEnter += new System.Windows.Forms.DragEventHandler(this.gridTable_DragEnter);
            this.gridTable.DragLeave += new System.EventHandler(this.gridTable_DragLeave);
            this.gridTable.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.gridTable_GiveFeedback);
            // 
            // mnuGridTable
            // 
            this.mnuGridTable.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuGridTableViewContents});
            // 
            // mnuGridTableViewContents
            // 
            this.mnuGridTableViewContents.Index = 0;
            this.mnuGridTableViewContents.Text = "View Contents...";
            // 
            // tabSQL
            // 
            this.tabSQL.Controls.Add(this.gridSQL);
            this.tabSQL.Controls.Add(this.splitSQL);
            this.tabSQL.Controls.Add(this.txtSQL);
            this.tabSQL.ImageIndex = 1;
            this.tabSQL.Location = new System.Drawing.Point(4, 23);
            this.tabSQL.Name = "tabSQL";
            this.tabSQL.Size = new System.Drawing.Size(349, 225);
            this.tabSQL.TabIndex = 1;
            this.tabSQL.Text = "Query";
            // 
            // gridSQL
            // 
            this.gridSQL.CaptionVisible = false;
            this.gridSQL.DataMember = "";
            this.gridSQL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSQL.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridSQL.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.gridSQL.Location = new System.Drawing.Point(0, 59);
            this.gridSQL.Name = "gridSQL";
            this.gridSQL.Size = new System.Drawing.Size(349, 166);
            this.gridSQL.TabIndex = 2;
            // 
            // splitSQL
            // 
            this.splitSQL.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitSQL.Location = new System.Drawing.Point(0, 56);
            this.splitSQL.Name = "splitSQL";
            this.splitSQL.Size = new System.Drawing.Size(349, 3);
            this.splitSQL.TabIndex = 1;
            this.splitSQL.TabStop = false;
            // 
            // txtSQL
            // 
            this.txtSQL.AcceptsReturn = true;
            this.txtSQL.AcceptsTab = true;
            this.txtSQL.AllowDrop = true;
            this.txtSQL.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtSQL.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSQL.HideSelection = false;
            this.txtSQL.Location = new System.Drawing.Point(0, 0);
            this.txtSQL.Multiline = true;
            this.txtSQL.Name = "txtSQL";
            this.txtSQL.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtSQL.Size = new System.Drawing.Size(349, 56);
            this.txtSQL.TabIndex = 0;
            this.txtSQL.Text = "SELECT * FROM ";
            this.txtSQL.DragOver += new System.Windows.Forms.DragEventHandler(this.txtSQL_DragOver);
            this.txtSQL.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSQL_DragDrop);
            this.txtSQL.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSQL_DragEnter);
            this.txtSQL.DragLeave += new System.EventHandler(this.txtSQL_DragLeave);
            this.txtSQL.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.txtSQL_GiveFeedback);
            // 
            // imlTabGrids
            // 
            this.imlTabGrids.ImageSize = new System.Drawing.Size(16, 16);
            this.imlTabGrids.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTabGrids.ImageStream")));
            this.imlTabGrids.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // splitRight
            // 
            this.splitRight.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitRight.Location = new System.Drawing.Point(0, 252);
            this.splitRight.Name = "splitRight";
            this.splitRight.Size = new System.Drawing.Size(357, 3);
            this.splitRight.TabIndex = 1;
            this.splitRight.TabStop = false;
            // 
            // tabInfo
            // 
            this.tabInfo.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tabInfo.Controls.Add(this.tabMsg);
            this.tabInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tabInfo.Location = new System.Drawing.Point(0, 255);
            this.tabInfo.Name = "tabInfo";
            this.tabInfo.SelectedIndex = 0;
            this.tabInfo.Size = new System.Drawing.Size(357, 128);
            this.tabInfo.TabIndex = 0;
            // 
            // tabMsg
            // 
            this.tabMsg.Controls.Add(this.listMsg);
            this.tabMsg.Location = new System.Drawing.Point(4, 4);
            this.tabMsg.Name = "tabMsg";
            this.tabMsg.Size = new System.Drawing.Size(349, 102);
            this.tabMsg.TabIndex = 0;
            this.tabMsg.Text = "Messages";
            // 
            // listMsg
            // 
            this.listMsg.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHdrType,
            this.colHdrErrSrc,
            this.colHdrErrDesc});
            this.listMsg.ContextMenu = this.mnuListMsg;
            this.listMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listMsg.FullRowSelect = true;
            this.listMsg.Location = new System.Drawing.Point(0, 0);
            this.listMsg.Name = "listMsg";
            this.listMsg.Size = new System.Drawing.Size(349, 102);
            this.listMsg.SmallImageList = this.imlMsg;
            this.listMsg.TabIndex = 0;
            this.listMsg.View = System.Windows.Forms.View.Details;
            this.listMsg.DoubleClick += new System.EventHandler(this.listMsg_DoubleClick);
            // 
            // colHdrType
            // 
            this.colHdrType.Text = "Type";
            this.colHdrType.Width = 76;
            // 
            // colHdrErrSrc
            // 
            this.colHdrErrSrc.Text = "Source";
            this.colHdrErrSrc.Width = 100;
            // 
            // colHdrErrDesc
            // 
            this.colHdrErrDesc.Text = "Description";
            this.colHdrErrDesc.Width = 160;
            // 
            // mnuListMsg
            // 
            this.mnuListMsg.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuListMsgClear});
            // 
            // mnuListMsgClear
            // 
            this.mnuListMsgClear.Index = 0;
            this.mnuListMsgClear.Text = "Clear";
            this.mnuListMsgClear.Click += new System.EventHandler(this.mnuListMsgClear_Click);
            // 
            // imlMsg
            // 
            this.imlMsg.ImageSize = new System.Drawing.Size(16, 16);
            this.imlMsg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlMsg.ImageStream")));
            this.imlMsg.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // timerError
            // 
            this.timerError.Tick += new System.EventHandler(this.timerError_Tick);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressBar.Location = new System.Drawing.Point(208, 413);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(336, 20);
            this.progressBar.TabIndex = 5;
            // 
            // imlTreeDrag
            // 
            this.imlTreeDrag.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imlTreeDrag.ImageSize = new System.Drawing.Size(16, 16);
            this.imlTreeDrag.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(560, 433);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.panRight);
            this.Controls.Add(this.splitVert);
            this.Controls.Add(this.panLeft);
            this.Controls.Add(this.statBar);
            this.Controls.Add(this.toolBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mnuMain;
            this.Name = "MainForm";
            this.Text = "SQL CE Console";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.sbpText)).EndInit();
            this.panLeft.ResumeLayout(false);
            this.panRight.ResumeLayout(false);
            this.tabGrids.ResumeLayout(false);
            this.tabTable.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridTable)).EndInit();
            this.tabSQL.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridSQL)).EndInit();
            this.tabInfo.ResumeLayout(false);
            this.tabMsg.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        #region Main Method

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
		[STAThread]
		static void Main()
		{
			// Main is marked STAThread because the form uses the clipboard and DoDragDrop, which
			// need a single-threaded apartment.
			Application.Run(new MainForm());
		}

		#endregion

        /// <summary>
        /// Starts loading the selected table's rows. It first rebuilds the schema nodes, which
        /// registers a fresh adapter under the table name, then replaces any earlier DataTable and
        /// grid style of that name, and hands a new DataTable to ThreadAdapter.Fill;
        /// EndLoadTableData binds the result. A node whose tag is not a TableEditor is ignored.
        /// </summary>
        private void BeginLoadTableData()
        {
            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected == null)
                return;

            // LoadTableSchema must run first, because it is what puts the adapter read just below
            // into m_mapAdapter.
            LoadTableSchema(nodeSelected);

            if (nodeSelected.Tag is TableEditor)
            {
                TableEditor tableEditor = (TableEditor)nodeSelected.Tag;
                Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();

                Dallerex.DesktopSqlCe.SqlCeTableAdapter da = (Dallerex.DesktopSqlCe.SqlCeTableAdapter)m_mapAdapter[table.Name];
                DataGridTableStyle ts = null;
                ThreadAdapter threadAdapter = new ThreadAdapter(da, this);
                DataSet ds = m_editor.DataSet;

                // The wait cursor stays on until EndLoadTableData resets it.
                this.Cursor = Cursors.WaitCursor;

                // The old DataTable and its style are removed first so that the new ones do not
                // clash with them; the DataSet rejects two tables with the same name.
                if (ds.Tables.Contains(table.Name))
                {
                    ds.Tables.Remove(table.Name);

                    // The style is looked up by mapping name, and the indexer yields null when no
                    // style matches, hence the check.
                    ts = gridTable.TableStyles[table.Name];

                    if (ts != null)
                        gridTable.TableStyles.Remove(ts);
                }

                ts = TableStyleBuilder.Build(table);
                gridTable.TableStyles.Add(ts);
                
                // m_dataTable is the table that EndLoadTableData binds and hooks events on, and
                // that Copy Grid reads, so it must be assigned before the fill starts, as must the
                // node that it marks as loaded.
                m_nodeLoad = nodeSelected;
                m_dataTable = new DataTable(table.Name);
                ds.Tables.Add(m_dataTable);

                threadAdapter.Fill(m_dataTable);
            }
        }

        /// <summary>
        /// Takes the ThreadAdapter whose fill BeginLoadTableData started. A failed fill is only
        /// logged. Otherwise the row handlers are attached, timing and row count are logged, the
        /// loading node gets new icons, and the grid and property grid show the table. The cursor
        /// is reset in all three cases.
        /// </summary>
        public void EndLoadTableData(ThreadAdapter threadAdapter)
        {
            if (threadAdapter.Exception != null)
            {
                m_msgList.Add(threadAdapter.Exception);
            }
            // A fill whose table was cleared by a disconnect or another open meanwhile is not
            // bound.
            else if (threadAdapter.DataTable == m_dataTable)
            {
                TreeNode nodeSelected = m_nodeLoad;
                
                // The row handlers are attached only after the fill, so the rows the fill itself
                // added are not written back to the database.
                m_dataTable.RowChanged += new DataRowChangeEventHandler(dataTable_RowChanged);
                m_dataTable.RowDeleting += new DataRowChangeEventHandler(dataTable_RowDeleting);
                m_msgList.AddMessage(MessageStatus.Ok, "Adapter.Fill", threadAdapter.TotalTicks.ToString() + " ms");
                m_msgList.AddMessage(MessageStatus.Ok, "Returned rows ", threadAdapter.DataTable.Rows.Count.ToString());
                nodeSelected.ImageIndex = 5;
                nodeSelected.SelectedImageIndex = 6;

                // SetDataBinding with a null member binds the DataTable directly;
                // treeDB_AfterSelect later rebinds through the DataSet by table name instead.
                gridTable.SetDataBinding(m_dataTable, null);
                gridTable.CaptionText = m_dataTable.TableName;

                propGrid.SelectedObject = nodeSelected.Tag;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Both data-load paths, the tree's Load Data command and a drop on the table grid, go
        /// through here.
        /// </summary>
        private void LoadTableData()
        {
            BeginLoadTableData();
        }

        /// <summary>
        /// Rebuilds a table node's children from the database schema: a Columns group always, and
        /// Indexes and Foreign Keys groups only when the table has any. Each child carries an
        /// editor object in its Tag, and the context menu, property grid and drop command choose
        /// their action by its type. A new adapter replaces any earlier one under the table name,
        /// and its RowLoaded event feeds the progress bar.
        /// </summary>
        private void LoadTableSchema(TreeNode node)
        {
            if (node == null)
                return;

            if (node.Tag is TableEditor)
            {
                Cursor cursor;
                TableEditor tableEditor = (TableEditor)node.Tag;                
                Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();
                int i, j, k;

                // Create the columns nodes
                TreeNode nodeColumns = new TreeNode("Columns", 11, 12);
                
                // Create the indexes nodes
                TreeNode nodeIndexes = new TreeNode("Indexes", 11, 12);
                
                // Create the foreign key nodes
                TreeNode nodeFKeys = new TreeNode("Foreign Keys", 11, 12);

                cursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                // Clearing first means running Load Schema twice yields one set of groups, not
                // two.
                node.Nodes.Clear();

                // Load the schema from the database
                table.LoadSchema();

                Dallerex.DesktopSqlCe.SqlCeTableAdapter da = new Dallerex.DesktopSqlCe.SqlCeTableAdapter(table);
                m_mapAdapter[table.Name] = da;
                da.RowLoaded += new Dallerex.DesktopSqlCe.SqlCeRowLoadedEventHandler(adapter_RowLoaded);

                // Populate the columns nodes
                for (i = 0; i < table.Columns.Count; i++)
                {
                    Dallerex.DesktopSqlCe.SqlCeColumn col = table.Columns[i];
                    TreeNode nodeColumn;

                    // Primary-key columns use a different image pair from ordinary columns; the
                    // same 3, 4 pair is reused below for index and foreign-key column nodes.
                    if (col.PrimaryKey)
                    {
                        nodeColumn = new TreeNode(col.Name, 7, 8);
                    }
                    else
                    {
                        nodeColumn = new TreeNode(col.Name, 3, 4);
                    }

                    nodeColumn.Tag = new ColumnEditor(m_editor, col);
                    nodeColumns.Nodes.Add(nodeColumn);
                }

                // Populate the Indexes nodes
                for (j = 0; j < table.Indexes.Count; j++)
                {
                    Dallerex.DesktopSqlCe.SqlCeIndex index = table.Indexes[j];
                    TreeNode nodeIndex;

                    if (index.Primary)
                    {
                        nodeIndex = new TreeNode(index.Name, 15, 16);
                    }
                    else
                    {
                        nodeIndex = new TreeNode(index.Name, 13, 14);
                    }

                    // Index column nodes keep the raw SqlCeIndexColumn as Tag rather than an
                    // editor, so the menu commands that test for editor types treat them as no
                    // target; Drop shows its error box for them.
                    for (int cidx = 0; cidx < index.Columns.Count; cidx++)
                    {
                        Dallerex.DesktopSqlCe.SqlCeIndexColumn col = index.Columns[cidx];
                        TreeNode nodeIndexCol = new TreeNode(col.Name, 3, 4);
                        nodeIndexCol.Tag = col;
                        nodeIndex.Nodes.Add(nodeIndexCol);
                    }
                    
                    nodeIndex.Tag = new IndexEditor(m_editor, index);
                    nodeIndexes.Nodes.Add(nodeIndex);
                }

                // Populate the Foreign Keys nodes
                for (k = 0; k < table.ForeignKeys.Count; k++)
                {
                    Dallerex.DesktopSqlCe.SqlCeForeignKey fkey = table.ForeignKeys[k];
                    TreeNode nodeFKey = new TreeNode(fkey.Name, 9, 10);
                    nodeFKey.Tag = new FkEditor(m_editor, fkey);
                    nodeFKeys.Nodes.Add(nodeFKey);

                    // Foreign-key and primary-key columns are paired by position: the kidx-th FK
                    // column maps to the kidx-th PK column, so PKColumns must hold at least as
                    // many entries as FKColumns.
                    for (int kidx = 0; kidx < fkey.FKColumns.Count; kidx++)
                    {
                        string szFCol = fkey.FKColumns[kidx].Name;
                        TreeNode nodeFCol = new TreeNode(szFCol, 3, 4);
                        nodeFCol.Tag = new FkColumnEditor(m_editor, fkey.FKColumns[kidx], fkey.PKColumns[kidx]);
                        nodeFKey.Nodes.Add(nodeFCol);
                    }
                }

                node.Nodes.Add(nodeColumns);

                if (table.Indexes.Count > 0)
                    node.Nodes.Add(nodeIndexes);

                if (table.ForeignKeys.Count > 0)
                    node.Nodes.Add(nodeFKeys);

                // Restore cursor
                this.Cursor = cursor;

                // Save the table editor as tag
                node.Tag = tableEditor;
            }
        }

        /// <summary>
        /// Runs the selected text of txtSQL, or the whole text when nothing is selected; with two
        /// statements in the box and only the second highlighted, only the second runs. An empty
        /// text does nothing. A returned rowset gets a DataTable and a grid style built from it,
        /// ThreadRowset fills the table, and EndLoadRowsetData shows it; a null rowset leaves the
        /// Query grid empty.
        /// </summary>
        private void RunQuery()
        {
            // The grid is unbound first so that a failed or row-less statement does not leave the
            // previous result on screen.
            gridSQL.DataSource = null;

            string szSql;

            if (txtSQL.SelectedText.Length > 0)
            {
                szSql = txtSQL.SelectedText;
            }
            else
            {
                szSql = txtSQL.Text;
            }

            if (szSql != "")
            {
                Dallerex.DesktopSqlCe.SqlCeCmd cmd =
                    new Dallerex.DesktopSqlCe.SqlCeCmd(
                    m_editor.Database, szSql);

                this.Cursor = Cursors.WaitCursor;

                try
                {
                    Dallerex.DesktopSqlCe.SqlCeRowset rs = cmd.ExecuteQuery();
                    
                    if (rs != null)
                    {
                        ThreadRowset threadRowset = new ThreadRowset(rs, this);
                        DataTable dt = rs.BuildDataTable("");

                        // Add the row loaded event
                        rs.RowLoaded +=new Dallerex.DesktopSqlCe.SqlCeRowLoadedEventHandler(adapter_RowLoaded);
                        
                        // Create the tablestyle from the query info
                        gridSQL.TableStyles.Clear();
                        gridSQL.TableStyles.Add(TableStyleBuilder.Build(rs, ""));

                        // Fill the table
                        threadRowset.Fill(dt);
                    }
                    else
                    {
                        gridSQL.TableStyles.Clear();
                        gridSQL.DataSource = null;
                    }
                }
                catch (Exception exc)
                {
                    // Failures recorded by ThreadRowset in its Exception property are logged in
                    // EndLoadRowsetData instead of here.
                    m_msgList.Add(exc);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Shows a finished query result read-only: the DataView forbids deleting, editing and
        /// adding rows, so the Query grid cannot change the data. m_dataQuery is set only on
        /// success.
        /// </summary>
        public void EndLoadRowsetData(ThreadRowset threadRowset)
        {
            if (threadRowset.Exception != null)
            {
                m_msgList.Add(threadRowset.Exception);
            }
            else
            {
                DataView dvQuery = new DataView(threadRowset.DataTable);
                dvQuery.AllowDelete = false;
                dvQuery.AllowEdit = false;
                dvQuery.AllowNew = false;

                gridSQL.DataSource = dvQuery;
                m_dataQuery = threadRowset.DataTable;

                m_msgList.AddMessage(MessageStatus.Ok, "Rowset filled in ", 
                    threadRowset.TotalTicks.ToString() + " ms");
                m_msgList.AddMessage(MessageStatus.Ok, "Returned rows ", 
                    threadRowset.DataTable.Rows.Count.ToString());
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// The timer is stopped first so that no tick reads the pipe while it closes; the editor,
        /// which was given the pipe at construction, is closed before the pipe itself.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timerError.Enabled = false;
            m_editor.Close();
            m_pipe.Close();
        }

        #region File Menu Members
        private void mnuFile_Popup(object sender, System.EventArgs e)
        {
            // The Connect item's label follows the pipe's state each time the File menu opens.
            if (m_pipe.IsOpen)
                mnuFileConnect.Text = "Disconnect";
            else
                mnuFileConnect.Text = "Connect";
        }

        /// <summary>
        /// ClearAll runs before FileNew, so nothing of the previous database remains visible even
        /// if creation fails; the pipe error timer runs only when FileNew reports success.
        /// </summary>
        private void DoFileNew()
        {
            ClearAll();

            if (m_editor.FileNew())
            {
                timerError.Enabled = true;
            }
            else
            {
                timerError.Enabled = false;
            }
        }

        /// <summary>
        /// Same sequence as DoFileNew, with FileOpen deciding whether error polling runs.
        /// </summary>
        private void DoFileOpen()
        {
            ClearAll();
            if (m_editor.FileOpen())
            {
                timerError.Enabled = true;
            }
            else
            {
                timerError.Enabled = false;
            }
        }

        private void mnuFileNew_Click(object sender, System.EventArgs e)
        {
            DoFileNew();
        }
        private void mnuFileOpen_Click(object sender, System.EventArgs e)
        {
            DoFileOpen();
        }

        private void mnuFileExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void mnuFileConnect_Click(object sender, System.EventArgs e)
        {
            // The item acts only as Disconnect. With an open pipe it closes it, stops error
            // polling and clears the views; with a closed pipe a click does nothing.
            if (m_pipe.IsOpen)
            {
                m_pipe.Close();
                timerError.Enabled = false;
                ClearAll();
            }
        }
        #endregion

        #region Tool Members
        /// <summary>
        /// Copy Table needs a table node selected. Copy Grid needs a table for the visible tab,
        /// where tab 0 reads m_dataTable and any other tab reads m_dataQuery; before any query has
        /// succeeded, Copy Grid is disabled on the Query tab.
        /// </summary>
        private void mnuTool_Popup(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;
            bool bTableSelected = false;

            if (nodeSelected != null)
                bTableSelected = nodeSelected.Tag is TableEditor;

            mnuToolCopyTable.Enabled = bTableSelected;
            mnuToolCopyGrid.Enabled = (tabGrids.SelectedIndex == 0 ? m_dataTable : m_dataQuery) != null;
        }


        private void mnuToolOptions_Click(object sender, System.EventArgs e)
        {
            // The dialog is seeded with the current timeout; Cancel leaves both m_nTimeout and the
            // pipe unchanged.
            OptionsForm options = new OptionsForm();
            options.Timeout = m_nTimeout;

            if (options.ShowDialog(this) == DialogResult.OK)
            {
                m_nTimeout = options.Timeout;
                m_pipe.Timeout = m_nTimeout;
            }

        }

        

        private void mnuRunQuery_Click(object sender, System.EventArgs e)
        {
            RunQuery();
        }

        /// <summary>
        /// SetDataObject puts a DataTableFormatter for the table on the clipboard. Tab 0 is Table
        /// and tab 1 is Query, matching the order of the tab pages; any other index copies nothing.
        /// </summary>
        private void mnuToolCopyGrid_Click(object sender, System.EventArgs e)
        {
            if (tabGrids.SelectedIndex == 0)
            {
                if (m_dataTable != null)
                {
                    DataTableFormatter df = new DataTableFormatter(m_dataTable);
                    Clipboard.SetDataObject(df);
                }
            }
            else if (tabGrids.SelectedIndex == 1)
            {
                if (m_dataQuery != null)
                {
                    DataTableFormatter df = new DataTableFormatter(m_dataQuery);
                    Clipboard.SetDataObject(df);
                }
            }
        }

        /// <summary>
        /// A column count of zero is taken to mean the schema is not loaded yet, so LoadSchema runs
        /// first and the copy dialog receives the columns; Properties and the tree's Copy use the
        /// same check.
        /// </summary>
        private void mnuCopyTable_Click(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;            

            if (nodeSelected == null)
                return;

            if (nodeSelected.Tag is TableEditor)
            {                
                TableEditor tableEditor = nodeSelected.Tag as TableEditor;
                Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();

                if (table.Columns.Count == 0)
                    table.LoadSchema();

                m_editor.EditTable(table, EditTableMode.CopyTable);
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate keep the list from repainting for each removed item; the
        /// list's own Clear menu does the same.
        /// </summary>
        private void mnuClearMessages_Click(object sender, System.EventArgs e)
        {
            listMsg.BeginUpdate();
            listMsg.Items.Clear();
            listMsg.EndUpdate();
        }
        #endregion

        #region Help Menu Members
        private void mnuHelpAbout_Click(object sender, System.EventArgs e)
        {
            AboutForm about = new AboutForm();
            about.ShowDialog();
        }

        private void mnuHelpContents_Click(object sender, System.EventArgs e)
        {
            Help.ShowHelp(this, "SqlCeConsole.chm");
        }

        private void mnuHelpIndex_Click(object sender, System.EventArgs e)
        {
            Help.ShowHelpIndex(this, "SqlCeConsole.chm");
        }

        /// <summary>
        /// The dialog starts from the license file's values and saves back to the file only on OK;
        /// m_license and the pipe are not touched here.
        /// </summary>
        private void mnuHelpLicense_Click(object sender, System.EventArgs e)
        {
            LicenseFile lf = new LicenseFile();
            LicenseForm lic = new LicenseForm();

            lic.UserName = lf.UserName;
            lic.Key = lf.Key;

            if (lic.ShowDialog(this) == DialogResult.OK)
            {
                lf.UserName = lic.UserName;
                lf.Key = lic.Key;
                lf.Save();
            }
        }
        #endregion

        #region Treeview
        /// <summary>
        /// Each command is enabled by the type of the selected node's Tag. Load, copy and
        /// create-index or create-FK require a table; Drop accepts a table, index, foreign key or
        /// column.
        /// </summary>
        private void mnuTreeDB_Popup(object sender, System.EventArgs e)
        {
            bool bTableSelected = false;
            bool bColumnSelected = false;
            bool bIndexSelected = false;
            bool bFKeySelected = false;

            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected != null)
            {
                bTableSelected = nodeSelected.Tag is TableEditor;
                bIndexSelected = nodeSelected.Tag is IndexEditor;
                bFKeySelected = nodeSelected.Tag is FkEditor;
                bColumnSelected = nodeSelected.Tag is ColumnEditor;
            }

            mnuTreeCopy.Enabled = bTableSelected;
            mnuTreeLoadData.Enabled = bTableSelected;
            mnuTreeLoadSchema.Enabled = bTableSelected;

            mnuTreeCreateIndex.Enabled = bTableSelected;
            mnuTreeCreateFK.Enabled = bTableSelected;
            // Create Table depends only on whether the database is open, so it also works from an
            // empty tree or a group node.
            mnuTreeCreateTable.Enabled = m_editor.Database.IsOpen;
            mnuTreeDrop.Enabled = (
                bTableSelected ||
                bIndexSelected ||
                bFKeySelected ||
                bColumnSelected
                ) ? true : false;
        }

        private void mnuTreeLoadData_Click(object sender, System.EventArgs e)
        {
            LoadTableData();
        }

        private void mnuTreeLoadSchema_Click(object sender, System.EventArgs e)
        {
            LoadTableSchema(m_editor.SelectedNode);
        }

        /// <summary>
        /// Dispatches on the Tag type and lets the editor perform the drop.
        /// </summary>
        private void mnuTreeDrop_Click(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected == null)
                return;

            if (nodeSelected.Tag is TableEditor)
            {
                TableEditor tableEditor = nodeSelected.Tag as TableEditor;

                if (m_editor.DropTable(tableEditor.GetTable()))
                {
                    // Only a dropped table is removed from the tree here, and only when DropTable
                    // reports success; index, column and foreign-key drops leave their nodes in
                    // place.
                    nodeSelected.Remove();
                }
            }
            else if (nodeSelected.Tag is IndexEditor)
            {
                IndexEditor index = nodeSelected.Tag as IndexEditor;
                m_editor.DropIndex(index.GetIndex());
            }
            else if (nodeSelected.Tag is ColumnEditor)
            {
                ColumnEditor col = nodeSelected.Tag as ColumnEditor;
                m_editor.DropColumn(col.GetColumn());
            }
            else if (nodeSelected.Tag is FkEditor)
            {
                FkEditor fk = nodeSelected.Tag as FkEditor;
                m_editor.DropForeignKey(fk.GetForeignKey());
            }
            else
            {
                // Reached by nodes such as the Columns group, an index column or a foreign-key
                // column, whose tags match none of the editor types.
                MessageBox.Show(this, "Invalid DROP target", "Error",
                     MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Tables open the alter dialog, while foreign keys and indexes open their own editors;
        /// column nodes and other nodes do nothing here.
        /// </summary>
        private void mnuTreeProperties_Click(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected == null)
                return;

            if (nodeSelected.Tag is TableEditor)
            {
                TableEditor tableEditor = nodeSelected.Tag as TableEditor;
                Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();

                if (table.Columns.Count == 0)
                    table.LoadSchema();

                m_editor.EditTable(table, EditTableMode.AlterTable);
            }
            else if (nodeSelected.Tag is FkEditor)
            {
                FkEditor fkEditor = nodeSelected.Tag as FkEditor;
                
                m_editor.EditForeignKey(fkEditor.GetForeignKey());
            }
            else if (nodeSelected.Tag is IndexEditor)
            {
                IndexEditor idxEditor = nodeSelected.Tag as IndexEditor;

                m_editor.EditIndex(idxEditor.GetIndex());
            }
        }

        /// <summary>
        /// Performs the same steps as Tools &gt; Copy Table, starting from the tree's context menu.
        /// </summary>
        private void mnuTreeCopy_Click(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected == null)
                return;

            if (nodeSelected.Tag is TableEditor)
            {
                TableEditor tableEditor = nodeSelected.Tag as TableEditor;
                Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();

                if (table.Columns.Count == 0)
                    table.LoadSchema();

                m_editor.EditTable(table, EditTableMode.CopyTable);
            }
        }

        private void mnuCreateTable_Click(object sender, System.EventArgs e)
        {
            m_editor.CreateTable();
        }


        private void mnuTreeCreateTable_Click(object sender, System.EventArgs e)
        {
            m_editor.CreateTable();
        }

        /// <summary>
        /// The Tag check is repeated here even though the popup enables this item only for tables.
        /// </summary>
        private void mnuTreeCreateIndex_Click(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected == null)
                return;

            if (nodeSelected.Tag is TableEditor)
            {
                TableEditor tableEditor = nodeSelected.Tag as TableEditor;
                m_editor.CreateIndex(tableEditor.GetTable());
            }
        }

        private void mnuTreeCreateFK_Click(object sender, System.EventArgs e)
        {
            TreeNode nodeSelected = m_editor.SelectedNode;

            if (nodeSelected == null)
                return;

            if (nodeSelected.Tag is TableEditor)
            {
                TableEditor tableEditor = nodeSelected.Tag as TableEditor;
                m_editor.CreateForeignKey(tableEditor.GetTable());
            }
        }

        /// <summary>
        /// Builds a drag image from the node, starts a move drag carrying that bitmap, and keeps
        /// the node in m_nodeDrag so that drop targets know what was dragged. Selecting the node
        /// first also updates m_editor.SelectedNode through AfterSelect, which a drop on the table
        /// grid relies on.
        /// </summary>
        private void treeDB_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            m_nodeDrag = (TreeNode)e.Item;            
            treeDB.SelectedNode = m_nodeDrag;

            imlTreeDrag.Images.Clear();
            // ImageSize is set to the bitmap's size so that the image is not scaled when added to
            // the list.
            imlTreeDrag.ImageSize = new Size(m_nodeDrag.Bounds.Size.Width + treeDB.Indent, m_nodeDrag.Bounds.Height);
            // The bitmap is the node's width plus one indent: the node's selected image is drawn
            // at the left edge and the text starts one indent to its right.
            Bitmap bmpDrag = new Bitmap(m_nodeDrag.Bounds.Width + treeDB.Indent, m_nodeDrag.Bounds.Height);
            using (Graphics treeGraphics = Graphics.FromImage(bmpDrag))
            {
                treeGraphics.DrawImage(imlDB.Images[m_nodeDrag.SelectedImageIndex], 0, 0);
                using (SolidBrush brush = new SolidBrush(treeDB.ForeColor))
                    treeGraphics.DrawString(m_nodeDrag.Text, treeDB.Font, brush, treeDB.Indent, 1);
            }
            imlTreeDrag.Images.Add(bmpDrag);

            Point pt = treeDB.PointToClient(Control.MousePosition);
            // The hotspot is the mouse offset inside that bitmap: with the node's left edge at 40,
            // the mouse at x 55 and an indent of 19, dragX is 55 + 19 - 40 = 34.
            int dragX = pt.X + treeDB.Indent - m_nodeDrag.Bounds.Left;
            int dragY = pt.Y - m_nodeDrag.Bounds.Top;

            // DoDragDrop returns only after the drop or cancel, so the drag events of the tree,
            // text box and grid all run while m_nodeDrag is set; the drag image is ended right
            // afterward.
            if (TreeViewDragDrop.DragHelper.ImageList_BeginDrag(imlTreeDrag.Handle, 0, dragX, dragY))
            {
                // Start Drag and Drop.
                treeDB.DoDragDrop(bmpDrag, DragDropEffects.Move);
                TreeViewDragDrop.DragHelper.ImageList_EndDrag();
            }
            // The drag is over: a later drop from elsewhere carries no node, and the image is
            // released.
            m_nodeDrag = null;
            bmpDrag.Dispose();
        }

        /// <summary>
        /// During a move, the system drag cursors are replaced by the plain arrow, leaving the
        /// dragged image to show what is moving; other effects keep the system cursors.
        /// </summary>
        private void treeDB_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
        {
            if (e.Effect == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
                treeDB.Cursor = Cursors.Default;
            }
            else
            {
                e.UseDefaultCursors = true;
            }
        }

        private void treeDB_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Compute drag position and move image.
            Point formP = treeDB.PointToClient(new Point(e.X, e.Y));
            // e.X and e.Y are screen coordinates, so they are made client-relative before the
            // image is moved.
            TreeViewDragDrop.DragHelper.ImageList_DragMove(formP.X - treeDB.Left, formP.Y - treeDB.Top);

            // Enable drag/drop.
            e.Effect = DragDropEffects.Move;
        }

        private void treeDB_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Enter drop target, so lock updates.
            TreeViewDragDrop.DragHelper.ImageList_DragEnter(treeDB.Handle, e.X - treeDB.Left, e.Y - treeDB.Top);
        }

        private void treeDB_DragLeave(object sender, System.EventArgs e)
        {
            TreeViewDragDrop.DragHelper.ImageList_DragLeave(treeDB.Handle);
        }

        /// <summary>
        /// Records the selection in the editor, which the menu commands read, and shows the node's
        /// tag in the property grid. For a table already loaded into the DataSet, the grid is
        /// rebound to it by name; a table never loaded, or removed by ClearAll, leaves the grid
        /// empty.
        /// </summary>
        private void treeDB_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            m_editor.SelectedNode = e.Node;

            // Check for tagged object
            if (e.Node.Tag != null)
            {                
                propGrid.SelectedObject = e.Node.Tag;

                if (e.Node.Tag is TableEditor)
                {
                    TableEditor tableEditor = e.Node.Tag as TableEditor;
                    Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();
                    DataSet ds = m_editor.DataSet;                    

                    if (ds.Tables.Contains(table.Name))
                    {
                        gridTable.SetDataBinding(ds, table.Name);
                        gridTable.CaptionText = table.Name;
                    }
                    else
                    {
                        gridTable.DataSource = null;
                        gridTable.CaptionText = "";
                    }
                }
            }
            else
            {
                propGrid.SelectedObject = null;                
            }
        }

        /// <summary>
        /// A right click selects the node under the pointer first, so the context menu works on the
        /// node that was clicked rather than the previous selection.
        /// </summary>
        private void treeDB_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                treeDB.SelectedNode = treeDB.GetNodeAt(e.X, e.Y);
            }
        }

        /// <summary>
        /// Table nodes are expected to start with a single placeholder child whose text is "*",
        /// which the first expand replaces with the real schema nodes. After that the first child
        /// is the Columns group, so later expands do not reload. Nodes[0] is read without a check,
        /// so a table node must have a child when it is expanded.
        /// </summary>
        private void treeDB_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;

            if (node.Tag != null)
            {
                if ((node.Tag is TableEditor) && 
                    node.Nodes[0].Text == "*")
                {
                    // Remove the dummy node
                    node.Nodes.Clear();

                    // Load the schema
                    LoadTableSchema(node);
                }
            }
        }

        /// <summary>
        /// Cancelling here keeps the edit box from opening on column, index, key and group nodes.
        /// </summary>
        private void treeDB_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            TreeNode node = e.Node;

            // Only table are editable
            if ((node != null) && 
                (node.Tag != null) &&
                (node.Tag is TableEditor))
            {
                e.CancelEdit = false;                
            }
            else
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// e.Label is null when the edit is cancelled or the text is left unchanged, and then
        /// nothing is renamed. Otherwise the new name is assigned to the editor's SqlCeTable and
        /// the property grid is pointed at the editor again so that it shows the new name.
        /// </summary>
        private void treeDB_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            TreeNode node = e.Node;

            if ((node != null) &&
                (node.Tag != null) &&
                (node.Tag is TableEditor))
            {                
                TableEditor tableEditor = node.Tag as TableEditor;
                Dallerex.DesktopSqlCe.SqlCeTable table = tableEditor.GetTable();
                
                if (e.Label != null)
                {
                    string szOldName = table.Name;
                    
                    table.Name = e.Label;
                    e.CancelEdit = false;

                    propGrid.SelectedObject = tableEditor;
                    // The adapter is keyed by the old name, so it is dropped, and the table's data
                    // must be reloaded before edits write back; until then they are reported as
                    // not written.
                    m_mapAdapter.Remove(szOldName);
                }
            }
        }
        #endregion

        #region Toolbar
        /// <summary>
        /// Buttons are matched by reference, so a click on the separator reaches no branch.
        /// </summary>
        private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button == tbbRunSQL)
            {
                RunQuery();
            }
            else if (e.Button == tbbNew)
            {
                DoFileNew();
            }
            else if (e.Button == tbbOpen)
            {
                DoFileOpen();
            }
        }
        #endregion 

        #region Grids
        /// <summary>
        /// Run Query is usable only on the Query tab, index 1, matching its disabled state at
        /// start-up on the Table tab.
        /// </summary>
        private void tabGrids_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            tbbRunSQL.Enabled =(tabGrids.SelectedIndex == 1);
            mnuRunQuery.Enabled = (tabGrids.SelectedIndex == 1);
        }
        #endregion 

        #region Message list
        /// <summary>
        /// Opens the detail form only for a single selected item whose Tag holds a SqlCeException;
        /// other messages do nothing on double-click.
        /// </summary>
        private void listMsg_DoubleClick(object sender, System.EventArgs e)
        {
            if (listMsg.SelectedItems.Count == 1)
            {
                ListViewItem item = listMsg.SelectedItems[0];

                if (item.Tag is Dallerex.DesktopSqlCe.SqlCeException)
                {
                    Dallerex.DesktopSqlCe.SqlCeException exc = item.Tag as Dallerex.DesktopSqlCe.SqlCeException;
                    SqlCeExceptionForm sqlExc = new SqlCeExceptionForm(exc);

                    sqlExc.ShowDialog(this);
                }
            }
        }

        private void mnuListMsgClear_Click(object sender, System.EventArgs e)
        {
            listMsg.BeginUpdate();
            listMsg.Items.Clear();
            listMsg.EndUpdate();
        }
        #endregion

        /// <summary>
        /// The adapter is looked up by the DataTable name. It is registered in LoadTableSchema and
        /// removed on rename, so after a rename there is none until the data is loaded again, and
        /// the change is reported as not written back.
        /// </summary>
        private Dallerex.DesktopSqlCe.SqlCeTableAdapter AdapterOf(DataTable dt)
        {
            Dallerex.DesktopSqlCe.SqlCeTableAdapter da = (Dallerex.DesktopSqlCe.SqlCeTableAdapter)m_mapAdapter[dt.TableName];
            if (da == null)
                m_msgList.AddMessage(MessageStatus.Warning, dt.TableName, "Not written back: load the data again");
            return da;
        }

        /// <summary>
        /// Writes a changed row of the loaded table back through the adapter registered for the
        /// table's name, passing e.Action along with the row. Only SqlCeException is caught and
        /// logged; any other exception from Update propagates after the finally clears the flag.
        /// </summary>
        private void dataTable_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (m_bUpdateRow)
                return;

            if (sender is DataTable)
            {
                DataTable dt = sender as DataTable;
                Dallerex.DesktopSqlCe.SqlCeTableAdapter da = AdapterOf(dt);
                if (da == null)
                    return;

                // The flag is cleared in a finally, so no exception leaves it set.
                m_bUpdateRow = true;

                try
                {
                    da.Update(e.Row, e.Action);
                }
                catch (Dallerex.DesktopSqlCe.SqlCeException exc)
                {
                    m_msgList.Add(exc);
                }               
                finally
                {
                    m_bUpdateRow = false;
                }
            }
        }

        /// <summary>
        /// Runs before the row is removed, while its values can still be read; it uses the same
        /// guard, adapter lookup and error handling as dataTable_RowChanged.
        /// </summary>
        private void dataTable_RowDeleting(object sender, DataRowChangeEventArgs e)
        {
            if (m_bUpdateRow)
                return;

            if (sender is DataTable)
            {
                DataTable dt = sender as DataTable;
                Dallerex.DesktopSqlCe.SqlCeTableAdapter da = AdapterOf(dt);
                if (da == null)
                    return;

                m_bUpdateRow = true;

                try
                {
                    da.Update(e.Row, e.Action);
                }
                catch (Dallerex.DesktopSqlCe.SqlCeException exc)
                {
                    m_msgList.Add(exc);
                }
                finally
                {
                    m_bUpdateRow = false;
                }
            }
        }

        /// <summary>
        /// Polls the pipe while error polling is on: DoFileNew and DoFileOpen start the timer, and
        /// disconnecting or closing stops it. When the error count is nonzero, m_pipe.Error is
        /// wrapped in a SqlCeException and logged, at most once per tick; the Interval is never
        /// set, so ticks come every 100 ms by default.
        /// </summary>
        private void timerError_Tick(object sender, System.EventArgs e)
        {
            if (m_pipe.ErrorCount != 0)
            {
                Dallerex.DesktopSqlCe.PipeMessage pm = m_pipe.Error;
                Dallerex.DesktopSqlCe.SqlCeException exc = new Dallerex.DesktopSqlCe.SqlCeException(pm);
                m_msgList.Add(exc);
            }
        }

        /// <summary>
        /// Its signature matches Progress so that it can be passed to Invoke.
        /// </summary>
        private delegate void DoProgress(int nPos, int nMax);

        /// <summary>
        /// Invoke runs Progress on the thread that created the form, whichever thread raises
        /// RowLoaded, and blocks the raiser until the bar is updated; a RowCount of zero gets the
        /// rounded-up maximum.
        /// </summary>
        private void adapter_RowLoaded(object sender, Dallerex.DesktopSqlCe.SqlCeRowLoadedEventArgs e)
        {
            DoProgress progress = new DoProgress(Progress);
            this.Invoke(progress, new object[] { e.RowNumber, e.RowCount });
        }

        /// <summary>
        /// Appends the dragged node's text at the end of the query rather than at the drop point:
        /// dragging a table node named Orders onto "SELECT * FROM " gives "SELECT * FROM Orders".
        /// Drops that did not start in the tree leave m_nodeDrag null and are ignored.
        /// </summary>
        private void txtSQL_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (m_nodeDrag != null)
            {
                txtSQL.AppendText(m_nodeDrag.Text);
                txtSQL.Invalidate();
            }
        }

        /// <summary>
        /// Shows the drag image over the text box while a drag is inside it; txtSQL_DragLeave hides
        /// it again.
        /// </summary>
        private void txtSQL_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            TreeViewDragDrop.DragHelper.ImageList_DragEnter(
                            txtSQL.Handle, e.X - treeDB.Left, e.Y - treeDB.Top);
        }

        private void txtSQL_DragLeave(object sender, System.EventArgs e)
        {
            TreeViewDragDrop.DragHelper.ImageList_DragLeave(txtSQL.Handle);
        }

        /// <summary>
        /// Any drag over the text box is accepted as a move, but only a dragged tree node changes
        /// the text on drop.
        /// </summary>
        private void txtSQL_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Compute drag position and move image.
            Point formP = txtSQL.PointToClient(new Point(e.X, e.Y));
            TreeViewDragDrop.DragHelper.ImageList_DragMove(formP.X - txtSQL.Left, formP.Y - txtSQL.Top);

            // Enable drag/drop.
            e.Effect = DragDropEffects.Move;
        }

        private void txtSQL_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
        {
            if (e.Effect == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
                txtSQL.Cursor = Cursors.Default;
            }
            else
            {
                e.UseDefaultCursors = true;
            }
        }

        /// <summary>
        /// Loads the node that was dragged: treeDB_ItemDrag selected it, AfterSelect passed it to
        /// m_editor.SelectedNode, and BeginLoadTableData reads that selection. A dragged non-table
        /// node loads nothing.
        /// </summary>
        private void gridTable_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (m_nodeDrag != null)
            {
                LoadTableData();
            }
        }

        /// <summary>
        /// Any drag entering the grid is accepted as a move; the cursor is switched to the plain
        /// arrow only when the dragged node is a table.
        /// </summary>
        private void gridTable_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            TreeViewDragDrop.DragHelper.ImageList_DragEnter(gridTable.Handle, e.X - treeDB.Left, e.Y - treeDB.Top);
            e.Effect = DragDropEffects.Move;

            if (m_nodeDrag != null)
                if (m_nodeDrag.Tag is TableEditor)
                    gridTable.Cursor = Cursors.Default;
        }

        private void gridTable_DragLeave(object sender, System.EventArgs e)
        {
            TreeViewDragDrop.DragHelper.ImageList_DragLeave(gridTable.Handle);
        }

        private void gridTable_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Compute drag position and move image.
            Point formP = gridTable.PointToClient(new Point(e.X, e.Y));
            TreeViewDragDrop.DragHelper.ImageList_DragMove(formP.X - gridTable.Left, formP.Y - gridTable.Top);

            // Enable drag/drop.
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Uses the plain arrow only while a table node is being moved; other drags keep the system
        /// cursors.
        /// </summary>
        private void gridTable_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
        {
            if (e.Effect == DragDropEffects.Move && m_nodeDrag.Tag is TableEditor)
            {
                e.UseDefaultCursors = false;
                gridTable.Cursor = Cursors.Default;
            }
            else
            {
                e.UseDefaultCursors = true;
            }
        }
    }
}
