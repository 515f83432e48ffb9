// Stand-in for the CAN bus and the sensors on it, part of the PCAN-Basic stand-in: each node is a
// plain CANopen node answering from its own object dictionary. The bus file (JSON) gives the bus
// bitrate as a TPCANBaudrate name and the nodes with their entries, keyed "index:subindex" in hex:
//   { "bitrate": "PCAN_BAUD_250K",
//     "nodes": [ { "nodeId": 16, "objects": { "1000:00": "0x0101019A", "1008:00": "a name" } } ] }
// A value is a number (a text "0x…" is read as a hex number) or a text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Peak.Can.Basic
{
	internal class VirtualBus
	{
		/// <summary>
		/// One lock for the adapter, the bus and its nodes.
		/// </summary>
		public static readonly object Gate = new object();

		private static readonly Stopwatch clock = Stopwatch.StartNew();

		private readonly List<VirtualNode> nodes = new List<VirtualNode>();
		private Action<TPCANMsg, TPCANBaudrate> deliver;
		private Thread thread;
		private volatile bool running;

		private VirtualBus(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public long Now => clock.ElapsedMilliseconds;

		public static VirtualBus Load(string path)
		{
			var bus = new VirtualBus(path);
			if (string.IsNullOrEmpty(path))
			{
				return bus;
			}

			var file = JsonConvert.DeserializeObject<BusFile>(File.ReadAllText(path));
			var bitrate = (TPCANBaudrate)Enum.Parse(typeof(TPCANBaudrate), file.Bitrate);
			foreach (var node in file.Nodes)
			{
				var objects = new Dictionary<uint, object>();
				foreach (var entry in node.Objects)
				{
					var key = entry.Key.Split(':');
					var value = entry.Value is string text && text.StartsWith("0x") ? Convert.ToInt64(text, 16) : entry.Value;
					objects[VirtualNode.Key(Convert.ToUInt32(key[0], 16), Convert.ToByte(key[1], 16))] = value;
				}
				bus.nodes.Add(new VirtualNode(bus, node.NodeId, bitrate, objects));
			}
			return bus;
		}

		/// <summary>
		/// The nodes run while the adapter's channel is open; deliver hands their frames to it.
		/// </summary>
		public void Start(Action<TPCANMsg, TPCANBaudrate> deliver)
		{
			this.deliver = deliver;
			running = true;
			thread = new Thread(Run) { IsBackground = true, Name = "virtual CAN bus" };
			thread.Start();
		}

		public void Stop()
		{
			running = false;
			thread?.Join();
			thread = null;
		}

		/// <summary>
		/// A frame from the adapter reaches the nodes that run at the adapter's bitrate.
		/// </summary>
		public void Send(TPCANMsg message, TPCANBaudrate bitrate)
		{
			lock (Gate)
			{
				foreach (var node in nodes)
				{
					if (node.Bitrate == bitrate)
					{
						node.Receive(message);
					}
				}
			}
		}

		public void Transmit(VirtualNode node, uint id, byte[] data)
		{
			var frame = new TPCANMsg { ID = id, LEN = (byte)data.Length, DATA = new byte[8], MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD };
			Array.Copy(data, frame.DATA, data.Length);
			deliver(frame, node.Bitrate);
		}

		private void Run()
		{
			while (running)
			{
				lock (Gate)
				{
					foreach (var node in nodes)
					{
						node.Tick(Now);
					}
				}
				Thread.Sleep(1);
			}
		}

		private class BusFile
		{
			public string Bitrate { get; set; }
			public List<NodeFile> Nodes { get; set; } = new List<NodeFile>();
		}

		private class NodeFile
		{
			public byte NodeId { get; set; }
			public Dictionary<string, object> Objects { get; set; } = new Dictionary<string, object>();
		}
	}

	/// <summary>
	/// A CANopen node: NMT, heartbeat, the SDO server (expedited and segmented upload, expedited
	/// download) and TPDO1.
	/// </summary>
	internal class VirtualNode
	{
		private const byte Stopped = 0x04;
		private const byte Operational = 0x05;
		private const byte PreOperational = 0x7F;
		private const uint ObjectDoesNotExist = 0x06020000;
		private const uint CommandNotValid = 0x05040001;
		private const uint ToggleNotAlternated = 0x05030000;

		private readonly VirtualBus bus;
		private readonly Dictionary<uint, object> objects;
		private bool poweredOn;
		private byte state;
		private long nextHeartbeat;
		private long nextTpdo;

		// The segmented upload in progress.
		private byte[] upload;
		private int uploadPosition;
		private byte uploadToggle;
		private uint uploadIndex;
		private byte uploadSubIndex;

		public VirtualNode(VirtualBus bus, byte nodeId, TPCANBaudrate bitrate, Dictionary<uint, object> objects)
		{
			this.bus = bus;
			this.objects = objects;
			NodeId = nodeId;
			Bitrate = bitrate;
		}

		public byte NodeId { get; private set; }

		public TPCANBaudrate Bitrate { get; private set; }

		public static uint Key(uint index, byte subIndex) => (index << 8) | subIndex;

		public void Receive(TPCANMsg message)
		{
			if (message.ID == 0)
			{
				if (message.DATA[1] == 0 || message.DATA[1] == NodeId)
				{
					Command(message.DATA[0]);
				}
			}
			else if (message.ID == 0x600 + NodeId && state != Stopped)
			{
				AnswerSDO(message.DATA);
			}
		}

		public void Tick(long now)
		{
			if (!poweredOn)
			{
				poweredOn = true;
				Reset();
			}

			var heartbeatTime = Number(0x1017, 0);
			if (heartbeatTime > 0 && now >= nextHeartbeat)
			{
				nextHeartbeat = now + heartbeatTime;
				Transmit(0x700, state);
			}

			var eventTime = Number(0x1800, 5);
			var pdoValid = (Number(0x1800, 1) & 0x80000000) == 0;
			if (state == Operational && pdoValid && eventTime > 0 && now >= nextTpdo)
			{
				nextTpdo = now + eventTime;
				SendTPDO1();
			}
		}

		private void Command(byte command)
		{
			switch (command)
			{
				case 0x01:
					state = Operational;
					break;
				case 0x02:
					state = Stopped;
					break;
				case 0x80:
					state = PreOperational;
					break;
				case 0x81:
				case 0x82:
					Reset();
					break;
			}
		}

		/// <summary>
		/// Takes the node id from 0x3000 and the bitrate from 0x3001 (a DISBaudrate index, in the
		/// order of TPCANBaudrate here), sends the boot-up frame, then enters the state that 0x1F80
		/// asks for: 0 operational, bit 2 (or no 0x1F80) pre-operational.
		/// </summary>
		private void Reset()
		{
			if (objects.ContainsKey(Key(0x3000, 0)))
			{
				NodeId = (byte)Number(0x3000, 0);
			}
			if (objects.ContainsKey(Key(0x3001, 0)))
			{
				Bitrate = (TPCANBaudrate)Number(0x3001, 0);
			}

			upload = null;
			Transmit(0x700, 0x00);
			var autostart = objects.ContainsKey(Key(0x1F80, 0)) && (Number(0x1F80, 0) & 0x04) == 0;
			state = autostart ? Operational : PreOperational;
			nextHeartbeat = bus.Now + Number(0x1017, 0);
			nextTpdo = bus.Now;
		}

		/// <summary>
		/// TPDO1 carries the objects mapped in 0x1A00 (index &lt;&lt; 16 | subindex &lt;&lt; 8 | bits), little-endian.
		/// </summary>
		private void SendTPDO1()
		{
			var data = new List<byte>();
			for (byte i = 1; i <= Number(0x1A00, 0); i++)
			{
				var entry = Number(0x1A00, i);
				var value = Number(entry >> 16, (byte)(entry >> 8));
				for (var b = 0; b < (entry & 0xFF) / 8 && data.Count < 8; b++)
				{
					data.Add((byte)(value >> (8 * b)));
				}
			}
			Transmit(0x180, data.ToArray());
		}

		private void AnswerSDO(byte[] request)
		{
			var index = (uint)(request[1] | request[2] << 8);
			var subIndex = request[3];
			var key = Key(index, subIndex);

			switch (request[0] >> 5)
			{
				case 2: // initiate upload
					if (!objects.TryGetValue(key, out var value))
					{
						Abort(index, subIndex, ObjectDoesNotExist);
						return;
					}

					var bytes = value is string text ? Encoding.UTF8.GetBytes(text) : BitConverter.GetBytes(Number(index, subIndex));
					if (bytes.Length > 4)
					{
						upload = bytes;
						uploadPosition = 0;
						uploadToggle = 0;
						uploadIndex = index;
						uploadSubIndex = subIndex;
						var size = BitConverter.GetBytes(bytes.Length);
						Transmit(0x580, 0x41, request[1], request[2], subIndex, size[0], size[1], size[2], size[3]);
					}
					else
					{
						var answer = new byte[8] { (byte)(0x43 | (4 - bytes.Length) << 2), request[1], request[2], subIndex, 0, 0, 0, 0 };
						Array.Copy(bytes, 0, answer, 4, bytes.Length);
						Transmit(0x580, answer);
					}
					break;

				case 3: // upload segment
					if (upload == null || (request[0] & 0x10) != uploadToggle)
					{
						Abort(uploadIndex, uploadSubIndex, upload == null ? CommandNotValid : ToggleNotAlternated);
						upload = null;
						return;
					}

					var count = Math.Min(7, upload.Length - uploadPosition);
					var last = uploadPosition + count == upload.Length;
					var segment = new byte[8];
					segment[0] = (byte)(uploadToggle | (7 - count) << 1 | (last ? 1 : 0));
					Array.Copy(upload, uploadPosition, segment, 1, count);
					uploadPosition += count;
					uploadToggle ^= 0x10;
					if (last)
					{
						upload = null;
					}
					Transmit(0x580, segment);
					break;

				case 1: // initiate download, expedited only
					if (!objects.ContainsKey(key))
					{
						Abort(index, subIndex, ObjectDoesNotExist);
						return;
					}
					if ((request[0] & 0x02) == 0)
					{
						Abort(index, subIndex, CommandNotValid);
						return;
					}

					var length = (request[0] & 0x01) != 0 ? 4 - (request[0] >> 2 & 0x03) : 4;
					long written = 0;
					for (var b = 0; b < length; b++)
					{
						written |= (long)request[4 + b] << (8 * b);
					}
					objects[key] = written;
					Transmit(0x580, 0x60, request[1], request[2], subIndex, 0, 0, 0, 0);
					break;

				default:
					Abort(index, subIndex, CommandNotValid);
					break;
			}
		}

		private void Abort(uint index, byte subIndex, uint code)
		{
			var bytes = BitConverter.GetBytes(code);
			Transmit(0x580, 0x80, (byte)index, (byte)(index >> 8), subIndex, bytes[0], bytes[1], bytes[2], bytes[3]);
		}

		/// <summary>
		/// An entry as a 32-bit number; 0 for a text or an entry the node does not hold.
		/// </summary>
		private uint Number(uint index, byte subIndex)
		{
			return objects.TryGetValue(Key(index, subIndex), out var value) && !(value is string) ? (uint)Convert.ToInt64(value) : 0;
		}

		private void Transmit(uint cob, params byte[] data)
		{
			bus.Transmit(this, cob + NodeId, data);
		}
	}
}
