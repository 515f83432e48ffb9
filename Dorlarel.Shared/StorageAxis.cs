/*
 * Named axis holding the AngleMeasurements of one data set; the constructor starts that list
 * empty.
 */
using System.Collections.Generic;

namespace Dorlarel.Shared
{
	public class StorageAxis
	{
		public StorageAxis()
		{
			Angles = new List<AngleMeasurements>();
		}
		public string Name { get; set; }
		public List<AngleMeasurements> Angles { get; set; }
	}


}
