/*
 * Uint product codes mapped to display text through EnumDescriptionTypeConverter.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ProductCode : uint
    {
        [Description("QG65 360°")]
        QG65_360 = 0x1,
        /// <summary>
        /// These codes share the high part 0x0800_0000 and differ only in the low byte, from 1 to
        /// 4.
        /// </summary>
        [Description("Vertical 360°")]
        Vertical360 = 0x0800_0001,
        [Description("Horizontal plane 2x ±90°")]
        Horizontal90 = 0x0800_0002,
        [Description("Horizontal plane 2x ±30°")]
        Horizontal30 = 0x0800_0003,
        [Description("Horizontal plane 2x ±180°")]
        Horizontal180 = 0x0800_0004,
    }
}
