using System.Collections.Generic;
using System.IO.Ports;

namespace AF1500PManager {
	public class ComPortInfo {
		public string Name;

		/// <summary>
		/// One entry for each serial port the machine has.
		/// </summary>
		public static List<ComPortInfo> GetComPortsInfo() {
			List<ComPortInfo> ports = new List<ComPortInfo>();
			foreach (string portName in SerialPort.GetPortNames()) {
				ports.Add(new ComPortInfo { Name = portName });
			}
			return ports;
		}
	}
}
