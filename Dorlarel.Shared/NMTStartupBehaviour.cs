/*
 * Byte-backed choices for the NMT startup state.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum NMTStartupBehaviour : byte
    {
        /// <summary>
        /// Only bit 2 is set, giving value 4, while Operational is zero and therefore the default.
        /// </summary>
        [Description("Pre-operational")]
        PreOperational = 0b00000100,
        [Description("Operational")]
        Operational = 0b00000000,
    }
}
