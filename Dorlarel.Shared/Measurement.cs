/*
 * Empty type carried in the measurement lists of Device and AngleMeasurements; it holds no data of
 * its own.
 */
namespace Dorlarel.Shared
{
	public class Measurement
	{
	}
}
