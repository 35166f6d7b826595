namespace AF1500PManager {
	/// <summary>
	/// Status shown to the user; modbus.Open sets PortInfo, e.g. "COM3: 9600 bps, 8N1".
	/// </summary>
	public static class StatusInfo {
		public static string PortInfo = "";
	}
}
