// Stand-in for PEAK's PCAN-Basic API (namespace Peak.Can.Basic) and the PCAN-USB adapter behind it.
// Neither the adapter nor its driver is here. This file holds only the members the CAN library
// calls; the adapter passes frames to and from the virtual bus in VirtualBus.cs, whose nodes are
// read from the JSON file named by the PCAN_BUS environment variable (no variable: an empty bus).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Peak.Can.Basic
{
	[Flags]
	public enum TPCANStatus : uint
	{
		PCAN_ERROR_OK = 0x00000,
		PCAN_ERROR_QRCVEMPTY = 0x00020,
		PCAN_ERROR_UNKNOWN = 0x10000,
		PCAN_ERROR_INITIALIZE = 0x40000,
		PCAN_ERROR_ILLOPERATION = 0x80000,
	}

	public enum TPCANBaudrate : ushort
	{
		PCAN_BAUD_1M,
		PCAN_BAUD_800K,
		PCAN_BAUD_500K,
		PCAN_BAUD_250K,
		PCAN_BAUD_125K,
		PCAN_BAUD_100K,
		PCAN_BAUD_50K,
		PCAN_BAUD_20K,
		PCAN_BAUD_10K,
	}

	public enum TPCANType : byte
	{
		PCAN_TYPE_ISA = 0x01,
	}

	public enum TPCANParameter : byte
	{
		PCAN_RECEIVE_EVENT = 0x03,
		PCAN_LISTEN_ONLY = 0x08,
	}

	public enum TPCANMessageType : byte
	{
		PCAN_MESSAGE_STANDARD = 0x00,
	}

	public struct TPCANMsg
	{
		public uint ID;
		public TPCANMessageType MSGTYPE;
		public byte LEN;
		public byte[] DATA;
	}

	public struct TPCANTimestamp
	{
		public uint millis;
		public ushort micros;
	}

	/// <summary>
	/// The adapter: one channel on the virtual bus.
	/// </summary>
	public static class PCANBasic
	{
		public const ushort PCAN_USBBUS1 = 0x51;
		public const uint PCAN_PARAMETER_OFF = 0x00;
		public const uint PCAN_PARAMETER_ON = 0x01;

		private static readonly object sync = VirtualBus.Gate;
		private static readonly Queue<KeyValuePair<TPCANMsg, TPCANTimestamp>> received = new Queue<KeyValuePair<TPCANMsg, TPCANTimestamp>>();
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static VirtualBus bus;
		private static bool initialized;
		private static bool listenOnly;
		private static TPCANBaudrate bitrate;
		private static EventWaitHandle receiveEvent;

		public static TPCANStatus Initialize(ushort channel, TPCANBaudrate baudrate, TPCANType hwType, uint ioPort, ushort interrupt)
		{
			lock (sync)
			{
				if (initialized)
				{
					return TPCANStatus.PCAN_ERROR_INITIALIZE;
				}

				var path = Environment.GetEnvironmentVariable("PCAN_BUS");
				if (bus == null || bus.Path != path)
				{
					bus = VirtualBus.Load(path);
				}

				bitrate = baudrate;
				received.Clear();
				initialized = true;
				bus.Start(Deliver);
				return TPCANStatus.PCAN_ERROR_OK;
			}
		}

		public static TPCANStatus Uninitialize(ushort channel)
		{
			VirtualBus running;
			lock (sync)
			{
				if (!initialized)
				{
					return TPCANStatus.PCAN_ERROR_INITIALIZE;
				}

				initialized = false;
				received.Clear();
				running = bus;
			}

			running.Stop();
			return TPCANStatus.PCAN_ERROR_OK;
		}

		public static TPCANStatus SetValue(ushort channel, TPCANParameter parameter, ref uint buffer, uint bufferLength)
		{
			ulong value = buffer;
			return SetValue(channel, parameter, ref value, bufferLength);
		}

		/// <summary>
		/// PCAN_RECEIVE_EVENT takes the handle of the event to signal when frames arrive.
		/// </summary>
		public static TPCANStatus SetValue(ushort channel, TPCANParameter parameter, ref ulong buffer, uint bufferLength)
		{
			lock (sync)
			{
				switch (parameter)
				{
					case TPCANParameter.PCAN_LISTEN_ONLY:
						listenOnly = buffer == PCAN_PARAMETER_ON;
						return TPCANStatus.PCAN_ERROR_OK;
					case TPCANParameter.PCAN_RECEIVE_EVENT:
						receiveEvent = new EventWaitHandle(false, EventResetMode.AutoReset)
						{
							SafeWaitHandle = new SafeWaitHandle(new IntPtr((long)buffer), false)
						};
						return TPCANStatus.PCAN_ERROR_OK;
					default:
						return TPCANStatus.PCAN_ERROR_ILLOPERATION;
				}
			}
		}

		/// <summary>
		/// A closed channel answers PCAN_ERROR_INITIALIZE, as the driver does.
		/// </summary>
		public static TPCANStatus Read(ushort channel, out TPCANMsg message, out TPCANTimestamp timestamp)
		{
			lock (sync)
			{
				if (received.Count == 0)
				{
					message = new TPCANMsg { DATA = new byte[8] };
					timestamp = new TPCANTimestamp();
					return initialized ? TPCANStatus.PCAN_ERROR_QRCVEMPTY : TPCANStatus.PCAN_ERROR_INITIALIZE;
				}

				var item = received.Dequeue();
				message = item.Key;
				timestamp = item.Value;
				return TPCANStatus.PCAN_ERROR_OK;
			}
		}

		/// <summary>
		/// Hands the frame to the nodes at the channel's bitrate; in listen-only mode nothing is sent.
		/// </summary>
		public static TPCANStatus Write(ushort channel, ref TPCANMsg message)
		{
			lock (sync)
			{
				if (!initialized)
				{
					return TPCANStatus.PCAN_ERROR_INITIALIZE;
				}

				if (!listenOnly)
				{
					var copy = message;
					copy.DATA = (byte[])message.DATA.Clone();
					bus.Send(copy, bitrate);
				}

				return TPCANStatus.PCAN_ERROR_OK;
			}
		}

		/// <summary>
		/// A node's frame reaches the receive queue only while the channel is open at that node's
		/// bitrate.
		/// </summary>
		private static void Deliver(TPCANMsg message, TPCANBaudrate nodeBitrate)
		{
			lock (sync)
			{
				if (!initialized || nodeBitrate != bitrate)
				{
					return;
				}

				var micros = clock.Elapsed.Ticks / 10;
				received.Enqueue(new KeyValuePair<TPCANMsg, TPCANTimestamp>(message,
					new TPCANTimestamp { millis = (uint)(micros / 1000), micros = (ushort)(micros % 1000) }));
				receiveEvent?.Set();
			}
		}
	}
}
