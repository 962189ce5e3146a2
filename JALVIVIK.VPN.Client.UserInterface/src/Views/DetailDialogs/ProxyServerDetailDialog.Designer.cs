namespace JALVIVIK.VPN.Client.UserInterface.Views.DetailDialogs
{
    partial class ProxyServerDetailDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSaveProxyServerDetails = new System.Windows.Forms.Button();
            this.toggleBtnActiveProxyServerDetails = new ViewHelpers.UIControlHelpers.ToggleBtn();
            this.lblUseProxyServer = new System.Windows.Forms.Label();
            this.txtBxUsername = new System.Windows.Forms.TextBox();
            this.lblTitleUsername = new System.Windows.Forms.Label();
            this.lblIpAddress = new System.Windows.Forms.Label();
            this.lblAuthType = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtBxIp = new System.Windows.Forms.TextBox();
            this.comboBoxAuthenticationType = new System.Windows.Forms.ComboBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtBxPassword = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.txtBxPort = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnSaveProxyServerDetails
            // 
            this.btnSaveProxyServerDetails.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(19)))), ((int)(((byte)(113)))), ((int)(((byte)(195)))));
            this.btnSaveProxyServerDetails.FlatAppearance.BorderSize = 0;
            this.btnSaveProxyServerDetails.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSaveProxyServerDetails.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.btnSaveProxyServerDetails.ForeColor = System.Drawing.SystemColors.Window;
            this.btnSaveProxyServerDetails.Location = new System.Drawing.Point(321, 269);
            this.btnSaveProxyServerDetails.Margin = new System.Windows.Forms.Padding(4);
            this.btnSaveProxyServerDetails.Name = "btnSaveProxyServerDetails";
            this.btnSaveProxyServerDetails.Size = new System.Drawing.Size(105, 25);
            this.btnSaveProxyServerDetails.TabIndex = 10;
            this.btnSaveProxyServerDetails.Text = "Speichern";
            this.btnSaveProxyServerDetails.UseVisualStyleBackColor = false;
            this.btnSaveProxyServerDetails.Click += new System.EventHandler(this.btnSaveProxyServerDetails_Click);
            // 
            // toggleBtnActiveProxyServerDetails
            // 
            this.toggleBtnActiveProxyServerDetails.Location = new System.Drawing.Point(229, 17);
            this.toggleBtnActiveProxyServerDetails.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.toggleBtnActiveProxyServerDetails.Name = "toggleBtnActiveProxyServerDetails";
            this.toggleBtnActiveProxyServerDetails.OnBackColor = System.Drawing.Color.Black;
            this.toggleBtnActiveProxyServerDetails.Size = new System.Drawing.Size(39, 19);
            this.toggleBtnActiveProxyServerDetails.TabIndex = 1;
            this.toggleBtnActiveProxyServerDetails.Text = "sliderProxy";
            this.toggleBtnActiveProxyServerDetails.UseVisualStyleBackColor = true;
            this.toggleBtnActiveProxyServerDetails.Click += new System.EventHandler(this.toggleBtn_CheckChanged);
            // 
            // lblUseProxyServer
            // 
            this.lblUseProxyServer.AutoSize = true;
            this.lblUseProxyServer.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblUseProxyServer.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblUseProxyServer.Location = new System.Drawing.Point(12, 17);
            this.lblUseProxyServer.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblUseProxyServer.Name = "lblUseProxyServer";
            this.lblUseProxyServer.Size = new System.Drawing.Size(161, 16);
            this.lblUseProxyServer.TabIndex = 90;
            this.lblUseProxyServer.Text = "Proxy Server verwenden";
            // 
            // txtBxUsername
            // 
            this.txtBxUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F);
            this.txtBxUsername.Location = new System.Drawing.Point(12, 200);
            this.txtBxUsername.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtBxUsername.MaxLength = 60;
            this.txtBxUsername.Name = "txtBxUsername";
            this.txtBxUsername.Size = new System.Drawing.Size(195, 23);
            this.txtBxUsername.TabIndex = 7;
            this.txtBxUsername.TextChanged += new System.EventHandler(this.txtBx_TextChanged);
            // 
            // lblTitleUsername
            // 
            this.lblTitleUsername.AutoSize = true;
            this.lblTitleUsername.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblTitleUsername.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblTitleUsername.Location = new System.Drawing.Point(12, 182);
            this.lblTitleUsername.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblTitleUsername.Name = "lblTitleUsername";
            this.lblTitleUsername.Size = new System.Drawing.Size(98, 16);
            this.lblTitleUsername.TabIndex = 98;
            this.lblTitleUsername.Text = "Benutzername";
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblIpAddress.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblIpAddress.Location = new System.Drawing.Point(12, 118);
            this.lblIpAddress.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(189, 16);
            this.lblIpAddress.TabIndex = 99;
            this.lblIpAddress.Text = "IP Addresse / DNS Hostname";
            this.lblIpAddress.MouseHover += new System.EventHandler(this.labelIpDns_MouseHover);
            // 
            // lblAuthType
            // 
            this.lblAuthType.AutoSize = true;
            this.lblAuthType.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblAuthType.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblAuthType.Location = new System.Drawing.Point(12, 52);
            this.lblAuthType.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblAuthType.Name = "lblAuthType";
            this.lblAuthType.Size = new System.Drawing.Size(149, 16);
            this.lblAuthType.TabIndex = 100;
            this.lblAuthType.Text = "Authentifizierung (Typ)";
            this.lblAuthType.Click += new System.EventHandler(this.lblAuthType_Click);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblPort.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblPort.Location = new System.Drawing.Point(229, 118);
            this.lblPort.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(33, 16);
            this.lblPort.TabIndex = 101;
            this.lblPort.Text = "Port";
            // 
            // txtBxIp
            // 
            this.txtBxIp.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F);
            this.txtBxIp.Location = new System.Drawing.Point(12, 137);
            this.txtBxIp.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtBxIp.Name = "txtBxIp";
            this.txtBxIp.Size = new System.Drawing.Size(195, 23);
            this.txtBxIp.TabIndex = 5;
            this.txtBxIp.Leave += new System.EventHandler(this.txtBx_Leave);
            // 
            // comboBoxAuthenticationType
            // 
            this.comboBoxAuthenticationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAuthenticationType.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxAuthenticationType.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.comboBoxAuthenticationType.FormattingEnabled = true;
            this.comboBoxAuthenticationType.Items.AddRange(new object[] {
            "None",
            "Basic",
            "Ntlm"});
            this.comboBoxAuthenticationType.Location = new System.Drawing.Point(12, 76);
            this.comboBoxAuthenticationType.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.comboBoxAuthenticationType.Name = "comboBoxAuthenticationType";
            this.comboBoxAuthenticationType.Size = new System.Drawing.Size(195, 23);
            this.comboBoxAuthenticationType.TabIndex = 4;
            this.comboBoxAuthenticationType.SelectedIndexChanged += new System.EventHandler(this.comboBoxAuthenticationType_SelectedIndexChanged);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblPassword.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblPassword.Location = new System.Drawing.Point(227, 182);
            this.lblPassword.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(64, 16);
            this.lblPassword.TabIndex = 104;
            this.lblPassword.Text = "Passwort";
            // 
            // txtBxPassword
            // 
            this.txtBxPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F);
            this.txtBxPassword.Location = new System.Drawing.Point(229, 199);
            this.txtBxPassword.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtBxPassword.MaxLength = 60;
            this.txtBxPassword.Name = "txtBxPassword";
            this.txtBxPassword.PasswordChar = '•';
            this.txtBxPassword.Size = new System.Drawing.Size(197, 23);
            this.txtBxPassword.TabIndex = 8;
            this.txtBxPassword.TextChanged += new System.EventHandler(this.txtBx_TextChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.BackColor = System.Drawing.SystemColors.Control;
            this.buttonClose.FlatAppearance.BorderSize = 0;
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonClose.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.buttonClose.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.buttonClose.Location = new System.Drawing.Point(202, 269);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(4);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(105, 25);
            this.buttonClose.TabIndex = 9;
            this.buttonClose.Text = "Schliessen";
            this.buttonClose.UseVisualStyleBackColor = false;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // txtBxPort
            // 
            this.txtBxPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F);
            this.txtBxPort.Location = new System.Drawing.Point(231, 137);
            this.txtBxPort.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtBxPort.Name = "txtBxPort";
            this.txtBxPort.Size = new System.Drawing.Size(195, 23);
            this.txtBxPort.TabIndex = 6;
            this.txtBxPort.TextChanged += new System.EventHandler(this.txtBxPort_TextChanged);
            this.txtBxPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBoxPort_KeyPress);
            // 
            // ProxyServerDetailDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(440, 304);
            this.Controls.Add(this.txtBxPort);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtBxPassword);
            this.Controls.Add(this.comboBoxAuthenticationType);
            this.Controls.Add(this.txtBxIp);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.lblAuthType);
            this.Controls.Add(this.lblIpAddress);
            this.Controls.Add(this.lblTitleUsername);
            this.Controls.Add(this.txtBxUsername);
            this.Controls.Add(this.lblUseProxyServer);
            this.Controls.Add(this.toggleBtnActiveProxyServerDetails);
            this.Controls.Add(this.btnSaveProxyServerDetails);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxyServerDetailDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Proxy Server (Details)";
            this.Load += new System.EventHandler(this.ProxyServerDetailDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lblTitleIpAddress;
        private System.Windows.Forms.Button btnSaveProxyServerDetails;
        private ViewHelpers.UIControlHelpers.ToggleBtn toggleBtnActiveProxyServerDetails;
        private System.Windows.Forms.Label lblUseProxyServer;
        private System.Windows.Forms.TextBox txtBxUsername;
        private System.Windows.Forms.Label lblTitleUsername;
        private System.Windows.Forms.Label lblIpAddress;
        private System.Windows.Forms.ComboBox comboBoxAuthenticationType;
        private System.Windows.Forms.ComboBox comboBoxAuthType;
        private System.Windows.Forms.TextBox txtBoxUsername;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblAuthType;
        private System.Windows.Forms.TextBox txtBxIp;
        private System.Windows.Forms.TextBox txtBxDns;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton radioButtonIp;
        private System.Windows.Forms.RadioButton radioButtonDNS;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtBxPassword;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.TextBox txtBxPort;
    }
}
