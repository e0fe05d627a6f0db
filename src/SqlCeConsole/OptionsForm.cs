/*
 * Dialog with one spin box for the pipe timeout; callers set Timeout before showing it and read it
 * back after OK.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog for the console's options: the pipe timeout in milliseconds.
    /// </summary>
    public class OptionsForm : Form
    {
        #region Controls
        private Label lblTimeout;
        private NumericUpDown numTimeout;
        private Button btnOK;
        private Button btnCancel;
        #endregion

        public OptionsForm()
        {
            InitializeComponent();
        }

        public int Timeout
        {
            get { return (int)numTimeout.Value; }
            // The box's range is 1000 to 600000 ms, so setting a value outside it throws
            // ArgumentOutOfRangeException from NumericUpDown.
            set { numTimeout.Value = value; }
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblTimeout = new System.Windows.Forms.Label();
            this.numTimeout = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTimeout
            // 
            this.lblTimeout.Location = new System.Drawing.Point(8, 12);
            this.lblTimeout.Size = new System.Drawing.Size(120, 16);
            this.lblTimeout.Text = "Pipe timeout (ms):";
            // 
            // numTimeout
            // 
            this.numTimeout.Increment = new decimal(1000);
            this.numTimeout.Location = new System.Drawing.Point(136, 8);
            this.numTimeout.Maximum = new decimal(600000);
            this.numTimeout.Minimum = new decimal(1000);
            this.numTimeout.Name = "numTimeout";
            this.numTimeout.Size = new System.Drawing.Size(96, 20);
            this.numTimeout.TabIndex = 0;
            this.numTimeout.Value = new decimal(20000);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(76, 44);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(158, 44);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(242, 78);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblTimeout, this.numTimeout, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            ((System.ComponentModel.ISupportInitialize)(this.numTimeout)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
