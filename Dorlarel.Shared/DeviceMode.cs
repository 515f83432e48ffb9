/*
 * Two device modes backed by int; the default value is Normal.
 */
namespace Dorlarel.Shared
{
    public enum DeviceMode
    {
        Normal = 0,
        Calibration = 1
    }
}
