namespace AF1500PManager {
	/// <summary>
	/// The last Modbus frame sent and the last one received, as modbus records them.
	/// </summary>
	public static class CMyError {
		public static string BuildMsg = "";
		public static string ResponseMsg = "";
	}
}
