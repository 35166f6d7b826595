namespace AF1500PManager {
	partial class MainForm {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.lbStatus = new System.Windows.Forms.Label();
			this.btnPassword = new System.Windows.Forms.Button();
			this.lbAdvanceUser = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lbStatus
			// 
			this.lbStatus.AutoSize = true;
			this.lbStatus.Location = new System.Drawing.Point(12, 15);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(0, 13);
			this.lbStatus.TabIndex = 0;
			// 
			// btnPassword
			// 
			this.btnPassword.Location = new System.Drawing.Point(12, 45);
			this.btnPassword.Name = "btnPassword";
			this.btnPassword.Size = new System.Drawing.Size(120, 38);
			this.btnPassword.TabIndex = 1;
			this.btnPassword.Text = "Device Password";
			this.btnPassword.UseVisualStyleBackColor = true;
			this.btnPassword.Click += new System.EventHandler(this.onPassword);
			// 
			// lbAdvanceUser
			// 
			this.lbAdvanceUser.AutoSize = true;
			this.lbAdvanceUser.Location = new System.Drawing.Point(145, 58);
			this.lbAdvanceUser.Name = "lbAdvanceUser";
			this.lbAdvanceUser.Size = new System.Drawing.Size(0, 13);
			this.lbAdvanceUser.TabIndex = 2;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(400, 100);
			this.Controls.Add(this.lbAdvanceUser);
			this.Controls.Add(this.btnPassword);
			this.Controls.Add(this.lbStatus);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "AF1500P Manager";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnClosed);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lbStatus;
		private System.Windows.Forms.Button btnPassword;
		private System.Windows.Forms.Label lbAdvanceUser;
	}
}
