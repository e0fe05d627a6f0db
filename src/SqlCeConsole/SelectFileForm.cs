/*
 * Lets the user pick a database file on the device through the given pipe, or name a new one, and
 * collects its password, encryption flag and temporary folder. The folder box holds the current
 * device path, and LoadFolder asks the device for that folder's subfolders and .sdf files and
 * fills the list. Each navigation step (double-clicking a folder or "..", pressing Enter in the
 * folder box, setting FileName with a path) rewrites the folder box first and then calls
 * LoadFolder. Selecting a file copies its name into the name box, and FileName joins the two boxes
 * back into one path.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Dallerex.DesktopSqlCe;

    /// <summary>
    /// Dialog that browses the device's folders and .sdf files and gives the chosen database file
    /// with its password, encryption and temporary folder. In create mode a new name can be typed.
    /// </summary>
    public class SelectFileForm : Form
    {
        #region Controls
        private Label lblFolder;
        private TextBox txtFolder;
        private ListView listFiles;
        private ColumnHeader colName;
        private ColumnHeader colSize;
        private ColumnHeader colDate;
        private Label lblFileName;
        private TextBox txtFileName;
        private Label lblPassword;
        private TextBox txtPassword;
        private CheckBox chkEncrypted;
        private Label lblTempPath;
        private TextBox txtTempPath;
        private Button btnOK;
        private Button btnCancel;
        #endregion
        #region Fields
        private Pipe m_pipe = null;
        private bool m_bCreate = false;
        #endregion

        /// <summary>
        /// InitializeComponent must run before the name box and the list are touched. In open mode
        /// the name box is read-only, so the name can only come from a selected file. The first
        /// listing is of the root, which is the folder box's initial text.
        /// </summary>
        public SelectFileForm(Pipe pipe, bool bCreate)
        {
            m_pipe = pipe;
            m_bCreate = bCreate;
            InitializeComponent();
            txtFileName.ReadOnly = !bCreate;
            this.Text = bCreate ? "New Database" : "Open Database";
            LoadFolder();
        }

        /// <summary>
        /// The full path of the database file; a name set with a folder moves the browser there.
        /// </summary>
        public string FileName
        {
            // A name that holds either separator is taken as a full path and returned unchanged.
            // Otherwise it is joined to the folder box: folder \My Documents and name a.sdf give
            // \My Documents\a.sdf.
            get
            {
                string strName = txtFileName.Text.Trim();
                if (strName.IndexOfAny(new char[] { '\\', '/' }) >= 0)
                    return strName;
                return Combine(txtFolder.Text, strName);
            }
            set
            {
                // Splits at the last separator: \My Documents\a.sdf sets folder \My Documents and
                // name a.sdf, and \a.sdf, cut at 0, keeps the lone separator as the root. With no
                // separator the cut is -1, so the folder and list stay as they are and the whole
                // value becomes the name.
                int nCut = value.LastIndexOfAny(new char[] { '\\', '/' });
                if (nCut >= 0)
                {
                    txtFolder.Text = nCut == 0 ? value.Substring(0, 1) : value.Substring(0, nCut);
                    LoadFolder();
                }
                txtFileName.Text = value.Substring(nCut + 1);
            }
        }

        public string Password
        {
            get { return txtPassword.Text; }
        }

        public bool Encrypted
        {
            get { return chkEncrypted.Checked; }
        }

        public string TempPath
        {
            get { return txtTempPath.Text; }
        }

        /// <summary>
        /// Uses a forward slash if the folder already holds one, else a backslash, and adds it only
        /// when the folder doesn't end with it: root \ plus * gives \*, and \My Documents plus
        /// *.sdf gives \My Documents\*.sdf.
        /// </summary>
        private static string Combine(string strFolder, string strName)
        {
            string strSep = strFolder.IndexOf('/') >= 0 ? "/" : "\\";
            return strFolder.EndsWith(strSep) ? strFolder + strName : strFolder + strSep + strName;
        }

        /// <summary>
        /// Lists the folders and the .sdf files of the current folder, folders first.
        /// </summary>
        private void LoadFolder()
        {
            listFiles.BeginUpdate();
            listFiles.Items.Clear();
            // The .. row is left out at the root. It has no Tag, which is how IsFolder recognises
            // it.
            if (txtFolder.Text != "\\" && txtFolder.Text != "/")
                listFiles.Items.Add(new ListViewItem(new string[] { "..", "", "" }, 0));

            CeFileBrowser dirs = new CeFileBrowser(m_pipe, Combine(txtFolder.Text, "*"), (uint)FileAttribute.Directory);
            for (int i = 0; i < dirs.FileCount; i++)
            {
                ListViewItem item = new ListViewItem(new string[] { dirs[i].m_strFileName, "", dirs[i].m_dtLastWrite.ToString("g") });
                item.Tag = dirs[i];
                listFiles.Items.Add(item);
            }
            CeFileBrowser files = new CeFileBrowser(m_pipe, Combine(txtFolder.Text, "*.sdf"), 0);
            for (int i = 0; i < files.FileCount; i++)
            {
                // The .sdf query passes no attribute, so any directory it returns is skipped here.
                // Only file rows carry a size.
                if ((files[i].m_dwAttr & (uint)FileAttribute.Directory) != 0)
                    continue;
                ListViewItem item = new ListViewItem(new string[] { files[i].m_strFileName,
                    files[i].m_ulFileSize.ToString(), files[i].m_dtLastWrite.ToString("g") });
                item.Tag = files[i];
                listFiles.Items.Add(item);
            }
            listFiles.EndUpdate();
        }

        private bool IsFolder(ListViewItem item)
        {
            return item.Tag == null || (((CeFileInfo)item.Tag).m_dwAttr & (uint)FileAttribute.Directory) != 0;
        }

        private void listFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a single file row fills the name box, so clicking a folder never overwrites a
            // name typed in create mode.
            if (listFiles.SelectedItems.Count == 1 && !IsFolder(listFiles.SelectedItems[0]))
                txtFileName.Text = listFiles.SelectedItems[0].Text;
        }

        private void listFiles_DoubleClick(object sender, EventArgs e)
        {
            if (listFiles.SelectedItems.Count != 1)
                return;
            ListViewItem item = listFiles.SelectedItems[0];
            // Double-clicking a file closes the dialog with OK without passing through the OK
            // button's check.
            if (!IsFolder(item))
            {
                DialogResult = DialogResult.OK;
                return;
            }
            string strFolder = txtFolder.Text;
            if (item.Text == "..")
            {
                // Going up cuts at the last separator, and a cut at 0 or none keeps only the first
                // character: \My Documents gives \, and \A\B gives \A.
                int nCut = strFolder.LastIndexOfAny(new char[] { '\\', '/' });
                txtFolder.Text = nCut <= 0 ? strFolder.Substring(0, 1) : strFolder.Substring(0, nCut);
            }
            else
            {
                txtFolder.Text = Combine(strFolder, item.Text);
            }
            LoadFolder();
        }

        private void txtFolder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                LoadFolder();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The OK button's own DialogResult closes the form. Resetting it to None keeps the dialog
        /// open while the name box is blank.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // A file must be chosen, or in create mode named.
            if (txtFileName.Text.Trim().Length == 0)
                DialogResult = DialogResult.None;
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblFolder = new System.Windows.Forms.Label();
            this.txtFolder = new System.Windows.Forms.TextBox();
            this.listFiles = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colDate = new System.Windows.Forms.ColumnHeader();
            this.lblFileName = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkEncrypted = new System.Windows.Forms.CheckBox();
            this.lblTempPath = new System.Windows.Forms.Label();
            this.txtTempPath = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFolder
            // 
            this.lblFolder.Location = new System.Drawing.Point(8, 12);
            this.lblFolder.Size = new System.Drawing.Size(72, 16);
            this.lblFolder.Text = "Folder:";
            // 
            // txtFolder
            // 
            this.txtFolder.Location = new System.Drawing.Point(88, 8);
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new System.Drawing.Size(280, 20);
            this.txtFolder.TabIndex = 0;
            this.txtFolder.Text = "\\";
            this.txtFolder.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFolder_KeyDown);
            // 
            // listFiles
            // 
            this.listFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.colName, this.colSize, this.colDate});
            this.listFiles.FullRowSelect = true;
            this.listFiles.HideSelection = false;
            this.listFiles.Location = new System.Drawing.Point(8, 36);
            this.listFiles.MultiSelect = false;
            this.listFiles.Name = "listFiles";
            this.listFiles.Size = new System.Drawing.Size(360, 160);
            this.listFiles.TabIndex = 1;
            this.listFiles.View = System.Windows.Forms.View.Details;
            this.listFiles.SelectedIndexChanged += new System.EventHandler(this.listFiles_SelectedIndexChanged);
            this.listFiles.DoubleClick += new System.EventHandler(this.listFiles_DoubleClick);
            this.colName.Text = "Name";
            this.colName.Width = 180;
            this.colSize.Text = "Size";
            this.colSize.Width = 60;
            this.colDate.Text = "Modified";
            this.colDate.Width = 110;
            // 
            // lblFileName
            // 
            this.lblFileName.Location = new System.Drawing.Point(8, 208);
            this.lblFileName.Size = new System.Drawing.Size(72, 16);
            this.lblFileName.Text = "File name:";
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new System.Drawing.Point(88, 204);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(280, 20);
            this.txtFileName.TabIndex = 2;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(8, 236);
            this.lblPassword.Size = new System.Drawing.Size(72, 16);
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(88, 232);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(160, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // chkEncrypted
            // 
            this.chkEncrypted.Location = new System.Drawing.Point(264, 232);
            this.chkEncrypted.Name = "chkEncrypted";
            this.chkEncrypted.Size = new System.Drawing.Size(104, 20);
            this.chkEncrypted.TabIndex = 4;
            this.chkEncrypted.Text = "Encrypted";
            // 
            // lblTempPath
            // 
            this.lblTempPath.Location = new System.Drawing.Point(8, 264);
            this.lblTempPath.Size = new System.Drawing.Size(72, 16);
            this.lblTempPath.Text = "Temp folder:";
            // 
            // txtTempPath
            // 
            this.txtTempPath.Location = new System.Drawing.Point(88, 260);
            this.txtTempPath.Name = "txtTempPath";
            this.txtTempPath.Size = new System.Drawing.Size(280, 20);
            this.txtTempPath.TabIndex = 5;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(212, 292);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(294, 292);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            // 
            // SelectFileForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(376, 324);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblFolder, this.txtFolder, this.listFiles, this.lblFileName, this.txtFileName, this.lblPassword,
                this.txtPassword, this.chkEncrypted, this.lblTempPath, this.txtTempPath, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFileForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
