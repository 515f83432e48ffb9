/*
 * Describes a device that reports inclination and temperature, built on BaseCANDevice. The
 * constructor fills the inherited Objects list with eight configuration entries and five data
 * entries at index 0x6401, then places the four inclination entries in LongitudinalObjects.
 * RequestInfo runs the base request and then issues one SDOMessage per configuration setting.
 * Zeroing reads a value through the base GetRegisterData.
 */
using System;
using Dorlarel.Shared;
using NLog;

namespace Dorlarel.Communication.CAN.Devices
{
	public class QG65_CANDevice : BaseCANDevice
	{
		/// <summary>
		/// Each setting sits at sub-index 0 of its own index, and the constructor, RequestInfo and
		/// Zeroing all address entries through these constants.
		/// </summary>
		public const uint od_index_store_user_parameters = 0x2300;
		public const byte od_subindex_store_user_parameters = 0;

		public const uint od_index_temperature_compensation_enable = 0x3006;
		public const byte od_subindex_temperature_compensation_enable = 0;

		public const uint od_index_lookup_table_enable = 0x3009;
		public const byte od_subindex_lookup_table_enable = 0;

		public const uint od_index_filter_time = 0x300E;
		public const byte od_subindex_filter_time = 0;

		public const uint od_index_zerocal_offset_value = 0x3010;
		public const byte od_subindex_zerocal_offset_value = 0;

		public const uint od_index_zerocal_limit_x = 0x3012;
		public const byte od_subindex_zerocal_limit_x = 0;

		public const uint od_index_zerocal_limit_y = 0x3013;
		public const byte od_subindex_zerocal_limit_y = 0;

		public const uint od_index_filter_counts = 0x3014;
		public const byte od_subindex_filter_counts = 0;

		/// <summary>
		/// Zeroing reads this index, but the constructor adds no entry for it.
		/// </summary>
		public const uint od_index_zeroing = 0x300F;
		public const byte od_subindex_zeroing = 0;

		/// <summary>
		/// Entries are added at sub-indices 1 to 4 and 7 of this index, and none at 5 or 6.
		/// </summary>
		public const int od_index_data = 0x6401;

		/// <summary>
		/// Configuration entries pass false as the first flag and data entries pass true, and the
		/// order of the Add calls sets their order in Objects.
		/// </summary>
		public QG65_CANDevice()
		{
			//index 0x2300
			Objects.Add(new CANObject(od_index_store_user_parameters, od_subindex_store_user_parameters, DataType.Unsigned8, 8, "Store user parameters", false, false, ""));
			//index 0x3006
			Objects.Add(new CANObject(od_index_temperature_compensation_enable, od_subindex_temperature_compensation_enable, DataType.Integer8, 8, "Temperature compensation enable", false, false, ""));
			//index 0x3009
			Objects.Add(new CANObject(od_index_lookup_table_enable, od_subindex_lookup_table_enable, DataType.Integer8, 8, "Lookup table enable", false, false, ""));
			//index 0x300E
			Objects.Add(new CANObject(od_index_filter_time, od_subindex_filter_time, DataType.Unsigned16, 16, "Filtertime in ms for 1st order lowpass filter. Freq = 1 / 2 π t", false, false, ""));
			//index 0x3010
			Objects.Add(new CANObject(od_index_zerocal_offset_value, od_subindex_zerocal_offset_value, DataType.Integer16, 16, "The zerocal offset value", false, false, ""));
			//index 0x3012
			Objects.Add(new CANObject(od_index_zerocal_limit_x, od_subindex_zerocal_limit_x, DataType.Unsigned16, 16, "Limit for zerocal X", false, false, ""));
			//index 0x3013
			Objects.Add(new CANObject(od_index_zerocal_limit_y, od_subindex_zerocal_limit_y, DataType.Unsigned16, 16, "Limit for zerocal Y", false, false, ""));
			//index 0x3014
			Objects.Add(new CANObject(od_index_filter_counts, od_subindex_filter_counts, DataType.Unsigned8, 8, "Filter counts", false, false, ""));
			//index 0x6401
			Objects.Add(new CANObject(od_index_data, 1, DataType.Unsigned16, 16, "Inclination X [Range 0 - 360]", true, false, ""));
			Objects.Add(new CANObject(od_index_data, 2, DataType.Unsigned16, 16, "Reversed inclination X [Range [0 - 360]", true, false, ""));
			Objects.Add(new CANObject(od_index_data, 3, DataType.Integer16, 16, "Inclination X [Range -180 - +180]", true, false, ""));
			Objects.Add(new CANObject(od_index_data, 4, DataType.Integer16, 16, "Reversed Inclination X [Range +180 - -180]", true, false, ""));
			// Temperature shares the data index, but it is left out of LongitudinalObjects below.
			Objects.Add(new CANObject(od_index_data, 7, DataType.Integer16, 16, "Temperature", true, false, ""));

			// Only the four inclination readings, sub-indices 1 to 4, go into LongitudinalObjects.
			AddToSubList(LongitudinalObjects, od_index_data, 1);
			AddToSubList(LongitudinalObjects, od_index_data, 2);
			AddToSubList(LongitudinalObjects, od_index_data, 3);
			AddToSubList(LongitudinalObjects, od_index_data, 4);
		}

		public override void RequestInfo()
		{
			// The base request is issued first, then the seven settings in the order listed.
			base.RequestInfo();

			// Store user parameters at 0x2300 and zeroing at 0x300F are not requested here, and
			// every call passes true as its final argument.
			SDOMessage(od_index_temperature_compensation_enable, od_subindex_temperature_compensation_enable, true);
			SDOMessage(od_index_lookup_table_enable, od_subindex_lookup_table_enable, true);
			SDOMessage(od_index_filter_time, od_subindex_filter_time, true);
			SDOMessage(od_index_zerocal_offset_value, od_subindex_zerocal_offset_value, true);
			SDOMessage(od_index_zerocal_limit_x, od_subindex_zerocal_limit_x, true);
			SDOMessage(od_index_zerocal_limit_y, od_subindex_zerocal_limit_y, true);
			SDOMessage(od_index_filter_counts, od_subindex_filter_counts, true);
		}


		public byte Zeroing
		{
			get
			{
				// Looks up index 0x300F at sub-index 0 and casts the result to byte.
				return (byte)GetRegisterData(od_index_zeroing, od_subindex_zeroing);
			}
		}
	}
}
