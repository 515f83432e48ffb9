/*
 * Byte-backed on/off termination switch; Disabled is zero and therefore the default value.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum Termination : byte
    {
        [Description("Disabled")]
        Disabled = 0,
        [Description("Enabled")]
        Enabled = 1
    }
}
