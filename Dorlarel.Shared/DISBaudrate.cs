/*
 * Lists the selectable bus baud rates, each with display text and an EnumOrder rank, converted
 * through EnumDescriptionTypeConverter.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum DISBaudrate
    {
        /// <summary>
        /// Numeric values run from 0x0 to 0x8, fastest to slowest, but the EnumOrder ranks follow
        /// another order: 250K is 1, 1M is 2, 100K is 3 and 10K is 9.
        /// </summary>
        [Description("1 MBit/s"), EnumOrder(Order = 2)]
        BAUD_1M = 0x0,
        [Description("800 KBit/s"), EnumOrder(Order = 6)]
        BAUD_800K = 0x1,
        [Description("500 KBit/s"), EnumOrder(Order = 5)]
        BAUD_500K = 0x2,
        [Description("250 KBit/s"), EnumOrder(Order = 1)]
        BAUD_250K = 0x3,
        [Description("125 KBit/s"), EnumOrder(Order = 7)]
        BAUD_125K = 0x4,
        [Description("100 KBit/s"), EnumOrder(Order = 3)]
        BAUD_100K = 0x5,
        [Description("50 KBit/s"), EnumOrder(Order = 4)]
        BAUD_50K = 0x6,
        [Description("20 KBit/s"), EnumOrder(Order = 8)]
        BAUD_20K = 0x7,
        [Description("10 KBit/s"), EnumOrder(Order = 9)]
        BAUD_10K = 0x8,

    }
}
