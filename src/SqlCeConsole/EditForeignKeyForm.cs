/*
 * A dialog that edits a foreign key and turns its source table, referenced table, constraint name,
 * column pairs and cascade options into an ALTER TABLE ... ADD CONSTRAINT statement. The
 * constructor takes the database. The caller then sets either Table, for a new key, or ForeignKey,
 * for an existing key; both fill the table list and the source-column choices. CreateCommand reads
 * m_table, so one of those setters must run first. Column pairs live in a two-column DataTable
 * shown in a DataGrid with drop-down cells. Choosing a target table fills the target-column
 * choices from that table's schema, loading the schema when needed.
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

    public class EditForeignKeyForm : Form
    {
        #region Controls
        private Label lblSrcTable;
        private TextBox txtSrcTable;
        private Label lblTgtTable;
        private ComboBox cbxTgtTable;
        private Label lblFkName;
        private TextBox txtFkName;
        private Label lblCol;
        private DataGrid gridCol;
        private CheckBox chkUpdate;
        private Button btnOK;
        private Button btnCancel;
        private CheckBox chkDelete;
        private Label lblCascade;
        #endregion
        #region Fields
        private Container components = null;
        /// <summary>
        /// Database whose tables fill the target-table list and supply the target columns; set once
        /// by the constructor.
        /// </summary>
        private SqlCeDatabase m_db = null;
        /// <summary>
        /// Table that owns the key; its name follows ALTER TABLE and its columns feed the Source
        /// drop-down. It stays null until Table or ForeignKey is set.
        /// </summary>
        private SqlCeTable m_table = null;
        private SqlCeForeignKey m_fk = null;
        /// <summary>
        /// Drop-downs hosted by the grid's two columns; refilling their items changes the choices
        /// offered in every cell of that column.
        /// </summary>
        private DataGridComboBox m_cbxSrc = null;
        private DataGridComboBox m_cbxTgt = null;
        /// <summary>
        /// One row per column pair: cell 0 holds the source column and cell 1 the referenced
        /// column, so CreateCommand pairs them by row order.
        /// </summary>
        private DataTable m_tableCol = null;
        #endregion
        #region EditForeignKeyForm
        ///<summary>
        /// Constructor
        ///</summary>
        public EditForeignKeyForm(SqlCeDatabase db)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            //
            // Init members
            //
            m_db = db;
            // The name "Columns" must match the table style's MappingName in SetupTableStyle, or
            // the grid won't apply the drop-down columns.
            m_tableCol = new DataTable("Columns");
            m_tableCol.Columns.Add("Source",typeof(string));
            m_tableCol.Columns.Add("Target",typeof(string));

            //
            // Set up table style
            //
            SetupTableStyle();

            // Set data source
            gridCol.DataSource = m_tableCol;
        }

        /// <summary>
        /// Builds a style with two drop-down columns, bound by MappingName to Source and Target,
        /// and keeps their combo boxes for the Fill methods. It runs in the constructor, before any
        /// setter fills those combo boxes.
        /// </summary>
        private void SetupTableStyle()
        {
            DataGridTableStyle tableStyle = new DataGridTableStyle();

            DataGridComboBoxColumn colSrc = new DataGridComboBoxColumn();
            colSrc.HeaderText = "Source";
            colSrc.MappingName = "Source";
            colSrc.NullText = "";
            colSrc.Width = 120;

            DataGridComboBoxColumn colTgt = new DataGridComboBoxColumn();
            colTgt.HeaderText = "Target";
            colTgt.MappingName = "Target";
            colTgt.NullText = "";
            colTgt.Width = 120;

            tableStyle.MappingName = "Columns";
            tableStyle.GridColumnStyles.Add(colSrc);
            tableStyle.GridColumnStyles.Add(colTgt);
            // Clearing first makes this the only style mapped to "Columns".
            gridCol.TableStyles.Clear();
            gridCol.TableStyles.Add(tableStyle);

            m_cbxSrc = colSrc.ComboBox;
            m_cbxTgt = colTgt.ComboBox;
        }
        #endregion
        #region Dispose
        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion
        #region (public) Table
        /// <summary>
        /// Sets the table whose columns will be used for the source columns of the foreign key.
        /// </summary>
        public SqlCeTable Table
        {
            set
            {
                m_table = value;

                // Update UI
                txtSrcTable.Text = m_table.Name;
                // Both lists are rebuilt from scratch, but the grid rows and the key name are left
                // as they were.
                FillTableCombo();
                FillSourceCombo();
            }
        }
        #endregion
        #region (public) ForeignKey
        /// <summary>
        /// Fills in the dialog box controls with the foreign key to be edited.
        /// </summary>
        public SqlCeForeignKey ForeignKey
        {
            set
            {
                m_fk = value;
                // The source table is taken from the key itself, so Table need not be set
                // beforehand.
                m_table = m_fk.Table;
                // Update UI
                txtSrcTable.Text = m_table.Name;
                txtFkName.Text = m_fk.Name;
                FillTableCombo();
                FillSourceCombo();
                // Set target table
                int index = cbxTgtTable.FindStringExact(m_fk.RefTable.Name);
                // FindStringExact gives -1 when the referenced table isn't in the database's list;
                // the target then stays unselected and its column list stays empty.
                if(index != -1)
                {
                    cbxTgtTable.SelectedIndex = index;
                    // Set in code, so SelectionChangeCommitted does not fill the target list.
                    FillTargetCombo();
                }
                // Fill columns
                m_tableCol.Rows.Clear();
                // Pairs are rebuilt by index, so PKColumns must hold at least as many entries as
                // FKColumns. For example, FKColumns (CustId, Region) with PKColumns (Id, Region)
                // gives the rows CustId→Id and Region→Region.
                for(int i = 0; i < m_fk.FKColumns.Count ; i++)
                {
                    DataRow row = m_tableCol.NewRow();
                    row[0] = m_fk.FKColumns[i].Name;
                    row[1] = m_fk.PKColumns[i].Name;
                    m_tableCol.Rows.Add(row);
                }
                // Set cascade options
                chkUpdate.Checked = m_fk.OnUpdate.ToLower() == "cascade";
                // A box is checked only when the stored rule reads cascade in any letter case, so
                // any other rule loads unchecked and is written back as NO ACTION.
                chkDelete.Checked = m_fk.OnDelete.ToLower() == "cascade";
            }
        }
        #endregion
        #region CreateCommand
        /// <summary>
        /// Returns the SQL that will create/update the foreign key
        /// </summary>
        public string CreateCommand
        {
            // Identifiers are wrapped in double quotes with inner quotes doubled, so a"b becomes
            // "a""b". With table Orders, name FK_Orders_Customers, one row CustId→Id and only
            // DELETE checked, the result is: ALTER TABLE "Orders" ADD CONSTRAINT
            // "FK_Orders_Customers" FOREIGN KEY ("CustId") REFERENCES "Customers" ("Id") ON UPDATE
            // NO ACTION ON DELETE CASCADE.
            get
            {
                StringBuilder fk = new StringBuilder(4096);
                fk.Append("ALTER TABLE \"");
                fk.Append(m_table.Name.Replace("\"", "\"\""));
                fk.Append("\" ADD CONSTRAINT \"");
                fk.Append(txtFkName.Text.Replace("\"", "\"\""));
                fk.Append("\" FOREIGN KEY (");
                // This loop and the one below walk the same rows in the same order, so the n-th
                // source column lines up with the n-th referenced column.
                for(int i = 0 ; i < m_tableCol.Rows.Count ; i++)
                {
                    DataRow row = m_tableCol.Rows[i];
                    if(i > 0)
                    {
                        fk.Append(", ");
                    }
                    fk.Append("\"");
                    // An empty cell holds DBNull and gives an empty name, which the device rejects.
                    fk.Append(row[0].ToString().Replace("\"", "\"\""));
                    fk.Append("\"");
                }
                fk.Append(") REFERENCES \"");
                // The referenced table comes from the combo's text, which is empty when nothing is
                // selected.
                fk.Append(cbxTgtTable.Text.Replace("\"", "\"\""));
                fk.Append("\" (");
                for(int i = 0 ; i < m_tableCol.Rows.Count ; i++)
                {
                    DataRow row = m_tableCol.Rows[i];
                    if(i > 0)
                    {
                        fk.Append(", ");
                    }
                    fk.Append("\"");
                    fk.Append(row[1].ToString().Replace("\"", "\"\""));
                    fk.Append("\"");
                }
                // An unchecked box writes NO ACTION explicitly instead of leaving the clause out.
                fk.Append(") ON UPDATE ");
                if(chkUpdate.Checked == true)
                {
                    fk.Append("CASCADE");
                }
                else
                {
                    fk.Append("NO ACTION");
                }
                fk.Append(" ON DELETE ");
                if(chkDelete.Checked == true)
                {
                    fk.Append("CASCADE");
                }
                else
                {
                    fk.Append("NO ACTION");
                }
                return fk.ToString();
            }
        }
        #endregion
        #region FillTableCombo
        /// <summary>
        /// Lists every table in the database, the source table included. The combo is Sorted, so
        /// the names show alphabetically.
        /// </summary>
        private void FillTableCombo()
        {
            cbxTgtTable.Items.Clear();

            foreach(SqlCeTable table in m_db.Tables)
            {
                cbxTgtTable.Items.Add(table.Name);
            }
        }
        #endregion
        #region FillSourceCombo
        /// <summary>
        /// Fills the Source drop-down from the columns m_table already holds.
        /// </summary>
        private void FillSourceCombo()
        {
            m_cbxSrc.Items.Clear();

            foreach(SqlCeColumn col in m_table.Columns)
            {
                m_cbxSrc.Items.Add(col.Name);
            }
        }
        #endregion
        #region FillTargetCombo
        /// <summary>
        /// Rebuilds the Target drop-down for the table name the combo shows. A table with no
        /// columns loaded gets LoadSchema first, so its columns are read on demand. An unknown name
        /// leaves the list empty.
        /// </summary>
        private void FillTargetCombo()
        {
            m_cbxTgt.Items.Clear();
            if(m_db.Tables.Contains(cbxTgtTable.Text))
            {
                SqlCeTable table = m_db.Tables[cbxTgtTable.Text];
                if(table.Columns.Count == 0)
                {
                    table.LoadSchema();
                }
                foreach(SqlCeColumn col in table.Columns)
                {
                    m_cbxTgt.Items.Add(col.Name);
                }
            }
        }
        #endregion
        #region InitializeComponent
        /// <summary>
        /// Designer layout; the only event wired here is the target table's
        /// SelectionChangeCommitted, and OK and Cancel close the dialog through their DialogResult
        /// values.
        /// </summary>
        private void InitializeComponent()
        {
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditForeignKeyForm));
            this.lblSrcTable = new System.Windows.Forms.Label();
            this.txtSrcTable = new System.Windows.Forms.TextBox();
            this.lblTgtTable = new System.Windows.Forms.Label();
            this.cbxTgtTable = new System.Windows.Forms.ComboBox();
            this.lblFkName = new System.Windows.Forms.Label();
            this.txtFkName = new System.Windows.Forms.TextBox();
            this.lblCol = new System.Windows.Forms.Label();
            this.gridCol = new System.Windows.Forms.DataGrid();
            this.chkUpdate = new System.Windows.Forms.CheckBox();
            this.chkDelete = new System.Windows.Forms.CheckBox();
            this.lblCascade = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridCol)).BeginInit();
            this.SuspendLayout();
            // 
            // lblSrcTable
            // 
            this.lblSrcTable.Location = new System.Drawing.Point(8, 8);
            this.lblSrcTable.Name = "lblSrcTable";
            this.lblSrcTable.Size = new System.Drawing.Size(80, 16);
            this.lblSrcTable.TabIndex = 0;
            this.lblSrcTable.Text = "Source Table:";
            // 
            // txtSrcTable
            // 
            this.txtSrcTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSrcTable.Enabled = false;
            this.txtSrcTable.Location = new System.Drawing.Point(88, 8);
            this.txtSrcTable.Name = "txtSrcTable";
            this.txtSrcTable.Size = new System.Drawing.Size(280, 20);
            this.txtSrcTable.TabIndex = 1;
            this.txtSrcTable.Text = "";
            // 
            // lblTgtTable
            // 
            this.lblTgtTable.Location = new System.Drawing.Point(8, 32);
            this.lblTgtTable.Name = "lblTgtTable";
            this.lblTgtTable.Size = new System.Drawing.Size(72, 16);
            this.lblTgtTable.TabIndex = 2;
            this.lblTgtTable.Text = "Target Table:";
            // 
            // cbxTgtTable
            // 
            this.cbxTgtTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTgtTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxTgtTable.Location = new System.Drawing.Point(88, 32);
            this.cbxTgtTable.Name = "cbxTgtTable";
            this.cbxTgtTable.Size = new System.Drawing.Size(280, 21);
            this.cbxTgtTable.Sorted = true;
            this.cbxTgtTable.TabIndex = 3;
            this.cbxTgtTable.SelectionChangeCommitted += new System.EventHandler(this.cbxTgtTable_SelectionChangeCommitted);
            // 
            // lblFkName
            // 
            this.lblFkName.Location = new System.Drawing.Point(8, 56);
            this.lblFkName.Name = "lblFkName";
            this.lblFkName.Size = new System.Drawing.Size(72, 16);
            this.lblFkName.TabIndex = 4;
            this.lblFkName.Text = "FK Name:";
            // 
            // txtFkName
            // 
            this.txtFkName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFkName.Location = new System.Drawing.Point(88, 56);
            this.txtFkName.Name = "txtFkName";
            this.txtFkName.Size = new System.Drawing.Size(280, 20);
            this.txtFkName.TabIndex = 5;
            this.txtFkName.Text = "";
            // 
            // lblCol
            // 
            this.lblCol.Location = new System.Drawing.Point(8, 80);
            this.lblCol.Name = "lblCol";
            this.lblCol.Size = new System.Drawing.Size(64, 16);
            this.lblCol.TabIndex = 6;
            this.lblCol.Text = "Columns:";
            // 
            // gridCol
            // 
            this.gridCol.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.gridCol.CaptionVisible = false;
            this.gridCol.DataMember = "";
            this.gridCol.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.gridCol.Location = new System.Drawing.Point(88, 80);
            this.gridCol.Name = "gridCol";
            this.gridCol.Size = new System.Drawing.Size(280, 104);
            this.gridCol.TabIndex = 7;
            // 
            // chkUpdate
            // 
            this.chkUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkUpdate.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkUpdate.Location = new System.Drawing.Point(8, 192);
            this.chkUpdate.Name = "chkUpdate";
            this.chkUpdate.Size = new System.Drawing.Size(96, 24);
            this.chkUpdate.TabIndex = 9;
            this.chkUpdate.Text = "UPDATE:";
            // 
            // chkDelete
            // 
            this.chkDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkDelete.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkDelete.Location = new System.Drawing.Point(8, 208);
            this.chkDelete.Name = "chkDelete";
            this.chkDelete.Size = new System.Drawing.Size(96, 24);
            this.chkDelete.TabIndex = 10;
            this.chkDelete.Text = "DELETE:";
            // 
            // lblCascade
            // 
            this.lblCascade.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCascade.Location = new System.Drawing.Point(8, 176);
            this.lblCascade.Name = "lblCascade";
            this.lblCascade.Size = new System.Drawing.Size(56, 16);
            this.lblCascade.TabIndex = 8;
            this.lblCascade.Text = "Cascade";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(208, 208);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(296, 208);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            // 
            // EditForeignKeyForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(376, 245);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblCascade);
            this.Controls.Add(this.chkDelete);
            this.Controls.Add(this.chkUpdate);
            this.Controls.Add(this.gridCol);
            this.Controls.Add(this.lblCol);
            this.Controls.Add(this.txtFkName);
            this.Controls.Add(this.lblFkName);
            this.Controls.Add(this.cbxTgtTable);
            this.Controls.Add(this.lblTgtTable);
            this.Controls.Add(this.txtSrcTable);
            this.Controls.Add(this.lblSrcTable);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditForeignKeyForm";
            this.ShowInTaskbar = false;
            this.Text = "Foreign Key";
            ((System.ComponentModel.ISupportInitialize)(this.gridCol)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region target table changed event handler
        /// <summary>
        /// Raised only by a user's choice. A blank name gets a default built from both table names,
        /// so source Orders and target Customers give FK_Orders_Customers; a name already typed or
        /// loaded is kept.
        /// </summary>
        private void cbxTgtTable_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if(txtFkName.Text.Length == 0)
            {
                txtFkName.Text = "FK_" + txtSrcTable.Text + "_" + cbxTgtTable.Text;
            }
            FillTargetCombo();
        }
        #endregion
    }
}
