/*
 * Byte-backed function modes whose Description texts begin with the hex code of the member's
 * value, shown through EnumDescriptionTypeConverter.
 */
namespace Dorlarel.Shared
{
    using System.ComponentModel;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum FunctionMode : byte
    {
        /// <summary>
        /// Zero, so default(FunctionMode) is CiA410_Profile.
        /// </summary>
        [Description("0x00 -Inclination (CiA410)")]
        CiA410_Profile = 0,
        [Description("0x01- Inclination (CiA410), alternative orientation")]
        RawGyro = 1,
        [Description("0x02 - Inclination (CiA410) + Temperature")]
        RawAcceleration = 2,
        [Description("0x03 - Acceleration (3-axes)")]
        AccelerationRate = 3,
        [Description("0x04 - Gyroscope (3-axes)")]
        InclinationAccelerationGyro = 4,
        [Description("0x05 - Inclination (CiA410) + Acceleration + Gyroscope")]
        AccelerationRawGyro = 5,
        /// <summary>
        /// 255 is the largest byte value, and the values 6 to 254 have no named member.
        /// </summary>
        [Description("0xFF - User defined TPDO-mapping")]
        UserDefined = 255,
    }
}
