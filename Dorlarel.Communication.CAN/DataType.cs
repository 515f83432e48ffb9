/*
 * Eight value kinds: signed and unsigned 8/16/32-bit integers, float, string.
 */
namespace Dorlarel.Communication.CAN
{
    public enum DataType
    {
        Integer8,
        Integer16,
        Integer32,
        Unsigned8,
        Unsigned16,
        Unsigned32,
        Float,
        String
    }
}
