/*
 * Byte-backed choices for the state change on an error, shown through
 * EnumDescriptionTypeConverter.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ErrorBehaviour : byte
    {
        /// <summary>
        /// Being zero, this member is the default value.
        /// </summary>
        [Description("Switches to Pre-operational")]
        SwitchToPreoperational = 0,
        [Description("Does not change state")]
        NoStateChange = 1,
        [Description("Switches to Stop")]
        SwitchToStop = 2,
    }
}
