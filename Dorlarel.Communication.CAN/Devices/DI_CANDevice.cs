/*
 * Declares the object dictionary of one sensor type for the CAN layer and gives typed read access
 * to its values. The constructor adds entries to the inherited Objects list and to two axis lists.
 * RequestInfo then queues SDO reads through SDOMessage, and the base class's own requests go
 * first. The properties, GetVersionDescription and ToString send nothing: they read the inherited
 * register cache by index and subindex, so they reflect only values already stored there. The
 * index and subindex constants are the keys shared by registration, requests and reads, so a
 * property's value depends on its entry being queued in RequestInfo.
 */
using Dorlarel.Shared;

using System.ComponentModel;
using System.Linq;

namespace Dorlarel.Communication.CAN.Devices
{
    /// <summary>
    /// Describes one sensor type to the base device. The constructor registers the object
    /// dictionary entries it knows, RequestInfo lists the entries read on connect, and the
    /// properties read cached values back as typed fields.
    /// </summary>
    public class DI_CANDevice : BaseCANDevice
    {
        /// <summary>
        /// Manufacturer-specific entries sit in the 0x3000 range. Each index is paired with the
        /// subindex it is read at, and both are passed together to every register call.
        /// </summary>
        public const uint od_index_termination_resistor = 0x3003;
        /// <summary>
        /// Subindex 0 marks a single-value entry. The constructor registers no CANObject for the
        /// termination resistor. RequestInfo queues it and TerminationResistor reads it back.
        /// </summary>
        public const byte od_subindex_termination_resistor = 0x00;

        /// <summary>
        /// The application profile is registered as Unsigned8 and read on connect. The
        /// ApplicationProfile property casts the cached value straight to its enum.
        /// </summary>
        public const uint od_index_application_profile = 0x3004;
        public const byte od_subindex_application_profile = 0x00;

        /// <summary>
        /// The MEMS output data rate is registered and queued on connect, but no property in this
        /// class reads it back.
        /// </summary>
        public const uint od_index_output_data_rate_mems = 0x3005;
        public const byte od_subindex_output_data_rate_mems = 0x00;

        /// <summary>
        /// One index holds two values: subindex 1 is the accelerometer full scale and subindex 2
        /// the gyro full scale.
        /// </summary>
        public const uint od_index_full_scale_parameters = 0x3006;
        /// <summary>
        /// The two full-scale subindexes are registered and queued as separate 8-bit entries under
        /// the one index. No property here reads either of them.
        /// </summary>
        public const byte od_subindex_full_scale_acceleration = 0x01;
        public const byte od_subindex_full_scale_gyro = 0x02;

        /// <summary>
        /// Function mode is like the termination resistor: it is requested on connect without a
        /// registered CANObject, and FunctionMode casts its cached value.
        /// </summary>
        public const uint od_index_function_mode = 0x3007;
        public const byte od_subindex_function_mode = 0x00;

        /// <summary>
        /// The mask at 0x301E sits directly below the mappable status register at 0x301F. It lives
        /// at subindex 0 and is read whole by ManufacturerStatusRegisterMask.
        /// </summary>
        public const uint od_index_manufacturer_status_register_mask = 0x301E;
        public const byte od_subindex_manufacturer_status_register_mask = 0x00;

        /// <summary>
        /// The 32-bit status register is split into four mappable bytes at subindexes 1 to 4.
        /// Subindex 1 holds bits 0-7, and each later subindex holds the next byte up, so a mapped
        /// PDO can carry only the bytes it needs.
        /// </summary>
        public const uint od_index_manufacturer_status_register_mappable = 0x301F;
        /// <summary>
        /// For example, status bit 10 is bit 2 of byte1 at subindex 2, since 10 = 8 + 2.
        /// </summary>
        public const byte od_subindex_manufacturer_status_register_mappable_byte0 = 0x01;
        public const byte od_subindex_manufacturer_status_register_mappable_byte1 = 0x02;
        public const byte od_subindex_manufacturer_status_register_mappable_byte2 = 0x03;
        public const byte od_subindex_manufacturer_status_register_mappable_byte3 = 0x04;

        /// <summary>
        /// Zeroing at 0x300F is queued on connect but not registered. The Zeroing property returns
        /// only the low byte of its cached value.
        /// </summary>
        public const uint od_index_zeroing = 0x300F;
        public const byte od_subindex_zeroing = 0x00;

        /// <summary>
        /// Subindex 1 holds the compile date and subindex 2 the compile time. Both are strings that
        /// GetVersionDescription joins with a space.
        /// </summary>
        public const int od_index_compile_timestamp = 0x3020;
        /// <summary>
        /// This index constant is declared int, unlike the uint manufacturer indexes above it, and
        /// is passed to the same register, request and read calls.
        /// </summary>
        public const byte od_subindex_compile_timestamp_date = 0x01;
        /// <summary>
        /// The time part is the second half of the string that GetVersionDescription joins, after
        /// the date from subindex 1.
        /// </summary>
        public const byte od_subindex_compile_timestamp_time = 0x02;

        /// <summary>
        /// These subindexes are shared by all six profile indexes 0x3021-0x3026. Profile 0
        /// registers and reads only subindexes 6 to 8.
        /// </summary>
        public const byte od_subindex_specific_application_profile_MAX_BETA = 0x01;
        public const byte od_subindex_specific_application_profile_T_AN_FILTER = 0x02;
        public const byte od_subindex_specific_application_profile_A_CONFIDENCE = 0x03;
        public const byte od_subindex_specific_application_profile_INIT_SPEED = 0x04;
        public const byte od_subindex_specific_application_profile_T_BETA_RESTORE = 0x05;
        public const byte od_subindex_specific_application_profile_OUTPUT_FILTER = 0x06;
        /// <summary>
        /// OUTPUT_FILTER is the lowest subindex that every profile has, so profile 0's
        /// registrations and reads both start here.
        /// </summary>
        public const byte od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1 = 0x07;
        public const byte od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2 = 0x08;

        /// <summary>
        /// Profiles 0 to 5 are consecutive indexes, so profile n is at 0x3021 + n. For example,
        /// profile 3 is at 0x3024.
        /// </summary>
        public const int od_index_specific_application_profile_0 = 0x3021;
        /// <summary>
        /// Profile 1 is the first profile registered and queued with all eight subindexes, 1 to 8.
        /// </summary>
        public const int od_index_specific_application_profile_1 = 0x3022;
        public const int od_index_specific_application_profile_2 = 0x3023;
        public const int od_index_specific_application_profile_3 = 0x3024;
        public const int od_index_specific_application_profile_4 = 0x3025;
        public const int od_index_specific_application_profile_5 = 0x3026;

        /// <summary>
        /// Standard-range entries from 0x6000 follow a pattern: slope at 0x6n10/0x6n20/0x6n30, then
        /// its operating parameter, preset and offset at the next three indexes.
        /// </summary>
        public const int od_index_resolution = 0x6000;
        /// <summary>
        /// Resolution is registered as Unsigned16, but this class's RequestInfo does not queue it
        /// and no property here reads it.
        /// </summary>
        public const byte od_subindex_resolution = 0x00;

        /// <summary>
        /// Subindex 0 under 0x6010 is the signed 16-bit slope. It is paired with the 0-360 value at
        /// 0x6401/0x0E in LongitudinalObjects.
        /// </summary>
        public const int od_index_longitudinal_slope = 0x6010;
        public const byte od_subindex_longitudinal_slope = 0x00;

        /// <summary>
        /// Bit 0 of this byte drives InversionLongitudinal, and the whole byte is exposed as
        /// OperatingParameterLongitudinal.
        /// </summary>
        public const int od_index_longitudinal_operating_parameter = 0x6011;
        public const byte od_subindex_longitudinal_operating_parameter = 0x00;

        /// <summary>
        /// Preset and offset are registered as Unsigned8 but are not queued on connect and have no
        /// property in this class. The same holds for the lateral and Z groups.
        /// </summary>
        public const int od_index_longitudinal_preset_value = 0x6012;
        public const byte od_subindex_longitudinal_preset_value = 0x00;

        public const int od_index_longitudinal_offset_value = 0x6013;
        public const byte od_subindex_longitudinal_offset_value = 0x00;

        /// <summary>
        /// The lateral group repeats the longitudinal layout 0x10 higher, from 0x6020 to 0x6023.
        /// </summary>
        public const int od_index_lateral_slope = 0x6020;
        public const byte od_subindex_lateral_slope = 0x00;

        /// <summary>
        /// Of the lateral group, only this operating parameter is queued in RequestInfo. Its bit 0
        /// drives InversionLateral.
        /// </summary>
        public const int od_index_lateral_operating_parameter = 0x6021;
        public const byte od_subindex_lateral_operating_parameter = 0x00;

        public const int od_index_lateral_preset_value = 0x6022;
        public const byte od_subindex_lateral_preset_value = 0x00;

        public const int od_index_lateral_offset_value = 0x6023;
        public const byte od_subindex_lateral_offset_value = 0x00;

        /// <summary>
        /// The third group, 0x6030 to 0x6033, uses the same four-index layout for Z acceleration.
        /// This class's RequestInfo queues none of its entries.
        /// </summary>
        public const int od_index_acceleration_z = 0x6030;
        public const byte od_subindex_acceleration_z = 0x00;

        public const int od_index_acceleration_z_operating_parameter = 0x6031;
        public const byte od_subindex_acceleration_z_operating_parameter = 0x00;

        public const int od_index_acceleration_z_preset_value = 0x6032;
        public const byte od_subindex_acceleration_z_preset_value = 0x00;

        public const int od_index_acceleration_z_offset_value = 0x6033;
        public const byte od_subindex_acceleration_z_offset_value = 0x00;

        /// <summary>
        /// One index with fifteen subindexes of live measurements.
        /// </summary>
        public const int od_index_data = 0x6401;
        /// <summary>
        /// Each of the fifteen subindexes is registered as a 16-bit mappable entry. Only 0x0E and
        /// 0x0F are also added to the axis lists.
        /// </summary>
        public const byte od_subindex_data_x_acceleration = 0x01;
        public const byte od_subindex_data_y_acceleration = 0x02;
        public const byte od_subindex_data_z_acceleration = 0x03;
        /// <summary>
        /// By their registered descriptions, the raw entries are in sensor counts, while the values
        /// at subindexes 1 to 3 are scaled to mg.
        /// </summary>
        public const byte od_subindex_data_x_acceleration_raw = 0x04;
        public const byte od_subindex_data_y_acceleration_raw = 0x05;
        public const byte od_subindex_data_z_acceleration_raw = 0x06;
        public const byte od_subindex_data_x_gyro_raw = 0x07;
        public const byte od_subindex_data_y_gyro_raw = 0x08;
        public const byte od_subindex_data_z_gyro_raw = 0x09;
        public const byte od_subindex_data_temperature = 0x0A;
        public const byte od_subindex_data_x_acceleration_norm = 0x0B;
        public const byte od_subindex_data_y_acceleration_norm = 0x0C;
        public const byte od_subindex_data_z_acceleration_norm = 0x0D;
        /// <summary>
        /// Subindexes 0x0E and 0x0F are registered as Unsigned16. The entries before them under
        /// this index are Integer16.
        /// </summary>
        public const byte od_subindex_data_slope360_longitudinal = 0x0E;
        public const byte od_subindex_data_slope360_lateral = 0x0F;

        /// <summary>
        /// 0x6511 is a second temperature entry, separate from subindex 0x0A of the data index.
        /// Both are registered as Integer16 and mappable.
        /// </summary>
        public const int od_index_temperature = 0x6511;
        public const byte od_subindex_temperature = 0x00;

        /// <summary>
        /// Registration order decides the order of Objects. Each entry's data type and bit width
        /// must agree, for example Integer16 with 16 and Unsigned8 with 8. Strings are registered
        /// with width 0.
        /// </summary>
        public DI_CANDevice() : base()
        {
            // The compile timestamp is registered as strings, so it is read as text and not as a
            // number.
            Objects.Add(new CANObject(od_index_compile_timestamp, od_subindex_compile_timestamp_date, DataType.String, 0, "Compile date", false, false));
            // Date and time share index 0x3020 and differ only by subindex, so they are two
            // separate Objects entries, one after the other.
            Objects.Add(new CANObject(od_index_compile_timestamp, od_subindex_compile_timestamp_time, DataType.String, 0, "Compile time", false, false));

            // The configuration entries pass both trailing flags as false explicitly. The live
            // data and status bytes use the named mappable argument instead.
            Objects.Add(new CANObject(od_index_application_profile, od_subindex_application_profile, DataType.Unsigned8, 8, "Application Profile", false, false));

            // Resolution keeps subindex 0 and the Unsigned16/16 pairing, and it is added before
            // the three axis groups.
            Objects.Add(new CANObject(od_index_resolution, od_subindex_resolution, DataType.Unsigned16, 16, "Resolution", false, false));

            // Only the slope entries pass true as the first flag. The operating, preset and offset
            // entries beside them pass false.
            Objects.Add(new CANObject(od_index_longitudinal_slope, od_subindex_longitudinal_slope, DataType.Integer16, 16, "Inclination X", true, false));
            // The operating, preset and offset entries are all single bytes, registered as
            // Unsigned8 with width 8 at subindex 0.
            Objects.Add(new CANObject(od_index_longitudinal_operating_parameter, od_subindex_longitudinal_operating_parameter, DataType.Unsigned8, 8, "Operating parameter X", false, false));
            Objects.Add(new CANObject(od_index_longitudinal_preset_value, od_subindex_longitudinal_preset_value, DataType.Unsigned8, 8, "Preset value X", false, false));
            Objects.Add(new CANObject(od_index_longitudinal_offset_value, od_subindex_longitudinal_offset_value, DataType.Unsigned8, 8, "Offset value X", false, false));

            Objects.Add(new CANObject(od_index_lateral_slope, od_subindex_lateral_slope, DataType.Integer16, 16, "Inclination Y", true, false));
            Objects.Add(new CANObject(od_index_lateral_operating_parameter, od_subindex_lateral_operating_parameter, DataType.Unsigned8, 8, "Operating parameter Y", false, false));
            Objects.Add(new CANObject(od_index_lateral_preset_value, od_subindex_lateral_preset_value, DataType.Unsigned8, 8, "Preset value Y", false, false));
            Objects.Add(new CANObject(od_index_lateral_offset_value, od_subindex_lateral_offset_value, DataType.Unsigned8, 8, "Offset value Y", false, false));

            // The Z acceleration entry at 0x6030 passes true in the same position as the two slope
            // entries, and it is the first of its four-index group.
            Objects.Add(new CANObject(od_index_acceleration_z, od_subindex_acceleration_z, DataType.Integer16, 16, "Z acceleration", true, false));
            Objects.Add(new CANObject(od_index_acceleration_z_operating_parameter, od_subindex_acceleration_z_operating_parameter, DataType.Unsigned8, 8, "Operating parameter Z acceleration", false, false));
            Objects.Add(new CANObject(od_index_acceleration_z_preset_value, od_subindex_acceleration_z_preset_value, DataType.Unsigned8, 8, "Preset value Z acceleration", false, false));
            Objects.Add(new CANObject(od_index_acceleration_z_offset_value, od_subindex_acceleration_z_offset_value, DataType.Unsigned8, 8, "Offset value Z acceleration", false, false));

            // Live data entries are marked mappable, so they can be placed in a PDO and do not
            // depend on SDO polling.
            Objects.Add(new CANObject(od_index_data, od_subindex_data_x_acceleration, DataType.Integer16, 16, "X Acceleration [mg] max range  ±16000", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_y_acceleration, DataType.Integer16, 16, "Y Acceleration [mg] max range  ±16000", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_z_acceleration, DataType.Integer16, 16, "Z Acceleration [mg] max range  ±16000", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_x_acceleration_raw, DataType.Integer16, 16, "X Acceleration [counts]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_y_acceleration_raw, DataType.Integer16, 16, "Y Acceleration [counts]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_z_acceleration_raw, DataType.Integer16, 16, "Z Acceleration [counts]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_x_gyro_raw, DataType.Integer16, 16, "X rotation [rad/s]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_y_gyro_raw, DataType.Integer16, 16, "Y rotation [rad/s]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_z_gyro_raw, DataType.Integer16, 16, "Z rotation [rad/s]", mappable: true));
            // The raw value is in tenths of a degree, so 235 means 23.5 °C.
            Objects.Add(new CANObject(od_index_data, od_subindex_data_temperature, DataType.Integer16, 16, "Temperature  [0,1 oC]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_x_acceleration_norm, DataType.Integer16, 16, "X acceleration  dynamic compensated", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_y_acceleration_norm, DataType.Integer16, 16, "Y acceleration  dynamic compensated", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_z_acceleration_norm, DataType.Integer16, 16, "Z acceleration  dynamic compensated", mappable: true));
            // These two are unsigned because the 0-360 range has no negative values, unlike the
            // signed ±16000 mg acceleration entries.
            Objects.Add(new CANObject(od_index_data, od_subindex_data_slope360_longitudinal, DataType.Unsigned16, 16, "Inclination X [Range 0-360]", mappable: true));
            Objects.Add(new CANObject(od_index_data, od_subindex_data_slope360_lateral, DataType.Unsigned16, 16, "Inclination Y [Range 0-360]", mappable: true));

            // The separate temperature entry is added after all fifteen data entries and is
            // mappable like them.
            Objects.Add(new CANObject(od_index_temperature, od_subindex_temperature, DataType.Integer16, 16, "Temperature", mappable: true));

            // Objects follows registration order, not index order, so these 0x3005 and 0x3006
            // entries come after the 0x6xxx entries.
            Objects.Add(new CANObject(od_index_output_data_rate_mems, od_subindex_output_data_rate_mems, DataType.Unsigned8, 8, "Output Data Rate MEMS", false, false));
            Objects.Add(new CANObject(od_index_full_scale_parameters, od_subindex_full_scale_acceleration, DataType.Unsigned8, 8, "Full Scale Acceleration", false, false));
            Objects.Add(new CANObject(od_index_full_scale_parameters, od_subindex_full_scale_gyro, DataType.Unsigned8, 8, "Full Scale Gyro", false, false));

            // The mask is a single 32-bit value. The status bits it applies to are exposed only as
            // the four byte-wide entries that follow.
            Objects.Add(new CANObject(od_index_manufacturer_status_register_mask, od_subindex_manufacturer_status_register_mask, DataType.Unsigned32, 32, "Manufacturer status register error mask", false, false));
            // Byte0 to byte3 are added in ascending subindex order, so Objects lists bits 0-7,
            // 8-15, 16-23 and 24-31 in that order.
            Objects.Add(new CANObject(od_index_manufacturer_status_register_mappable, od_subindex_manufacturer_status_register_mappable_byte0, DataType.Unsigned8, 8, "Manufacturer status register bits 0 - 7", mappable: true));
            Objects.Add(new CANObject(od_index_manufacturer_status_register_mappable, od_subindex_manufacturer_status_register_mappable_byte1, DataType.Unsigned8, 8, "Manufacturer status register bits 8 - 15", mappable: true));
            Objects.Add(new CANObject(od_index_manufacturer_status_register_mappable, od_subindex_manufacturer_status_register_mappable_byte2, DataType.Unsigned8, 8, "Manufacturer status register bits 16 - 23", mappable: true));
            Objects.Add(new CANObject(od_index_manufacturer_status_register_mappable, od_subindex_manufacturer_status_register_mappable_byte3, DataType.Unsigned8, 8, "Manufacturer status register bits 24 - 31", mappable: true));

            // Profile 0 has only the output filter and the two moving-average entries. The five
            // tuning values from MAX_BETA to T_BETA_RESTORE exist only for profiles 1 to 5.
            Objects.Add(new CANObject(od_index_specific_application_profile_0, od_subindex_specific_application_profile_OUTPUT_FILTER, DataType.Unsigned16, 16, "Profile #0: OUTPUT_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_0, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, DataType.Unsigned8, 8, "Profile #0: MOVING AVERAGE TPDO1"));
            Objects.Add(new CANObject(od_index_specific_application_profile_0, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, DataType.Unsigned8, 8, "Profile #0: MOVING AVERAGE TPDO2"));

            // The tuning values are signed bytes and OUTPUT_FILTER is 16 bits unsigned. The
            // matching properties cast to sbyte and to uint accordingly.
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MAX_BETA, DataType.Integer8, 8, "Profile #1: MAX_BETA"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_T_AN_FILTER, DataType.Integer8, 8, "Profile #1: T_AN_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_A_CONFIDENCE, DataType.Integer8, 8, "Profile #1: A_CONFIDENCE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_INIT_SPEED, DataType.Integer8, 8, "Profile #1: INIT_SPEED"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_T_BETA_RESTORE, DataType.Integer8, 8, "Profile #1: T_BETA_RESTORE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_OUTPUT_FILTER, DataType.Unsigned16, 16, "Profile #1: OUTPUT_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, DataType.Unsigned8, 8, "Profile #1: MOVING AVERAGE TPDO1"));
            Objects.Add(new CANObject(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, DataType.Unsigned8, 8, "Profile #1: MOVING AVERAGE TPDO2"));

            // Profiles 2 to 5 repeat profile 1's eight registrations, with the index one higher
            // each time. The profiles add 3 + 5 × 8 = 43 entries in all, and this constructor adds
            // 83 entries to Objects in total.
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MAX_BETA, DataType.Integer8, 8, "Profile #2: MAX_BETA"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_T_AN_FILTER, DataType.Integer8, 8, "Profile #2: T_AN_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_A_CONFIDENCE, DataType.Integer8, 8, "Profile #2: A_CONFIDENCE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_INIT_SPEED, DataType.Integer8, 8, "Profile #2: INIT_SPEED"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_T_BETA_RESTORE, DataType.Integer8, 8, "Profile #2: T_BETA_RESTORE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_OUTPUT_FILTER, DataType.Unsigned16, 16, "Profile #2: OUTPUT_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, DataType.Unsigned8, 8, "Profile #2: MOVING AVERAGE TPDO1"));
            Objects.Add(new CANObject(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, DataType.Unsigned8, 8, "Profile #2: MOVING AVERAGE TPDO2"));

            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MAX_BETA, DataType.Integer8, 8, "Profile #3: MAX_BETA"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_T_AN_FILTER, DataType.Integer8, 8, "Profile #3: T_AN_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_A_CONFIDENCE, DataType.Integer8, 8, "Profile #3: A_CONFIDENCE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_INIT_SPEED, DataType.Integer8, 8, "Profile #3: INIT_SPEED"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_T_BETA_RESTORE, DataType.Integer8, 8, "Profile #3: T_BETA_RESTORE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_OUTPUT_FILTER, DataType.Unsigned16, 16, "Profile #3: OUTPUT_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, DataType.Unsigned8, 8, "Profile #3: MOVING AVERAGE TPDO1"));
            Objects.Add(new CANObject(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, DataType.Unsigned8, 8, "Profile #3: MOVING AVERAGE TPDO2"));

            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MAX_BETA, DataType.Integer8, 8, "Profile #4: MAX_BETA"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_T_AN_FILTER, DataType.Integer8, 8, "Profile #4: T_AN_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_A_CONFIDENCE, DataType.Integer8, 8, "Profile #4: A_CONFIDENCE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_INIT_SPEED, DataType.Integer8, 8, "Profile #4: INIT_SPEED"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_T_BETA_RESTORE, DataType.Integer8, 8, "Profile #4: T_BETA_RESTORE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_OUTPUT_FILTER, DataType.Unsigned16, 16, "Profile #4: OUTPUT_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, DataType.Unsigned8, 8, "Profile #4: MOVING AVERAGE TPDO1"));
            Objects.Add(new CANObject(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, DataType.Unsigned8, 8, "Profile #4: MOVING AVERAGE TPDO2"));

            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MAX_BETA, DataType.Integer8, 8, "Profile #5: MAX_BETA"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_T_AN_FILTER, DataType.Integer8, 8, "Profile #5: T_AN_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_A_CONFIDENCE, DataType.Integer8, 8, "Profile #5: A_CONFIDENCE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_INIT_SPEED, DataType.Integer8, 8, "Profile #5: INIT_SPEED"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_T_BETA_RESTORE, DataType.Integer8, 8, "Profile #5: T_BETA_RESTORE"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_OUTPUT_FILTER, DataType.Unsigned16, 16, "Profile #5: OUTPUT_FILTER"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, DataType.Unsigned8, 8, "Profile #5: MOVING AVERAGE TPDO1"));
            Objects.Add(new CANObject(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, DataType.Unsigned8, 8, "Profile #5: MOVING AVERAGE TPDO2"));

            // These calls group the signed slope (subindex 0) and the 0-360 slope from the data
            // index, so each axis is reached through one list. Subindex 0x0E is the longitudinal
            // axis and 0x0F the lateral axis.
            AddToSubList(LongitudinalObjects, od_index_longitudinal_slope, od_subindex_longitudinal_slope);
            AddToSubList(LongitudinalObjects, od_index_data, od_subindex_data_slope360_longitudinal);
            // The lateral calls mirror the longitudinal pair, using 0x6020/0x00 and 0x6401/0x0F,
            // so each axis list gains two entries from this constructor.
            AddToSubList(LateralObjects, od_index_lateral_slope, od_subindex_lateral_slope);
            AddToSubList(LateralObjects, od_index_data, od_subindex_data_slope360_lateral);
        }

        /// <summary>
        /// Queues a read of every configuration entry the properties below depend on. A property
        /// whose entry was never read returns whatever the register cache holds for it.
        /// </summary>
        public override void RequestInfo()
        {
            // The base requests run first, so entries the base reads, such as identity and
            // baudrate, are queued ahead of this device's entries.
            base.RequestInfo();

            // Every request in this method passes true as the third argument. The termination
            // resistor, function mode and zeroing are queued even though the constructor registers
            // no CANObject for them.
            SDOMessage(od_index_termination_resistor, od_subindex_termination_resistor, true);
            SDOMessage(od_index_function_mode, od_subindex_function_mode, true);
            // The application profile read here is what the ApplicationProfile property casts to
            // its enum.
            SDOMessage(od_index_application_profile, od_subindex_application_profile, true);
            SDOMessage(od_index_zeroing, od_subindex_zeroing, true);
            // Both timestamp parts must be read for GetVersionDescription to show a complete date
            // and time.
            SDOMessage(od_index_compile_timestamp, od_subindex_compile_timestamp_date, true);
            SDOMessage(od_index_compile_timestamp, od_subindex_compile_timestamp_time, true);
            // The longitudinal slope and the two axis operating parameters are the only 0x6xxx
            // entries this method queues.
            SDOMessage(od_index_longitudinal_slope, od_subindex_longitudinal_slope, true);
            // These two reads feed the OperatingParameter and Inversion properties of each axis.
            SDOMessage(od_index_longitudinal_operating_parameter, od_subindex_longitudinal_operating_parameter, true);
            SDOMessage(od_index_lateral_operating_parameter, od_subindex_lateral_operating_parameter, true);
            // Of the MEMS rate, the two full-scale values and the status mask, only the mask has a
            // property in this class.
            SDOMessage(od_index_output_data_rate_mems, od_subindex_output_data_rate_mems, true);
            SDOMessage(od_index_full_scale_parameters, od_subindex_full_scale_acceleration, true);
            SDOMessage(od_index_full_scale_parameters, od_subindex_full_scale_gyro, true);
            SDOMessage(od_index_manufacturer_status_register_mask, od_subindex_manufacturer_status_register_mask, true);

            // This sequence must stay in step with the constructor's profile registrations.
            // Profile 0 asks only for subindexes 6 to 8.
            SDOMessage(od_index_specific_application_profile_0, od_subindex_specific_application_profile_OUTPUT_FILTER, true);
            SDOMessage(od_index_specific_application_profile_0, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, true);
            SDOMessage(od_index_specific_application_profile_0, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, true);

            // Each profile from 1 to 5 is queued as eight requests in ascending subindex order,
            // from MAX_BETA to MOVING_AVERAGE_TPDO2.
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MAX_BETA, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_T_AN_FILTER, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_A_CONFIDENCE, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_INIT_SPEED, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_T_BETA_RESTORE, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_OUTPUT_FILTER, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, true);
            SDOMessage(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, true);

            // In total, this method queues 13 requests before the profiles and 3 + 5 × 8 = 43 for
            // them, which makes 56 after the base requests.
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MAX_BETA, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_T_AN_FILTER, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_A_CONFIDENCE, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_INIT_SPEED, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_T_BETA_RESTORE, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_OUTPUT_FILTER, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, true);
            SDOMessage(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, true);

            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MAX_BETA, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_T_AN_FILTER, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_A_CONFIDENCE, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_INIT_SPEED, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_T_BETA_RESTORE, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_OUTPUT_FILTER, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, true);
            SDOMessage(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, true);

            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MAX_BETA, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_T_AN_FILTER, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_A_CONFIDENCE, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_INIT_SPEED, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_T_BETA_RESTORE, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_OUTPUT_FILTER, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, true);
            SDOMessage(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, true);

            // Profile 5 at 0x3026 is the last request queued. An entry added for another profile
            // needs a matching request here as well as a registration in the constructor.
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MAX_BETA, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_T_AN_FILTER, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_A_CONFIDENCE, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_INIT_SPEED, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_T_BETA_RESTORE, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_OUTPUT_FILTER, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, true);
            SDOMessage(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, true);
        }

        /// <summary>
        /// Adds the compile date and time to the base version text. For example, with the date
        /// "2020-01-01" and the time "12:00", the result is "&lt;base&gt; - 2020-01-01 12:00".
        /// </summary>
        protected override string GetVersionDescription()
        {
            // The base text is fetched first and is returned unchanged when the timestamp is
            // blank.
            string version = base.GetVersionDescription();
            // The joined text always contains the separating space. When both parts are empty it
            // is " ", which IsNullOrWhiteSpace treats as empty, so nothing is added. When only one
            // part is present, it is added with a stray space.
            string compileDateTime = $"{GetRegisterDataAsString(od_index_compile_timestamp, od_subindex_compile_timestamp_date)} {GetRegisterDataAsString(od_index_compile_timestamp, od_subindex_compile_timestamp_time)}";
            if (!string.IsNullOrWhiteSpace(compileDateTime))
            {
                // The base text and the timestamp are joined with " - ", which gives the form
                // shown in the summary.
                version = $"{version} - {compileDateTime}";
            }
            return version;
        }

        /// <summary>
        /// The raw register value is cast straight to the enum. A value outside the enum's defined
        /// members still converts and shows as a plain number.
        /// </summary>
        public Termination TerminationResistor => (Termination)GetRegisterData(od_index_termination_resistor, od_subindex_termination_resistor);
        /// <summary>
        /// Function mode uses the same direct cast as TerminationResistor, with no range check
        /// before the conversion.
        /// </summary>
        public FunctionMode FunctionMode => (FunctionMode)GetRegisterData(od_index_function_mode, od_subindex_function_mode);

        /// <summary>
        /// The cast to byte keeps the low 8 bits of the cached value, which matches the entry's
        /// registered 8-bit width.
        /// </summary>
        public byte OperatingParameterLongitudinal => (byte)GetRegisterData(od_index_longitudinal_operating_parameter, od_subindex_longitudinal_operating_parameter);

        /// <summary>
        /// Only bit 0 of the operating parameter is tested. For example, 0x03 gives Enabled and
        /// 0x02 gives Disabled, whatever the other bits hold.
        /// </summary>
        public Inversion InversionLongitudinal => (((byte)GetRegisterData(od_index_longitudinal_operating_parameter, od_subindex_longitudinal_operating_parameter) & 0x01) == 0) ? Inversion.Disabled : Inversion.Enabled;
        /// <summary>
        /// The lateral pair mirrors the longitudinal pair but reads 0x6021 instead of 0x6011.
        /// </summary>
        public byte OperatingParameterLateral => (byte)GetRegisterData(od_index_lateral_operating_parameter, od_subindex_lateral_operating_parameter);
        /// <summary>
        /// For example, a lateral parameter of 0x01 gives Enabled and 0x00 gives Disabled.
        /// </summary>
        public Inversion InversionLateral => (((byte)GetRegisterData(od_index_lateral_operating_parameter, od_subindex_lateral_operating_parameter) & 0x01) == 0) ? Inversion.Disabled : Inversion.Enabled;

        /// <summary>
        /// OUTPUT_FILTER is returned as the full uint without narrowing, because it is registered
        /// as 16 bits.
        /// </summary>
        public uint Profile0_OUTPUT_FILTER => GetRegisterData(od_index_specific_application_profile_0, od_subindex_specific_application_profile_OUTPUT_FILTER);
        /// <summary>
        /// Moving-average values are single bytes, so the cast keeps the low 8 bits. For example, a
        /// cached 0x1FF would read as 255.
        /// </summary>
        public byte Profile0_MOVING_AVERAGE_TPDO1 => (byte)GetRegisterData(od_index_specific_application_profile_0, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1);
        public byte Profile0_MOVING_AVERAGE_TPDO2 => (byte)GetRegisterData(od_index_specific_application_profile_0, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2);

        /// <summary>
        /// The cast to sbyte keeps only the low byte in an unchecked context. For example, a stored
        /// 0xFF reads as -1 and 0x80 reads as -128.
        /// </summary>
        public sbyte Profile1_MAX_BETA => (sbyte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MAX_BETA);
        public sbyte Profile1_T_AN_FILTER => (sbyte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_T_AN_FILTER);
        public sbyte Profile1_A_CONFIDENCE => (sbyte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_A_CONFIDENCE);
        public sbyte Profile1_INIT_SPEED => (sbyte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_INIT_SPEED);
        public sbyte Profile1_T_BETA_RESTORE => (sbyte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_T_BETA_RESTORE);
        /// <summary>
        /// Every profile uses the same casts: sbyte for the five tuning values, uint for
        /// OUTPUT_FILTER and byte for the two moving averages.
        /// </summary>
        public uint Profile1_OUTPUT_FILTER => GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_OUTPUT_FILTER);
        public byte Profile1_MOVING_AVERAGE_TPDO1 => (byte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1);
        public byte Profile1_MOVING_AVERAGE_TPDO2 => (byte)GetRegisterData(od_index_specific_application_profile_1, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2);

        /// <summary>
        /// The profile 2 properties repeat profile 1's properties against index 0x3023. Profiles 3,
        /// 4 and 5 read 0x3024, 0x3025 and 0x3026.
        /// </summary>
        public sbyte Profile2_MAX_BETA => (sbyte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MAX_BETA);
        public sbyte Profile2_T_AN_FILTER => (sbyte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_T_AN_FILTER);
        public sbyte Profile2_A_CONFIDENCE => (sbyte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_A_CONFIDENCE);
        public sbyte Profile2_INIT_SPEED => (sbyte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_INIT_SPEED);
        public sbyte Profile2_T_BETA_RESTORE => (sbyte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_T_BETA_RESTORE);
        public uint Profile2_OUTPUT_FILTER => GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_OUTPUT_FILTER);
        public byte Profile2_MOVING_AVERAGE_TPDO1 => (byte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1);
        public byte Profile2_MOVING_AVERAGE_TPDO2 => (byte)GetRegisterData(od_index_specific_application_profile_2, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2);

        public sbyte Profile3_MAX_BETA => (sbyte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MAX_BETA);
        public sbyte Profile3_T_AN_FILTER => (sbyte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_T_AN_FILTER);
        public sbyte Profile3_A_CONFIDENCE => (sbyte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_A_CONFIDENCE);
        public sbyte Profile3_INIT_SPEED => (sbyte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_INIT_SPEED);
        public sbyte Profile3_T_BETA_RESTORE => (sbyte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_T_BETA_RESTORE);
        public uint Profile3_OUTPUT_FILTER => GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_OUTPUT_FILTER);
        public byte Profile3_MOVING_AVERAGE_TPDO1 => (byte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1);
        public byte Profile3_MOVING_AVERAGE_TPDO2 => (byte)GetRegisterData(od_index_specific_application_profile_3, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2);

        public sbyte Profile4_MAX_BETA => (sbyte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MAX_BETA);
        public sbyte Profile4_T_AN_FILTER => (sbyte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_T_AN_FILTER);
        public sbyte Profile4_A_CONFIDENCE => (sbyte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_A_CONFIDENCE);
        public sbyte Profile4_INIT_SPEED => (sbyte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_INIT_SPEED);
        public sbyte Profile4_T_BETA_RESTORE => (sbyte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_T_BETA_RESTORE);
        public uint Profile4_OUTPUT_FILTER => GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_OUTPUT_FILTER);
        public byte Profile4_MOVING_AVERAGE_TPDO1 => (byte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1);
        public byte Profile4_MOVING_AVERAGE_TPDO2 => (byte)GetRegisterData(od_index_specific_application_profile_4, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2);

        public sbyte Profile5_MAX_BETA => (sbyte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MAX_BETA);
        public sbyte Profile5_T_AN_FILTER => (sbyte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_T_AN_FILTER);
        public sbyte Profile5_A_CONFIDENCE => (sbyte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_A_CONFIDENCE);
        public sbyte Profile5_INIT_SPEED => (sbyte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_INIT_SPEED);
        public sbyte Profile5_T_BETA_RESTORE => (sbyte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_T_BETA_RESTORE);
        public uint Profile5_OUTPUT_FILTER => GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_OUTPUT_FILTER);
        public byte Profile5_MOVING_AVERAGE_TPDO1 => (byte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1);
        public byte Profile5_MOVING_AVERAGE_TPDO2 => (byte)GetRegisterData(od_index_specific_application_profile_5, od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2);

        /// <summary>
        /// All 32 bits of the mask are returned. The same bits in the live register are available
        /// only byte by byte at 0x301F.
        /// </summary>
        public uint ManufacturerStatusRegisterMask => GetRegisterData(od_index_manufacturer_status_register_mask, od_subindex_manufacturer_status_register_mask);
        /// <summary>
        /// The value registered as Unsigned8 at 0x3004 is cast directly to the enum, so a number
        /// with no member still converts.
        /// </summary>
        public ApplicationProfile ApplicationProfile => (ApplicationProfile)GetRegisterData(od_index_application_profile, od_subindex_application_profile);
        /// <summary>
        /// The baudrate index and subindex come from the base class, not from this class's
        /// constants.
        /// </summary>
        public DISBaudrate Baudrate => (DISBaudrate)GetRegisterData(od_index_baudrate, od_subindex_baudrate);
        /// <summary>
        /// Zeroing has no enum, so the low byte is returned as a plain number.
        /// </summary>
        public byte Zeroing => (byte)GetRegisterData(od_index_zeroing, od_subindex_zeroing);

        /// <summary>
        /// Returns the enum member's Description text, or its name when the member has none. A
        /// value with no named field, such as an undefined number, leaves GetField null and falls
        /// back to value.ToString().
        /// </summary>
        public static string GetEnumDescription(System.Enum value)
        {
            // GetField looks up a field whose name equals the value's text. A number with no
            // member formats as digits and so matches no field. A null argument throws at
            // value.GetType().
            var fieldInfo = value.GetType().GetField(value.ToString());

            // The null-conditional stops at a missing field, and the type pattern checks the
            // returned array and binds it in one step. The false argument excludes inherited
            // attributes.
            if (fieldInfo?.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes && attributes.Any())
            {
                // The first attribute's Description text is returned as it is, even when that text
                // is empty.
                return attributes.First().Description;
            }

            // A member without a Description attribute returns its name. For example, a member
            // named X returns "X".
            return value.ToString();
        }

        /// <summary>
        /// ToString labels the device by its product code. It reads only the cache and sends no
        /// request.
        /// </summary>
        public override string ToString()
        {
            // Looks up the identity product code in the cached register data under the
            // index/subindex key. The raw value is cast to ProductCode, so an unknown code still
            // formats as a number.
            var productCode = (ProductCode)RegisterData[CreateMultiplexorKey(od_index_identity, od_subindex_identity_product_code)];

            // When the product code's member has a Description, the label is "DI - " followed by
            // that text. Otherwise the member name or the raw number follows.
            return $"DI - {GetEnumDescription(productCode)}";
        }
    }
}
