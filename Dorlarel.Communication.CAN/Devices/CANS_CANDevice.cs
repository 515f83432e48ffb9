/*
 * Extends BaseCANDevice by adding five entries under index 0x1301 to the inherited Objects list
 * when an instance is created. The public constants name that index and its sub-indices, so other
 * code can address the same entries.
 */
using Dorlarel.Shared;
using NLog;
using static Dorlarel.Communication.CAN.Devices.BaseCANDevice;

namespace Dorlarel.Communication.CAN.Devices
{
	public class CANS_CANDevice : BaseCANDevice
	{
		/// <summary>
		/// Every entry added below shares this index, and only the sub-index differs.
		/// </summary>
		public const uint od_index_srdo1_comm_params = 0x1301;
		public const byte od_subindex_srdo1_comm_params_direction = 1;
		public const byte od_subindex_srdo1_comm_params_guard_time = 2;
		public const byte od_subindex_srdo1_comm_params_validation_time = 3;
		/// <summary>
		/// Sub-indices jump from 3 to 5, so no entry is registered at sub-index 4.
		/// </summary>
		public const byte od_subindex_srdo1_comm_params_cobid1 = 5;
		public const byte od_subindex_srdo1_comm_params_cobid2 = 6;

		public CANS_CANDevice()
		{
			// Each bit width matches its data type: 8 for Unsigned8, 16 for Unsigned16 and 32 for
			// Unsigned32.
			Objects.Add(new CANObject(od_index_srdo1_comm_params, od_subindex_srdo1_comm_params_direction, DataType.Unsigned8, 8, "SRDO1 direction", false, false, ""));
			Objects.Add(new CANObject(od_index_srdo1_comm_params, od_subindex_srdo1_comm_params_guard_time, DataType.Unsigned16, 16, "SRDO1 guard time", false, false, ""));
			Objects.Add(new CANObject(od_index_srdo1_comm_params, od_subindex_srdo1_comm_params_validation_time, DataType.Unsigned8, 8, "SRDO1 validation time", false, false, ""));
			Objects.Add(new CANObject(od_index_srdo1_comm_params, od_subindex_srdo1_comm_params_cobid1, DataType.Unsigned32, 32, "SRDO1 cobid 1", false, false, ""));
			Objects.Add(new CANObject(od_index_srdo1_comm_params, od_subindex_srdo1_comm_params_cobid2, DataType.Unsigned32, 32, "SRDO1 cobid 2", false, false, ""));
		}
	}
}
