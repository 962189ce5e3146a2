namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages {
    partial class SupportView {
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.SupportView));
            imgHeaderInfo = new System.Windows.Forms.PictureBox();
            lblContentInfo = new System.Windows.Forms.Label();
            lblTitleInfo = new System.Windows.Forms.Label();
            lblHeaderInformation = new System.Windows.Forms.Label();
            linkLabel2 = new System.Windows.Forms.LinkLabel();
            linkLabelSupport = new System.Windows.Forms.LinkLabel();
            lblTitleAdsEnergy = new System.Windows.Forms.Label();
            imgHeaderBigLinXSupport = new System.Windows.Forms.PictureBox();
            lblTitleSupport = new System.Windows.Forms.Label();
            lblHeaderSupport = new System.Windows.Forms.Label();
            lblTitleSupportWizard = new System.Windows.Forms.Label();
            imgHeaderLogging = new System.Windows.Forms.PictureBox();
            lblTitleLogging = new System.Windows.Forms.Label();
            lblHeaderLogging = new System.Windows.Forms.Label();
            btnStartSupportWizard = new System.Windows.Forms.Button();
            btnOpenLog = new System.Windows.Forms.Button();
            linkLabelInfo = new System.Windows.Forms.LinkLabel();
            labelOpenSource = new System.Windows.Forms.Label();
            linkLabelOpenSource = new System.Windows.Forms.LinkLabel();
            lblVersion = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)imgHeaderInfo).BeginInit();
            ((System.ComponentModel.ISupportInitialize)imgHeaderBigLinXSupport).BeginInit();
            ((System.ComponentModel.ISupportInitialize)imgHeaderLogging).BeginInit();
            SuspendLayout();
            // 
            // imgHeaderInfo
            // 
            imgHeaderInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            imgHeaderInfo.Image = (System.Drawing.Image)resources.GetObject("imgHeaderInfo.Image");
            imgHeaderInfo.InitialImage = (System.Drawing.Image)resources.GetObject("imgHeaderInfo.InitialImage");
            imgHeaderInfo.Location = new System.Drawing.Point(42, 9);
            imgHeaderInfo.Name = "imgHeaderInfo";
            imgHeaderInfo.Size = new System.Drawing.Size(30, 27);
            imgHeaderInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            imgHeaderInfo.TabIndex = 82;
            imgHeaderInfo.TabStop = false;
            // 
            // lblContentInfo
            // 
            lblContentInfo.Font = new System.Drawing.Font("Arial", 10.2F);
            lblContentInfo.ForeColor = System.Drawing.SystemColors.WindowFrame;
            lblContentInfo.Location = new System.Drawing.Point(80, 86);
            lblContentInfo.Name = "lblContentInfo";
            lblContentInfo.Size = new System.Drawing.Size(566, 36);
            lblContentInfo.TabIndex = 81;
            lblContentInfo.Text = "Für den WHH (World Wide Heartbeat) und das Herstellen einer VPN Verbindung \r\nmüssen folgende ausgehende Verbindungen freigeschaltet sein:";
            // 
            // lblTitleInfo
            // 
            lblTitleInfo.AutoSize = true;
            lblTitleInfo.Font = new System.Drawing.Font("Arial", 10.2F);
            lblTitleInfo.Location = new System.Drawing.Point(80, 68);
            lblTitleInfo.Name = "lblTitleInfo";
            lblTitleInfo.Size = new System.Drawing.Size(357, 16);
            lblTitleInfo.TabIndex = 80;
            lblTitleInfo.Text = "Erforderliche Verbindungsfreigaben zum Big-LinX Portal";
            // 
            // lblHeaderInformation
            // 
            lblHeaderInformation.AutoSize = true;
            lblHeaderInformation.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            lblHeaderInformation.Location = new System.Drawing.Point(80, 13);
            lblHeaderInformation.Name = "lblHeaderInformation";
            lblHeaderInformation.Size = new System.Drawing.Size(106, 18);
            lblHeaderInformation.TabIndex = 79;
            lblHeaderInformation.Text = "Informationen";
            // 
            // linkLabel2
            // 
            linkLabel2.AutoSize = true;
            linkLabel2.Font = new System.Drawing.Font("Arial", 10.2F);
            linkLabel2.LinkColor = System.Drawing.Color.FromArgb(0, 80, 145);
            linkLabel2.Location = new System.Drawing.Point(305, 224);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new System.Drawing.Size(207, 16);
            linkLabel2.TabIndex = 121;
            linkLabel2.TabStop = true;
            linkLabel2.Text = "support.energy@energy-vendor.example";
            linkLabel2.Visible = false;
            linkLabel2.LinkClicked += linkLabelMailAddr_LinkClicked;
            // 
            // linkLabelSupport
            // 
            linkLabelSupport.AutoSize = true;
            linkLabelSupport.Font = new System.Drawing.Font("Arial", 10.2F);
            linkLabelSupport.LinkColor = System.Drawing.Color.FromArgb(0, 80, 145);
            linkLabelSupport.Location = new System.Drawing.Point(81, 224);
            linkLabelSupport.Name = "linkLabelSupport";
            linkLabelSupport.Size = new System.Drawing.Size(150, 16);
            linkLabelSupport.TabIndex = 120;
            linkLabelSupport.TabStop = true;
            linkLabelSupport.Text = "support@vendor.example";
            linkLabelSupport.LinkClicked += linkLabelMailAddr_LinkClicked;
            // 
            // lblTitleAdsEnergy
            // 
            lblTitleAdsEnergy.AutoSize = true;
            lblTitleAdsEnergy.Font = new System.Drawing.Font("Arial", 10.2F);
            lblTitleAdsEnergy.Location = new System.Drawing.Point(305, 203);
            lblTitleAdsEnergy.Name = "lblTitleAdsEnergy";
            lblTitleAdsEnergy.Size = new System.Drawing.Size(103, 16);
            lblTitleAdsEnergy.TabIndex = 115;
            lblTitleAdsEnergy.Text = "velretro Energy";
            lblTitleAdsEnergy.Visible = false;
            // 
            // imgHeaderBigLinXSupport
            // 
            imgHeaderBigLinXSupport.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            imgHeaderBigLinXSupport.Image = (System.Drawing.Image)resources.GetObject("imgHeaderBigLinXSupport.Image");
            imgHeaderBigLinXSupport.InitialImage = (System.Drawing.Image)resources.GetObject("imgHeaderBigLinXSupport.InitialImage");
            imgHeaderBigLinXSupport.Location = new System.Drawing.Point(42, 167);
            imgHeaderBigLinXSupport.Name = "imgHeaderBigLinXSupport";
            imgHeaderBigLinXSupport.Size = new System.Drawing.Size(30, 27);
            imgHeaderBigLinXSupport.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            imgHeaderBigLinXSupport.TabIndex = 111;
            imgHeaderBigLinXSupport.TabStop = false;
            // 
            // lblTitleSupport
            // 
            lblTitleSupport.AutoSize = true;
            lblTitleSupport.Font = new System.Drawing.Font("Arial", 10.2F);
            lblTitleSupport.Location = new System.Drawing.Point(81, 203);
            lblTitleSupport.Name = "lblTitleSupport";
            lblTitleSupport.Size = new System.Drawing.Size(131, 16);
            lblTitleSupport.TabIndex = 110;
            lblTitleSupport.Text = "velretro Industrial IT";
            // 
            // lblHeaderSupport
            // 
            lblHeaderSupport.AutoSize = true;
            lblHeaderSupport.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            lblHeaderSupport.Location = new System.Drawing.Point(80, 172);
            lblHeaderSupport.Name = "lblHeaderSupport";
            lblHeaderSupport.Size = new System.Drawing.Size(65, 18);
            lblHeaderSupport.TabIndex = 109;
            lblHeaderSupport.Text = "Support";
            // 
            // lblTitleSupportWizard
            // 
            lblTitleSupportWizard.AutoSize = true;
            lblTitleSupportWizard.Font = new System.Drawing.Font("Arial", 10.2F);
            lblTitleSupportWizard.Location = new System.Drawing.Point(80, 255);
            lblTitleSupportWizard.Name = "lblTitleSupportWizard";
            lblTitleSupportWizard.Size = new System.Drawing.Size(104, 16);
            lblTitleSupportWizard.TabIndex = 124;
            lblTitleSupportWizard.Text = "Support Wizard";
            // 
            // imgHeaderLogging
            // 
            imgHeaderLogging.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            imgHeaderLogging.Image = (System.Drawing.Image)resources.GetObject("imgHeaderLogging.Image");
            imgHeaderLogging.InitialImage = (System.Drawing.Image)resources.GetObject("imgHeaderLogging.InitialImage");
            imgHeaderLogging.Location = new System.Drawing.Point(42, 331);
            imgHeaderLogging.Name = "imgHeaderLogging";
            imgHeaderLogging.Size = new System.Drawing.Size(30, 27);
            imgHeaderLogging.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            imgHeaderLogging.TabIndex = 123;
            imgHeaderLogging.TabStop = false;
            // 
            // lblTitleLogging
            // 
            lblTitleLogging.AutoSize = true;
            lblTitleLogging.Font = new System.Drawing.Font("Arial", 10.2F);
            lblTitleLogging.Location = new System.Drawing.Point(80, 363);
            lblTitleLogging.Name = "lblTitleLogging";
            lblTitleLogging.Size = new System.Drawing.Size(109, 16);
            lblTitleLogging.TabIndex = 122;
            lblTitleLogging.Text = "Client Log-Datei";
            // 
            // lblHeaderLogging
            // 
            lblHeaderLogging.AutoSize = true;
            lblHeaderLogging.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            lblHeaderLogging.Location = new System.Drawing.Point(80, 335);
            lblHeaderLogging.Name = "lblHeaderLogging";
            lblHeaderLogging.Size = new System.Drawing.Size(66, 18);
            lblHeaderLogging.TabIndex = 121;
            lblHeaderLogging.Text = "Logging";
            // 
            // btnStartSupportWizard
            // 
            btnStartSupportWizard.BackColor = System.Drawing.Color.FromArgb(19, 113, 195);
            btnStartSupportWizard.FlatAppearance.BorderSize = 0;
            btnStartSupportWizard.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnStartSupportWizard.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            btnStartSupportWizard.ForeColor = System.Drawing.SystemColors.Window;
            btnStartSupportWizard.Location = new System.Drawing.Point(83, 278);
            btnStartSupportWizard.Margin = new System.Windows.Forms.Padding(5);
            btnStartSupportWizard.Name = "btnStartSupportWizard";
            btnStartSupportWizard.Size = new System.Drawing.Size(125, 25);
            btnStartSupportWizard.TabIndex = 128;
            btnStartSupportWizard.Text = "Start";
            btnStartSupportWizard.UseVisualStyleBackColor = false;
            btnStartSupportWizard.Click += btnStartSupportWizard_Click;
            // 
            // btnOpenLog
            // 
            btnOpenLog.BackColor = System.Drawing.Color.FromArgb(19, 113, 195);
            btnOpenLog.FlatAppearance.BorderSize = 0;
            btnOpenLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnOpenLog.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            btnOpenLog.ForeColor = System.Drawing.SystemColors.Window;
            btnOpenLog.Location = new System.Drawing.Point(82, 384);
            btnOpenLog.Margin = new System.Windows.Forms.Padding(5);
            btnOpenLog.Name = "btnOpenLog";
            btnOpenLog.Size = new System.Drawing.Size(125, 25);
            btnOpenLog.TabIndex = 129;
            btnOpenLog.Text = "Öffnen";
            btnOpenLog.UseVisualStyleBackColor = false;
            btnOpenLog.Click += btnOpenLog_Click;
            // 
            // linkLabelInfo
            // 
            linkLabelInfo.AutoSize = true;
            linkLabelInfo.LinkColor = System.Drawing.Color.FromArgb(0, 80, 145);
            linkLabelInfo.Location = new System.Drawing.Point(80, 127);
            linkLabelInfo.Name = "linkLabelInfo";
            linkLabelInfo.Size = new System.Drawing.Size(177, 18);
            linkLabelInfo.TabIndex = 119;
            linkLabelInfo.TabStop = true;
            linkLabelInfo.Text = "https://status.portal.example";
            linkLabelInfo.LinkClicked += linkLabelInfo_LinkClicked;
            // 
            // labelOpenSource
            // 
            labelOpenSource.AutoSize = true;
            labelOpenSource.Font = new System.Drawing.Font("Arial", 10.2F);
            labelOpenSource.Location = new System.Drawing.Point(80, 446);
            labelOpenSource.Name = "labelOpenSource";
            labelOpenSource.Size = new System.Drawing.Size(265, 16);
            labelOpenSource.TabIndex = 133;
            labelOpenSource.Text = "This software uses open source software";
            // 
            // linkLabelOpenSource
            // 
            linkLabelOpenSource.AutoSize = true;
            linkLabelOpenSource.Font = new System.Drawing.Font("Arial", 10.2F);
            linkLabelOpenSource.LinkColor = System.Drawing.Color.FromArgb(0, 80, 145);
            linkLabelOpenSource.Location = new System.Drawing.Point(80, 468);
            linkLabelOpenSource.Name = "linkLabelOpenSource";
            linkLabelOpenSource.Size = new System.Drawing.Size(211, 16);
            linkLabelOpenSource.TabIndex = 134;
            linkLabelOpenSource.TabStop = true;
            linkLabelOpenSource.Text = "Open Source Lizenzen anzeigen";
            linkLabelOpenSource.LinkClicked += linkLabelOpenSource_LinkClicked;
            // 
            // lblVersion
            // 
            lblVersion.AutoSize = true;
            lblVersion.Font = new System.Drawing.Font("Arial", 10.2F);
            lblVersion.Location = new System.Drawing.Point(80, 43);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(90, 16);
            lblVersion.TabIndex = 135;
            lblVersion.Text = "Version 2.5.7";
            // 
            // SupportView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.SystemColors.Window;
            ClientSize = new System.Drawing.Size(781, 497);
            Controls.Add(lblVersion);
            Controls.Add(linkLabelOpenSource);
            Controls.Add(labelOpenSource);
            Controls.Add(linkLabelInfo);
            Controls.Add(btnOpenLog);
            Controls.Add(btnStartSupportWizard);
            Controls.Add(lblTitleSupportWizard);
            Controls.Add(imgHeaderLogging);
            Controls.Add(lblTitleLogging);
            Controls.Add(lblHeaderLogging);
            Controls.Add(linkLabel2);
            Controls.Add(linkLabelSupport);
            Controls.Add(lblTitleAdsEnergy);
            Controls.Add(imgHeaderBigLinXSupport);
            Controls.Add(lblTitleSupport);
            Controls.Add(lblHeaderSupport);
            Controls.Add(imgHeaderInfo);
            Controls.Add(lblContentInfo);
            Controls.Add(lblTitleInfo);
            Controls.Add(lblHeaderInformation);
            Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Bold);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            Name = "SupportView";
            Text = "SupportView";
            ((System.ComponentModel.ISupportInitialize)imgHeaderInfo).EndInit();
            ((System.ComponentModel.ISupportInitialize)imgHeaderBigLinXSupport).EndInit();
            ((System.ComponentModel.ISupportInitialize)imgHeaderLogging).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.PictureBox imgHeaderInfo;

        private System.Windows.Forms.Label lblContentInfo;
        private System.Windows.Forms.Label lblTitleInfo;
        private System.Windows.Forms.Label lblHeaderInformation;

        private System.Windows.Forms.LinkLabel linkLabel2;
        private System.Windows.Forms.LinkLabel linkLabelSupport;
        private System.Windows.Forms.Label lblTitleAdsEnergy;

        private System.Windows.Forms.PictureBox imgHeaderBigLinXSupport;
        private System.Windows.Forms.Label lblTitleSupport;
        private System.Windows.Forms.Label lblHeaderSupport;
        private System.Windows.Forms.Label lblTitleSupportWizard;

        private System.Windows.Forms.PictureBox imgHeaderLogging;
        private System.Windows.Forms.Label lblTitleLogging;
        private System.Windows.Forms.Label lblHeaderLogging;
        private System.Windows.Forms.Button btnStartSupportWizard;
        private System.Windows.Forms.Button btnOpenLog;
        private System.Windows.Forms.LinkLabel linkLabelInfo;
        private System.Windows.Forms.Label labelOpenSource;
        private System.Windows.Forms.LinkLabel linkLabelOpenSource;
        private System.Windows.Forms.Label lblVersion;

        #endregion
    }
}
