/*
 * Shows a device error as a list with one row per entry of the exception's Errors, filled in the
 * constructor once the controls exist. The single OK button both accepts and cancels.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Dallerex.DesktopSqlCe;

    /// <summary>
    /// Detail dialog of a device error: one row per error of the exception, with its HRESULT,
    /// native error, message, source and parameters.
    /// </summary>
    public class SqlCeExceptionForm : Form
    {
        #region Controls
        private ListView listErrors;
        private ColumnHeader colHResult;
        private ColumnHeader colNative;
        private ColumnHeader colMessage;
        private ColumnHeader colSource;
        private ColumnHeader colParams;
        private Button btnOK;
        #endregion

        public SqlCeExceptionForm(SqlCeException exc)
        {
            InitializeComponent();
            foreach (SqlCeError err in exc.Errors)
            {
                // The HRESULT is formatted through HResult from its unsigned value.
                ListViewItem item = new ListViewItem(new HResult((uint)err.HResult).ToString());
                item.SubItems.Add(err.NativeError.ToString());
                item.SubItems.Add(err.Message);
                item.SubItems.Add(err.Source);
                // The string parameters are joined with commas, followed by a slash and the first
                // three numeric parameters, giving for example "a, b / 0, 0, 0".
                item.SubItems.Add(String.Join(", ", err.ErrorParameters) + " / " +
                    err.NumericErrorParmeters[0] + ", " + err.NumericErrorParmeters[1] + ", " + err.NumericErrorParmeters[2]);
                listErrors.Items.Add(item);
            }
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.listErrors = new System.Windows.Forms.ListView();
            this.colHResult = new System.Windows.Forms.ColumnHeader();
            this.colNative = new System.Windows.Forms.ColumnHeader();
            this.colMessage = new System.Windows.Forms.ColumnHeader();
            this.colSource = new System.Windows.Forms.ColumnHeader();
            this.colParams = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listErrors
            // 
            this.listErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.listErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.colHResult, this.colNative, this.colMessage, this.colSource, this.colParams});
            this.listErrors.FullRowSelect = true;
            this.listErrors.Location = new System.Drawing.Point(8, 8);
            this.listErrors.Name = "listErrors";
            this.listErrors.Size = new System.Drawing.Size(560, 160);
            this.listErrors.TabIndex = 0;
            this.listErrors.View = System.Windows.Forms.View.Details;
            this.colHResult.Text = "HRESULT";
            this.colHResult.Width = 90;
            this.colNative.Text = "Native";
            this.colNative.Width = 50;
            this.colMessage.Text = "Message";
            this.colMessage.Width = 220;
            this.colSource.Text = "Source";
            this.colSource.Width = 100;
            this.colParams.Text = "Parameters";
            this.colParams.Width = 90;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(494, 176);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // SqlCeExceptionForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(576, 208);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.listErrors, this.btnOK});
            this.Name = "SqlCeExceptionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SQL Server CE Error";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
