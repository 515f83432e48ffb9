/*
 * Pairs a decimal Value with a list of Measurement objects, which the constructor starts empty.
 */
using System.Collections.Generic;

namespace Dorlarel.Shared
{
	public class AngleMeasurements
	{
		public AngleMeasurements()
		{
			Measurements = new List<Measurement>();
		}

		public decimal Value { get; set; }
		public List<Measurement> Measurements { get;set;}

	}
}
