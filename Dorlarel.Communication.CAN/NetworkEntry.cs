/*
 * Holds a node id with four optional identity values, each null until it is known.
 */
namespace Dorlarel.Communication.CAN
{
    public class NetworkEntry
    {
        public byte NodeId { get; set; }

        public uint? DeviceType { get; set; }
        public uint? VendorCode { get; set; }
        public uint? ProductCode { get; set; }
        public uint? RevisionNumber { get; set; }
        /// <summary>
        /// True only once all four identity values have been set.
        /// </summary>
        public bool CompleteInfo
        {
            get
            {
                return (DeviceType.HasValue) && (VendorCode.HasValue) && (ProductCode.HasValue) && (RevisionNumber.HasValue);
            }
        }
    }
}
