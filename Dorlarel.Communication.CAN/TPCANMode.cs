/*
 * Selects normal or listen-only mode, coded as the ints 0 and 1.
 */
namespace Dorlarel.Communication.CAN
{
    public enum TPCANMode : int
    {
        Normal = 0x00,
        ListenOnly = 0x01
    }
}
