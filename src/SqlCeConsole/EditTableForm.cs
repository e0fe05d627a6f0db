/*
 * Lets a user define or reshape a table's columns in a dialog and turns that definition into a
 * CREATE TABLE statement. The column list lives in one in-memory DataTable. A grid shows four of
 * its fields, and the side controls are bound to the rest through the same currency manager, so
 * they follow the selected row. Setting AlterTable or CopyTable loads rows from an existing table,
 * and AlterTable also makes CreateCommand use TmpName as the table name. Edits to Type and Size
 * pass through a ColumnChanged handler that fixes sizes and sets row errors. Row selection and the
 * Identity checkbox turn the precision, scale, seed and increment fields on or off.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
	public class EditTableForm : System.Windows.Forms.Form
	{
        private TextBox txtName;
        private DataGrid gridCol;
        private Label lblPrecision;
        private TextBox txtPrecision;
        private Label lblScale;
        private TextBox txtScale;
        private Label lblSeed;
        private TextBox txtSeed;
        private Label lblIncrement;
        private TextBox txtIncrement;
        private Button btnOK;
        private Button btnCancel;
        private Label lblName;
        private CheckBox chkIdentity;
        /// <summary>
        /// One row per column of the table being defined. TableToGrid and TypeColumnChanged address
        /// its fields by position (0 to 12), so the Add order in the constructor must not change.
        /// </summary>
        private DataTable tableCol;
        /// <summary>
        /// Currency manager shared by the grid and the bound side controls; its current row is the
        /// one the side controls show.
        /// </summary>
        private BindingManagerBase bindingManager;
        /// <summary>
        /// Re-entrancy guard for tableCol_ColumnChanged, because that handler writes Type and Size,
        /// which raises ColumnChanged again.
        /// </summary>
        private bool bUpdateCol = false;
        private Label lblDefault;
        private TextBox txtDefault;
        private CheckBox chkRowGuid;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public EditTableForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            //
            // Initialize grid stuff
            //
            tableCol = new DataTable( "Columns" );
            // Position matters: 1 is Type, 2 is Size, 10 is ColIni and so on, as later code
            // indexes rows by number.
            tableCol.Columns.Add( "Column", typeof(string) );
            tableCol.Columns.Add( "Type", typeof(string) );
            tableCol.Columns.Add( "Size", typeof(int) );
            tableCol.Columns.Add( "Nullable", typeof(bool) );
            tableCol.Columns.Add( "Precision", typeof(int) );
            tableCol.Columns.Add( "Scale", typeof(int) );
            tableCol.Columns.Add( "Identity", typeof(bool) );
            tableCol.Columns.Add( "Seed", typeof(int) );
            tableCol.Columns.Add( "Increment", typeof(int) );
            tableCol.Columns.Add( "PK", typeof(bool) );
            tableCol.Columns.Add( "ColIni", typeof(string) );
            tableCol.Columns.Add( "Default", typeof(string) );
            tableCol.Columns.Add( "RowGuid", typeof(bool) );
            // A new grid row starts as a non-nullable int of Size 4 with no identity. Column,
            // Precision and Scale have no default and start as DBNull.
            tableCol.Columns[1].DefaultValue = "int";
            tableCol.Columns[2].DefaultValue = 4;
            tableCol.Columns[3].DefaultValue = false;
            tableCol.Columns[6].DefaultValue = false;
            tableCol.Columns[7].DefaultValue = 1;
            tableCol.Columns[8].DefaultValue = 1;
            tableCol.Columns[9].DefaultValue = false;
            // Default starts as an empty string rather than DBNull, which the (string) cast in
            // CreateCommand needs.
            tableCol.Columns[10].DefaultValue = "";
            tableCol.Columns[11].DefaultValue = "";
            tableCol.Columns[12].DefaultValue = false;
            SetupTableStyle();
            gridCol.DataSource = tableCol;
            // Each binding names tableCol as its source, so it resolves to the same currency
            // manager as the grid and shows the grid's selected row.
            chkIdentity.DataBindings.Add( "Checked", tableCol, "Identity" );
            txtPrecision.DataBindings.Add( "Text", tableCol, "Precision" );
            txtScale.DataBindings.Add( "Text", tableCol, "Scale" );
            txtSeed.DataBindings.Add( "Text", tableCol, "Seed" );
            txtIncrement.DataBindings.Add( "Text", tableCol, "Increment" );
            txtDefault.DataBindings.Add( "Text", tableCol, "Default" );
            chkRowGuid.DataBindings.Add( "Checked", tableCol, "RowGuid" );
            // Fetched after the bindings so the handlers below attach to the manager that grid and
            // controls already share.
            bindingManager = this.BindingContext[gridCol.DataSource];
            tableCol.ColumnChanged += new DataColumnChangeEventHandler(this.tableCol_ColumnChanged);
            tableCol.RowChanged += new DataRowChangeEventHandler(this.tableCol_RowChanged);
            bindingManager.CurrentChanged += new EventHandler(this.bindingManager_CurrentChanged);
        }

        /// <summary>
        /// Only four of the thirteen fields get a column style, so the grid shows Column, Type,
        /// Size and Nullable. The remaining fields are edited through the bound side controls.
        /// </summary>
        private void SetupTableStyle()
        {
            // Create new DataGridTableStyle instance.
            DataGridTableStyle TableStyle = new DataGridTableStyle();
            // Create new DataGridColumnStyle instances.
            DataGridTextBoxColumn namecol = new DataGridTextBoxColumn();
            DataGridComboBoxColumn typecol = new DataGridComboBoxColumn();
            DataGridTextBoxColumn sizecol = new DataGridTextBoxColumn();
            DataGridBoolColumn nullcol = new DataGridBoolColumn();

            namecol.HeaderText = "Column Name";
            namecol.MappingName = "Column";
            namecol.NullText = "";
            namecol.Width = 120;

            typecol.HeaderText = "Type";
            typecol.MappingName = "Type";
            typecol.NullText = "";
            typecol.Width = 75;
            // Sorting shows the list alphabetically whatever the Add order. The names must match
            // the keys of m_hashType, or picking one marks the row "Invalid SQL type".
            typecol.ComboBox.Sorted = true;
            typecol.ComboBox.Items.Add("bit");
            typecol.ComboBox.Items.Add("nchar");
            typecol.ComboBox.Items.Add("nvarchar");
            typecol.ComboBox.Items.Add("binary");
            typecol.ComboBox.Items.Add("varbinary");
            typecol.ComboBox.Items.Add("tinyint");
            typecol.ComboBox.Items.Add("smallint");
            typecol.ComboBox.Items.Add("float");
            typecol.ComboBox.Items.Add("int");
            typecol.ComboBox.Items.Add("money");
            typecol.ComboBox.Items.Add("real");
            typecol.ComboBox.Items.Add("bigint");
            typecol.ComboBox.Items.Add("uniqueidentifier");
            typecol.ComboBox.Items.Add("ntext");
            typecol.ComboBox.Items.Add("image");
            typecol.ComboBox.Items.Add("numeric");
            typecol.ComboBox.Items.Add("datetime");

            sizecol.HeaderText = "Size";
            sizecol.MappingName = "Size";
            sizecol.NullText = "";
            sizecol.Width = 50;
            sizecol.Alignment = System.Windows.Forms.HorizontalAlignment.Right;

            nullcol.HeaderText = "Nullable";
            nullcol.MappingName = "Nullable";
            // Keeps the checkbox two-state, matching the non-null false default of Nullable.
            nullcol.AllowNull = false;
            nullcol.Width = 50;
            nullcol.Alignment = HorizontalAlignment.Center;

            // Add the columns to the GridColumnStylesCollection.
            TableStyle.MappingName = "Columns";
            // The style applies because its MappingName "Columns" equals the DataTable's name.
            TableStyle.GridColumnStyles.Add( namecol );
            TableStyle.GridColumnStyles.Add( typecol );
            TableStyle.GridColumnStyles.Add( sizecol );
            TableStyle.GridColumnStyles.Add( nullcol );
            // Add the DataGridTableStyle instance to 
            // the GridTableStylesCollection.
            gridCol.TableStyles.Clear();
            gridCol.TableStyles.Add(TableStyle);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditTableForm));
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.gridCol = new System.Windows.Forms.DataGrid();
            this.lblPrecision = new System.Windows.Forms.Label();
            this.txtPrecision = new System.Windows.Forms.TextBox();
            this.lblScale = new System.Windows.Forms.Label();
            this.txtScale = new System.Windows.Forms.TextBox();
            this.lblSeed = new System.Windows.Forms.Label();
            this.txtSeed = new System.Windows.Forms.TextBox();
            this.lblIncrement = new System.Windows.Forms.Label();
            this.txtIncrement = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkIdentity = new System.Windows.Forms.CheckBox();
            this.lblDefault = new System.Windows.Forms.Label();
            this.txtDefault = new System.Windows.Forms.TextBox();
            this.chkRowGuid = new System.Windows.Forms.CheckBox();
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
            this.txtName.Location = new System.Drawing.Point(56, 8);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(328, 20);
            this.txtName.TabIndex = 1;
            this.txtName.Text = "";
            // 
            // gridCol
            // 
            this.gridCol.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridCol.CaptionVisible = false;
            this.gridCol.DataMember = "";
            this.gridCol.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.gridCol.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.gridCol.Location = new System.Drawing.Point(8, 32);
            this.gridCol.Name = "gridCol";
            this.gridCol.Size = new System.Drawing.Size(376, 192);
            this.gridCol.TabIndex = 2;
            // 
            // lblPrecision
            // 
            this.lblPrecision.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblPrecision.Enabled = false;
            this.lblPrecision.Location = new System.Drawing.Point(8, 232);
            this.lblPrecision.Name = "lblPrecision";
            this.lblPrecision.Size = new System.Drawing.Size(64, 16);
            this.lblPrecision.TabIndex = 3;
            this.lblPrecision.Text = "Precision:";
            // 
            // txtPrecision
            // 
            this.txtPrecision.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtPrecision.Enabled = false;
            this.txtPrecision.Location = new System.Drawing.Point(80, 232);
            this.txtPrecision.Name = "txtPrecision";
            this.txtPrecision.TabIndex = 4;
            this.txtPrecision.Text = "";
            // 
            // lblScale
            // 
            this.lblScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblScale.Enabled = false;
            this.lblScale.Location = new System.Drawing.Point(8, 256);
            this.lblScale.Name = "lblScale";
            this.lblScale.Size = new System.Drawing.Size(64, 16);
            this.lblScale.TabIndex = 5;
            this.lblScale.Text = "Scale:";
            // 
            // txtScale
            // 
            this.txtScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtScale.Enabled = false;
            this.txtScale.Location = new System.Drawing.Point(80, 256);
            this.txtScale.Name = "txtScale";
            this.txtScale.TabIndex = 6;
            this.txtScale.Text = "";
            // 
            // lblSeed
            // 
            this.lblSeed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblSeed.Enabled = false;
            this.lblSeed.Location = new System.Drawing.Point(8, 304);
            this.lblSeed.Name = "lblSeed";
            this.lblSeed.Size = new System.Drawing.Size(64, 16);
            this.lblSeed.TabIndex = 8;
            this.lblSeed.Text = "Seed:";
            // 
            // txtSeed
            // 
            this.txtSeed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtSeed.Enabled = false;
            this.txtSeed.Location = new System.Drawing.Point(80, 304);
            this.txtSeed.Name = "txtSeed";
            this.txtSeed.TabIndex = 9;
            this.txtSeed.Text = "";
            // 
            // lblIncrement
            // 
            this.lblIncrement.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblIncrement.Enabled = false;
            this.lblIncrement.Location = new System.Drawing.Point(8, 328);
            this.lblIncrement.Name = "lblIncrement";
            this.lblIncrement.Size = new System.Drawing.Size(64, 16);
            this.lblIncrement.TabIndex = 10;
            this.lblIncrement.Text = "Increment:";
            // 
            // txtIncrement
            // 
            this.txtIncrement.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtIncrement.Enabled = false;
            this.txtIncrement.Location = new System.Drawing.Point(80, 328);
            this.txtIncrement.Name = "txtIncrement";
            this.txtIncrement.TabIndex = 11;
            this.txtIncrement.Text = "";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(224, 320);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(312, 320);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            // 
            // chkIdentity
            // 
            this.chkIdentity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkIdentity.Location = new System.Drawing.Point(8, 280);
            this.chkIdentity.Name = "chkIdentity";
            this.chkIdentity.Size = new System.Drawing.Size(96, 16);
            this.chkIdentity.TabIndex = 7;
            this.chkIdentity.Text = "Identity";
            this.chkIdentity.CheckedChanged += new System.EventHandler(this.chkIdentity_CheckedChanged);
            // 
            // lblDefault
            // 
            this.lblDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDefault.Location = new System.Drawing.Point(200, 232);
            this.lblDefault.Name = "lblDefault";
            this.lblDefault.Size = new System.Drawing.Size(64, 16);
            this.lblDefault.TabIndex = 14;
            this.lblDefault.Text = "Default:";
            // 
            // txtDefault
            // 
            this.txtDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDefault.Location = new System.Drawing.Point(280, 232);
            this.txtDefault.Name = "txtDefault";
            this.txtDefault.TabIndex = 15;
            this.txtDefault.Text = "";
            // 
            // chkRowGuid
            // 
            this.chkRowGuid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkRowGuid.Location = new System.Drawing.Point(192, 280);
            this.chkRowGuid.Name = "chkRowGuid";
            this.chkRowGuid.Size = new System.Drawing.Size(104, 16);
            this.chkRowGuid.TabIndex = 16;
            this.chkRowGuid.Text = "Row GUID";
            // 
            // EditTableForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(392, 357);
            this.Controls.Add(this.chkRowGuid);
            this.Controls.Add(this.txtDefault);
            this.Controls.Add(this.lblDefault);
            this.Controls.Add(this.chkIdentity);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtIncrement);
            this.Controls.Add(this.txtSeed);
            this.Controls.Add(this.txtScale);
            this.Controls.Add(this.txtPrecision);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblIncrement);
            this.Controls.Add(this.lblSeed);
            this.Controls.Add(this.lblScale);
            this.Controls.Add(this.lblPrecision);
            this.Controls.Add(this.gridCol);
            this.Controls.Add(this.lblName);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 320);
            this.Name = "EditTableForm";
            this.ShowInTaskbar = false;
            this.Text = "Table";
            ((System.ComponentModel.ISupportInitialize)(this.gridCol)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Set only by AlterTable; makes CreateCommand build the table under m_strTmpName instead
        /// of the typed name.
        /// </summary>
        private bool m_bAlter = false;
        /// <summary>
        /// Write-only. It locks the name box and loads the source columns. TableToGrid appends
        /// rows, so setting it twice on one form doubles the column list.
        /// </summary>
        public SqlCeTable AlterTable
        {
            set 
            {
                SqlCeTable tblSource = value;
                this.txtName.Text = tblSource.Name;
                this.txtName.Enabled = false;
                this.Text = "Alter table " + tblSource.Name;
                m_bAlter = true;
                TableToGrid( tblSource );
            }
        }

        /// <summary>
        /// Leaves m_bAlter false, so CreateCommand uses the editable name, which starts as "Copy of
        /// " plus the source name.
        /// </summary>
        public SqlCeTable CopyTable
        {
            set 
            {
                SqlCeTable tblSource = value;
                this.txtName.Text = "Copy of " + tblSource.Name;
                this.txtName.Enabled = true;
                this.Text = "Copy table " + tblSource.Name;
                TableToGrid( tblSource );
            }
        }

        /// <summary>
        /// Copies each source column into a new row in field order. ColIni gets the source column's
        /// name, keeping it alongside the editable Column field.
        /// </summary>
        private void TableToGrid( SqlCeTable table )
        {
            foreach( SqlCeColumn col in table.Columns )
            {
                DataRow row = tableCol.NewRow();
                row[0] = col.Name;
                row[1] = col.Type.SqlTypeName;
                row[2] = col.Size;
                row[3] = col.IsNullable;
                row[4] = col.Precision;
                row[5] = col.Scale;
                row[6] = col.Identity;
                row[7] = col.Seed;
                row[8] = col.Increment;
                row[9] = col.PrimaryKey;
                row[10] = col.Name;
                row[11] = col.Default;
                row[12] = col.RowGuid;
                tableCol.Rows.Add( row );
            }
        }

        /// <summary>
        /// Table name used by CreateCommand when the dialog is in alter mode. It is appended
        /// between quotes without doubling embedded quotes.
        /// </summary>
        private string m_strTmpName = "tmpSqlCeConsole";
        public string TmpName
        {
            get { return m_strTmpName; }
            set { m_strTmpName = value; }
        }

        /// <summary>
        /// Raw text of the name box, unquoted.
        /// </summary>
        public string TableName
        {
            get { return txtName.Text; }
        }

        /// <summary>
        /// Built fresh on each read from the current rows. Example: row Id int, Identity true, Seed
        /// 1, Increment 1, Nullable false, and row Name nvarchar, Size 50, Nullable true, Default
        /// "" give CREATE TABLE "T" ("Id" int IDENTITY(1,1) NOT NULL, "Name" nvarchar(50)).
        /// </summary>
        public string CreateCommand
        {
            get 
            {
                System.Text.StringBuilder sbCmd = new System.Text.StringBuilder( 16 * 1024 );

                sbCmd.Append( "CREATE TABLE \"" );
                if( m_bAlter ) {
                    sbCmd.Append( m_strTmpName );
                }
                else {
                    // Doubling embedded quotes keeps the identifier inside the quotes: a"b becomes
                    // "a""b".
                    sbCmd.Append( txtName.Text.Replace( "\"", "\"\"" ) );
                }
                sbCmd.Append( "\" (" );
                for( int i = 0; i < tableCol.Rows.Count; i ++ )
                {
                    DataRow row = tableCol.Rows[i];
                    // The cast needs Type to hold a string; new rows get "int" from the column
                    // default.
                    string strType = (string)row["Type"];
                    string strLcase = strType.ToLower();
                    if( i > 0 ) {
                        sbCmd.Append( ", " );
                    }
                    sbCmd.Append( "\"" );
                    sbCmd.Append( row["Column"].ToString().Replace( "\"", "\"\"" ) );
                    sbCmd.Append( "\" " );
                    sbCmd.Append( strLcase );

                    // Only the sized types get a length, and numeric gets (precision,scale). Every
                    // other type is written with no parentheses.
                    switch( strLcase )
                    {
                        case "nchar":
                        case "nvarchar":
                        case "binary": case "varbinary":
                        {
                            sbCmd.Append( "(" );
                            sbCmd.Append( row["Size"] );
                            sbCmd.Append( ")" );
                            break;
                        }

                        case "numeric":
                        {
                            sbCmd.Append( "(" );
                            sbCmd.Append( row["Precision"] );
                            sbCmd.Append( "," );
                            sbCmd.Append( row["Scale"] );
                            sbCmd.Append( ")" );
                            break;
                        }
                    }

                    // IDENTITY and DEFAULT exclude each other: when Identity is checked, any
                    // Default text is ignored.
                    if( (bool)row["Identity"] ) {
                        sbCmd.Append( " IDENTITY(" );
                        sbCmd.Append( row["Seed"] );
                        sbCmd.Append( "," );
                        sbCmd.Append( row["Increment"] );
                        sbCmd.Append( ")" );
                    }
                    else {
                        string strDefault = (string)row["Default"];
                        if( strDefault != null && strDefault.Length > 0 ) {
                            sbCmd.Append( " DEFAULT " );
                            // Appended exactly as typed, so the text must already be a complete
                            // SQL expression.
                            sbCmd.Append( strDefault );
                        }

                    }

                    if( (bool)row["RowGuid"] ) {
                        sbCmd.Append( " ROWGUIDCOL" );
                    }

                    // Nullable defaults to false, so new rows produce NOT NULL unless the box is
                    // ticked.
                    if( (bool)row["Nullable"] == false )
                    {
                        sbCmd.Append( " NOT NULL" );
                    }
                }
                sbCmd.Append( ")" );
                return sbCmd.ToString();
            }
        }

        /// <summary>
        /// Returns the live table the form edits, not a copy.
        /// </summary>
        public DataTable ColumnData
        {
            get { return tableCol; }
        }

        /// <summary>
        /// Normalises a Type edit and derives Size from it. The name lookup table is built once on
        /// first use and kept in m_hashType. Example: typing "BigInt" lowercases to "bigint", maps
        /// to 6, sets Size to 8 and stores "bigint" back. The four variable-length types keep the
        /// user's Size. An unknown name leaves Size alone and sets a row error.
        /// </summary>
        private void TypeColumnChanged( System.Data.DataColumnChangeEventArgs e )
        {
            if( m_hashType == null )
            {
                Hashtable hashType = new Hashtable( 36, 0.5f );
                hashType.Add( "tinyint", 0 );
                hashType.Add( "bit", 1 );
                hashType.Add( "smallint", 2 );
                hashType.Add( "real", 3 );
                hashType.Add( "int", 4 );
                hashType.Add( "money", 5 );
                hashType.Add( "bigint", 6 );
                hashType.Add( "float", 7 );
                hashType.Add( "nvarchar", 8 );
                hashType.Add( "nchar", 9 );
                hashType.Add( "varbinary", 10 );
                hashType.Add( "binary", 11 );
                hashType.Add( "uniqueidentifier", 12 );
                hashType.Add( "ntext", 13 );
                hashType.Add( "image", 14 );
                hashType.Add( "numeric", 15 );
                hashType.Add( "datetime", 16 );
                m_hashType = hashType;
            }

            // Lookup is case-insensitive only because the key is lowercased here; all table keys
            // are lowercase.
            String strType = e.Row[e.Column].ToString().ToLower();
            // Clearing first lets a valid type remove an earlier "Invalid SQL type" error.
            e.Row.ClearErrors();
            bool bEnablePrec = false;
            object objIndex = m_hashType[strType];

            // A missing key becomes -1, which falls to the default error branch.
            switch( objIndex == null ? -1 : (int)objIndex ) 
            {
                // Variable length types, do nothing
                case 8: // nvarchar
                case 9: // nchar
                case 10: // varbinary
                case 11: // binary
                    break;

                case 0: // tinyint
                    e.Row[2] = 1;
                    break;

                case 1: // bit
                case 2: // smallint
                    e.Row[2] = 2;
                    break;

                case 3: // real
                case 4: // int
                    e.Row[2] = 4;
                    break;

                case 5: // money
                case 6: // bigint
                case 7: // float
                    e.Row[2] = 8;
                    break;

                case 12: // uniqueidentifier
                case 13: // ntext
                case 14: // image
                    e.Row[2] = 16;
                    break;

                case 15: // numeric
                    // Only numeric turns on the precision and scale fields.
                    e.Row[2] = 19;
                    bEnablePrec = true;
                    break;

                case 16: // datetime
                    e.Row[2] = 8;
                    break;

                default:
                    e.Row.RowError = "Invalid SQL type: " + strType;
                    break;

            }
            // Stores the lowercase form; the nested ColumnChanged this raises is stopped by
            // bUpdateCol.
            e.Row[e.Column] = strType;
            // Same enable rule as bindingManager_CurrentChanged, applied here because a type
            // change does not move the current row.
            lblPrecision.Enabled = bEnablePrec;
            txtPrecision.Enabled = bEnablePrec;
            lblScale.Enabled = bEnablePrec;
            txtScale.Enabled = bEnablePrec;
        }

		#region tableCol events
		/// <summary>
		/// Entry point for every field edit in tableCol. The flag is set before dispatch, so writes
		/// made by TypeColumnChanged return at the guard instead of being handled again.
		/// </summary>
		private void tableCol_ColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			// Don't want to recurse for setting Size
			if( bUpdateCol )
				return;
			bUpdateCol = true;

			// Do other Type specific stuff
			switch( e.Column.ColumnName )
			{
				case "Type":
					TypeColumnChanged( e );
					break;

				case "Size":
					// Clears all errors on the row, including one left by an invalid type.
					e.Row.ClearErrors();
					if( e.Row.IsNull( e.Column ) )
						e.Row.RowError = "Null size.";
					else
					{
						// Example: a Size of 0 or -5 gives "Invalid size.", while 1 or more leaves
						// the row clean.
						int nSize = (int)e.Row[e.Column];
						if( nSize <= 0 )
							e.Row.RowError = "Invalid size.";
					}
					break;
			}

			bUpdateCol = false;
        }

        private void tableCol_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
        {
            switch (e.Action)
            {
                case System.Data.DataRowAction.Delete:
                    break;

                case System.Data.DataRowAction.Add:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Map from lowercase type name to the case number used in TypeColumnChanged; null until
        /// the first Type edit.
        /// </summary>
        private Hashtable m_hashType;

        /// <summary>
        /// Also runs when the selected row changes, because the binding sets Checked from that
        /// row's Identity value.
        /// </summary>
        private void chkIdentity_CheckedChanged(object sender, System.EventArgs e)
        {
            bool bCheck = chkIdentity.Checked;
            lblSeed.Enabled = bCheck;
            txtSeed.Enabled = bCheck;
            lblIncrement.Enabled = bCheck;
            txtIncrement.Enabled = bCheck;
        }

        /// <summary>
        /// Runs on each move of the current row. It reads Type by position (index 1) and enables
        /// precision and scale only when that row's type is numeric.
        /// </summary>
        private void bindingManager_CurrentChanged(object sender, System.EventArgs e)
        {
            if( bindingManager.Current is DataRowView )
            {
                DataRowView drv = bindingManager.Current as DataRowView;
                bool bEnablePrec = false;
                string strType = drv[1].ToString();
                bEnablePrec = ( strType.ToLower() == "numeric" );
                lblPrecision.Enabled = bEnablePrec;
                txtPrecision.Enabled = bEnablePrec;
                lblScale.Enabled = bEnablePrec;
                txtScale.Enabled = bEnablePrec;
            }
        }

	}
}
