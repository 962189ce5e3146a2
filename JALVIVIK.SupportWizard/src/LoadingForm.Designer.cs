namespace JALVIVIK.SupportWizard
{
    partial class LoadingForm
    {
        /// <summary>
        ///  Required designer variable.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadingForm));
            lblHeader = new System.Windows.Forms.Label();
            lblProcessing = new System.Windows.Forms.Label();
            lblProgress = new System.Windows.Forms.Label();
            lblDone = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // lblHeader
            // 
            resources.ApplyResources(lblHeader, "lblHeader");
            lblHeader.Name = "lblHeader";
            // 
            // lblProcessing
            // 
            resources.ApplyResources(lblProcessing, "lblProcessing");
            lblProcessing.Name = "lblProcessing";
            // 
            // lblProgress
            // 
            resources.ApplyResources(lblProgress, "lblProgress");
            lblProgress.Name = "lblProgress";
            // 
            // lblDone
            // 
            resources.ApplyResources(lblDone, "lblDone");
            lblDone.Name = "lblDone";
            // 
            // LoadingForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Window;
            Controls.Add(lblDone);
            Controls.Add(lblProgress);
            Controls.Add(lblProcessing);
            Controls.Add(lblHeader);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "LoadingForm";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.Label lblProcessing;
        private System.Windows.Forms.Label lblProgress;
        public System.Windows.Forms.Label LabelDone { get { return lblDone; } }

        private System.Windows.Forms.Label lblDone;
        public System.Windows.Forms.Label LabelProcessing { get { return lblProcessing; } }
        public System.Windows.Forms.Label LabelProgress { get { return lblProgress; } }
    }
}
