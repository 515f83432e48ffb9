/*
 * Plain settings record for one device: a byte node id, strings for type, mounting and slope data
 * type, and two nullable offsets.
 */
namespace Dorlarel.Shared
{
	public class DeviceOptions
	{
		public byte NodeId { get; set; }

		public string DeviceType { get; set; }
		

		public string Mounting { get; set; }
		public int? LongitudinalOffset { get; set; }
		public int? LateralOffset { get; set; }

		public string DataTypeSlope { get; set; }
	}
}
