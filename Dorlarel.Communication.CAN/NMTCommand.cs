/*
 * Byte command codes that move a node between NMT states, including resets.
 */
namespace Dorlarel.Communication.CAN
{
    public enum NMTCommand : byte
    {
        Operational = 0x01,
        Stop = 0x02,
        PreOperational = 0x80,
        ResetNode = 0x81,
        ResetCommunication = 0x82
    }
}
