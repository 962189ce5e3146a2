namespace JALVIVIK.SupportWizard
{
    partial class SupportWizardView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SupportWizardView));
            splitContainerWizard = new System.Windows.Forms.SplitContainer();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            btnNext = new System.Windows.Forms.Button();
            btnBack = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)splitContainerWizard).BeginInit();
            splitContainerWizard.Panel2.SuspendLayout();
            splitContainerWizard.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            SuspendLayout();
            Icon = (System.Drawing.Icon)resources.GetObject("ULINK");
            // 
            // splitContainerWizard
            // 
            resources.ApplyResources(splitContainerWizard, "splitContainerWizard");
            splitContainerWizard.Name = "splitContainerWizard";
            // 
            // splitContainerWizard.Panel1
            // 
            resources.ApplyResources(splitContainerWizard.Panel1, "splitContainerWizard.Panel1");
            // 
            // splitContainerWizard.Panel2
            // 
            resources.ApplyResources(splitContainerWizard.Panel2, "splitContainerWizard.Panel2");
            splitContainerWizard.Panel2.Controls.Add(flowLayoutPanel1);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
            flowLayoutPanel1.Controls.Add(btnNext);
            flowLayoutPanel1.Controls.Add(btnBack);
            flowLayoutPanel1.Controls.Add(btnCancel);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // btnNext
            // 
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.BackColor = System.Drawing.Color.FromArgb(220, 125, 0);
            btnNext.ForeColor = System.Drawing.SystemColors.Window;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = false;
            btnNext.Click += btnNext_Click;
            // 
            // btnBack
            // 
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.BackColor = System.Drawing.SystemColors.Control;
            btnBack.FlatAppearance.BorderSize = 0;
            btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = false;
            btnBack.Click += btnBack_Click;
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.BackColor = System.Drawing.SystemColors.Control;
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += btnCancel_Click;
            // 
            // SupportWizardView
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Window;
            Controls.Add(splitContainerWizard);
            Name = "SupportWizardView";
            splitContainerWizard.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainerWizard).EndInit();
            splitContainerWizard.ResumeLayout(false);
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.SplitContainer splitContainerWizard;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
    }
}
