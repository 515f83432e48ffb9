/*
 * Byte-backed tool kind with display text, where value 0, Synchronous, is the default member.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ToolType : byte
    {
        [Description("Software")]
        Synchronous = 0,
        [Description("Hardware")]
        Asynchronous = 1,
    }
}
