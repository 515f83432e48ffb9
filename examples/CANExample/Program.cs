using System;
using System.Linq;
using System.Threading;
using Dorlarel.Communication.CAN;
using Dorlarel.Shared;

namespace Dorlarel.Examples
{
	/// <summary>
	/// The host's part of the CAN library: find the bitrate, open the bus, scan for nodes, show
	/// what they report, measure a while and close the bus.
	/// </summary>
	public static class Program
	{
		public static int Main()
		{
			var handler = CANHandler.Instance;

			var baudrate = handler.ScanBaudrate();
			if (baudrate == null)
			{
				Console.WriteLine("No traffic found at any bitrate.");
				return 1;
			}
			Console.WriteLine($"Bitrate: {Extentions.GetEnumDescription(baudrate.Value)}");

			handler.Initialize(CANUtils.DISToPCANBaudrate(baudrate.Value), TPCANMode.Normal, true);
			for (byte nodeId = 0x01; nodeId <= 0x7F; nodeId++)
			{
				handler.SDOMessage(nodeId, 0x1000, 0x00, false);
			}
			WaitForInfo(handler);

			var devices = handler.FoundDevices.ToArray().OrderBy(d => d.NodeId).ToList();
			foreach (var device in devices)
			{
				Console.WriteLine($"Node 0x{device.NodeId:X2}: {device}, \"{device.DeviceName}\", software {device.SoftwareVersion}, " +
					$"serial {InputUtils.DISSerialToString(device.SerialNo)}, {Extentions.GetEnumDescription(device.VendorCode)}, " +
					$"{Extentions.GetEnumDescription(device.ProductCode)}");
			}

			foreach (var device in devices)
			{
				device.SwitchMode(DeviceMode.Normal);
				device.BeginMeasure();
			}
			Thread.Sleep(1000);
			foreach (var device in devices)
			{
				var samples = device.EndMeasure().Cast<CANMeasurement>().ToList();
				Console.WriteLine($"Node 0x{device.NodeId:X2}: {samples.Count} samples, last inclinations {string.Join(" / ", samples.Last().Inclination)}");
			}

			handler.Uninitialize();
			return 0;
		}

		/// <summary>
		/// The devices read their info on their own; it is complete once no new object has come
		/// in for longer than SDOMessage waits for one answer (2 s).
		/// </summary>
		private static void WaitForInfo(CANHandler handler)
		{
			var deadline = DateTime.Now.AddSeconds(30);
			var lastCount = -1;
			var stableSince = DateTime.Now;
			while (DateTime.Now < deadline)
			{
				var devices = handler.FoundDevices.ToArray();
				var count = devices.Count + devices.Sum(d => d.RegisterData.Count);
				if (count != lastCount)
				{
					lastCount = count;
					stableSince = DateTime.Now;
				}
				else if (devices.Count > 0 && DateTime.Now - stableSince > TimeSpan.FromSeconds(2.5))
				{
					return;
				}
				Thread.Sleep(100);
			}
		}
	}
}
