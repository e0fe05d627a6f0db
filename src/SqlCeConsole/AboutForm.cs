/*
 * A fixed-size dialog whose only button, OK, is both the accept and cancel button, so Enter and
 * Esc each close it with DialogResult.OK.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Help > About: the console's name and version.
    /// </summary>
    public class AboutForm : Form
    {
        #region Controls
        private Label lblName;
        private Label lblVersion;
        private Button btnOK;
        #endregion

        public AboutForm()
        {
            InitializeComponent();
            // The version is read from the assembly's metadata at run time, so it follows each
            // build; InitializeComponent must run first, since it creates lblVersion.
            lblVersion.Text = "Version " + typeof(AboutForm).Assembly.GetName().Version.ToString();
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(8, 12);
            this.lblName.Size = new System.Drawing.Size(260, 16);
            this.lblName.Text = "SQL Server CE Console";
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(8, 36);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(260, 16);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(194, 64);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(278, 98);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblName, this.lblVersion, this.btnOK});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About SQL Server CE Console";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
