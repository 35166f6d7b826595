/*
 * Runs the modbus driver and the forms against ModbusSlave.exe on a socat pty pair. Line builds
 * the pair, Device starts the slave on one end, and DeviceTests shares one Device while each
 * test's constructor reopens modbus.Instance on the other end. Since the driver and Settings.Port
 * are shared statics, a test that moves the driver elsewhere leaves it there until the next test
 * reopens it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace AF1500PManager.Tests {
	/// <summary>
	/// A serial line: a socat pty pair, one end for the program and one for the device.
	/// </summary>
	public sealed class Line : IDisposable {
		public readonly string Program;
		public readonly string Device;
		readonly Process socat;

		public Line() {
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			Program = Path.Combine(folder, "program");
			Device = Path.Combine(folder, "device");
			// raw,echo=0 keeps bytes unchanged and stops a pty echoing the request back as if it
			// were a reply.
			socat = Start("socat", "pty,raw,echo=0,link=" + Device + " pty,raw,echo=0,link=" + Program);
			while (!File.Exists(Program) || !File.Exists(Device))
				Thread.Sleep(50);
		}

		public static Process Start(string fileName, string arguments) {
			return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
		}

		public void Dispose() {
			socat.Kill();
			socat.WaitForExit();
			Directory.Delete(Path.GetDirectoryName(Program), true);
		}
	}

	/// <summary>
	/// The device stand-in on a line: register 0 holds the password 1234, 1 and 2 hold 10 and 20,
	/// 3 holds FF FE, and 4 to 7 are for writes.
	/// </summary>
	public sealed class Device : IDisposable {
		public readonly Line Line = new Line();
		readonly Process slave;

		public Device() {
			// Values after the pty path fill registers from 0 in order, and with no --slave option
			// the address is 4.
			slave = Line.Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModbusSlave.exe") + " " + Line.Device + " 1234 10 20 65534 0 0 0 0");
			// The slave prints its first line after opening the port, so this waits until it
			// listens.
			slave.StandardOutput.ReadLine();
		}

		public void Dispose() {
			slave.Kill();
			Line.Dispose();
		}
	}

	public class DeviceTests : IClassFixture<Device> {
		public DeviceTests(Device device) {
			Open(device.Line.Program);
		}

		static void Open(string portName) {
			Settings.Port.PortName = portName;
			Assert.True(modbus.Instance.Open(), modbus.Instance.LastErrorMsg);
		}

		/// <summary>
		/// Each expected frame lists slave 4, function, start 0 1, count 0 2 and the CRC, low byte
		/// first, in decimal.
		/// </summary>
		[Theory]
		[InlineData(3, " 4 3 0 1 0 2 149 158")]
		[InlineData(4, " 4 4 0 1 0 2 32 94")]
		public void PollFunctionReadsRegisters(int functionCode, string request) {
			ushort[] values = new ushort[2];
			Assert.True(modbus.Instance.PollFunction(1, 2, ref values, 4, functionCode));
			Assert.Equal(new ushort[] { 10, 20 }, values);
			Assert.Equal("BuiildMsgBeforeWrite: " + request, CMyError.BuildMsg);
		}

		[Fact]
		public void SignedAnd32BitReads() {
			short[] shorts = new short[1];
			// Register 3 holds 65534 (0xFFFE), which is -2 as a signed 16-bit value but stays
			// 65534 read into an int.
			Assert.True(modbus.Instance.PollFunction_short(3, 1, ref shorts));
			Assert.Equal(-2, shorts[0]);
			int[] ints = new int[1];
			Assert.True(modbus.Instance.SendFc3(4, 3, 1, ref ints));
			Assert.Equal(65534, ints[0]);
		}

		[Fact]
		public void WritesReachTheDevice() {
			// 500 is 0x01F4, so the frame carries 1 244 after function 16, start 4, count 1 and
			// byte count 2.
			Assert.True(modbus.Instance.WriteFunction(4, "500"));
			Assert.Equal("BuiildMsgBeforeWrite:  4 16 0 4 0 1 2 1 244 152 147", CMyError.BuildMsg);
			Assert.True(modbus.Instance.WriteFunction_short(5, "-2"));
			Assert.True(modbus.Instance.WriteFunction(6, new ushort[] { 7, 8 }, 4));
			ushort[] values = new ushort[4];
			Assert.True(modbus.Instance.PollFunction(4, 4, ref values, 4));
			Assert.Equal(new ushort[] { 500, 65534, 7, 8 }, values);

			Assert.False(modbus.Instance.WriteFunction(4, "abc"));
			Assert.Equal("Coverting Value for 4value = abc", modbus.Instance.LastErrorMsg);
		}

		[Fact]
		public void PortWriteReadReadsRegisters() {
			ushort[] values = new ushort[2];
			Assert.True(modbus.Instance.portWriteRead(4, 1, 2, 3, ref values));
			Assert.Equal(new ushort[] { 10, 20 }, values);
		}

		[Fact]
		public void AnExceptionReplyFailsAndIsLogged() {
			MemoryAppender log = new MemoryAppender();
			BasicConfigurator.Configure(modbus.Log.Logger.Repository, log);
			ushort[] values = new ushort[1];
			// Register 100 lies past the eight-register table, so the slave answers exception 2;
			// 100 is 0x0064 in the log.
			Assert.False(modbus.Instance.PollFunction(100, 1, ref values, 4));
			Assert.Contains(log.GetEvents(), e => e.RenderedMessage.StartsWith("Exception, Illegal Data Address at: 0x0064"));
		}

		[Fact]
		public void ASilentSlaveTimesOut() {
			ushort[] values = new ushort[1];
			// The slave ignores frames for address 7, so no reply comes.
			Assert.False(modbus.Instance.PollFunction(0, 1, ref values, 7));
			Assert.StartsWith("TimeOutException Error in Read Registers event", modbus.Instance.LastErrorMsg);
		}

		[Fact]
		public void AReplyWithABadCrcFails() {
			using (Line line = new Line())
			using (SerialPort device = new SerialPort(line.Device)) {
				device.Open();
				Open(line.Program);
				Task.Run(() => {
					// A one-register read request is eight bytes; take it all before replying.
					for (int i = 0; i < 8; i++)
						device.ReadByte();
					// Slave 4, function 3, two bytes holding 1, then two zero CRC bytes the driver
					// must reject.
					device.Write(new byte[] { 4, 3, 2, 0, 1, 0, 0 }, 0, 7);
				});
				ushort[] values = new ushort[1];
				Assert.False(modbus.Instance.PollFunction(0, 1, ref values, 4));
				Assert.Equal("CRC error", modbus.Instance.LastErrorMsg);
			}
		}

		[Fact]
		public void FailedRequestsReturnFalseAndFreeThePollLock() {
			ushort[] values = new ushort[1];
			short[] shorts = new short[1];
			// Arrays hold one value while two registers are asked for, so each call must fail and
			// still release the lock.
			Assert.False(modbus.Instance.PollFunction(1, 2, ref values, 4));
			Assert.False(modbus.Instance.PollFunction_short(1, 2, ref shorts));
			Assert.True(PollLockIsFree());

			Line line = new Line();
			Settings.Port.PortName = line.Program;
			// A separate driver on a line with no slave, leaving modbus.Instance where it is.
			modbus driver = new modbus();
			Assert.True(driver.Open(), driver.LastErrorMsg);
			Assert.False(driver.WriteFunction(0, "1"));
			Assert.StartsWith("write event Failed:", driver.LastErrorMsg);
			Assert.True(PollLockIsFree());

			// Removing the line under the open port makes later writes fail.
			line.Dispose();
			Assert.False(driver.WriteFunction(0, "1"));
			Assert.False(driver.WriteFunction_short(0, "1"));
			Assert.True(PollLockIsFree());
			driver.Close();
		}

		/// <summary>
		/// Tries the mutex from another thread: a mutex is reentrant, so the test thread would get
		/// it even if it held it.
		/// </summary>
		static bool PollLockIsFree() {
			bool free = false;
			Thread other = new Thread(() => {
				free = modbus.MuTexPollLock.WaitOne(0);
				if (free)
					modbus.MuTexPollLock.ReleaseMutex();
			});
			other.Start();
			other.Join();
			return free;
		}

		[Fact]
		public void TheMainWindowShowsTheOpenPortAndClosesIt() {
			// Show raises Load, which opens the port; Close raises FormClosed, which closes it.
			MainForm mainForm = new MainForm();
			mainForm.Show();
			Assert.True(modbus.Instance.IsOpen);
			Assert.Equal(StatusInfo.PortInfo, mainForm.Controls["lbStatus"].Text);
			Assert.EndsWith("program: 9600 bps, 8N1", StatusInfo.PortInfo);
			mainForm.Close();
			Assert.False(modbus.Instance.IsOpen);
		}

		[Fact]
		public void ThePasswordDialogChecksThePasswordOnTheDevice() {
			MainForm mainForm = new MainForm();
			PasswordForm passwordForm = new PasswordForm();
			passwordForm.InitPasswordForm(mainForm);
			passwordForm.Show();
			FormTests.EnterPassword(passwordForm, "4321");
			Assert.True(passwordForm.Visible);
			Assert.Equal("Wrong PassWord,Try Again with Correct Password!!", passwordForm.Controls["lbtext"].Text);

			FormTests.EnterPassword(passwordForm, "1234");
			Assert.True(mainForm.bAdvanceUser);
			Assert.False(passwordForm.Visible);
		}
	}
}
