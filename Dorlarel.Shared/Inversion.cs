/*
 * Byte-backed on/off switch for inversion; Disabled is zero and therefore the default.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum Inversion : byte
    {
        [Description("Disabled")]
        Disabled = 0,
        [Description("Enabled")]
        Enabled = 1,
    }
}
