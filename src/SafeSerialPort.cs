/*
 * Serial port that keeps its own reference to the base stream once opened and suppresses that
 * stream's finalizer. On dispose it closes the stream and re-registers it for finalization before
 * the normal SerialPort disposal; exceptions in open and in that close are caught and dropped.
 */
using System;
using System.IO.Ports;

namespace AF1500PManager {
	public class SafeSerialPort : SerialPort {
		private System.IO.Stream theBaseStream;

		public SafeSerialPort(
			string portName,
			int baudRate,
			Parity parity,
			int dataBits,
			StopBits stopBits
		)
			: base(portName, baudRate, parity, dataBits, stopBits) {
		}

		public new void Open() {
			try {
				base.Open();
				theBaseStream = this.BaseStream;
				GC.SuppressFinalize(this.BaseStream);
			} catch {
			}
		}

		public new void Dispose() {
			Dispose(true);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && this.Container != null) {
				this.Container.Dispose();
			}
			try {
				if (theBaseStream.CanRead) {
					theBaseStream.Close();
					GC.ReRegisterForFinalize(this.theBaseStream);
				}
			} catch { }
			base.Dispose(disposing);
		}

	}
}
