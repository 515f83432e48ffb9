/*
 * Uint vendor ids with display names; the digit separators in Sick's literal leave its value at
 * 0x01000056.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum VendorCode : uint
    {
        [Description("DIS Sensors")]
        DIS = 0x1BD,
        [Description("AKS")]
        AKS = 0x42,
        [Description("SICK")]
        Sick = 0x0_100_0056,
    }
}
