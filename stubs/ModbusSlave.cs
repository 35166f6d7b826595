// Stand-in for the air/fuel controller, which this machine lacks: a Modbus RTU slave on one end
// of a serial line (a socat pty pair, opened through ptyshim.so). It serves one slave address
// (4 unless --slave says otherwise) with a table of registers preset from the command line,
// register i holding the i-th VALUE. Functions 3 and 4 read the table and 16 writes it; any
// other function gets exception 1 and an address past the table exception 2. A frame for
// another slave, or with a bad CRC, gets no reply. Each request and reply is printed.
// Usage: mono ModbusSlave.exe PORT [--slave N] VALUE...
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ModbusSlave {
	static class Program {
		static void Main(string[] args) {
			byte slave = 4;
			List<ushort> table = new List<ushort>();
			for (int i = 1; i < args.Length; i++) {
				if (args[i] == "--slave")
					slave = byte.Parse(args[++i]);
				else
					table.Add(ushort.Parse(args[i]));
			}
			SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
			port.Open();
			Console.WriteLine("slave " + slave + " on " + args[0] + ", " + table.Count + " registers");
			while (true) {
				// A frame ends where the line stays silent for 20 ms.
				port.ReadTimeout = SerialPort.InfiniteTimeout;
				List<byte> frame = new List<byte> { (byte)port.ReadByte() };
				port.ReadTimeout = 20;
				try {
					while (true)
						frame.Add((byte)port.ReadByte());
				} catch (TimeoutException) {
				}
				Console.WriteLine("request: " + BitConverter.ToString(frame.ToArray()));
				byte[] reply = Reply(frame.ToArray(), slave, table);
				if (reply == null) {
					Console.WriteLine("no reply");
					continue;
				}
				port.Write(reply, 0, reply.Length);
				Console.WriteLine("reply: " + BitConverter.ToString(reply));
			}
		}

		static byte[] Reply(byte[] request, byte slave, List<ushort> table) {
			if (request.Length < 8 || request[0] != slave || Crc(request, request.Length - 2) != (request[request.Length - 2] | request[request.Length - 1] << 8))
				return null;
			byte function = request[1];
			int start = request[2] << 8 | request[3];
			int count = request[4] << 8 | request[5];
			byte[] reply;
			if (function != 3 && function != 4 && function != 16) {
				reply = new byte[] { slave, (byte)(function | 0x80), 1, 0, 0 };
			} else if (start + count > table.Count) {
				reply = new byte[] { slave, (byte)(function | 0x80), 2, 0, 0 };
			} else if (function == 16) {
				for (int i = 0; i < count; i++)
					table[start + i] = (ushort)(request[7 + 2 * i] << 8 | request[8 + 2 * i]);
				reply = new byte[8];
				Array.Copy(request, reply, 6);
			} else {
				reply = new byte[5 + 2 * count];
				reply[0] = slave;
				reply[1] = function;
				reply[2] = (byte)(2 * count);
				for (int i = 0; i < count; i++) {
					reply[3 + 2 * i] = (byte)(table[start + i] >> 8);
					reply[4 + 2 * i] = (byte)table[start + i];
				}
			}
			int crc = Crc(reply, reply.Length - 2);
			reply[reply.Length - 2] = (byte)crc;
			reply[reply.Length - 1] = (byte)(crc >> 8);
			return reply;
		}

		// Modbus CRC-16 of the first length bytes, sent low byte first.
		static int Crc(byte[] frame, int length) {
			int crc = 0xFFFF;
			for (int i = 0; i < length; i++) {
				crc ^= frame[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
			}
			return crc;
		}
	}
}
