using System;
using System.Windows.Forms;

namespace AF1500PManager {
	public partial class MainForm : Form {
		/// <summary>
		/// The holding register that keeps the device password, and the slave it is read from.
		/// </summary>
		public const ushort PasswordRegister = 0;
		public const int SlaveAddress = 4;

		public bool bAdvanceUser = false;

		public MainForm() {
			InitializeComponent();
		}

		private void OnLoad(object sender, EventArgs e) {
			modbus.Instance.Open();
			lbStatus.Text = modbus.Instance.IsOpen ? StatusInfo.PortInfo : modbus.Instance.LastErrorMsg;
		}

		private void onPassword(object sender, EventArgs e) {
			using (PasswordForm aPasswordForm = new PasswordForm()) {
				aPasswordForm.InitPasswordForm(this);
				aPasswordForm.ShowDialog();
			}
			lbAdvanceUser.Text = bAdvanceUser ? "Advanced user: on" : "Advanced user: off";
		}

		/// <summary>
		/// True only when the device's password register is read and holds password.
		/// </summary>
		public bool CheckPassWord(int password) {
			ushort[] values = new ushort[1];
			return modbus.Instance.PollFunction(PasswordRegister, 1, ref values, SlaveAddress) && values[0] == password;
		}

		private void OnClosed(object sender, FormClosedEventArgs e) {
			modbus.Instance.Close();
		}
	}
}
