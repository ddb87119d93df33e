namespace SelriLia
{
    partial class MessageBoxWithCheckBoxTwoButton
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button mOkayButton;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.CheckBox mCheckBox;
        private System.Windows.Forms.TextBox mMainLabel;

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
            this.mOkayButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mCheckBox = new System.Windows.Forms.CheckBox();
            this.mMainLabel = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mOkayButton
            // 
            this.mOkayButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.mOkayButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mOkayButton.Location = new System.Drawing.Point(448, 108);
            this.mOkayButton.Name = "mOkayButton";
            this.mOkayButton.Size = new System.Drawing.Size(108, 38);
            this.mOkayButton.TabIndex = 1;
            this.mOkayButton.Text = "Yes";
            this.mOkayButton.UseVisualStyleBackColor = true;
            // 
            // mCancelButton
            // 
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mCancelButton.Location = new System.Drawing.Point(562, 107);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(108, 38);
            this.mCancelButton.TabIndex = 3;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // mCheckBox
            // 
            this.mCheckBox.AutoSize = true;
            this.mCheckBox.Location = new System.Drawing.Point(24, 122);
            this.mCheckBox.Name = "mCheckBox";
            this.mCheckBox.Size = new System.Drawing.Size(113, 24);
            this.mCheckBox.TabIndex = 4;
            this.mCheckBox.Text = "checkBox1";
            this.mCheckBox.UseVisualStyleBackColor = true;
            // 
            // mMainLabel
            // 
            this.mMainLabel.AcceptsReturn = true;
            this.mMainLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mMainLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mMainLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mMainLabel.Location = new System.Drawing.Point(31, 23);
            this.mMainLabel.Multiline = true;
            this.mMainLabel.Name = "mMainLabel";
            this.mMainLabel.ReadOnly = true;
            this.mMainLabel.Size = new System.Drawing.Size(639, 80);
            this.mMainLabel.TabIndex = 5;
            this.mMainLabel.Text = "Message";
            // 
            // MessageBoxWithCheckBoxTwoButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(691, 157);
            this.Controls.Add(this.mMainLabel);
            this.Controls.Add(this.mCheckBox);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOkayButton);
            this.Name = "MessageBoxWithCheckBoxTwoButton";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MessageBoxWithDoNotShowAgainCheckBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
