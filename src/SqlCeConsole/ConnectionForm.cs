/*
 * Lets the user pick one of four ways to reach the device with radio buttons. The constructor
 * fills the serial port list from Pipe.EnumeratePorts, picks RAPI and 19200 baud, and UpdateState
 * enables only the fields of the chosen way. After the dialog closes, callers read the Use flags
 * and the Address, Port, SerialPort and BaudRate properties.
 */
namespace Dallerex.SqlCeConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Dallerex.DesktopSqlCe;

    /// <summary>
    /// Dialog that chooses how the device is reached: RAPI, TCP/IP (address and port), a local
    /// engine, or a serial port at a baud rate.
    /// </summary>
    public class ConnectionForm : Form
    {
        #region Controls
        private RadioButton optRapi;
        private RadioButton optSockets;
        private Label lblAddress;
        private TextBox txtAddress;
        private Label lblPort;
        private NumericUpDown numPort;
        private RadioButton optLocal;
        private RadioButton optSerial;
        private Label lblSerialPort;
        private ComboBox cbxSerialPort;
        private Label lblBaudRate;
        private ComboBox cbxBaudRate;
        private Button btnOK;
        private Button btnCancel;
        #endregion

        public ConnectionForm()
        {
            InitializeComponent();

            // The serial ports are those the connector finds on this machine.
            string[] ports = Pipe.EnumeratePorts();
            // A null result counts as no ports; with an empty list nothing is selected and
            // UpdateState disables the serial option.
            if (ports != null)
                cbxSerialPort.Items.AddRange(ports);
            if (cbxSerialPort.Items.Count > 0)
                cbxSerialPort.SelectedIndex = 0;
            cbxBaudRate.SelectedItem = "19200";
            optRapi.Checked = true;
            // Run once more so the enabled states are right even if setting optRapi raised no
            // CheckedChanged.
            UpdateState(this, EventArgs.Empty);
        }

        public bool UseRapi
        {
            get { return optRapi.Checked; }
        }

        public bool UseSockets
        {
            get { return optSockets.Checked; }
        }

        public bool UseLocal
        {
            get { return optLocal.Checked; }
        }

        public bool UseSerial
        {
            get { return optSerial.Checked; }
        }

        public string Address
        {
            // Trimmed, so spaces around a typed address are dropped; an empty box gives an empty
            // string.
            get { return txtAddress.Text.Trim(); }
        }

        public int Port
        {
            get { return (int)numPort.Value; }
        }

        public string SerialPort
        {
            get { return cbxSerialPort.Text; }
        }

        public int BaudRate
        {
            // Parses the chosen item's text, e.g. "19200" gives 19200; the list holds only the
            // five fixed rates.
            get { return Convert.ToInt32(cbxBaudRate.Text); }
        }

        private void UpdateState(object sender, EventArgs e)
        {
            // Address and port are editable only for TCP/IP, serial port and baud only for serial;
            // the serial option itself is enabled only when a port was found.
            txtAddress.Enabled = numPort.Enabled = optSockets.Checked;
            cbxSerialPort.Enabled = cbxBaudRate.Enabled = optSerial.Checked;
            optSerial.Enabled = cbxSerialPort.Items.Count > 0;
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.optRapi = new System.Windows.Forms.RadioButton();
            this.optSockets = new System.Windows.Forms.RadioButton();
            this.lblAddress = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.optLocal = new System.Windows.Forms.RadioButton();
            this.optSerial = new System.Windows.Forms.RadioButton();
            this.lblSerialPort = new System.Windows.Forms.Label();
            this.cbxSerialPort = new System.Windows.Forms.ComboBox();
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.cbxBaudRate = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            this.SuspendLayout();
            // 
            // optRapi
            // 
            this.optRapi.Location = new System.Drawing.Point(8, 8);
            this.optRapi.Name = "optRapi";
            this.optRapi.Size = new System.Drawing.Size(200, 20);
            this.optRapi.TabIndex = 0;
            this.optRapi.Text = "ActiveSync (RAPI)";
            this.optRapi.CheckedChanged += new System.EventHandler(this.UpdateState);
            // 
            // optSockets
            // 
            this.optSockets.Location = new System.Drawing.Point(8, 32);
            this.optSockets.Name = "optSockets";
            this.optSockets.Size = new System.Drawing.Size(200, 20);
            this.optSockets.TabIndex = 1;
            this.optSockets.Text = "TCP/IP";
            this.optSockets.CheckedChanged += new System.EventHandler(this.UpdateState);
            // 
            // lblAddress
            // 
            this.lblAddress.Location = new System.Drawing.Point(24, 58);
            this.lblAddress.Size = new System.Drawing.Size(56, 16);
            this.lblAddress.Text = "Address:";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(88, 56);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(120, 20);
            this.txtAddress.TabIndex = 2;
            this.txtAddress.Text = "localhost";
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(24, 84);
            this.lblPort.Size = new System.Drawing.Size(56, 16);
            this.lblPort.Text = "Port:";
            // 
            // numPort
            // 
            this.numPort.Location = new System.Drawing.Point(88, 82);
            this.numPort.Maximum = new decimal(65535);
            this.numPort.Minimum = new decimal(1);
            this.numPort.Name = "numPort";
            this.numPort.Size = new System.Drawing.Size(72, 20);
            this.numPort.TabIndex = 3;
            this.numPort.Value = new decimal(5691);
            // 
            // optLocal
            // 
            this.optLocal.Location = new System.Drawing.Point(8, 108);
            this.optLocal.Name = "optLocal";
            this.optLocal.Size = new System.Drawing.Size(200, 20);
            this.optLocal.TabIndex = 4;
            this.optLocal.Text = "Local";
            this.optLocal.CheckedChanged += new System.EventHandler(this.UpdateState);
            // 
            // optSerial
            // 
            this.optSerial.Location = new System.Drawing.Point(8, 132);
            this.optSerial.Name = "optSerial";
            this.optSerial.Size = new System.Drawing.Size(200, 20);
            this.optSerial.TabIndex = 5;
            this.optSerial.Text = "Serial port";
            this.optSerial.CheckedChanged += new System.EventHandler(this.UpdateState);
            // 
            // lblSerialPort
            // 
            this.lblSerialPort.Location = new System.Drawing.Point(24, 158);
            this.lblSerialPort.Size = new System.Drawing.Size(56, 16);
            this.lblSerialPort.Text = "Port:";
            // 
            // cbxSerialPort
            // 
            this.cbxSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSerialPort.Location = new System.Drawing.Point(88, 156);
            this.cbxSerialPort.Name = "cbxSerialPort";
            this.cbxSerialPort.Size = new System.Drawing.Size(120, 21);
            this.cbxSerialPort.TabIndex = 6;
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.Location = new System.Drawing.Point(24, 184);
            this.lblBaudRate.Size = new System.Drawing.Size(64, 16);
            this.lblBaudRate.Text = "Baud rate:";
            // 
            // cbxBaudRate
            // 
            this.cbxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxBaudRate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            this.cbxBaudRate.Location = new System.Drawing.Point(88, 182);
            this.cbxBaudRate.Name = "cbxBaudRate";
            this.cbxBaudRate.Size = new System.Drawing.Size(120, 21);
            this.cbxBaudRate.TabIndex = 7;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(48, 220);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(130, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // ConnectionForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(224, 254);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.optRapi, this.optSockets, this.lblAddress, this.txtAddress, this.lblPort, this.numPort,
                this.optLocal, this.optSerial, this.lblSerialPort, this.cbxSerialPort, this.lblBaudRate,
                this.cbxBaudRate, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Connection";
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
