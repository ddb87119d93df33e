using System;
using System.Windows.Forms;
namespace SelriLia
{
    partial class MessageBoxWithContactButton
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private readonly Action mAction;
        private Button mOKButton;
        private Button mContactOBDALIXButton;
        private Label mWarningMessage;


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
            this.mOKButton = new Button();
            this.mContactOBDALIXButton = new Button();
            this.mWarningMessage = new Label();
            this.SuspendLayout();
            // 
            // mOKButton
            // 
            this.mOKButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.mOKButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mOKButton.Location = new System.Drawing.Point(445, 153);
            this.mOKButton.Margin = new Padding(4, 5, 4, 5);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(112, 39);
            this.mOKButton.TabIndex = 0;
            this.mOKButton.Text = "OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mContactOBDALIXButton
            // 
            this.mContactOBDALIXButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.mContactOBDALIXButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mContactOBDALIXButton.Location = new System.Drawing.Point(18, 153);
            this.mContactOBDALIXButton.Margin = new Padding(4, 5, 4, 5);
            this.mContactOBDALIXButton.Name = "mContactOBDALIXButton";
            this.mContactOBDALIXButton.Size = new System.Drawing.Size(259, 39);
            this.mContactOBDALIXButton.TabIndex = 1;
            this.mContactOBDALIXButton.Text = "Contact IxlaTor";
            this.mContactOBDALIXButton.UseVisualStyleBackColor = true;
            this.mContactOBDALIXButton.Click += new System.EventHandler(this.mContactOBDALIXButton_Click);
            // 
            // mWarningMessage
            // 
            this.mWarningMessage.AutoSize = true;
            this.mWarningMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mWarningMessage.Location = new System.Drawing.Point(13, 19);
            this.mWarningMessage.Margin = new Padding(4, 0, 4, 0);
            this.mWarningMessage.Name = "mWarningMessage";
            this.mWarningMessage.Size = new System.Drawing.Size(109, 25);
            this.mWarningMessage.TabIndex = 2;
            this.mWarningMessage.Text = "mMessage";
            // 
            // MessageBoxWithContactButton
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 222);
            this.ControlBox = false;
            this.Controls.Add(this.mWarningMessage);
            this.Controls.Add(this.mContactOBDALIXButton);
            this.Controls.Add(this.mOKButton);
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "MessageBoxWithContactButton";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "MessageBoxWithContactButton";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
