/*
 * Byte-backed transmission choice that uses only the two ends of the byte range, 0 and 255.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TransmissionType : byte
    {
        [Description("Sync-mode")]
        Synchronous = 0,
        [Description("Event-mode")]
        Asynchronous = 255,
    }
}
