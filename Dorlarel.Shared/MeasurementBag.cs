/*
 * Root of a stored measurement set, holding run metadata, step values, axis names, settings and
 * DataSets. The data sets nest through MeasurementCollection, StorageAxis and AngleMeasurements.
 * Both constructors create every collection empty, so a new bag or collection has no null lists.
 */
using System;
using System.Collections.Generic;

namespace Dorlarel.Shared
{
	public class MeasurementBag
	{
		public MeasurementBag()
		{
			Settings = new Dictionary<string, string>();
			Steps = new List<decimal>();
			Axes = new List<string>();
			DataSets = new List<MeasurementCollection>();
		
		}
		public DateTime Timestamp { get; set; }

		public string Article { get; set; }
		public uint SerialNo { get; set; }

		public string RotaryStage { get; set; }

		public string User { get; set; }
		public List<decimal> Steps { get; set; }

		public List<string> Axes { get; set; }

		public Dictionary<string, string> Settings { get;set; }

		public List<MeasurementCollection> DataSets { get; set; }



	}

	public class MeasurementCollection
	{
		public MeasurementCollection()
		{
			Axes = new List<StorageAxis>();
		}
		public string Name { get; set; }
		public List<StorageAxis> Axes { get; set; }
	}
}
