/*
 * A dialog that edits an index or primary key on one table and produces the SQL for it. The caller
 * sets either Table, which starts with an empty column grid, or Index, which copies the name,
 * flags and columns. Both load the table's column names into the grid's Column drop-down.
 * CreateCommand builds an ALTER TABLE ... PRIMARY KEY statement when Primary is checked and a
 * CREATE [UNIQUE] INDEX statement with per-column order otherwise. The check-box handlers keep a
 * primary key unique, and OK stays disabled until a name is entered.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Data;
    using Dallerex.DesktopSqlCe;

    public class EditIndexForm : Form
    {
        #region Controls
        private Label lblName;
        private TextBox txtName;
        private CheckBox chkPrimary;
        private Button btnCancel;
        private DataGrid gridCol;
        private Button btnOK;
        private CheckBox chkUnique;
        #endregion
        #region Fields
        private Container components = null;
        /// <summary>
        /// Rows of column name (cell 0) and ASC/DESC order (cell 1), bound to the grid; the name
        /// "Columns" matches the table style.
        /// </summary>
        private DataTable tableCol = null;
        /// <summary>
        /// The Column grid column, kept so the setters can refill its drop-down with the table's
        /// column names.
        /// </summary>
        DataGridComboBoxColumn m_gridColColumn = null;
        /// <summary>
        /// Table the index belongs to; CreateCommand reads its name, so Table or Index must be set
        /// first.
        /// </summary>
        SqlCeTable m_table = null;
        #endregion

        #region EditIndexForm
        public EditIndexForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            tableCol = new DataTable("Columns");
            tableCol.Columns.Add("Column", typeof(string));
            tableCol.Columns.Add("Order", typeof(string));

            //
            // Set up table style
            //
            SetupTableStyle();

            // Set up grid
            gridCol.DataSource = tableCol;
        }

        /// <summary>
        /// The Order choices are fixed here as ASC and DESC, while the Column choices stay empty
        /// until a table is assigned.
        /// </summary>
        private void SetupTableStyle()
        {
            DataGridTableStyle tableStyle = new DataGridTableStyle();

            DataGridComboBoxColumn colCol = new DataGridComboBoxColumn();
            colCol.HeaderText = "Column";
            colCol.MappingName = "Column";
            colCol.NullText = "";
            colCol.Width = 120;

            DataGridComboBoxColumn colOrder = new DataGridComboBoxColumn();
            colOrder.HeaderText = "Order";
            colOrder.MappingName = "Order";
            colOrder.NullText = "";
            colOrder.Width = 120;
            // Add ascending/descending items
            colOrder.ComboBox.Items.Add("ASC");
            colOrder.ComboBox.Items.Add("DESC");

            tableStyle.MappingName = "Columns";
            tableStyle.GridColumnStyles.Add(colCol);
            tableStyle.GridColumnStyles.Add(colOrder);
            gridCol.TableStyles.Clear();
            gridCol.TableStyles.Add(tableStyle);

            // Set grid control references
            m_gridColColumn = colCol;
        }
        #endregion
        #region Dispose
        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
		#endregion
		#region InitializeComponent
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditIndexForm));
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.chkPrimary = new System.Windows.Forms.CheckBox();
            this.gridCol = new System.Windows.Forms.DataGrid();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkUnique = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridCol)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(8, 8);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(40, 16);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(80, 8);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(232, 20);
            this.txtName.TabIndex = 1;
            this.txtName.Text = "";
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // chkPrimary
            // 
            this.chkPrimary.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkPrimary.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkPrimary.Location = new System.Drawing.Point(8, 32);
            this.chkPrimary.Name = "chkPrimary";
            this.chkPrimary.Size = new System.Drawing.Size(88, 24);
            this.chkPrimary.TabIndex = 2;
            this.chkPrimary.Text = "Primary Key:";
            this.chkPrimary.CheckedChanged += new System.EventHandler(this.chkPrimary_CheckedChanged);
            // 
            // gridCol
            // 
            this.gridCol.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.gridCol.CaptionVisible = false;
            this.gridCol.DataMember = "";
            this.gridCol.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.gridCol.Location = new System.Drawing.Point(8, 56);
            this.gridCol.Name = "gridCol";
            this.gridCol.Size = new System.Drawing.Size(304, 176);
            this.gridCol.TabIndex = 4;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(152, 240);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(240, 240);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            // 
            // chkUnique
            // 
            this.chkUnique.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkUnique.Location = new System.Drawing.Point(112, 32);
            this.chkUnique.Name = "chkUnique";
            this.chkUnique.Size = new System.Drawing.Size(64, 24);
            this.chkUnique.TabIndex = 3;
            this.chkUnique.Text = "Unique:";
            this.chkUnique.CheckedChanged += new System.EventHandler(this.chkUnique_CheckedChanged);
            // 
            // EditIndexForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 277);
            this.Controls.Add(this.chkUnique);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gridCol);
            this.Controls.Add(this.chkPrimary);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditIndexForm";
            this.ShowInTaskbar = false;
            this.Text = "Index";
            ((System.ComponentModel.ISupportInitialize)(this.gridCol)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region (public) Index
        public SqlCeIndex Index
        {
            set
            {
                // Setting the name below raises TextChanged, so OK becomes enabled when the index
                // has a name.
                m_table = value.Table;
                // Update UI
                txtName.Text = value.Name;
                // Primary is set before Unique, and the handlers react to each step. For an index
                // with Primary true and Unique false, checking Primary first forces Unique on.
                // Clearing Unique then clears Primary, which leaves both unchecked.
                chkPrimary.Checked = value.Primary;
                chkUnique.Checked = value.Unique;
                SetTableColumns(m_table,m_gridColColumn.ComboBox);
                tableCol.Rows.Clear();
                // Each index column becomes a row, with its collation's text in the Order cell
                // that CreateCommand appends after the name.
                foreach(SqlCeIndexColumn c in value.Columns)
                {
                    DataRow row = tableCol.NewRow();
                    row[0] = c.Name;
                    row[1] = c.Collation.ToString();
                    tableCol.Rows.Add(row);
                }
            }
        }
        #endregion
        #region (public) Table
        public SqlCeTable Table
        {
            set
            {
                m_table = value;
                SetTableColumns(m_table,m_gridColColumn.ComboBox);
                // Clears earlier rows so none refer to another table's columns.
                tableCol.Rows.Clear();
            }
        }
        #endregion
        #region SetTableColumns
        /// <summary>
        /// Replaces the combo's items with the table's column names; a null table leaves the list
        /// empty.
        /// </summary>
        private void SetTableColumns(SqlCeTable table, ComboBox combo)
        {
            combo.Items.Clear();
            if(table == null)
            {
                return;
            }
            foreach(SqlCeColumn c in table.Columns)
            {
                combo.Items.Add(c.Name);
            }
        }
        #endregion

        #region CreateCommand
        public string CreateCommand
        {
            // Names are double-quoted with inner quotes doubled. With Primary checked: ALTER TABLE
            // "T" ADD CONSTRAINT "PK_T" PRIMARY KEY ("Id"), and the Order cells are ignored.
            // Otherwise, with name IX, Unique checked and rows (A, ASC), (B, DESC): CREATE UNIQUE
            // INDEX "IX" ON "T" ("A" ASC, "B" DESC).
            get
            {
                StringBuilder sql = new StringBuilder(1024);
                if(chkPrimary.Checked == true)
                {
                    sql.Append("ALTER TABLE \"");
                    sql.Append(m_table.Name.Replace("\"", "\"\""));
                    sql.Append("\" ADD CONSTRAINT \"");
                    sql.Append(txtName.Text.Replace("\"", "\"\""));
                    sql.Append("\" PRIMARY KEY (");
                    for(int i = 0 ; i < tableCol.Rows.Count ; i++)
                    {
                        DataRow row = tableCol.Rows[i];
                        if(i > 0)
                        {
                            sql.Append(", ");
                        }
                        sql.Append("\"");
                        // Convert.ToString turns an empty DBNull cell into an empty string, so the
                        // name comes out as "".
                        sql.Append(Convert.ToString(row[0]).Replace("\"", "\"\""));
                        sql.Append("\"");
                    }
                    sql.Append(")");
                }
                else
                {
                    sql.Append("CREATE ");
                    if(chkUnique.Checked)
                    {
                        sql.Append("UNIQUE ");
                    }
                    sql.Append("INDEX \"");
                    sql.Append(txtName.Text.Replace("\"", "\"\""));
                    sql.Append("\" ON \"");
                    sql.Append(m_table.Name.Replace("\"", "\"\""));
                    sql.Append("\" (");
                    for(int i = 0 ; i < tableCol.Rows.Count ; i++)
                    {
                        DataRow row = tableCol.Rows[i];
                        if(i > 0)
                        {
                            sql.Append(", ");
                        }
                        sql.Append("\"");
                        sql.Append(Convert.ToString(row[0]).Replace("\"", "\"\""));
                        sql.Append("\" ");
                        // The Order cell is appended as it stands, so an empty cell leaves just
                        // the quoted name and a trailing space.
                        sql.Append(row[1]);
                    }
                    sql.Append(")");
                }
                return sql.ToString();
            }
        }
        #endregion

        #region UpdateControls
        /// <summary>
        /// OK is enabled only while the name is non-empty; the designer starts it disabled.
        /// </summary>
        private void UpdateControls()
        {
            bool enable = false;

            enable = txtName.Text.Length > 0;

            btnOK.Enabled = enable;
        }
        #endregion

        #region event handlers
        #region txtName_TextChanged
        private void txtName_TextChanged(object sender, System.EventArgs e)
        {
            UpdateControls();
        }
        #endregion
        #region chkPrimary_CheckedChanged
        private void chkPrimary_CheckedChanged(object sender, System.EventArgs e)
        {
            // Checking Primary forces Unique on and locks it. Unchecking Primary only unlocks
            // Unique, which stays checked.
            if(chkPrimary.Checked)
            {
                chkUnique.Checked = true;
                chkUnique.Enabled = false;
            }
            else
            {
                chkUnique.Enabled = true;
            }
        }
        #endregion
        #region chkUnique_CheckedChanged
        private void chkUnique_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking Unique also clears Primary, keeping the same rule from the other side.
            // Unique is disabled while Primary is checked, so this path is reached from code such
            // as the Index setter.
            if(!chkUnique.Checked)
            {
                chkPrimary.Checked = false;
            }
        }
        #endregion
        #endregion
    }
}
