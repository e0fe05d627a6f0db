/*
 * Dialog whose two text boxes hold the user name and key. Each property maps straight to its box's
 * Text, so callers set them to prefill the dialog and read them back after OK.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog that takes the licence user name and key.
    /// </summary>
    public class LicenseForm : Form
    {
        #region Controls
        private Label lblUser;
        private TextBox txtUser;
        private Label lblKey;
        private TextBox txtKey;
        private Button btnOK;
        private Button btnCancel;
        #endregion

        public LicenseForm()
        {
            InitializeComponent();
        }

        public string UserName
        {
            get { return txtUser.Text; }
            set { txtUser.Text = value; }
        }

        public string Key
        {
            get { return txtKey.Text; }
            // The key is kept as typed; nothing here trims or checks it.
            set { txtKey.Text = value; }
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblKey = new System.Windows.Forms.Label();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUser
            // 
            this.lblUser.Location = new System.Drawing.Point(8, 12);
            this.lblUser.Size = new System.Drawing.Size(72, 16);
            this.lblUser.Text = "User name:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(88, 8);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(200, 20);
            this.txtUser.TabIndex = 0;
            // 
            // lblKey
            // 
            this.lblKey.Location = new System.Drawing.Point(8, 44);
            this.lblKey.Size = new System.Drawing.Size(72, 16);
            this.lblKey.Text = "Key:";
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(88, 40);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(200, 20);
            this.txtKey.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(132, 76);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(214, 76);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // LicenseForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(298, 110);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblUser, this.txtUser, this.lblKey, this.txtKey, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "License";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
