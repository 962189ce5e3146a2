namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages
{
    partial class ConfigView
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigView));
            this.imgHeaderProfile = new System.Windows.Forms.PictureBox();
            this.lblHeaderProfile = new System.Windows.Forms.Label();
            this.imgHeaderProxyServer = new System.Windows.Forms.PictureBox();
            this.lblHeaderProxyServer = new System.Windows.Forms.Label();
            this.imgHeaderLanguage = new System.Windows.Forms.PictureBox();
            this.lblHeaderLanguage = new System.Windows.Forms.Label();
            this.lblContentUsername = new System.Windows.Forms.Label();
            this.lblTitleUsername = new System.Windows.Forms.Label();
            this.lblContentProxyServerStatus = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.btnSwitchProfile = new System.Windows.Forms.Button();
            this.lblContentAuthType = new System.Windows.Forms.Label();
            this.lblTitleAuthType = new System.Windows.Forms.Label();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblSettings = new System.Windows.Forms.Label();
            this.lblTitleCommonName = new System.Windows.Forms.Label();
            this.lblCommonName = new System.Windows.Forms.Label();
            this.checkboxTaskbar = new System.Windows.Forms.CheckBox();
            this.checkBoxWwhLegacy = new System.Windows.Forms.CheckBox();
            this.cbAutostart = new System.Windows.Forms.CheckBox();
            this.cbDisableRemoteVpn = new System.Windows.Forms.CheckBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.imgHeaderProfile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgHeaderProxyServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgHeaderLanguage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgHeaderProfile
            // 
            this.imgHeaderProfile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.imgHeaderProfile.Image = ((System.Drawing.Image)(resources.GetObject("imgHeaderProfile.Image")));
            this.imgHeaderProfile.InitialImage = ((System.Drawing.Image)(resources.GetObject("imgHeaderProfile.InitialImage")));
            this.imgHeaderProfile.Location = new System.Drawing.Point(42, 372);
            this.imgHeaderProfile.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.imgHeaderProfile.Name = "imgHeaderProfile";
            this.imgHeaderProfile.Size = new System.Drawing.Size(30, 27);
            this.imgHeaderProfile.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgHeaderProfile.TabIndex = 71;
            this.imgHeaderProfile.TabStop = false;
            // 
            // lblHeaderProfile
            // 
            this.lblHeaderProfile.AutoSize = true;
            this.lblHeaderProfile.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            this.lblHeaderProfile.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHeaderProfile.Location = new System.Drawing.Point(85, 377);
            this.lblHeaderProfile.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblHeaderProfile.Name = "lblHeaderProfile";
            this.lblHeaderProfile.Size = new System.Drawing.Size(46, 18);
            this.lblHeaderProfile.TabIndex = 68;
            this.lblHeaderProfile.Text = "Profil";
            // 
            // imgHeaderProxyServer
            // 
            this.imgHeaderProxyServer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.imgHeaderProxyServer.Image = ((System.Drawing.Image)(resources.GetObject("imgHeaderProxyServer.Image")));
            this.imgHeaderProxyServer.InitialImage = ((System.Drawing.Image)(resources.GetObject("imgHeaderProxyServer.InitialImage")));
            this.imgHeaderProxyServer.Location = new System.Drawing.Point(42, 263);
            this.imgHeaderProxyServer.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.imgHeaderProxyServer.Name = "imgHeaderProxyServer";
            this.imgHeaderProxyServer.Size = new System.Drawing.Size(30, 27);
            this.imgHeaderProxyServer.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgHeaderProxyServer.TabIndex = 67;
            this.imgHeaderProxyServer.TabStop = false;
            // 
            // lblHeaderProxyServer
            // 
            this.lblHeaderProxyServer.AutoSize = true;
            this.lblHeaderProxyServer.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            this.lblHeaderProxyServer.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHeaderProxyServer.Location = new System.Drawing.Point(84, 267);
            this.lblHeaderProxyServer.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblHeaderProxyServer.Name = "lblHeaderProxyServer";
            this.lblHeaderProxyServer.Size = new System.Drawing.Size(101, 18);
            this.lblHeaderProxyServer.TabIndex = 64;
            this.lblHeaderProxyServer.Text = "Proxy Server";
            // 
            // imgHeaderLanguage
            // 
            this.imgHeaderLanguage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.imgHeaderLanguage.Image = ((System.Drawing.Image)(resources.GetObject("imgHeaderLanguage.Image")));
            this.imgHeaderLanguage.InitialImage = ((System.Drawing.Image)(resources.GetObject("imgHeaderLanguage.InitialImage")));
            this.imgHeaderLanguage.Location = new System.Drawing.Point(42, 25);
            this.imgHeaderLanguage.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.imgHeaderLanguage.Name = "imgHeaderLanguage";
            this.imgHeaderLanguage.Size = new System.Drawing.Size(30, 27);
            this.imgHeaderLanguage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgHeaderLanguage.TabIndex = 63;
            this.imgHeaderLanguage.TabStop = false;
            // 
            // lblHeaderLanguage
            // 
            this.lblHeaderLanguage.AutoSize = true;
            this.lblHeaderLanguage.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            this.lblHeaderLanguage.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHeaderLanguage.Location = new System.Drawing.Point(84, 30);
            this.lblHeaderLanguage.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblHeaderLanguage.Name = "lblHeaderLanguage";
            this.lblHeaderLanguage.Size = new System.Drawing.Size(67, 18);
            this.lblHeaderLanguage.TabIndex = 62;
            this.lblHeaderLanguage.Text = "Sprache";
            // 
            // lblContentUsername
            // 
            this.lblContentUsername.AutoSize = true;
            this.lblContentUsername.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblContentUsername.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.lblContentUsername.Location = new System.Drawing.Point(84, 439);
            this.lblContentUsername.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblContentUsername.Name = "lblContentUsername";
            this.lblContentUsername.Size = new System.Drawing.Size(12, 16);
            this.lblContentUsername.TabIndex = 70;
            this.lblContentUsername.Text = "-";
            // 
            // lblTitleUsername
            // 
            this.lblTitleUsername.AutoSize = true;
            this.lblTitleUsername.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblTitleUsername.Location = new System.Drawing.Point(84, 416);
            this.lblTitleUsername.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTitleUsername.Name = "lblTitleUsername";
            this.lblTitleUsername.Size = new System.Drawing.Size(43, 16);
            this.lblTitleUsername.TabIndex = 69;
            this.lblTitleUsername.Text = "Name";
            // 
            // lblContentProxyServerStatus
            // 
            this.lblContentProxyServerStatus.AutoSize = true;
            this.lblContentProxyServerStatus.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblContentProxyServerStatus.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.lblContentProxyServerStatus.Location = new System.Drawing.Point(85, 328);
            this.lblContentProxyServerStatus.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblContentProxyServerStatus.Name = "lblContentProxyServerStatus";
            this.lblContentProxyServerStatus.Size = new System.Drawing.Size(37, 16);
            this.lblContentProxyServerStatus.TabIndex = 91;
            this.lblContentProxyServerStatus.Text = "Aktiv";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 10.2F);
            this.label2.Location = new System.Drawing.Point(84, 305);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 16);
            this.label2.TabIndex = 90;
            this.label2.Text = "Status";
            // 
            // button1
            // 
            this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
            this.button1.Location = new System.Drawing.Point(249, 263);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(30, 27);
            this.button1.TabIndex = 106;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.EditProxyServer_Click);
            this.button1.Leave += new System.EventHandler(this.btnManageProfile_Leave);
            this.button1.MouseHover += new System.EventHandler(this.buttonEditProxyServerSettings_MouseHover);
            // 
            // btnSwitchProfile
            // 
            this.btnSwitchProfile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnSwitchProfile.FlatAppearance.BorderSize = 0;
            this.btnSwitchProfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSwitchProfile.Image = ((System.Drawing.Image)(resources.GetObject("btnSwitchProfile.Image")));
            this.btnSwitchProfile.Location = new System.Drawing.Point(249, 372);
            this.btnSwitchProfile.Name = "btnSwitchProfile";
            this.btnSwitchProfile.Size = new System.Drawing.Size(30, 27);
            this.btnSwitchProfile.TabIndex = 108;
            this.btnSwitchProfile.UseVisualStyleBackColor = true;
            this.btnSwitchProfile.Click += new System.EventHandler(this.EditProfiles_Click);
            this.btnSwitchProfile.Leave += new System.EventHandler(this.btnManageProfile_Leave);
            this.btnSwitchProfile.MouseHover += new System.EventHandler(this.buttonSwitchProfile_MouseHover);
            // 
            // lblContentAuthType
            // 
            this.lblContentAuthType.AutoSize = true;
            this.lblContentAuthType.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblContentAuthType.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.lblContentAuthType.Location = new System.Drawing.Point(249, 439);
            this.lblContentAuthType.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblContentAuthType.Name = "lblContentAuthType";
            this.lblContentAuthType.Size = new System.Drawing.Size(12, 16);
            this.lblContentAuthType.TabIndex = 101;
            this.lblContentAuthType.Text = "-";
            // 
            // lblTitleAuthType
            // 
            this.lblTitleAuthType.AutoSize = true;
            this.lblTitleAuthType.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblTitleAuthType.Location = new System.Drawing.Point(249, 416);
            this.lblTitleAuthType.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTitleAuthType.Name = "lblTitleAuthType";
            this.lblTitleAuthType.Size = new System.Drawing.Size(149, 16);
            this.lblTitleAuthType.TabIndex = 100;
            this.lblTitleAuthType.Text = "Authentifizierung (Typ)";
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxLanguage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.comboBoxLanguage.FormattingEnabled = true;
            this.comboBoxLanguage.Items.AddRange(new object[] {
            "Deutsch",
            "English"});
            this.comboBoxLanguage.Location = new System.Drawing.Point(87, 63);
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(117, 23);
            this.comboBoxLanguage.TabIndex = 102;
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(42, 108);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(30, 27);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 104;
            this.pictureBox1.TabStop = false;
            // 
            // lblSettings
            // 
            this.lblSettings.AutoSize = true;
            this.lblSettings.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            this.lblSettings.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblSettings.Location = new System.Drawing.Point(84, 114);
            this.lblSettings.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblSettings.Name = "lblSettings";
            this.lblSettings.Size = new System.Drawing.Size(38, 18);
            this.lblSettings.TabIndex = 103;
            this.lblSettings.Text = "Icon";
            // 
            // lblTitleCommonName
            // 
            this.lblTitleCommonName.AutoSize = true;
            this.lblTitleCommonName.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblTitleCommonName.Location = new System.Drawing.Point(465, 416);
            this.lblTitleCommonName.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTitleCommonName.Name = "lblTitleCommonName";
            this.lblTitleCommonName.Size = new System.Drawing.Size(61, 16);
            this.lblTitleCommonName.TabIndex = 109;
            this.lblTitleCommonName.Text = "Zertifikat";
            // 
            // lblCommonName
            // 
            this.lblCommonName.AutoSize = true;
            this.lblCommonName.Font = new System.Drawing.Font("Arial", 10.2F);
            this.lblCommonName.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.lblCommonName.Location = new System.Drawing.Point(465, 439);
            this.lblCommonName.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblCommonName.Name = "lblCommonName";
            this.lblCommonName.Size = new System.Drawing.Size(12, 16);
            this.lblCommonName.TabIndex = 110;
            this.lblCommonName.Text = "-";
            this.lblCommonName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // checkboxTaskbar
            // 
            this.checkboxTaskbar.AutoSize = true;
            this.checkboxTaskbar.Location = new System.Drawing.Point(87, 145);
            this.checkboxTaskbar.Name = "checkboxTaskbar";
            this.checkboxTaskbar.Size = new System.Drawing.Size(138, 21);
            this.checkboxTaskbar.TabIndex = 103;
            this.checkboxTaskbar.Text = "checkboxTaskbar";
            this.checkboxTaskbar.UseVisualStyleBackColor = true;
            this.checkboxTaskbar.CheckedChanged += new System.EventHandler(this.checkboxTaskbar_CheckedChanged);
            // 
            // checkBoxWwhLegacy
            // 
            this.checkBoxWwhLegacy.AutoSize = true;
            this.checkBoxWwhLegacy.Location = new System.Drawing.Point(3, 3);
            this.checkBoxWwhLegacy.Name = "checkBoxWwhLegacy";
            this.checkBoxWwhLegacy.Size = new System.Drawing.Size(206, 21);
            this.checkBoxWwhLegacy.TabIndex = 104;
            this.checkBoxWwhLegacy.Text = "Use WWH1 Legacy Protocol";
            this.checkBoxWwhLegacy.UseVisualStyleBackColor = true;
            this.checkBoxWwhLegacy.CheckedChanged += new System.EventHandler(this.checkBoxWwhLegacy_CheckedChanged);
            this.checkBoxWwhLegacy.MouseHover += new System.EventHandler(this.checkBoxLegacyWwh_MouseHover);
            // 
            // cbAutostart
            // 
            this.cbAutostart.AutoSize = true;
            this.cbAutostart.Location = new System.Drawing.Point(87, 172);
            this.cbAutostart.Name = "cbAutostart";
            this.cbAutostart.Size = new System.Drawing.Size(84, 21);
            this.cbAutostart.TabIndex = 105;
            this.cbAutostart.Text = "Autostart";
            this.cbAutostart.UseVisualStyleBackColor = true;
            this.cbAutostart.CheckedChanged += new System.EventHandler(this.cbAutostart_CheckedChanged);
            // 
            // cbDisableRemoteVpn
            // 
            this.cbDisableRemoteVpn.AutoSize = true;
            this.cbDisableRemoteVpn.Location = new System.Drawing.Point(87, 199);
            this.cbDisableRemoteVpn.Name = "cbDisableRemoteVpn";
            this.cbDisableRemoteVpn.Size = new System.Drawing.Size(210, 21);
            this.cbDisableRemoteVpn.TabIndex = 111;
            this.cbDisableRemoteVpn.Text = "CheckBoxDisableRemoteVpn";
            this.cbDisableRemoteVpn.UseVisualStyleBackColor = true;
            this.cbDisableRemoteVpn.CheckedChanged += new System.EventHandler(this.cbDisableRemoteVpn_CheckedChanged);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox2.InitialImage")));
            this.pictureBox2.Location = new System.Drawing.Point(217, 6);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(5, 6, 0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(15, 15);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 113;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.MouseHover += new System.EventHandler(this.pictureBox2_MouseHover);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.checkBoxWwhLegacy);
            this.flowLayoutPanel1.Controls.Add(this.pictureBox2);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(84, 224);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(415, 27);
            this.flowLayoutPanel1.TabIndex = 113;
            // 
            // ConfigView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(784, 484);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.cbAutostart);
            this.Controls.Add(this.cbDisableRemoteVpn);
            this.Controls.Add(this.checkboxTaskbar);
            this.Controls.Add(this.lblCommonName);
            this.Controls.Add(this.lblTitleCommonName);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblSettings);
            this.Controls.Add(this.comboBoxLanguage);
            this.Controls.Add(this.lblContentAuthType);
            this.Controls.Add(this.lblTitleAuthType);
            this.Controls.Add(this.btnSwitchProfile);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lblContentProxyServerStatus);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.imgHeaderProfile);
            this.Controls.Add(this.lblContentUsername);
            this.Controls.Add(this.lblTitleUsername);
            this.Controls.Add(this.lblHeaderProfile);
            this.Controls.Add(this.imgHeaderProxyServer);
            this.Controls.Add(this.lblHeaderProxyServer);
            this.Controls.Add(this.imgHeaderLanguage);
            this.Controls.Add(this.lblHeaderLanguage);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "ConfigView";
            this.Text = "ConfigView";
            ((System.ComponentModel.ISupportInitialize)(this.imgHeaderProfile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgHeaderProxyServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgHeaderLanguage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.PictureBox imgHeaderProfile;
        private System.Windows.Forms.Label lblHeaderProfile;
        private System.Windows.Forms.PictureBox imgHeaderProxyServer;
        private System.Windows.Forms.Label lblHeaderProxyServer;
        private System.Windows.Forms.PictureBox imgHeaderLanguage;
        private System.Windows.Forms.Label lblHeaderLanguage;
        private System.Windows.Forms.Label lblContentUsername;
        private System.Windows.Forms.Label lblTitleUsername;
        private System.Windows.Forms.Label lblContentProxyServerStatus;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btnSwitchProfile;
        private System.Windows.Forms.Label lblContentAuthType;
        private System.Windows.Forms.Label lblTitleAuthType;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblSettings;
        private System.Windows.Forms.Label lblTitleCommonName;
        private System.Windows.Forms.Label lblCommonName;
        private System.Windows.Forms.CheckBox checkboxTaskbar;
        private System.Windows.Forms.CheckBox checkBoxWwhLegacy;
        private System.Windows.Forms.CheckBox cbAutostart;
        private System.Windows.Forms.CheckBox cbDisableRemoteVpn;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        public System.Windows.Forms.CheckBox CheckboxTaskbar
        {
            get { return checkboxTaskbar; }
        }
    }
}
