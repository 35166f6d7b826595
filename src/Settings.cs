using System;
using System.Configuration;
using System.IO.Ports;

namespace AF1500PManager {
	/// <summary>
	/// The program's settings, read from appSettings in its config file. Code may change them
	/// before modbus.Open applies them to the port.
	/// </summary>
	public static class Settings {
		public static readonly PortSettings Port = new PortSettings();

		public class PortSettings {
			public string PortName = ConfigurationManager.AppSettings["PortName"];
			public int BaudRate = int.Parse(ConfigurationManager.AppSettings["BaudRate"]);
			public Parity Parity = (Parity)Enum.Parse(typeof(Parity), ConfigurationManager.AppSettings["Parity"]);
			public int DataBits = int.Parse(ConfigurationManager.AppSettings["DataBits"]);
			public StopBits StopBits = (StopBits)Enum.Parse(typeof(StopBits), ConfigurationManager.AppSettings["StopBits"]);
			public Handshake Handshake = (Handshake)Enum.Parse(typeof(Handshake), ConfigurationManager.AppSettings["Handshake"]);
		}
	}
}
