/*
 * Modbus RTU master on one SafeSerialPort configured from Settings.Port. Each exchange discards
 * the serial buffers, builds an 8-byte read request or a variable-length function 16 write frame
 * ending in a CRC-16, stores it in the shared message field, writes it, then blocks reading a
 * fixed number of reply bytes and checks the reply CRC. Read replies are decoded as big-endian
 * 16-bit registers into the caller's array. Outcomes come back as bool results plus the shared
 * LastErrorMsg and LastMsg texts, and the Poll and string Write wrappers serialize exchanges with
 * the static MuTexPollLock. Open must succeed before any send, since each send first checks
 * sp.IsOpen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Threading;
using System.Timers;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using log4net;

namespace AF1500PManager {
	public sealed class modbus {
		public delegate void EventHandlerStringAndColor(string param, Color foreColor);

		private SafeSerialPort sp;
		public string modbusStatus;

		/// <summary>
		/// Static fields initialize in textual order, so Log and MuTexPollLock already exist when
		/// the instance below is constructed and its constructor calls Log.Info.
		/// </summary>
		public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Held around one request and reply by PollFunction, PollFunction_short and both string
		/// WriteFunction overloads so that only one exchange is on the wire at a time. A Mutex must
		/// be released by the thread that acquired it.
		/// </summary>
		public static Mutex MuTexPollLock = new Mutex();
		public static readonly object LockModbusTimeoutOccured = new object();
		/// <summary>
		/// Built during type initialization and returned by Instance; the constructor is public, so
		/// other instances with their own port object can also be made.
		/// </summary>
		private static readonly modbus instance = new modbus();
		public EventHandlerStringAndColor ModbusInfoChanged;

		/// <summary>
		/// Only some methods clear this on entry, so read it after a call has returned false rather
		/// than as the state of the last call.
		/// </summary>
		public string LastErrorMsg = "";
		public string LastMsg = "";
		private byte[] _readDataBuf = new byte[256];

		/// <summary>
		/// The last request frame. ModbusExceptionCode reads its bytes 2 and 3 and dumps it whole,
		/// so each send assigns it before writing.
		/// </summary>
		public byte[] message;


		#region Constructor
		
		/// <summary>
		/// The port object is created once here; Open copies Settings.Port into it again on every
		/// call, so settings changed between opens take effect.
		/// </summary>
		public modbus() {
			sp = new SafeSerialPort(
				AF1500PManager.Settings.Port.PortName,
				AF1500PManager.Settings.Port.BaudRate,
				AF1500PManager.Settings.Port.Parity,
				AF1500PManager.Settings.Port.DataBits,
				AF1500PManager.Settings.Port.StopBits
			);

			// Set up log4net
			log4net.Config.XmlConfigurator.Configure();
			Log.Info("log4net started!");
		}

		#endregion

		#region Destructor

		~modbus() {

		}

		#endregion

		#region Singleton Instance
		/// <summary>
		/// Return the Default instance of the Modbus class
		/// </summary>
		public static modbus Instance {
			get { return instance; }
		}
		#endregion

		#region Public Open / Close
		public List<ComPortInfo> GetAvailablePorts() {
			return ComPortInfo.GetComPortsInfo();
		}

		/// <summary>
		/// Open the com port with the timeout asociated and the Modbus mode specified
		/// </summary>
		public bool Open() {
			LastErrorMsg = "";
			// SerialPort refuses a new PortName while open, so the port is closed before the
			// settings are copied in.
			Close();
			if (sp.IsOpen)
				Close(); // close the com port before reopening.

			// open the com port if it is not aleady opened
			if (!sp.IsOpen) {
				sp.PortName = AF1500PManager.Settings.Port.PortName;
				sp.BaudRate = AF1500PManager.Settings.Port.BaudRate;
				sp.Parity = AF1500PManager.Settings.Port.Parity;
				sp.DataBits = AF1500PManager.Settings.Port.DataBits;
				sp.StopBits = AF1500PManager.Settings.Port.StopBits;
				sp.Handshake = AF1500PManager.Settings.Port.Handshake;

				//The DTR/RTS Setting
				sp.RtsEnable = true;
				sp.DtrEnable = true;
				// These timeouts apply to each single ReadByte in GetResponse, so a reply that
				// stops early fails one second after its last byte.
				sp.ReadTimeout = 1000;
				sp.WriteTimeout = 1000;

				try {
					// SafeSerialPort.Open catches its own exceptions, so a failed open surfaces
					// here when DiscardInBuffer runs on a closed port and throws
					// InvalidOperationException, which the general catch below records.
					sp.Open();
					sp.DiscardInBuffer();
					sp.DiscardOutBuffer();
				} catch (System.IO.IOException e) {
					LastErrorMsg = "Error opening " + sp.PortName + ": " + e.Message;
					Log.Error(LastErrorMsg);
					return false;
				} catch (System.UnauthorizedAccessException e) {
					LastErrorMsg = "Error opening " + sp.PortName + ": " + e.Message;
					Log.Error(LastErrorMsg);
					return false;
				} catch (Exception e) {
					LastErrorMsg = "Error opening " + sp.PortName + ": " + e.Message;
					Log.Error(LastErrorMsg);
					return false;
				}
				LastMsg = sp.PortName + " opened successfully ";
				// Example: Parity.None, 9600 baud, 8 data bits and StopBits.One give "COM3: 9600
				// bps, 8N1", the parity shown by the first letter of its enum name.
				String parityPort = sp.Parity.ToString().Substring(0, 1);
				String strPortInfo = String.Format("{0}: {1} bps, {2}{3}{4}", sp.PortName, sp.BaudRate, sp.DataBits, parityPort, (int)sp.StopBits);
				LastMsg += strPortInfo;
				StatusInfo.PortInfo = strPortInfo;
				Log.Info(LastMsg);
				return true;
			} else {
				// Reached only if the port still reports open after both Close calls.
				modbusStatus = sp.PortName + " already opened";
				Log.Error(modbusStatus);
				return false;
			}

		}

		/// <summary>
		/// Close the com port
		/// </summary>
		public bool Close() {
			try {
				sp.Close();
			} catch (Exception e) {
				LastErrorMsg = "Error closing " + sp.PortName + ": " + e.Message;
				Log.Error(LastErrorMsg);
				return false;
			}
			LastMsg = sp.PortName + " closed successfully";
			Log.Info(LastMsg);
			return true;
		}

		/// <summary>
		/// Dispose and close the SerialPort Object sp when writing to it fails
		/// </summary>
		private void ResetConnection() {
			try {
				// The test write probes the port; only an IOException leads to the dispose and
				// close, and any other exception goes to the caller.
				sp.Write("Any value");
			} catch (System.IO.IOException) {
				//SerialPort Dispose
				sp.Dispose();
				sp.Close();
			}
		}
		#endregion

		#region Public Property IsOpen

		public bool IsOpen {
			get {
				return sp.IsOpen;
			}
		}
		#endregion


		#region Public Event modbusTimeoutTimer_Elapsed

		private void modbusTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e) {
			lock (LockModbusTimeoutOccured) {
			}
		}
		#endregion


		/// <summary>
		/// CreateCRC
		/// </summary>
		private void GetCRC(byte[] message, ref byte[] CRC) {
			//Function expects a modbus message of any length as well as a 2 byte CRC array in which to 
			//return the CRC values:

			ushort CRCFull = 0xFFFF;
			char CRCLSB;

			// Modbus CRC-16: start at 0xFFFF, shift right once per bit and XOR 0xA001 whenever a 1
			// is shifted out. The last two bytes are skipped, so the same routine serves building,
			// where those slots are still empty, and checking, where they hold the received CRC.
			for (int i = 0; i < (message.Length) - 2; i++) {
				CRCFull = (ushort)(CRCFull ^ message[i]);

				for (int j = 0; j < 8; j++) {
					CRCLSB = (char)(CRCFull & 0x0001);
					CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

					if (CRCLSB == 1)
						CRCFull = (ushort)(CRCFull ^ 0xA001);
				}
			}
			// Modbus sends the CRC low byte first, so CRC[0] holds the low byte and is written
			// before CRC[1].
			CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
			CRC[0] = (byte)(CRCFull & 0xFF);
		}

		/// <summary>
		/// Build Message
		/// Create the modbus message with the specia le information and the propper CRC
		/// </summary>
		private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message) {
			byte[] CRC = new byte[2];

			// Only bytes 0 to 5 are set here. Callers with a payload, such as function 16's byte
			// count and data from index 6, must fill it before this call because the CRC covers
			// every byte up to the last two. Example: start 0x0100 with 2 registers gives bytes 2
			// to 5 as 01 00 00 02.
			message[0] = address;
			message[1] = type;
			message[2] = (byte)(start >> 8);
			message[3] = (byte)start;
			message[4] = (byte)(registers >> 8);
			message[5] = (byte)registers;

			GetCRC(message, ref CRC);
			message[message.Length - 2] = CRC[0];
			message[message.Length - 1] = CRC[1];

			// The decimal dump is kept in CMyError.BuildMsg; PollFunction and PollFunction_short
			// clear it before each exchange.
			string buildStr = ByteArrayToDecimalString(message);
			CMyError.BuildMsg = "BuiildMsgBeforeWrite: " + buildStr;
		}

		/// <summary>
		/// Checks only the CRC; the address, function code and byte count of the reply are not
		/// compared with the request.
		/// </summary>
		private bool CheckResponse(byte[] response) {
			//Perform a basic CRC check:
			byte[] CRC = new byte[2];
			string responseStr = ByteArrayToDecimalString(response);
			CMyError.ResponseMsg = "Modbus Response: " + responseStr;
			GetCRC(response, ref CRC);
			if (CRC[0] == response[response.Length - 2] && CRC[1] == response[response.Length - 1])
				return true;
			else
				return false;
		}

		/// <summary>
		/// Get Response
		/// This functioin will block until a response is received or until a timeout has occorred.
		/// </summary>
		private void GetResponse(ref byte[] response) {
			// Blocks for exactly response.Length bytes, each ReadByte bounded by ReadTimeout;
			// bytes read before a TimeoutException stay in the array. A device exception reply is
			// 5 bytes, so when a longer reply is expected the read times out with the exception
			// code in response[2], where ModbusExceptionCode looks for it.
			for (int i = 0; i < response.Length; i++) {
				response[i] = (byte)(sp.ReadByte());
			}
		}


		/// <summary>
		/// Send Fc16 to write values to the slave's registers
		/// </summary>
		/// <param name="address">Slave's address.</param>
		/// <param name="start">Assigned the setting address.</param>
		/// <param name="registers">Assigned the register quantity.</param>
		/// <param name="values">Values to write.</param>
		public bool SendFc16(byte address, ushort start, ushort registers, ushort[] values) {
			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();

				// Frame layout: address, function, start (2), count (2), byte count, 2 bytes per
				// register, CRC (2); one register gives 11 bytes. The 8-byte reply echoes address,
				// function, start and count, then CRC.
				byte[] message_fc16 = new byte[9 + 2 * registers];
				byte[] response = new byte[8];

				// Byte count and big-endian data are written before BuildMessage so the CRC covers
				// them; a value of 0x1234 goes out as 0x12 then 0x34.
				message_fc16[6] = (byte)(registers * 2);
				for (int i = 0; i < registers; i++) {
					message_fc16[7 + 2 * i] = (byte)(values[i] >> 8);
					message_fc16[8 + 2 * i] = (byte)(values[i]);
				}

				BuildMessage(address, 16, start, registers, ref message_fc16);
				// Set before writing so ModbusExceptionCode can read this request's start address
				// if the exchange fails.
				message = message_fc16;
				try {
					sp.Write(message_fc16, 0, message_fc16.Length);
					GetResponse(ref response);
				} catch (Exception err) {
					LastErrorMsg = "write event Failed:" + err.Message;
					ModbusExceptionCode(response);
					return false;
				}
				if (CheckResponse(response)) {
					LastMsg = "Write successful";
					return true;
				} else {
					LastErrorMsg = "CRC error";
					return false;
				}
			} else {
				LastErrorMsg = "Serial port not in open";
				return false;
			}
		}

		/// <summary>
		/// Same frame as the ushort overload. The byte casts keep only the low 8 bits, so -2 goes
		/// out as FF FE, the same bytes as 0xFFFE.
		/// </summary>
		public bool SendFc16(byte address, ushort start, ushort registers, short[] values) {
			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();

				byte[] message_fc16 = new byte[9 + 2 * registers];
				byte[] response = new byte[8];

				message_fc16[6] = (byte)(registers * 2);
				for (int i = 0; i < registers; i++) {
					message_fc16[7 + 2 * i] = (byte)(values[i] >> 8);
					message_fc16[8 + 2 * i] = (byte)(values[i]);
				}

				BuildMessage(address, 16, start, registers, ref message_fc16);
				message = message_fc16;
				try {
					sp.Write(message_fc16, 0, message_fc16.Length);
					GetResponse(ref response);
				} catch (Exception err) {
					LastErrorMsg = "write event Failed:" + err.Message;
					ModbusExceptionCode(response);
					return false;
				}
				if (CheckResponse(response)) {
					LastMsg = "Write successful";
					return true;
				} else {
					LastErrorMsg = "CRC error";
					return false;
				}
			} else {
				LastErrorMsg = "Serial port not in open";
				return false;
			}
		}



		/// <summary>
		/// Send Fc3 to send message via address of assigned location
		/// </summary>
		/// <param name="address">Slave's address.</param>
		/// <param name="start">Assigned the reading information address.</param>
		/// <param name="registers">Assigned the register quantity.</param>
		/// <param name="values">Return values.</param>
		public bool SendFc3(byte address, ushort start, ushort registers, ref ushort[] values) {
			// Request is always 8 bytes; the reply is address, function, byte count, 2 bytes per
			// register and CRC, for example 9 bytes for 2 registers.
			LastErrorMsg = "";
			LastMsg = "";
			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();
				message = new byte[8];
				byte[] response = new byte[5 + 2 * registers];
				for (int i = 0; i < 5 + 2 * registers; i++) {
					response[i] = 0;
				}


				BuildMessage(address, 3, start, registers, ref message);
				try {
					sp.Write(message, 0, message.Length);
					GetResponse(ref response);
				} catch (System.IO.IOException ex) {
					LastErrorMsg = "IOException in Read Registers event: " + ex.Message;
					ModbusExceptionCode(response);
					return false;
				} catch (System.UnauthorizedAccessException ex) {
					LastErrorMsg = "CriticalError in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					// Only this read closes the port on UnauthorizedAccessException, so later
					// sends fail the IsOpen check until Open runs again.
					Close();
					return false;

				} catch (TimeoutException ex) {
					LastErrorMsg = "TimeOutException Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					ModbusExceptionCode(response);
					return false;
				} catch (Exception ex) {
					LastErrorMsg = "Exception Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					ModbusExceptionCode(response);
					return false;
				}

				if (CheckResponse(response)) {
					// (Length - 5) / 2 equals registers, and values must have at least that many
					// elements. Example: data bytes 01 2C decode to 0x012C = 300.
					for (int i = 0; i < (response.Length - 5) / 2; i++) {
						values[i] = response[2 * i + 3];
						values[i] <<= 8;
						values[i] += response[2 * i + 4];
					}
					LastMsg = "Read Registers successful";
					Log.Info(LastMsg);
					return true;
				} else {
					LastErrorMsg = "CRC error";
					Log.Error(LastErrorMsg);
					return false;
				}
			} else {
				LastErrorMsg = "CriticalError Serial port not open state";
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Same exchange as SendFc3 with signed decoding; it does not clear LastErrorMsg or LastMsg
		/// on entry.
		/// </summary>
		public bool SendFc3_short(byte address, ushort start, ushort registers, ref short[] values) {

			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();
				message = new byte[8];
				byte[] response = new byte[5 + 2 * registers];

				BuildMessage(address, 3, start, registers, ref message);
				try {
					sp.Write(message, 0, message.Length);
					GetResponse(ref response);
				} catch (System.IO.IOException ex) {
					LastErrorMsg = "IOException "
						+ "  in Read Registers event: " + ex.Message;
					ModbusExceptionCode(response);
					return false;
				} catch (System.UnauthorizedAccessException ex) {
					LastErrorMsg = "CriticalError in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					return false;
				} catch (TimeoutException ex) {
					LastErrorMsg = "TimeoutException Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					ModbusExceptionCode(response);
					return false;
				} catch (Exception ex) {
					LastErrorMsg = "Exception Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					ModbusExceptionCode(response);
					return false;
				}

				if (CheckResponse(response)) {
					for (var i = 0; i < (response.Length - 5) / 2; i++) {
						// Signed decoding: FF FE gives -2, 01 2C gives 300.
						values[i] = (short)(response[i * 2 + 3] << 8 | response[i * 2 + 4]);
					}
					LastMsg = "Read Registers successful";
					Log.Info(LastMsg);
					return true;
				} else {
					LastErrorMsg = "CRC error";
					Log.Error(LastErrorMsg);
					return false;
				}
			} else {
				LastErrorMsg = "CriticalError Serial port not open state";
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Input-register read with function 4. Its catch blocks do not call ModbusExceptionCode,
		/// so a device exception reply shows only as the caught exception's text.
		/// </summary>
		public bool SendFc4(byte address, ushort start, ushort registers, ref ushort[] values) {
			LastErrorMsg = "";
			LastMsg = "";
			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();
				message = new byte[8];
				byte[] response = new byte[5 + 2 * registers];
				for (int i = 0; i < 5 + 2 * registers; i++) {
					response[i] = 0;
				}

				BuildMessage(address, 4, start, registers, ref message);
				try {
					sp.Write(message, 0, message.Length);
					GetResponse(ref response);
				} catch (System.IO.IOException ex) {
					LastErrorMsg = "IOException "
						+ " in Read Registers event: " + ex.Message;
					return false;
				} catch (System.UnauthorizedAccessException ex) {
					LastErrorMsg = "CriticalError "
						+ " in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					return false;
				} catch (TimeoutException ex) {
					LastErrorMsg = "TimeOutException Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					return false;
				} catch (Exception ex) {
					LastErrorMsg = "Exception Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					return false;
				}
				if (CheckResponse(response)) {
					for (int i = 0; i < (response.Length - 5) / 2; i++) {
						values[i] = response[2 * i + 3];
						values[i] <<= 8;
						values[i] += response[2 * i + 4];
					}
					LastMsg = "Read Registers successful";
					Log.Info(LastMsg);
					return true;
				} else {
					LastErrorMsg = "CRC error";
					Log.Error(LastErrorMsg);
					return false;
				}
			} else {
				LastErrorMsg = "CriticalError Serial port not in open state";
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Function 4 read with signed decoding, laid out like SendFc3_short.
		/// </summary>
		public bool SendFc4_short(byte address, ushort start, ushort registers, ref short[] values) {
			LastErrorMsg = "";
			LastMsg = "";
			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();
				message = new byte[8];
				byte[] response = new byte[5 + 2 * registers];


				BuildMessage(address, 4, start, registers, ref message);
				try {
					sp.Write(message, 0, message.Length);

					GetResponse(ref response);
				} catch (System.IO.IOException ex) {
					LastErrorMsg = "IOException "
						+ " in Read Registers event: " + ex.Message;
					ModbusExceptionCode(response);
					return false;
				} catch (System.UnauthorizedAccessException ex) {
					LastErrorMsg = "CriticalError in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					return false;
				} catch (TimeoutException ex) {
					LastErrorMsg = "TimeoutException Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					ModbusExceptionCode(response);
					return false;
				} catch (Exception ex) {
					LastErrorMsg = "Exception Error in Read Registers event: " + ex.Message;
					Log.Error(LastErrorMsg);
					ModbusExceptionCode(response);
					return false;
				}

				if (CheckResponse(response)) {
					for (var i = 0; i < (response.Length - 5) / 2; i++) {
						values[i] = (short)(response[i * 2 + 3] << 8 | response[i * 2 + 4]);
					}
					LastMsg = "Read Registers successful";
					Log.Info(LastMsg);
					return true;
				} else {
					LastErrorMsg = "CRC error";
					Log.Error(LastErrorMsg);
					return false;
				}
			} else {
				LastErrorMsg = "CriticalError Serial port not in open state";
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Send Fc3 to send mesaage to address of assigned location for 32 bits
		/// </summary>
		/// <param name="address">Slave's address.</param>
		/// <param name="start">Assigned the reading address.</param>
		/// <param name="registers">Assigned the register quantity.</param>
		/// <param name="values">Return values.</param>
		public bool SendFc3(byte address, ushort start, ushort registers, ref int[] values) {
			// Results are stored in ints with no sign extension, so each stays in 0 to 65535; FF
			// FE gives 65534.
			if (sp.IsOpen) {
				sp.DiscardOutBuffer();
				sp.DiscardInBuffer();
				message = new byte[8];
				byte[] response = new byte[5 + 2 * registers];


				BuildMessage(address, 3, start, registers, ref message);
				try {
					sp.Write(message, 0, message.Length);
					GetResponse(ref response);
				} catch (Exception err) {
					LastErrorMsg = "Read Registers Failed: " + err.Message;
					ModbusExceptionCode(response);
					return false;
				}

				if (CheckResponse(response)) {
					for (int i = 0; i < (response.Length - 5) / 2; i++) {
						values[i] = response[2 * i + 3];
						values[i] <<= 8;
						values[i] += response[2 * i + 4];
					}
					LastMsg = "Read Registers successful";
					return true;
				} else {
					LastErrorMsg = "CRC error";
					return false;
				}
			} else {
				LastErrorMsg = "Serial port not open";
				return false;
			}
		}

		#region Non Public Method

		/// <summary>
		/// Send Fc16 to change value by start address
		/// </summary>
		/// <param name="startingAddress"></param>
		/// <param name="strWriteValue"></param>
		/// <param name="slaveID"></param>
		public bool WriteFunction(ushort startingAddress, string strWriteValue, int slaveID = 4) {
			// Convert.ToByte runs before the try, so a slaveID outside 0 to 255 throws
			// OverflowException to the caller.
			byte address = System.Convert.ToByte(slaveID);
			bool functionResult = false;
			ushort[] values = new ushort[1];

			// The text must parse as 0 to 65535; "-1" or "70000" returns false with LastErrorMsg
			// set.
			if (!ushort.TryParse(strWriteValue, out values[0])) {
				LastErrorMsg = "Coverting Value for " + startingAddress.ToString() + "value = " + strWriteValue;
				return false;
			}

			try {
				// A closed port returns false without setting LastErrorMsg.
				if (!sp.IsOpen) {
					return false;
				} else {
					// The mutex is held only around the exchange; the finally releases it even
					// when SendFc16 throws, and the outer catch then records the exception.
					MuTexPollLock.WaitOne();
					try {
						if (this.SendFc16(address, startingAddress, 1, values)) {
							functionResult = true;
						} else {
							functionResult = false;
						}
					} finally {
						MuTexPollLock.ReleaseMutex();
					}
				}
				return functionResult;
			} catch (System.IO.IOException ex) {
				LastErrorMsg = " IOException in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (System.UnauthorizedAccessException ex) {
				LastErrorMsg = "CriticalError Write in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (TimeoutException ex) {
				LastErrorMsg = "TimeOutException Error in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (Exception ex) {
				LastErrorMsg = "Error in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Send Fc16 to change value by start address
		/// </summary>
		/// <param name="startingAddress"></param>
		/// <param name="strWriteValue"></param>
		/// <param name="slaveID"></param>
		public bool WriteFunction_short(ushort startingAddress, string strWriteValue, int slaveID = 4) {
			byte address = System.Convert.ToByte(slaveID);
			bool functionResult = false;
			short[] values = new short[1];

			// Accepts -32768 to 32767; the value goes through the signed SendFc16 overload.
			if (!short.TryParse(strWriteValue, out values[0])) {
				LastErrorMsg = "Coverting Value for " + startingAddress.ToString() + "value = " + strWriteValue;
				return false;
			}

			try {
				if (!sp.IsOpen) {
					return false;
				} else {
					MuTexPollLock.WaitOne();
					try {
						if (SendFc16(address, startingAddress, 1, values)) {
							functionResult = true;
						} else {
							functionResult = false;
						}
					} finally {
						MuTexPollLock.ReleaseMutex();
					}
				}
				return functionResult;
			} catch (System.IO.IOException ex) {
				LastErrorMsg = " IOException in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (UnauthorizedAccessException ex) {
				LastErrorMsg = "CriticalError Write in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (TimeoutException ex) {
				LastErrorMsg = "TimeOutException Error in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (Exception ex) {
				LastErrorMsg = "Error in WriteRegisters event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Send Fc16 to change value by start address
		/// </summary>
		/// <param name="startingAddress"></param>
		/// <param name="Values"></param>
		/// <param name="slaveID"></param>
		public bool WriteFunction(ushort startingAddress, ushort[] Values, int slaveID) {

			// Takes no mutex, and the register count is Values.Length; an empty array sends a
			// frame with a count of 0.
			byte address = System.Convert.ToByte(slaveID);
			try {
				if (SendFc16(address, startingAddress, (ushort)Values.Length, Values)) {
					return true;
				} else {
					return false;
				}
			} catch (Exception err) {
				LastErrorMsg = "write Register Failed:" + err.Message;
				return false;
			}

		}

		/// <summary>
		/// Sends any function code but sizes the reply as 5 + 2 * registers. Only codes whose
		/// reply has the read layout (address, function, byte count, data, CRC) decode as intended.
		/// It does not take MuTexPollLock.
		/// </summary>
		public bool portWriteRead(byte address, ushort start, ushort registers, int functioncode, ref ushort[] values) {
			if (!sp.IsOpen) {
				LastErrorMsg = "CriticalError Serial port not in open state";
				Log.Error(LastErrorMsg);
				return false;
			}

			LastErrorMsg = "";
			LastMsg = "";

			sp.DiscardOutBuffer();
			sp.DiscardInBuffer();
			message = new byte[8];
			byte[] response = new byte[5 + 2 * registers];
			for (int i = 0; i < 5 + 2 * registers; i++) {
				response[i] = 0;
			}

			// The cast keeps only the low 8 bits of functioncode.
			BuildMessage(address, (byte)functioncode, start, registers, ref message);
			try {
				sp.Write(message, 0, message.Length);
				GetResponse(ref response);
			} catch (System.IO.IOException ex) {
				LastErrorMsg = "IOException Error in Read Registers event: " + ex.Message;
				return false;
			} catch (System.UnauthorizedAccessException ex) {
				LastErrorMsg = "CriticalError  in Read Registers event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (TimeoutException ex) {
				LastErrorMsg = "TimeoutException Error in Read Registers event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			} catch (Exception ex) {
				LastErrorMsg = "Exception Error in Read Registers event: " + ex.Message;
				Log.Error(LastErrorMsg);
				return false;
			}

			if (CheckResponse(response)) {
				for (int i = 0; i < (response.Length - 5) / 2; i++) {
					values[i] = response[2 * i + 3];
					values[i] <<= 8;
					values[i] += response[2 * i + 4];
				}
				LastMsg = "Read Registers successful";
				Log.Info(LastMsg);
				return true;
			} else {
				LastErrorMsg = "CRC error";
				Log.Error(LastErrorMsg);
				return false;
			}
		}

		/// <summary>
		/// Send Fc3/Fc4 to read message by start address
		/// </summary>
		/// <param name="startingAddress"></param>
		/// <param name="quantity"></param>
		/// <param name="values"></param>
		/// <param name="slaveID"></param>
		/// <param name="functionCode"></param>
		public bool PollFunction(
				ushort startingAddress,
				ushort quantity,
				ref ushort[] values,
				int slaveID = 1,
				int functionCode = 3
			) {
			bool functionResult = false;

			try {
				// The shared texts are cleared only after the mutex is held, so a waiting thread
				// does not wipe the texts of an exchange in progress.
				MuTexPollLock.WaitOne();
				LastErrorMsg = "";
				LastMsg = "";
				CMyError.BuildMsg = "";
				CMyError.ResponseMsg = "";
				// Any functionCode other than 4, including 16, is sent as a function 3 read.
				if (functionCode == 4) {
					// Convert.ToByte is inside the try, so a slaveID outside 0 to 255 becomes a
					// "CriticalError" message and a false result.
					if (SendFc4(System.Convert.ToByte(slaveID), startingAddress, quantity, ref values)) {
						functionResult = true;
					} else {
						functionResult = false;
					}
				} else {
					if (SendFc3(System.Convert.ToByte(slaveID), startingAddress, quantity, ref values)) {
						functionResult = true;
					} else {
						functionResult = false;
					}
				}
				// Returning here still runs the finally, which releases the mutex; the return
				// below is reached only through the catch.
				return functionResult;
			} catch (Exception ex) {
				LastErrorMsg = "CriticalError : " + ex.Message;
				functionResult = false;
			} finally {
				MuTexPollLock.ReleaseMutex();
			}
			return functionResult;
		}

		/// <summary>
		/// Send Fc3/Fc4 to read message by start address then transform to short
		/// </summary>
		/// <param name="startingAddress"></param>
		/// <param name="quantity"></param>
		/// <param name="values"></param>
		/// <param name="slaveID"></param>
		/// <param name="functionCode"></param>
		public bool PollFunction_short(
				ushort startingAddress,
				ushort quantity,
				ref short[] values,
				int slaveID = 4,
				int functionCode = 3
			) {
			LastErrorMsg = "";
			LastMsg = "";
			CMyError.BuildMsg = "";
			CMyError.ResponseMsg = "";

			bool functionResult = false;

			try {
				MuTexPollLock.WaitOne();
				// Same dispatch as PollFunction: 4 selects SendFc4_short and every other code
				// SendFc3_short.
				if (functionCode == 4) {
					if (SendFc4_short(System.Convert.ToByte(slaveID), startingAddress, quantity, ref values)) {
						functionResult = true;
					} else {
						functionResult = false;
					}
				} else {
					if (SendFc3_short(System.Convert.ToByte(slaveID), startingAddress, quantity, ref values)) {
						functionResult = true;
					} else {
						functionResult = false;
					}
				}

				return functionResult;
			} catch (Exception ex) {
				LastErrorMsg = "CriticalError : " + ex.Message;
				return false;
			} finally {
				MuTexPollLock.ReleaseMutex();
			}
		}
		#endregion

		#region ModbusExceptionCode For RS232
		/// <summary>
		/// Logs a device exception reply: address, function, code, CRC. The start address shown for
		/// codes 2 and 4 comes from bytes 2 and 3 of the message field, which each read and write
		/// sets for its request. If no bytes arrived, response[2] is 0, no case matches, and only the
		/// raw bytes are logged.
		/// </summary>
		private void ModbusExceptionCode(byte[] _response) {
			//*Error message*
			//SlaveAddress     byte0
			//FunctionCode	byte1
			//ExceptionCode	byte2
			//CRC              byte3 byte4

			byte[] startbuf = new byte[2];
			// Start address bytes of the last request; for a message 04 03 00 64 ... the address
			// text is "0064".
			Array.Copy(message, 2, startbuf, 0, 2);
			string exceptionMsg = "";
			// Codes 0, 9 and anything above 11 fall to default and leave exceptionMsg empty.
			switch (_response[2]) {
				case 1:
					exceptionMsg = "Illegal Function.";
					break;
				case 2:
					exceptionMsg = "Illegal Data Address at: 0x" + ByteArrayToString(startbuf);
					break;
				case 3:
					exceptionMsg = "Illegal Data Value.";
					break;
				case 4:
					exceptionMsg = "Slave Device Failure. " + "Address at: " + ByteArrayToString(startbuf);
					break;
				case 5:
					exceptionMsg = "Acknowledge.";
					break;
				case 6:
					exceptionMsg = "Slave Device Busy.";
					break;
				case 7:
					exceptionMsg = "Negative Acknowledge.";
					break;
				case 8:
					exceptionMsg = "Memory Parity Error.";
					break;
				case 10:
					exceptionMsg = "Gateway Path Unavailable.";
					break;
				case 11:
					exceptionMsg = "Gateway Target Device Failed to Respond.";
					break;
				default:
					break;
			}
			// The log line carries both the raw reply and the request in hex, so failed exchanges
			// can be read back from the log.
			string receivedData = ByteArrayToString(_response);
			Log.Error("Exception, " + exceptionMsg + "  Received data: " + receivedData + " CMD: " + ByteArrayToString(message));
		}
		#endregion

		#region public method 取Error Msg GetLastErrorMsg()取得發生錯誤當下的原因
		/// <summary>
		/// Both getters return the shared texts as the last call left them.
		/// </summary>
		public string GetLastErrorMsg() {
			return LastErrorMsg;
		}
		public string GetLastMsg() {
			return LastMsg;
		}
		#endregion


		#region Utility Methods
		/// <summary>
		/// Two lowercase hex digits per byte with no separators: {0x01, 0xAB} gives "01ab".
		/// </summary>
		public static string ByteArrayToString(byte[] ba) {
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		/// <summary>
		/// Each byte is prefixed with a space: {1, 171} gives " 1 171".
		/// </summary>
		public static string ByteArrayToDecimalString(byte[] ba) {
			string result = "";
			foreach (byte b in ba)
				result += " " + b.ToString();
			return result;
		}
		#endregion
	}


}
