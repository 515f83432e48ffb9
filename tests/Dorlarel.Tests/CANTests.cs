/*
 * Runs the CAN library against the virtual bus. Most tests describe a bus as a bitrate name plus
 * node lines of the form "nodeId: { "index:subindex": value }", with the node id in decimal (17 is
 * node 0x11). They then open the channel and check what the library reads, writes, routes and
 * measures. Tests that need per-node options write a nodeinfo.json first and delete it in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dorlarel.Communication.CAN;
using Dorlarel.Communication.CAN.Devices;
using Dorlarel.Shared;
using Peak.Can.Basic;
using Xunit;

namespace Dorlarel.Tests
{
	/// <summary>
	/// CANHandler is a singleton with a reader thread, so these tests run one after another.
	/// </summary>
	[Collection("CAN bus")]
	public class CANTests
	{
		private static CANHandler Handler => CanBus.Handler;

		/// <summary>
		/// A relative path, so the file lands in the working directory; each test that writes it
		/// deletes it again so no options leak into later tests.
		/// </summary>
		private const string NodeInfo = "nodeinfo.json";

		[Fact]
		public void ScanBaudrateFindsTheBusBitrate()
		{
			// 1017:00 of 20 makes the node send a heartbeat every 20 ms, which is the traffic a
			// scan can hear, and the node runs only at 500K.
			CanBus.Use(CanBus.File("PCAN_BAUD_500K",
				"5: { \"1000:00\": \"0x0004019A\", \"1008:00\": \"node\", \"1017:00\": 20, \"1018:01\": 1, \"1018:02\": 2, \"1018:03\": 3 }"));
			var found = Handler.ScanBaudrate();
			Assert.Equal(DISBaudrate.BAUD_500K, found);

			// As the configurator's scan goes on: open the bus at that bitrate and find the node.
			Handler.Initialize(CANUtils.DISToPCANBaudrate(found), TPCANMode.Normal, true);
			CanBus.Device<BaseCANDevice>(0x05);

			// An empty bus has no traffic at any bitrate, so the scan yields null.
			CanBus.Use(null);
			Assert.Null(Handler.ScanBaudrate());
		}

		[Fact]
		public void FoundNodesBecomeTheirDeviceClasses()
		{
			CanBus.Open(CanBus.Example);

			CanBus.Device<DI_CANDevice>(0x10);
			CanBus.Device<QG65_CANDevice>(0x20);
		}

		[Fact]
		public void UnsignedAndUnknownTypesAreFoundBesideANodeinfoWithoutThem()
		{
			// Only node 32 (0x20) has options here, so nodes 0x11 and 0x12 must still be found
			// though the file names neither of them.
			File.WriteAllText(NodeInfo, "[ { \"NodeId\": 32, \"Mounting\": \"inversed\" } ]");
			try
			{
				const string identity = "\"1017:00\": 50, \"1018:01\": 1, \"1018:02\": 2, \"1018:03\": 3";
				CanBus.Open(CanBus.File("PCAN_BAUD_250K",
					"17: { \"1000:00\": \"0x0004019A\", \"1008:00\": \"unsigned slopes\", " + identity + " }",
					"18: { \"1000:00\": \"0x12345678\", \"1008:00\": \"unknown type\", " + identity + " }"));

				// Node 0x11 must report "unsigned" as its slope type without a nodeinfo entry, and
				// node 0x12, named "unknown type", must still come up as a DI device.
				Assert.Equal("unsigned", CanBus.Device<BaseCANDevice>(0x11).Options.DataTypeSlope);
				CanBus.Device<DI_CANDevice>(0x12);
			}
			finally
			{
				File.Delete(NodeInfo);
			}
		}

		[Fact]
		public void SDOReadsFillTheTypedProperties()
		{
			CanBus.Open(CanBus.Example);
			var di = CanBus.Device<DI_CANDevice>(0x10);

			Assert.Equal(1234567, di.SerialNo);
			Assert.Equal(VendorCode.DIS, di.VendorCode);
			Assert.Equal(ProductCode.Horizontal90, di.ProductCode);
			Assert.Equal("DI inclinometer, 2 axes", di.DeviceName);
			Assert.Equal("SW 4.07 - 2024-05-17 10:21:33", di.SoftwareVersion);
			Assert.Equal(ApplicationProfile.ProfileDIS, di.ApplicationProfile);
			Assert.Equal(Inversion.Disabled, di.InversionLongitudinal);
			Assert.Equal(Inversion.Enabled, di.InversionLateral);
			Assert.Equal(-5, di.Profile5_MAX_BETA);
			Assert.Equal(new DateTime(2024, 5, 17, 10, 21, 33), di.ConfigurationTimeStamp);
			var newLine = Environment.NewLine;
			// The DCF text is a [index sub n] header, the parameter name and the value in the
			// given format; 1234567 is 0x12D687, which X8 pads to 0012D687.
			Assert.Equal($"[1018sub4]{newLine}ParameterName=Serial no.{newLine}Value=0012D687{newLine}", di.GetValueForDCF(0x1018, 4, "Serial no.", false, "X8"));

			// Node 0x10 holds no 0x1013, so the virtual node aborts the upload; the device keeps
			// the abort code in sdoError and gives an empty DCF entry.
			Handler.SDOMessage(0x10, 0x1013, 0x00);
			Assert.Equal((uint)AbortCode.ObjectNotExists, di.sdoError);
			Assert.Equal("", di.GetValueForDCF(0x1013, 0, "High resolution timestamp"));
		}

		[Fact]
		public void ConfigureWritesStoresAndResets()
		{
			CanBus.Open(CanBus.Example);
			var di = CanBus.Device<DI_CANDevice>(0x10);

			// The first setting is pre-operational, so the node is reset after the writes. "3004"
			// and "0x6011" show that the prefix is optional. 1017 has no value and is skipped,
			// which keeps the heartbeat at 50. 3000 gives the node id 21 (0x15), and the virtual
			// node takes it on at reset.
			di.Configure("[ { \"Index\": \"3004\", \"SubIndex\": 0, \"Value\": 2, \"PreOperational\": true }," +
				" { \"Index\": \"0x6011\", \"SubIndex\": 0, \"Value\": 1 }, { \"Index\": \"1017\", \"SubIndex\": 0, \"Value\": null }," +
				" { \"Index\": \"3000\", \"SubIndex\": 0, \"Value\": 21 } ]");

			// After the reset the node comes back under the node id it was given.
			var moved = CanBus.Device<DI_CANDevice>(0x15);
			Assert.Equal(ApplicationProfile.DynamicSlow, moved.ApplicationProfile);
			Assert.Equal(Inversion.Enabled, moved.InversionLongitudinal);
			Assert.Equal(50u, moved.HeartbeatTime);
			Assert.InRange(moved.ConfigurationTimeStamp.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
			// The virtual node keeps every expedited download, so reading store parameters sub 1
			// back returns the value written there.
			Handler.SDOMessage(0x15, BaseCANDevice.od_index_store_parameters, 0x01);
			Assert.Equal(0x65766173u, moved.RegisterData[BaseCANDevice.CreateMultiplexorKey(BaseCANDevice.od_index_store_parameters, 0x01)]);
		}

		[Fact]
		public void ConnectAndDisconnectOneDevice()
		{
			CanBus.Open(CanBus.Example, addFoundNodes: false);
			// Answers are routed to a device once its node's identity is known on the bus.
			CanBus.WaitUntil(() => Handler.NetworkList.Find(n => n.NodeId == 0x10)?.CompleteInfo == true, "the node's identity");
			// A device built by hand rather than by the scan; Assert.Same checks that Connect
			// registered this very instance.
			var device = new DI_CANDevice { NodeId = 0x10 };

			device.Connect();
			Assert.Same(device, Handler.FoundDevices.FindExact(d => d.NodeId == 0x10));
			CanBus.WaitUntil(() => device.SerialNo == 1234567, "the serial number");

			device.Disconnect();
			// Disconnecting the only device closes the channel and empties FoundDevices.
			Assert.False(Handler.Initialized);
			Assert.Equal(0, Handler.FoundDevices.Count());
			// A read on the closed channel ends instead of spinning.
			var reader = new Thread(() => Handler.ReadMessages()) { IsBackground = true };
			reader.Start();
			// The adapter answers a read on a closed channel with PCAN_ERROR_INITIALIZE rather
			// than an empty queue, and ReadMessages must return on it within 2000 ms.
			Assert.True(reader.Join(2000), "reading the closed channel");
		}

		[Fact]
		public void NMTCommandsChangeTheHeartbeatState()
		{
			CanBus.Open(CanBus.Example);
			var qg65 = CanBus.Device<QG65_CANDevice>(0x20);

			Handler.NetworkManagement(0x20, NMTCommand.Stop);
			CanBus.WaitUntil(() => qg65.State == NMTState.Stopped, "stopped");
			// A stopped virtual node still sends heartbeats but ignores SDO requests, so the read
			// gets no answer and SDOMessage returns PCAN_ERROR_UNKNOWN.
			Assert.Equal(TPCANStatus.PCAN_ERROR_UNKNOWN, Handler.SDOMessage(0x20, 0x1000, 0x00));

			Handler.NetworkManagement(0x20, NMTCommand.Operational);
			CanBus.WaitUntil(() => qg65.State == NMTState.Operational, "operational");
		}

		[Fact]
		public void LiveSlopesFollowTPDO1AndMeasuringCollectsThem()
		{
			CanBus.Open(CanBus.Example);
			var di = CanBus.Device<DI_CANDevice>(0x10);
			var qg65 = CanBus.Device<QG65_CANDevice>(0x20);

			// The virtual nodes send TPDO1 only while operational, so the slopes change only after
			// the switch to Normal mode.
			di.SwitchMode(DeviceMode.Normal);
			qg65.SwitchMode(DeviceMode.Normal);
			CanBus.WaitUntil(() => di.SlopeLongitudinal == 2.5m && di.SlopeLateral == -1.25m, "the DI slopes");
			CanBus.WaitUntil(() => qg65.SlopeLongitudinal == 90m, "the QG65 slope");

			di.BeginMeasure();
			Thread.Sleep(300);
			var samples = di.EndMeasure().Cast<CANMeasurement>().ToList();
			Assert.NotEmpty(samples);
			Assert.All(samples, sample => Assert.Equal(new[] { 2.5m, -1.25m }, sample.Inclination));

			// Pre-operational stops TPDO1, so no sample arrives during this measurement and
			// EndMeasure must throw.
			Handler.NetworkManagement(0x10, NMTCommand.PreOperational);
			Thread.Sleep(200);
			di.BeginMeasure();
			Assert.Throws<Exception>(() => di.EndMeasure());
		}

		[Fact]
		public void NodeinfoOptionsChangeTheSlopes()
		{
			File.WriteAllText(NodeInfo, "[ { \"NodeId\": 16, \"Mounting\": \"inversed\", \"LongitudinalOffset\": 1, \"LateralOffset\": 2, \"DataTypeSlope\": \"unsigned\" } ]");
			try
			{
				CanBus.Open(CanBus.Example);
				var di = CanBus.Device<DI_CANDevice>(0x10);

				di.SwitchMode(DeviceMode.Normal);
				// Inverse mounting, the offsets and the unsigned slope type are applied to the
				// same TPDO1 data that gives 2.5 and -1.25 without options.
				CanBus.WaitUntil(() => di.SlopeLongitudinal == -1.5m && di.SlopeLateral == -652.11m, "the slopes with options");
			}
			finally
			{
				File.Delete(NodeInfo);
			}
		}

		[Fact]
		public void ValuesAsText()
		{
			// The format decides the text. An enum type name gives the member name, X8 and X4 give
			// hex with 0x, and B gives binary over the bit length. With no format the bits are
			// read as the data type, so 0xFFFF as Integer16 is -1.
			Assert.Equal("Horizontal90", new CANObject(0x1018, 2, DataType.Unsigned32, 32, "Product code", false, false, "Dorlarel.Shared.ProductCode") { Data = 0x08000002u }.ValueAsString);
			Assert.Equal("0x000001BD", new CANObject(0x1018, 1, DataType.Unsigned32, 32, "Vendor", false, false, "X8") { Data = 0x1BDu }.ValueAsString);
			Assert.Equal("0b00000101", new CANObject(0x1001, 0, DataType.Unsigned8, 8, "Error register", false, false, "B") { Data = 5u }.ValueAsString);
			Assert.Equal("-1", new CANObject(0x6010, 0, DataType.Integer16, 16, "Slope") { Data = 0xFFFFu }.ValueAsString);
			Assert.Equal("0xFFFF", new CANObject(0x6010, 0, DataType.Integer16, 16, "Slope", false, false, "X4") { Data = 0xFFFFu }.ValueAsString);

			Assert.Equal(TPCANBaudrate.PCAN_BAUD_500K, CANUtils.DISToPCANBaudrate(DISBaudrate.BAUD_500K));
			// A text that names no bitrate falls back to 250K.
			Assert.Equal(TPCANBaudrate.PCAN_BAUD_250K, CANUtils.DISToPCANBaudrate("not a bitrate"));

			var frame = new TPCANDATA { CANMsg = new TPCANMsg { ID = 0x581, LEN = 2, DATA = new byte[] { 0x43, 0x10, 0, 0, 0, 0, 0, 0 } } };
			// The ID is printed as four hex digits, and only the first LEN data bytes are printed.
			Assert.Equal("ID: 0581 TYPE: 00 LEN:2 DATA: 43 10", frame.ToString());
		}
	}
}
