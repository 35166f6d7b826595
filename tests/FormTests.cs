/*
 * Tests the resizer, the password dialog on a closed port, opening a missing port and listing
 * ports, none needing a device. The assembly attribute turns off parallel runs, since these tests
 * share modbus.Instance and Settings.Port with DeviceTests, which also calls EnterPassword.
 */
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AF1500PManager.Tests {
	public class FormTests {
		internal static void EnterPassword(PasswordForm passwordForm, string password) {
			passwordForm.Controls["txtPassword"].Text = password;
			((Button)passwordForm.Controls["btnOK"]).PerformClick();
		}

		[Fact]
		public void ResizeFormScalesFromTheDesignScreenToThePrimaryScreen() {
			Form form = new Form();
			Button button = new Button { Location = new Point(160, 90), Size = new Size(320, 180) };
			form.Controls.Add(button);
			// Design 1280x720: a button at 160,90 sized 320x180 scales by screen width/1280 and
			// height/720, giving W/8, H/8, W/4, H/4.
			new FormResizer().ResizeForm(form, 720, 1280);
			Rectangle screen = Screen.PrimaryScreen.Bounds;
			Assert.Equal(new Rectangle(screen.Width / 8, screen.Height / 8, screen.Width / 4, screen.Height / 4), button.Bounds);
		}

		[Fact]
		public void PasswordOnAClosedPortLeavesTheFormOpenWithTheWrongPasswordText() {
			// Closing the port makes the password read fail; bAdvanceUser starts true to show that
			// a failed check clears it.
			modbus.Instance.Close();
			MainForm mainForm = new MainForm { bAdvanceUser = true };
			PasswordForm passwordForm = new PasswordForm();
			passwordForm.InitPasswordForm(mainForm);
			passwordForm.Show();
			EnterPassword(passwordForm, "1234");
			Assert.True(passwordForm.Visible);
			Assert.Equal("Wrong PassWord,Try Again with Correct Password!!", passwordForm.Controls["lbtext"].Text);
			Assert.False(mainForm.bAdvanceUser);
			Assert.Equal("CriticalError Serial port not open state", modbus.Instance.LastErrorMsg);
			passwordForm.Close();
		}

		[Fact]
		public void OpenOnAMissingPortFailsNamingThePort() {
			// DeviceTests' constructor sets the port name back before its tests.
			Settings.Port.PortName = "/dev/ttyMissing";
			Assert.False(modbus.Instance.Open());
			Assert.False(modbus.Instance.IsOpen);
			Assert.Contains("/dev/ttyMissing", modbus.Instance.LastErrorMsg);
		}

		[Fact]
		public void GetAvailablePortsListsTheMachinesSerialPorts() {
			Assert.Equal(SerialPort.GetPortNames(), modbus.Instance.GetAvailablePorts().Select(port => port.Name));
		}
	}
}
