namespace JALVIVIK.VPN.Client.UserInterface.Views.Wizard
{
    partial class AddProfileWizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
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
            // 
            // splitContainerWizard
            // 
            splitContainerWizard.BackColor = System.Drawing.SystemColors.Window;
            splitContainerWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainerWizard.IsSplitterFixed = true;
            splitContainerWizard.Location = new System.Drawing.Point(0, 0);
            splitContainerWizard.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            splitContainerWizard.Name = "splitContainerWizard";
            splitContainerWizard.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerWizard.Panel1
            // 
            splitContainerWizard.Panel1.BackColor = System.Drawing.SystemColors.Window;
            // 
            // splitContainerWizard.Panel2
            // 
            splitContainerWizard.Panel2.BackColor = System.Drawing.SystemColors.Window;
            splitContainerWizard.Panel2.Controls.Add(flowLayoutPanel1);
            splitContainerWizard.Size = new System.Drawing.Size(629, 306);
            splitContainerWizard.SplitterDistance = 255;
            splitContainerWizard.SplitterWidth = 2;
            splitContainerWizard.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Controls.Add(btnNext);
            flowLayoutPanel1.Controls.Add(btnBack);
            flowLayoutPanel1.Controls.Add(btnCancel);
            flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            flowLayoutPanel1.Location = new System.Drawing.Point(281, 7);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(339, 34);
            flowLayoutPanel1.TabIndex = 135;
            // 
            // btnNext
            // 
            btnNext.AutoSize = true;
            btnNext.BackColor = System.Drawing.Color.FromArgb(19, 113, 195);
            btnNext.FlatAppearance.BorderSize = 0;
            btnNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnNext.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            btnNext.ForeColor = System.Drawing.SystemColors.Window;
            btnNext.Location = new System.Drawing.Point(230, 4);
            btnNext.Margin = new System.Windows.Forms.Padding(4);
            btnNext.Name = "btnNext";
            btnNext.Size = new System.Drawing.Size(105, 27);
            btnNext.TabIndex = 132;
            btnNext.Text = "Weiter";
            btnNext.UseVisualStyleBackColor = false;
            btnNext.Click += wizardProceed_Click;
            // 
            // btnBack
            // 
            btnBack.Anchor = System.Windows.Forms.AnchorStyles.Left;
            btnBack.BackColor = System.Drawing.SystemColors.Control;
            btnBack.FlatAppearance.BorderSize = 0;
            btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnBack.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnBack.Location = new System.Drawing.Point(117, 5);
            btnBack.Margin = new System.Windows.Forms.Padding(4);
            btnBack.Name = "btnBack";
            btnBack.Size = new System.Drawing.Size(105, 25);
            btnBack.TabIndex = 133;
            btnBack.Text = "Zurück";
            btnBack.UseVisualStyleBackColor = false;
            btnBack.Visible = false;
            btnBack.Click += btnBack_Click;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = System.Drawing.SystemColors.Control;
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnCancel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Location = new System.Drawing.Point(4, 4);
            btnCancel.Margin = new System.Windows.Forms.Padding(4);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(105, 27);
            btnCancel.TabIndex = 134;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += buttonCancel_Click;
            // 
            // AddProfileWizard
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(629, 306);
            Controls.Add(splitContainerWizard);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            Name = "AddProfileWizard";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            splitContainerWizard.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainerWizard).EndInit();
            splitContainerWizard.ResumeLayout(false);
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }

        private System.Windows.Forms.SplitContainer splitContainerWizard;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
