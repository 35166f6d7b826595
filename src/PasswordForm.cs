/*
 * Asks for a numeric device password and reports the outcome to the owning MainForm through its
 * bAdvanceUser flag. InitPasswordForm must run before the dialog is used, since onOK calls the
 * MainForm it stores. Pressing Enter in the text box clicks OK.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace AF1500PManager {
	public partial class PasswordForm : Form {
		MainForm _parentForm;

		public PasswordForm() {
			InitializeComponent();
		}

		public void InitPasswordForm(MainForm aParentForm) {
			_parentForm = aParentForm;
			txtPassword.Text = "";
			txtPassword.PasswordChar = '*';
			FormResizer aResizer = new FormResizer();
			aResizer.ResizeForm(this, 720, 1280);
			lbtext.Text = "";
			txtPassword.Focus();
		}

		private void onOK(object sender, EventArgs e) {

			string password = txtPassword.Text;
			// Any non-digit, including a minus sign or a space, is rejected here; an empty box
			// passes this test and fails the parse below instead.
			if (Regex.IsMatch(password, @"[^0-9]")) {
				MessageBox.Show("illegal PassWord !!!");
				txtPassword.Text = "";
				_parentForm.bAdvanceUser = false;
				return;
			} else {
				int passwordVerify;
				if (!int.TryParse(password, out passwordVerify))
					passwordVerify = -1;
				// Only 0 to 65535 reach CheckPassWord; for example "70000" parses but is refused
				// here.
				if (passwordVerify < 0 || passwordVerify > ushort.MaxValue) {
					MessageBox.Show("Password is not Correct");
					_parentForm.bAdvanceUser = false;
					return;
				} else {
					if (_parentForm.CheckPassWord(passwordVerify)) {
						this._parentForm.bAdvanceUser = true;
						this.Close();
					} else {
						this.lbtext.Text = "Wrong PassWord,Try Again with Correct Password!!";
						this._parentForm.bAdvanceUser = false;
					}
				}
			}
			return;
		}

		private void onCancel(object sender, EventArgs e) {
			this.Close();
		}

		private void OnKeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '\r') { // enter key is down
				btnOK.PerformClick();
			}
		}



	}
}
