using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dorlarel.Communication.CAN;
using Dorlarel.Communication.CAN.Devices;
using Peak.Can.Basic;
using Xunit;

namespace Dorlarel.Tests
{
	/// <summary>
	/// Opens CANHandler on a fresh virtual bus and waits for what the reader thread brings in.
	/// </summary>
	internal static class CanBus
	{
		public static CANHandler Handler => CANHandler.Instance;

		public static string Example => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example-bus.json");

		/// <summary>
		/// A bus file with the given nodes, each "nodeId: { objects }".
		/// </summary>
		public static string File(string bitrate, params string[] nodes)
		{
			var json = $"{{ \"bitrate\": \"{bitrate}\", \"nodes\": [ {string.Join(",", nodes.Select(n => $"{{ \"nodeId\": {n.Split(new[] { ':' }, 2)[0]}, \"objects\": {n.Split(new[] { ':' }, 2)[1]} }}"))} ] }}";
			var path = Path.GetTempFileName();
			System.IO.File.WriteAllText(path, json);
			return path;
		}

		/// <summary>
		/// Closes the channel, forgets the nodes and puts a fresh copy of the bus file (null: an
		/// empty bus) behind the adapter.
		/// </summary>
		public static void Use(string busFile)
		{
			Handler.Uninitialize();
			// The reader thread ends within a few milliseconds of the channel closing.
			Thread.Sleep(50);
			Handler.ClearFoundDevices();
			Handler.NetworkList.Clear();
			string path = null;
			if (busFile != null)
			{
				path = Path.GetTempFileName();
				System.IO.File.Copy(busFile, path, true);
			}
			Environment.SetEnvironmentVariable("PCAN_BUS", path);
		}

		public static void Open(string busFile, bool addFoundNodes = true)
		{
			Use(busFile);
			Handler.Initialize(TPCANBaudrate.PCAN_BAUD_250K, TPCANMode.Normal, addFoundNodes);
		}

		public static void WaitUntil(Func<bool> condition, string what)
		{
			var deadline = DateTime.Now.AddSeconds(20);
			while (!condition() && DateTime.Now < deadline)
			{
				Thread.Sleep(20);
			}
			Assert.True(condition(), "timed out waiting for " + what);
		}

		/// <summary>
		/// Waits for the node's device and for its RequestInfo to end: no new object for a while.
		/// </summary>
		public static T Device<T>(byte nodeId) where T : BaseCANDevice
		{
			BaseCANDevice device = null;
			WaitUntil(() => (device = Handler.FoundDevices.FindExact(d => d.NodeId == nodeId)) != null, $"node {nodeId:X2}");
			var count = -1;
			WaitUntil(() =>
			{
				var last = count;
				count = device.RegisterData.Count;
				Thread.Sleep(500);
				return device.DeviceName.Length > 0 && count == last && count == device.RegisterData.Count;
			}, $"info of node {nodeId:X2}");
			return Assert.IsType<T>(device);
		}
	}
}
