/*
 * Byte codes for a node's NMT state, from bootup to operational.
 */
namespace Dorlarel.Communication.CAN
{
    public enum NMTState : byte
    {
        Bootup = 0x00,
        Stopped = 0x04,
        Operational = 0x05,
        PreOperational = 0x7F,
    }
}
