namespace Verity_License_Installer
{
    partial class openVerityForm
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
            this.openVerityButton = new System.Windows.Forms.Button();
            this.openVerityMessage = new System.Windows.Forms.Label();
            this.OpenGuideCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // openVerityButton
            // 
            this.openVerityButton.BackColor = System.Drawing.SystemColors.HotTrack;
            this.openVerityButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.openVerityButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.openVerityButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.openVerityButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.openVerityButton.ForeColor = System.Drawing.Color.White;
            this.openVerityButton.Location = new System.Drawing.Point(0, 187);
            this.openVerityButton.Margin = new System.Windows.Forms.Padding(2);
            this.openVerityButton.Name = "openVerityButton";
            this.openVerityButton.Size = new System.Drawing.Size(392, 91);
            this.openVerityButton.TabIndex = 0;
            this.openVerityButton.Text = "Open Verity";
            this.openVerityButton.UseVisualStyleBackColor = false;
            this.openVerityButton.Click += new System.EventHandler(this.openVerityButton_Click);
            // 
            // openVerityMessage
            // 
            this.openVerityMessage.AutoSize = true;
            this.openVerityMessage.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.openVerityMessage.Location = new System.Drawing.Point(69, 60);
            this.openVerityMessage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.openVerityMessage.Name = "openVerityMessage";
            this.openVerityMessage.Size = new System.Drawing.Size(164, 21);
            this.openVerityMessage.TabIndex = 2;
            this.openVerityMessage.Text = "openVerityMessage";
            this.openVerityMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.openVerityMessage.Click += new System.EventHandler(this.openVerityMessage_Click);
            // 
            // OpenGuideCheckBox
            // 
            this.OpenGuideCheckBox.AutoSize = true;
            this.OpenGuideCheckBox.Checked = true;
            this.OpenGuideCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.OpenGuideCheckBox.Location = new System.Drawing.Point(139, 152);
            this.OpenGuideCheckBox.Name = "OpenGuideCheckBox";
            this.OpenGuideCheckBox.Size = new System.Drawing.Size(121, 20);
            this.OpenGuideCheckBox.TabIndex = 4;
            this.OpenGuideCheckBox.Text = "Open User Guide";
            this.OpenGuideCheckBox.UseVisualStyleBackColor = true;
            this.OpenGuideCheckBox.CheckedChanged += new System.EventHandler(this.OpenGuideCheckBox_CheckedChanged);
            // 
            // openVerityForm
            // 
            this.AcceptButton = this.openVerityButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.ClientSize = new System.Drawing.Size(392, 278);
            this.Controls.Add(this.OpenGuideCheckBox);
            this.Controls.Add(this.openVerityMessage);
            this.Controls.Add(this.openVerityButton);
            this.Font = new System.Drawing.Font("Century Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "openVerityForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.openVerityForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button openVerityButton;
        private System.Windows.Forms.Label openVerityMessage;
        private System.Windows.Forms.CheckBox OpenGuideCheckBox;
    }
}
