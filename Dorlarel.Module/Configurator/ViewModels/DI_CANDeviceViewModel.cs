/*
 * Holds a CAN device's editable settings: baud rate, termination, function and application mode,
 * filter times, axis inversion, six numbered parameter profiles and a 32-bit status mask. Each
 * setting sits in a private field behind a property whose setter calls SetProperty. Setters whose
 * values feed computed properties also raise change events for those. Clone builds a fresh
 * instance, and Map copies base state and then every setting through the public setters.
 * ZeroingCommand makes two SDOMessage calls a second apart, and DefaultsCommand resets part of the
 * selected profile. Mask booleans edit single bits of ManufacturerStatusRegisterMask, while status
 * booleans test ManufacturerStatusRegister.
 */
namespace Dorlarel.Module.Configurator.ViewModels
{
    using Communication.CAN;
    using Communication.CAN.Devices;
    using Dorlarel.Shared;
    using Dorlarel.UI.General;
    using System;
    using System.Threading;

    /// <summary>
    /// SetProperty, RaisePropertyChangedEvent, NodeId, IsDualAxes, ManufacturerStatusRegister,
    /// ReadBooleaninMask and UpdateBooleanInMask are used here but not declared in this class. Map
    /// and Clone override members of CANDeviceViewModel, so a base-typed reference still reaches
    /// the copying logic below.
    /// </summary>
    internal class DI_CANDeviceViewModel : CANDeviceViewModel
    {
        /// <summary>
        /// Backing fields for the device attributes. Each is assigned only inside its own property
        /// setter through SetProperty. Writing a field directly would bypass that call and the
        /// change notification that goes with it.
        /// </summary>
        private DISBaudrate _baudrate;
        private Termination _terminationResistor;
        private FunctionMode _functionMode;
        private ApplicationProfile _applicationProfile;
        /// <summary>
        /// A byte, so the sample count is limited to 0..255. It is separate from the per-profile
        /// moving-average values further down.
        /// </summary>
        private byte _tpdo1MovingAverage;
        /// <summary>
        /// The three filter times are independent uint values (0..4294967295). No code here checks
        /// or clamps them.
        /// </summary>
        private uint _filterTimeX;
        private uint _filterTimeY;
        private uint _filterTimeZ;
        /// <summary>
        /// Raw zeroing byte that the LastXZeroingFailed and LastYZeroingFailed properties are
        /// computed from. Unlike most fields here, its property carries no TrackChanges attribute.
        /// </summary>
        private byte _zeroing;
        /// <summary>
        /// The longitudinal and lateral inversion settings are stored separately, so either axis
        /// can be inverted alone.
        /// </summary>
        private Inversion _inverseLongitudinal;
        private Inversion _inverseLateral;

        #region Manufacturer status register
        /// <summary>
        /// Single-bit masks. The first thirteen constants cover bits 0 through 12 in order, for
        /// example status_temperature_under_reach is bit 4 (0x10). Bits 13 to 30 have no constant.
        /// Because each mask holds exactly one bit, (value &amp; mask) == mask is true exactly when
        /// that bit is set. For example, 0x00000005 &amp;
        /// status_longitudinal_out_of_range_indication (0x4) gives 0x4, so the test is true.
        /// </summary>
        public const uint status_longitudinal_cross_tilt_error = 0b00000000000000000000000000000001;
        public const uint status_lateral_cross_tilt_error = 0b00000000000000000000000000000010;
        public const uint status_longitudinal_out_of_range_indication = 0b00000000000000000000000000000100;
        public const uint status_lateral_out_of_range_indication = 0b00000000000000000000000000001000;
        public const uint status_temperature_under_reach = 0b00000000000000000000000000010000;
        public const uint status_temperature_over_reach = 0b00000000000000000000000000100000;
        public const uint status_actual_power_error = 0b00000000000000000000000001000000;
        public const uint status_since_last_reset_power_error = 0b00000000000000000000000010000000;
        public const uint status_eeprom_error = 0b00000000000000000000000100000000;
        public const uint status_flash_error = 0b00000000000000000000001000000000;
        public const uint status_sensor_error = 0b00000000000000000000010000000000;
        public const uint status_watchdog_error = 0b00000000000000000000100000000000;
        /// <summary>
        /// Bit 12 (0x1000) is the highest of the contiguous run of flag bits.
        /// </summary>
        public const uint status_error_handler = 0b00000000000000000001000000000000;
        /// <summary>
        /// Bit 31 (0x80000000) sits apart from the other flags. It is read and written only through
        /// SendEmergency on the mask, and no status boolean below tests it.
        /// </summary>
        public const uint status_send_emcy = 0b10000000000000000000000000000000;
        #endregion

        #region Profile properites
        // 0
        private uint _profile0_OUTPUT_FILTER;
        /// <summary>
        /// Profile 0 keeps only three values: an output filter (uint) and two moving averages
        /// (byte, 0..255). Profiles 1 to 5 each use the same ten-field layout.
        /// </summary>
        private byte _profile0_MOVING_AVERAGE_TPDO1;
        private byte _profile0_MOVING_AVERAGE_TPDO2;

        // 1
        private sbyte _profile1_MAX_BETA;
        /// <summary>
        /// The beta, filter-time, confidence and speed values are sbyte, limited to -128..127.
        /// Assigning a wider value needs an explicit cast, which wraps rather than clamps when
        /// unchecked.
        /// </summary>
        private sbyte _profile1_T_AN_FILTER;
        private sbyte _profile1_T_W_DRIFT_FILTER;
        private sbyte _profile1_A_CONFIDENCE;
        private sbyte _profile1_INIT_SPEED;
        /// <summary>
        /// Each output filter is a uint while the moving averages are bytes, so the two kinds of
        /// filter value have very different ranges.
        /// </summary>
        private uint _profile1_OUTPUT_FILTER;
        private byte _profile1_MOVING_AVERAGE_TPDO1;
        private byte _profile1_MOVING_AVERAGE_TPDO2;
        private sbyte _profile1_MIN_BETA;
        private sbyte _profile1_T_BETA_RESTORE;

        // 2
        private sbyte _profile2_MAX_BETA;
        private sbyte _profile2_T_AN_FILTER;
        private sbyte _profile2_T_W_DRIFT_FILTER;
        private sbyte _profile2_A_CONFIDENCE;
        private sbyte _profile2_INIT_SPEED;
        private uint _profile2_OUTPUT_FILTER;
        private byte _profile2_MOVING_AVERAGE_TPDO1;
        private byte _profile2_MOVING_AVERAGE_TPDO2;
        private sbyte _profile2_MIN_BETA;
        private sbyte _profile2_T_BETA_RESTORE;

        // 3
        private sbyte _profile3_MAX_BETA;
        private sbyte _profile3_T_AN_FILTER;
        private sbyte _profile3_T_W_DRIFT_FILTER;
        private sbyte _profile3_A_CONFIDENCE;
        private sbyte _profile3_INIT_SPEED;
        private uint _profile3_OUTPUT_FILTER;
        private byte _profile3_MOVING_AVERAGE_TPDO1;
        private byte _profile3_MOVING_AVERAGE_TPDO2;
        private sbyte _profile3_MIN_BETA;
        private sbyte _profile3_T_BETA_RESTORE;

        // 4
        private sbyte _profile4_MAX_BETA;
        private sbyte _profile4_T_AN_FILTER;
        private sbyte _profile4_T_W_DRIFT_FILTER;
        private sbyte _profile4_A_CONFIDENCE;
        private sbyte _profile4_INIT_SPEED;
        private uint _profile4_OUTPUT_FILTER;
        private byte _profile4_MOVING_AVERAGE_TPDO1;
        private byte _profile4_MOVING_AVERAGE_TPDO2;
        private sbyte _profile4_MIN_BETA;
        private sbyte _profile4_T_BETA_RESTORE;

        // 5
        private sbyte _profile5_MAX_BETA;
        private sbyte _profile5_T_AN_FILTER;
        private sbyte _profile5_T_W_DRIFT_FILTER;
        private sbyte _profile5_A_CONFIDENCE;
        private sbyte _profile5_INIT_SPEED;
        private uint _profile5_OUTPUT_FILTER;
        private byte _profile5_MOVING_AVERAGE_TPDO1;
        private byte _profile5_MOVING_AVERAGE_TPDO2;
        private sbyte _profile5_MIN_BETA;
        private sbyte _profile5_T_BETA_RESTORE;
        #endregion

        /// <summary>
        /// Builds a bare instance through the public constructor, so the copy gets its own
        /// ZeroingCommand and DefaultsCommand bound to itself. Map then overwrites the copy's
        /// state. The declared return type is the base type, so callers must cast to reach the
        /// members declared here.
        /// </summary>
        public override CANDeviceViewModel Clone()
        {
            CANDeviceViewModel clone = new DI_CANDeviceViewModel();
            Map(clone);
            return clone;
        }

        /// <summary>
        /// Copies base state first and then each setting through the clone's public setters, so
        /// every assignment passes through SetProperty and change events fire on the clone. ZeroX,
        /// ZeroY, OperatingParameterLongitudinal, OperatingParameterLateral and RestoreDefaults are
        /// not copied, so the clone keeps their initial values: true, true, 0, 0 and false.
        /// </summary>
        protected override void Map(CANDeviceViewModel clone)
        {
            // Every line below casts with as. If clone is not a DI_CANDeviceViewModel, the cast
            // yields null and the first assignment throws a NullReferenceException.
            base.Map(clone);
            (clone as DI_CANDeviceViewModel).Baudrate = this.Baudrate;
            (clone as DI_CANDeviceViewModel).TerminationResistor = this.TerminationResistor;            
            (clone as DI_CANDeviceViewModel).FunctionMode = this.FunctionMode;
            (clone as DI_CANDeviceViewModel).ApplicationProfile = this.ApplicationProfile;
            (clone as DI_CANDeviceViewModel).TPDO1MovingAverage = this.TPDO1MovingAverage;
            (clone as DI_CANDeviceViewModel).FilterTimeX = this.FilterTimeX;
            (clone as DI_CANDeviceViewModel).FilterTimeY = this.FilterTimeY;
            (clone as DI_CANDeviceViewModel).FilterTimeZ = this.FilterTimeZ;
            (clone as DI_CANDeviceViewModel).Zeroing = this.Zeroing;
            (clone as DI_CANDeviceViewModel).InverseLongitudinal = this.InverseLongitudinal;
            (clone as DI_CANDeviceViewModel).InverseLateral = this.InverseLateral;

            (clone as DI_CANDeviceViewModel).ManufacturerStatusRegisterMask = this.ManufacturerStatusRegisterMask;

            #region Profile properties
            // 0
            (clone as DI_CANDeviceViewModel).Profile0_OUTPUT_FILTER = this.Profile0_OUTPUT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile0_MOVING_AVERAGE_TPDO1 = this.Profile0_MOVING_AVERAGE_TPDO1;
            (clone as DI_CANDeviceViewModel).Profile0_MOVING_AVERAGE_TPDO2 = this.Profile0_MOVING_AVERAGE_TPDO2;

            // 1
            (clone as DI_CANDeviceViewModel).Profile1_MAX_BETA = this.Profile1_MAX_BETA;
            (clone as DI_CANDeviceViewModel).Profile1_T_AN_FILTER = this.Profile1_T_AN_FILTER;
            (clone as DI_CANDeviceViewModel).Profile1_T_W_DRIFT_FILTER = this.Profile1_T_W_DRIFT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile1_A_CONFIDENCE = this.Profile1_A_CONFIDENCE;
            (clone as DI_CANDeviceViewModel).Profile1_INIT_SPEED = this.Profile1_INIT_SPEED;
            (clone as DI_CANDeviceViewModel).Profile1_MIN_BETA = this.Profile1_MIN_BETA;
            (clone as DI_CANDeviceViewModel).Profile1_T_BETA_RESTORE = this.Profile1_T_BETA_RESTORE;
            (clone as DI_CANDeviceViewModel).Profile1_OUTPUT_FILTER = this.Profile1_OUTPUT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile1_MOVING_AVERAGE_TPDO1 = this.Profile1_MOVING_AVERAGE_TPDO1;
            (clone as DI_CANDeviceViewModel).Profile1_MOVING_AVERAGE_TPDO2 = this.Profile1_MOVING_AVERAGE_TPDO2;

            // 2
            (clone as DI_CANDeviceViewModel).Profile2_MAX_BETA = this.Profile2_MAX_BETA;
            (clone as DI_CANDeviceViewModel).Profile2_T_AN_FILTER = this.Profile2_T_AN_FILTER;
            (clone as DI_CANDeviceViewModel).Profile2_T_W_DRIFT_FILTER = this.Profile2_T_W_DRIFT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile2_A_CONFIDENCE = this.Profile2_A_CONFIDENCE;
            (clone as DI_CANDeviceViewModel).Profile2_INIT_SPEED = this.Profile2_INIT_SPEED;
            (clone as DI_CANDeviceViewModel).Profile2_MIN_BETA = this.Profile2_MIN_BETA;
            (clone as DI_CANDeviceViewModel).Profile2_T_BETA_RESTORE = this.Profile2_T_BETA_RESTORE;
            (clone as DI_CANDeviceViewModel).Profile2_OUTPUT_FILTER = this.Profile2_OUTPUT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile2_MOVING_AVERAGE_TPDO1 = this.Profile2_MOVING_AVERAGE_TPDO1;
            (clone as DI_CANDeviceViewModel).Profile2_MOVING_AVERAGE_TPDO2 = this.Profile2_MOVING_AVERAGE_TPDO2;

            // 3
            (clone as DI_CANDeviceViewModel).Profile3_MAX_BETA = this.Profile3_MAX_BETA;
            (clone as DI_CANDeviceViewModel).Profile3_T_AN_FILTER = this.Profile3_T_AN_FILTER;
            (clone as DI_CANDeviceViewModel).Profile3_T_W_DRIFT_FILTER = this.Profile3_T_W_DRIFT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile3_A_CONFIDENCE = this.Profile3_A_CONFIDENCE;
            (clone as DI_CANDeviceViewModel).Profile3_INIT_SPEED = this.Profile3_INIT_SPEED;
            (clone as DI_CANDeviceViewModel).Profile3_MIN_BETA = this.Profile3_MIN_BETA;
            (clone as DI_CANDeviceViewModel).Profile3_T_BETA_RESTORE = this.Profile3_T_BETA_RESTORE;
            (clone as DI_CANDeviceViewModel).Profile3_OUTPUT_FILTER = this.Profile3_OUTPUT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile3_MOVING_AVERAGE_TPDO1 = this.Profile3_MOVING_AVERAGE_TPDO1;
            (clone as DI_CANDeviceViewModel).Profile3_MOVING_AVERAGE_TPDO2 = this.Profile3_MOVING_AVERAGE_TPDO2;

            // 4
            (clone as DI_CANDeviceViewModel).Profile4_MAX_BETA = this.Profile4_MAX_BETA;
            (clone as DI_CANDeviceViewModel).Profile4_T_AN_FILTER = this.Profile4_T_AN_FILTER;
            (clone as DI_CANDeviceViewModel).Profile4_T_W_DRIFT_FILTER = this.Profile4_T_W_DRIFT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile4_A_CONFIDENCE = this.Profile4_A_CONFIDENCE;
            (clone as DI_CANDeviceViewModel).Profile4_INIT_SPEED = this.Profile4_INIT_SPEED;
            (clone as DI_CANDeviceViewModel).Profile4_MIN_BETA = this.Profile4_MIN_BETA;
            (clone as DI_CANDeviceViewModel).Profile4_T_BETA_RESTORE = this.Profile4_T_BETA_RESTORE;
            (clone as DI_CANDeviceViewModel).Profile4_OUTPUT_FILTER = this.Profile4_OUTPUT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile4_MOVING_AVERAGE_TPDO1 = this.Profile4_MOVING_AVERAGE_TPDO1;
            (clone as DI_CANDeviceViewModel).Profile4_MOVING_AVERAGE_TPDO2 = this.Profile4_MOVING_AVERAGE_TPDO2;

            // 5
            (clone as DI_CANDeviceViewModel).Profile5_MAX_BETA = this.Profile5_MAX_BETA;
            (clone as DI_CANDeviceViewModel).Profile5_T_AN_FILTER = this.Profile5_T_AN_FILTER;
            (clone as DI_CANDeviceViewModel).Profile5_T_W_DRIFT_FILTER = this.Profile5_T_W_DRIFT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile5_A_CONFIDENCE = this.Profile5_A_CONFIDENCE;
            (clone as DI_CANDeviceViewModel).Profile5_INIT_SPEED = this.Profile5_INIT_SPEED;
            (clone as DI_CANDeviceViewModel).Profile5_MIN_BETA = this.Profile5_MIN_BETA;
            (clone as DI_CANDeviceViewModel).Profile5_T_BETA_RESTORE = this.Profile5_T_BETA_RESTORE;
            (clone as DI_CANDeviceViewModel).Profile5_OUTPUT_FILTER = this.Profile5_OUTPUT_FILTER;
            (clone as DI_CANDeviceViewModel).Profile5_MOVING_AVERAGE_TPDO1 = this.Profile5_MOVING_AVERAGE_TPDO1;
            (clone as DI_CANDeviceViewModel).Profile5_MOVING_AVERAGE_TPDO2 = this.Profile5_MOVING_AVERAGE_TPDO2;
            #endregion
        }

        /// <summary>
        /// Assigned once in the constructor. The private setter keeps outside code from replacing
        /// the command.
        /// </summary>
        public RelayCommand DefaultsCommand { get; private set; }

        #region Device attributes
        /// <summary>
        /// Every tracked property follows this shape: the getter returns the field, and the setter
        /// passes the field by ref, the new value and a string literal to SetProperty. The literal
        /// matches the property's name, so it must be renamed together with the property.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Baudrate")]
        public DISBaudrate Baudrate
        {
            get { return this._baudrate; }
            set { this.SetProperty(ref _baudrate, value, "Baudrate"); }
        }

        /// <summary>
        /// Same pattern as Baudrate. Nothing else in this class reads the termination value.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Termination resistor")]
        public Termination TerminationResistor
        {
            get { return this._terminationResistor; }
            set { this.SetProperty(ref _terminationResistor, value, "TerminationResistor"); }
        }

        /// <summary>
        /// FunctionMode must raise the extra event itself because IsManualFunctionMode has no field
        /// and is computed from FunctionMode.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Function mode")]
        public FunctionMode FunctionMode
        {
            get { return this._functionMode; }
            set
            {
                // SetProperty runs first so the new value is already stored when the
                // IsManualFunctionMode event goes out. That event is raised even when SetProperty
                // receives the current value.
                SetProperty(ref _functionMode, value, "FunctionMode");
                RaisePropertyChangedEvent("IsManualFunctionMode");
            }
        }

        /// <summary>
        /// Read-only and untracked. The FunctionMode setter is the only place in this class that
        /// raises a change event for it.
        /// </summary>
        public bool IsManualFunctionMode
        {
            // Only FunctionMode.UserDefined counts as manual. Every other enum value reads as
            // false.
            get { return FunctionMode == FunctionMode.UserDefined; }
        }

        /// <summary>
        /// Selects which profile block ExecuteDefaults resets. Changing this value alone writes no
        /// profile values.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Application profile")]
        public ApplicationProfile ApplicationProfile
        {
            get { return this._applicationProfile; }
            set { this.SetProperty(ref _applicationProfile, value, "ApplicationProfile"); }
        }

        /// <summary>
        /// Independent of the Profile*_MOVING_AVERAGE_TPDO1 values, and ExecuteDefaults never
        /// touches it.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("TPDO1 moving average samples")]
        public byte TPDO1MovingAverage
        {
            get { return this._tpdo1MovingAverage; }
            set { this.SetProperty(ref _tpdo1MovingAverage, value, "TPDO1MovingAverage"); }
        }

        /// <summary>
        /// X, Y and Z each have their own field and change event, so editing one filter time leaves
        /// the other two unchanged.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Filter time X axis")]
        public uint FilterTimeX
        {
            get { return this._filterTimeX; }
            set { this.SetProperty(ref _filterTimeX, value, "FilterTimeX"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Filter time Y axis")]
        public uint FilterTimeY
        {
            get { return this._filterTimeY; }
            set { this.SetProperty(ref _filterTimeY, value, "FilterTimeY"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Filter time Z axis")]
        public uint FilterTimeZ
        {
            get { return this._filterTimeZ; }
            set { this.SetProperty(ref _filterTimeZ, value, "FilterTimeZ"); }
        }

        /// <summary>
        /// Its can-execute check is CanZeroing, which depends on ZeroX and ZeroY.
        /// </summary>
        public RelayCommand ZeroingCommand { get; private set; }

        /// <summary>
        /// Plain auto-properties that raise no change event. Both start true, so by default a
        /// dual-axis device is sent axis value 3 and CanZeroing returns true.
        /// </summary>
        public bool ZeroX { get; set; } = true;
        public bool ZeroY { get; set; } = true;

        /// <summary>
        /// Binds each command to its execute and can-execute methods. Clone relies on this
        /// constructor, so each copy's commands call into the copy and not into the original.
        /// </summary>
        public DI_CANDeviceViewModel()
        {
            this.ZeroingCommand = new RelayCommand(this.ExecuteZeroing, this.CanZeroing);
            this.DefaultsCommand = new RelayCommand(this.ExecuteDefaults, this.CanDefaults);
        }

        /// <summary>
        /// Picks an axis value from IsDualAxes, ZeroX and ZeroY, and sends it with the zeroing
        /// index and subindex from DI_CANDevice. It then waits one second and makes a second call
        /// to the same entry. The method takes no account of its parameter.
        /// </summary>
        public void ExecuteZeroing(object parameter)
        {
            // Start value is 3 for a dual-axis device and 1 otherwise. On a single-axis device
            // ZeroX and ZeroY are never consulted, so the value stays 1.
            byte axis = IsDualAxes ? (byte)3 : (byte)1; //Eachaxis: 1+2, single axis: 1

            // The two checks run in order, so ZeroY decides when both are cleared. ZeroX and ZeroY
            // both true keeps 3. ZeroX false with ZeroY true gives 2. ZeroX true with ZeroY false
            // gives 1. Both false also gives 1, a combination for which CanZeroing returns false.
            if (IsDualAxes) //Overwrite based on arguments
            {
                if (!ZeroX)
                    axis = 2;
                if (!ZeroY)
                    axis = 1;
            }

            // This first call carries the computed axis byte together with 1 and true, addressed
            // to NodeId at the zeroing index and subindex.
            CANHandler.Instance.SDOMessage(NodeId, DI_CANDevice.od_index_zeroing, DI_CANDevice.od_subindex_zeroing, axis, 1, true);
            // Blocks the calling thread for 1000 ms between the two calls. The whole method
            // therefore takes at least one second on whichever thread runs it.
            Thread.Sleep(1000);
            // The second call uses the overload without a value, addressed to the same node, index
            // and subindex. ExecuteZeroing itself never assigns Zeroing.
            CANHandler.Instance.SDOMessage(NodeId, DI_CANDevice.od_index_zeroing, DI_CANDevice.od_subindex_zeroing, true);
        }

        /// <summary>
        /// The setter raises events for both failure flags because each flag is computed from this
        /// byte and has no field of its own.
        /// </summary>
        public byte Zeroing
        {
            get { return this._zeroing; }
            set
            {
                this.SetProperty(ref _zeroing, value, "Zeroing");
                this.RaisePropertyChangedEvent("LastXZeroingFailed");
                this.RaisePropertyChangedEvent("LastYZeroingFailed");
            }
        }

        /// <summary>
        /// True for 0xFF or 0xFD. Traced values: 0xFD makes both X and Y flags true, 0xFF makes
        /// only X true, 0xFE makes only Y true, and any other value, including 0, makes neither
        /// true.
        /// </summary>
        public bool LastXZeroingFailed => 0xFF == this.Zeroing || 0xFD == this.Zeroing;

        /// <summary>
        /// Mirrors the X check with 0xFE in place of 0xFF. 0xFD is the value the two checks share.
        /// </summary>
        public bool LastYZeroingFailed => 0xFE == this.Zeroing || 0xFD == this.Zeroing;

        /// <summary>
        /// Plain auto-properties with no change event and no TrackChanges attribute. Map does not
        /// copy them, so a clone starts with 0.
        /// </summary>
        public byte OperatingParameterLongitudinal { get; set; }

        public byte OperatingParameterLateral { get; set; }

        /// <summary>
        /// Longitudinal is shown as X and lateral as Y, matching the X and Y descriptions on the
        /// cross-tilt and out-of-range mask properties.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Inverse X inclination")]
        public Inversion InverseLongitudinal
        {
            get { return this._inverseLongitudinal; }
            set { this.SetProperty(ref _inverseLongitudinal, value, "InverseLongitudinal"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Inverse Y inclination")]
        public Inversion InverseLateral
        {
            get { return this._inverseLateral; }
            set { this.SetProperty(ref _inverseLateral, value, "InverseLateral"); }
        }
        #endregion

        #region Balance profile
        /// <summary>
        /// Profile 0 exposes only this output filter and two moving averages. No beta, filter-time,
        /// confidence or speed values exist for it.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("0 - Static: Output filter")]
        public UInt32 Profile0_OUTPUT_FILTER
        {
            get { return this._profile0_OUTPUT_FILTER; }
            set { this.SetProperty(ref _profile0_OUTPUT_FILTER, value, "Profile0_OUTPUT_FILTER"); }
        }

        /// <summary>
        /// Both profile 0 moving averages are bytes, so the usable range is 0..255 samples.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("0 - Static: Moving average filter TPDO1")]
        public Byte Profile0_MOVING_AVERAGE_TPDO1
        {
            get { return this._profile0_MOVING_AVERAGE_TPDO1; }
            set { this.SetProperty(ref _profile0_MOVING_AVERAGE_TPDO1, value, "Profile0_MOVING_AVERAGE_TPDO1"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("0 - Static: Moving average filter TPDO2")]
        public Byte Profile0_MOVING_AVERAGE_TPDO2
        {
            get { return this._profile0_MOVING_AVERAGE_TPDO2; }
            set { this.SetProperty(ref _profile0_MOVING_AVERAGE_TPDO2, value, "Profile0_MOVING_AVERAGE_TPDO2"); }
        }
        #endregion

        #region Profile medium dynamic
        /// <summary>
        /// A property belongs to a profile only through its name and backing field. The region
        /// headings and description texts are labels and are not read by this class's code.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: MAX BETA")]
        public SByte Profile1_MAX_BETA
        {
            get { return this._profile1_MAX_BETA; }
            set { this.SetProperty(ref _profile1_MAX_BETA, value, "Profile1_MAX_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: T AN FILTER")]
        public SByte Profile1_T_AN_FILTER
        {
            get { return this._profile1_T_AN_FILTER; }
            set { this.SetProperty(ref _profile1_T_AN_FILTER, value, "Profile1_T_AN_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: T W DRIFT FILTER")]
        public SByte Profile1_T_W_DRIFT_FILTER
        {
            get { return this._profile1_T_W_DRIFT_FILTER; }
            set { this.SetProperty(ref _profile1_T_W_DRIFT_FILTER, value, "Profile1_T_W_DRIFT_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: A CONFIDENCE")]
        public SByte Profile1_A_CONFIDENCE
        {
            get { return this._profile1_A_CONFIDENCE; }
            set { this.SetProperty(ref _profile1_A_CONFIDENCE, value, "Profile1_A_CONFIDENCE"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: INIT SPEED")]
        public SByte Profile1_INIT_SPEED
        {
            get { return this._profile1_INIT_SPEED; }
            set { this.SetProperty(ref _profile1_INIT_SPEED, value, "Profile1_INIT_SPEED"); }
        }

        /// <summary>
        /// The description labels this profile as Dynamic (Fast mode), while the sbyte fields above
        /// say Medium dynamics. Both sets write _profile1 fields, and Map copies them together.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("1 - Dynamic (Fast mode) (DIS Default): Output filter")]
        public UInt32 Profile1_OUTPUT_FILTER
        {
            get { return this._profile1_OUTPUT_FILTER; }
            set { this.SetProperty(ref _profile1_OUTPUT_FILTER, value, "Profile1_OUTPUT_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - Dynamic (Fast mode) (DIS Default): Moving average filter TPDO1")]
        public Byte Profile1_MOVING_AVERAGE_TPDO1
        {
            get { return this._profile1_MOVING_AVERAGE_TPDO1; }
            set { this.SetProperty(ref _profile1_MOVING_AVERAGE_TPDO1, value, "Profile1_MOVING_AVERAGE_TPDO1"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - Dynamic (Fast mode) (DIS Default): Moving average filter TPDO2")]
        public Byte Profile1_MOVING_AVERAGE_TPDO2
        {
            get { return this._profile1_MOVING_AVERAGE_TPDO2; }
            set { this.SetProperty(ref _profile1_MOVING_AVERAGE_TPDO2, value, "Profile1_MOVING_AVERAGE_TPDO2"); }
        }
        #endregion

        #region Profile high dynamic
        /// <summary>
        /// Although placed under a separate region, MIN_BETA and T_BETA_RESTORE here write
        /// _profile1 fields, and Map copies them with the other profile 1 values.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: MIN BETA")]
        public SByte Profile1_MIN_BETA
        {
            get { return this._profile1_MIN_BETA; }
            set { this.SetProperty(ref _profile1_MIN_BETA, value, "Profile1_MIN_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("1 - DIS Default - Medium dynamics: T BETA RESTORE")]
        public SByte Profile1_T_BETA_RESTORE
        {
            get { return this._profile1_T_BETA_RESTORE; }
            set { this.SetProperty(ref _profile1_T_BETA_RESTORE, value, "Profile1_T_BETA_RESTORE"); }
        }
        #endregion

        #region Dynamic (Slow mode)
        /// <summary>
        /// For profile 2, several descriptions differ from the property names, for example Peak
        /// Suppresion for MAX_BETA and Error recovery time for T_AN_FILTER. The name and field
        /// decide what is stored.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): Peak Suppresion")]
        public SByte Profile2_MAX_BETA
        {
            get { return this._profile2_MAX_BETA; }
            set { this.SetProperty(ref _profile2_MAX_BETA, value, "Profile2_MAX_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): Error recovery time")]
        public SByte Profile2_T_AN_FILTER
        {
            get { return this._profile2_T_AN_FILTER; }
            set { this.SetProperty(ref _profile2_T_AN_FILTER, value, "Profile2_T_AN_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): T W DRIFT FILTER")]
        public SByte Profile2_T_W_DRIFT_FILTER
        {
            get { return this._profile2_T_W_DRIFT_FILTER; }
            set { this.SetProperty(ref _profile2_T_W_DRIFT_FILTER, value, "Profile2_T_W_DRIFT_FILTER"); }
        }

        /// <summary>
        /// The description reads Gyroscope weighing factor, while the property and field are
        /// A_CONFIDENCE. Map copies it under the A_CONFIDENCE name.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): Gyroscope weighing factor")]
        public SByte Profile2_A_CONFIDENCE
        {
            get { return this._profile2_A_CONFIDENCE; }
            set { this.SetProperty(ref _profile2_A_CONFIDENCE, value, "Profile2_A_CONFIDENCE"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): INIT SPEED")]
        public SByte Profile2_INIT_SPEED
        {
            get { return this._profile2_INIT_SPEED; }
            set { this.SetProperty(ref _profile2_INIT_SPEED, value, "Profile2_INIT_SPEED"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): Output filter")]
        public UInt32 Profile2_OUTPUT_FILTER
        {
            get { return this._profile2_OUTPUT_FILTER; }
            set { this.SetProperty(ref _profile2_OUTPUT_FILTER, value, "Profile2_OUTPUT_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): Moving average filter TPDO1")]
        public Byte Profile2_MOVING_AVERAGE_TPDO1
        {
            get { return this._profile2_MOVING_AVERAGE_TPDO1; }
            set { this.SetProperty(ref _profile2_MOVING_AVERAGE_TPDO1, value, "Profile2_MOVING_AVERAGE_TPDO1"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - Dynamic (Slow mode): Moving average filter TPDO2")]
        public Byte Profile2_MOVING_AVERAGE_TPDO2
        {
            get { return this._profile2_MOVING_AVERAGE_TPDO2; }
            set { this.SetProperty(ref _profile2_MOVING_AVERAGE_TPDO2, value, "Profile2_MOVING_AVERAGE_TPDO2"); }
        }

        /// <summary>
        /// Writes _profile2_MIN_BETA and belongs to profile 2, despite the High dynamics wording in
        /// its description.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("2 - High dynamics: MIN BETA")]
        public SByte Profile2_MIN_BETA
        {
            get { return this._profile2_MIN_BETA; }
            set { this.SetProperty(ref _profile2_MIN_BETA, value, "Profile2_MIN_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("2 - High dynamics: T BETA RESTORE")]
        public SByte Profile2_T_BETA_RESTORE
        {
            get { return this._profile2_T_BETA_RESTORE; }
            set { this.SetProperty(ref _profile2_T_BETA_RESTORE, value, "Profile2_T_BETA_RESTORE"); }
        }
        #endregion

        #region Dynamic (Platform leveling)
        /// <summary>
        /// Profile 3 has the full ten-field layout, and ExecuteDefaults resets its output filter
        /// and moving averages when DynamicPlatform is selected.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): Vibration Suppresion")]
        public SByte Profile3_MAX_BETA
        {
            get { return this._profile3_MAX_BETA; }
            set { this.SetProperty(ref _profile3_MAX_BETA, value, "Profile3_MAX_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): T AN FILTER")]
        public SByte Profile3_T_AN_FILTER
        {
            get { return this._profile3_T_AN_FILTER; }
            set { this.SetProperty(ref _profile3_T_AN_FILTER, value, "Profile3_T_AN_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): T W DRIFT FILTER")]
        public SByte Profile3_T_W_DRIFT_FILTER
        {
            get { return this._profile3_T_W_DRIFT_FILTER; }
            set { this.SetProperty(ref _profile3_T_W_DRIFT_FILTER, value, "Profile3_T_W_DRIFT_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): Gyroscope weighing factor")]
        public SByte Profile3_A_CONFIDENCE
        {
            get { return this._profile3_A_CONFIDENCE; }
            set { this.SetProperty(ref _profile3_A_CONFIDENCE, value, "Profile3_A_CONFIDENCE"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): INIT SPEED")]
        public SByte Profile3_INIT_SPEED
        {
            get { return this._profile3_INIT_SPEED; }
            set { this.SetProperty(ref _profile3_INIT_SPEED, value, "Profile3_INIT_SPEED"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): Output filter")]
        public UInt32 Profile3_OUTPUT_FILTER
        {
            get { return this._profile3_OUTPUT_FILTER; }
            set { this.SetProperty(ref _profile3_OUTPUT_FILTER, value, "Profile3_OUTPUT_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): Moving average filter TPDO1")]
        public Byte Profile3_MOVING_AVERAGE_TPDO1
        {
            get { return this._profile3_MOVING_AVERAGE_TPDO1; }
            set { this.SetProperty(ref _profile3_MOVING_AVERAGE_TPDO1, value, "Profile3_MOVING_AVERAGE_TPDO1"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): Moving average filter TPDO2")]
        public Byte Profile3_MOVING_AVERAGE_TPDO2
        {
            get { return this._profile3_MOVING_AVERAGE_TPDO2; }
            set { this.SetProperty(ref _profile3_MOVING_AVERAGE_TPDO2, value, "Profile3_MOVING_AVERAGE_TPDO2"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): MIN BETA")]
        public SByte Profile3_MIN_BETA
        {
            get { return this._profile3_MIN_BETA; }
            set { this.SetProperty(ref _profile3_MIN_BETA, value, "Profile3_MIN_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("3 - Dynamic (Platform leveling): T BETA RESTORE")]
        public SByte Profile3_T_BETA_RESTORE
        {
            get { return this._profile3_T_BETA_RESTORE; }
            set { this.SetProperty(ref _profile3_T_BETA_RESTORE, value, "Profile3_T_BETA_RESTORE"); }
        }
        #endregion

        #region Platform levelling/vibrations
        /// <summary>
        /// Profiles 4 and 5 use the lower-case keywords sbyte, uint and byte. These are the same
        /// types as SByte, UInt32 and Byte above, so their ranges match the earlier profiles.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: Vibration suppresion")]
        public sbyte Profile4_MAX_BETA
        {
            get { return this._profile4_MAX_BETA; }
            set { this.SetProperty(ref _profile4_MAX_BETA, value, "Profile4_MAX_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: T AN FILTER")]
        public sbyte Profile4_T_AN_FILTER
        {
            get { return this._profile4_T_AN_FILTER; }
            set { this.SetProperty(ref _profile4_T_AN_FILTER, value, "Profile4_T_AN_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: T W DRIFT FILTER")]
        public sbyte Profile4_T_W_DRIFT_FILTER
        {
            get { return this._profile4_T_W_DRIFT_FILTER; }
            set { this.SetProperty(ref _profile4_T_W_DRIFT_FILTER, value, "Profile4_T_W_DRIFT_FILTER"); }
        }

        /// <summary>
        /// The description says Initialisation speed, but the setter writes _profile4_A_CONFIDENCE.
        /// That value is stored apart from Profile4_INIT_SPEED.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: Initialisation speed")]
        public sbyte Profile4_A_CONFIDENCE
        {
            get { return this._profile4_A_CONFIDENCE; }
            set { this.SetProperty(ref _profile4_A_CONFIDENCE, value, "Profile4_A_CONFIDENCE"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: INIT SPEED")]
        public sbyte Profile4_INIT_SPEED
        {
            get { return this._profile4_INIT_SPEED; }
            set { this.SetProperty(ref _profile4_INIT_SPEED, value, "Profile4_INIT_SPEED"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: Output filter")]
        public uint Profile4_OUTPUT_FILTER
        {
            get { return this._profile4_OUTPUT_FILTER; }
            set { this.SetProperty(ref _profile4_OUTPUT_FILTER, value, "Profile4_OUTPUT_FILTER"); }
        }

        /// <summary>
        /// Stores _profile4_MOVING_AVERAGE_TPDO1 and is copied by Map with the other profile 4
        /// values.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Platform levelling/vibrations: Moving average filter TPDO1")]
        public byte Profile4_MOVING_AVERAGE_TPDO1
        {
            get { return this._profile4_MOVING_AVERAGE_TPDO1; }
            set { this.SetProperty(ref _profile4_MOVING_AVERAGE_TPDO1, value, "Profile4_MOVING_AVERAGE_TPDO1"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: Moving average filter TPDO2")]
        public byte Profile4_MOVING_AVERAGE_TPDO2
        {
            get { return this._profile4_MOVING_AVERAGE_TPDO2; }
            set { this.SetProperty(ref _profile4_MOVING_AVERAGE_TPDO2, value, "Profile4_MOVING_AVERAGE_TPDO2"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: MIN BETA")]
        public sbyte Profile4_MIN_BETA
        {
            get { return this._profile4_MIN_BETA; }
            set { this.SetProperty(ref _profile4_MIN_BETA, value, "Profile4_MIN_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("4 - Platform levelling/vibrations: T BETA RESTORE")]
        public sbyte Profile4_T_BETA_RESTORE
        {
            get { return this._profile4_T_BETA_RESTORE; }
            set { this.SetProperty(ref _profile4_T_BETA_RESTORE, value, "Profile4_T_BETA_RESTORE"); }
        }
        #endregion

        #region Start/stop/curve driving
        /// <summary>
        /// Profile 5 holds the same ten sbyte, uint and byte values as profiles 1 to 4, each copied
        /// one by one in Map.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Peak Suppresion")]
        public sbyte Profile5_MAX_BETA
        {
            get { return this._profile5_MAX_BETA; }
            set { this.SetProperty(ref _profile5_MAX_BETA, value, "Profile5_MAX_BETA"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Error recovery time")]
        public sbyte Profile5_T_AN_FILTER
        {
            get { return this._profile5_T_AN_FILTER; }
            set { this.SetProperty(ref _profile5_T_AN_FILTER, value, "Profile5_T_AN_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: T W DRIFT FILTER")]
        public sbyte Profile5_T_W_DRIFT_FILTER
        {
            get { return this._profile5_T_W_DRIFT_FILTER; }
            set { this.SetProperty(ref _profile5_T_W_DRIFT_FILTER, value, "Profile5_T_W_DRIFT_FILTER"); }
        }

        /// <summary>
        /// As with profile 4, this description says Initialisation speed, but the setter writes
        /// _profile5_A_CONFIDENCE and not the INIT_SPEED field.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Initialisation speed")]
        public sbyte Profile5_A_CONFIDENCE
        {
            get { return this._profile5_A_CONFIDENCE; }
            set { this.SetProperty(ref _profile5_A_CONFIDENCE, value, "Profile5_A_CONFIDENCE"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: INIT SPEED")]
        public sbyte Profile5_INIT_SPEED
        {
            get { return this._profile5_INIT_SPEED; }
            set { this.SetProperty(ref _profile5_INIT_SPEED, value, "Profile5_INIT_SPEED"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Output filter")]
        public uint Profile5_OUTPUT_FILTER
        {
            get { return this._profile5_OUTPUT_FILTER; }
            set { this.SetProperty(ref _profile5_OUTPUT_FILTER, value, "Profile5_OUTPUT_FILTER"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Moving average filter TPDO1")]
        public byte Profile5_MOVING_AVERAGE_TPDO1
        {
            get { return this._profile5_MOVING_AVERAGE_TPDO1; }
            set { this.SetProperty(ref _profile5_MOVING_AVERAGE_TPDO1, value, "Profile5_MOVING_AVERAGE_TPDO1"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Moving average filter TPDO2")]
        public byte Profile5_MOVING_AVERAGE_TPDO2
        {
            get { return this._profile5_MOVING_AVERAGE_TPDO2; }
            set { this.SetProperty(ref _profile5_MOVING_AVERAGE_TPDO2, value, "Profile5_MOVING_AVERAGE_TPDO2"); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: MIN BETA")]
        public sbyte Profile5_MIN_BETA
        {
            get { return this._profile5_MIN_BETA; }
            set { this.SetProperty(ref _profile5_MIN_BETA, value, "Profile5_MIN_BETA"); }
        }

        /// <summary>
        /// The Drift recovery time label is attached to T_BETA_RESTORE and stored in
        /// _profile5_T_BETA_RESTORE.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("5 - Start/stop/curve driving: Drift recovery time")]
        public sbyte Profile5_T_BETA_RESTORE
        {
            get { return this._profile5_T_BETA_RESTORE; }
            set { this.SetProperty(ref _profile5_T_BETA_RESTORE, value, "Profile5_T_BETA_RESTORE"); }
        }
        #endregion

        #region Command
        /// <summary>
        /// Returns false only when both ZeroX and ZeroY are false. It does not look at IsDualAxes,
        /// so on a single-axis device clearing both flags still disables zeroing, even though
        /// ExecuteZeroing would ignore them there.
        /// </summary>
        public bool CanZeroing()
        {
            return this.ZeroX || this.ZeroY;
        }

        /// <summary>
        /// Always true, so the defaults command can run for any ApplicationProfile, including those
        /// the switch leaves unchanged.
        /// </summary>
        public bool CanDefaults() => true;

        /// <summary>
        /// Only the OUTPUT_FILTER and the two moving-average fields of the selected profile are
        /// reset. The beta, filter-time, confidence and speed fields keep their values. Profiles
        /// with no case here fall to default, and nothing changes. The worked values are: Static
        /// 100/10/10, ProfileDIS 0/0/0, DynamicSlow 50/10/10, DynamicPlatform 100/10/10.
        /// </summary>
        public void ExecuteDefaults(object parameter)
        {
            // The switch reads ApplicationProfile when the command runs, not when it is created.
            // Each assignment goes through a property setter, so change events fire for the reset
            // values.
            switch (ApplicationProfile)
            {
                case ApplicationProfile.Static:
                    Profile0_OUTPUT_FILTER = 100;
                    Profile0_MOVING_AVERAGE_TPDO1 = 10;
                    Profile0_MOVING_AVERAGE_TPDO2 = 10;
                    break;
                case ApplicationProfile.ProfileDIS:
                    Profile1_OUTPUT_FILTER = 0;
                    Profile1_MOVING_AVERAGE_TPDO1 = 0;
                    Profile1_MOVING_AVERAGE_TPDO2 = 0;
                    break;
                case ApplicationProfile.DynamicSlow:
                    Profile2_OUTPUT_FILTER = 50;
                    Profile2_MOVING_AVERAGE_TPDO1 = 10;
                    Profile2_MOVING_AVERAGE_TPDO2 = 10;
                    break;
                case ApplicationProfile.DynamicPlatform:
                    Profile3_OUTPUT_FILTER = 100;
                    Profile3_MOVING_AVERAGE_TPDO1 = 10;
                    Profile3_MOVING_AVERAGE_TPDO2 = 10;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Manufacturer status register
        /// <summary>
        /// Each mask boolean reads one bit of ManufacturerStatusRegisterMask through
        /// ReadBooleaninMask. The setter writes UpdateBooleanInMask's result back into the whole
        /// mask, which makes the mask setter raise events for all fourteen mask booleans. The
        /// booleans hold no state of their own, so Map copies only the mask.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("X Cross Tilt Mask")]
        public bool LongitudinalCrossTiltMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_longitudinal_cross_tilt_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_longitudinal_cross_tilt_error, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Y Cross Tilt Mask")]
        public bool LateralCrossTiltMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_lateral_cross_tilt_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_lateral_cross_tilt_error, value); }
        }

        /// <summary>
        /// Uses bit 2 (0x4). Toggling it leaves the neighbouring cross-tilt bits 0 and 1 as part of
        /// the same replaced mask value.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("X Out Of Range Mask")]
        public bool LongitudinalOutOfRangeMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_longitudinal_out_of_range_indication); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_longitudinal_out_of_range_indication, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Y Out Of Range Mask")]
        public bool LateralOutOfRangeMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_lateral_out_of_range_indication); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_lateral_out_of_range_indication, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Temperature Under Reach Mask")]
        public bool TemperatureUnderReachMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_temperature_under_reach); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_temperature_under_reach, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Temperature Over Reach Mask")]
        public bool TemperatureOverReachMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_temperature_over_reach); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_temperature_over_reach, value); }
        }

        /// <summary>
        /// Uses bit 6 (0x40). The since-last-reset power mask below uses bit 7, so the two power
        /// flags are set independently.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Actual Power Error Mask")]
        public bool ActualPowerErrorMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_actual_power_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_actual_power_error, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Since Last Reset Power Error Mask")]
        public bool SinceLastResetPowerErrorMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_since_last_reset_power_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_since_last_reset_power_error, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Eeprom Error Mask")]
        public bool EepromErrorMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_eeprom_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_eeprom_error, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Flash Error Mask")]
        public bool FlashErrorMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_flash_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_flash_error, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Sensor Error Mask")]
        public bool SensorErrorMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_sensor_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_sensor_error, value); }
        }

        /// <summary>
        /// Uses bit 11 (0x800), and the status boolean WatchdogError tests that same bit in the
        /// register.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Watchdog Error Mask")]
        public bool WatchdogErrorMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_watchdog_error); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_watchdog_error, value); }
        }

        [TrackChanges]
        [System.ComponentModel.Description("Error Handler Mask")]
        public bool ErrorHandlerMask
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_error_handler); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_error_handler, value); }
        }

        /// <summary>
        /// The only mask boolean on bit 31. It has no counterpart among the status booleans below.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Send Emergency")]
        public bool SendEmergency
        {
            get { return ReadBooleaninMask(this.ManufacturerStatusRegisterMask, status_send_emcy); }
            set { this.ManufacturerStatusRegisterMask = UpdateBooleanInMask(this.ManufacturerStatusRegisterMask, status_send_emcy, value); }
        }

        /// <summary>
        /// Status booleans test ManufacturerStatusRegister, not the mask. With one-bit constants,
        /// (x &amp; bit) == bit gives the same result as (x &amp; bit) != 0. Example: a register of
        /// 0x00000801 makes LongitudinalCrossTilt (bit 0) and WatchdogError (bit 11) true and every
        /// other flag false.
        /// </summary>
        public bool LongitudinalCrossTilt => (ManufacturerStatusRegister & status_longitudinal_cross_tilt_error) == status_longitudinal_cross_tilt_error;
        public bool LateralCrossTilt => (ManufacturerStatusRegister & status_lateral_cross_tilt_error) == status_lateral_cross_tilt_error;
        public bool LongitudinalOutOfRange => (ManufacturerStatusRegister & status_longitudinal_out_of_range_indication) == status_longitudinal_out_of_range_indication;
        public bool LateralOutOfRange => (ManufacturerStatusRegister & status_lateral_out_of_range_indication) == status_lateral_out_of_range_indication;
        public bool TemperatureUnderReach => (ManufacturerStatusRegister & status_temperature_under_reach) == status_temperature_under_reach;
        public bool TemperatureOverReach => (ManufacturerStatusRegister & status_temperature_over_reach) == status_temperature_over_reach;
        public bool ActualPowerError => (ManufacturerStatusRegister & status_actual_power_error) == status_actual_power_error;
        public bool SinceLastResetPowerError => (ManufacturerStatusRegister & status_since_last_reset_power_error) == status_since_last_reset_power_error;
        public bool EepromError => (ManufacturerStatusRegister & status_eeprom_error) == status_eeprom_error;
        public bool FlashError => (ManufacturerStatusRegister & status_flash_error) == status_flash_error;
        public bool SensorError => (ManufacturerStatusRegister & status_sensor_error) == status_sensor_error;
        public bool WatchdogError => (ManufacturerStatusRegister & status_watchdog_error) == status_watchdog_error;
        /// <summary>
        /// Bit 12 is the last flag with a status boolean. No getter here reads status_send_emcy
        /// from the register.
        /// </summary>
        public bool ErrorHandler => (ManufacturerStatusRegister & status_error_handler) == status_error_handler;

        /// <summary>
        /// One uint carries all fourteen mask flags, which is why copying this single value in Map
        /// carries every mask boolean to the clone.
        /// </summary>
        private uint _manufacturerStatusRegisterMask;
        /// <summary>
        /// Not marked TrackChanges itself, unlike the mask booleans that read and write its bits.
        /// </summary>
        public uint ManufacturerStatusRegisterMask
        {
            get { return this._manufacturerStatusRegisterMask; }
            set
            {
                // After a mask change, every mask boolean derived from this field gets a change
                // event here.
                this.SetProperty(ref _manufacturerStatusRegisterMask, value, "ManufacturerStatusRegisterMask");
                // These strings must match the mask boolean property names exactly. A new mask
                // boolean needs its own line here, or its change event will not fire when the mask
                // changes.
                this.RaisePropertyChangedEvent("LongitudinalCrossTiltMask");
                this.RaisePropertyChangedEvent("LateralCrossTiltMask");
                this.RaisePropertyChangedEvent("LongitudinalOutOfRangeMask");
                this.RaisePropertyChangedEvent("LateralOutOfRangeMask");
                this.RaisePropertyChangedEvent("TemperatureUnderReachMask");
                this.RaisePropertyChangedEvent("TemperatureOverReachMask");
                this.RaisePropertyChangedEvent("ActualPowerErrorMask");
                this.RaisePropertyChangedEvent("SinceLastResetPowerErrorMask");
                this.RaisePropertyChangedEvent("EepromErrorMask");
                this.RaisePropertyChangedEvent("FlashErrorMask");
                this.RaisePropertyChangedEvent("SensorErrorMask");
                this.RaisePropertyChangedEvent("WatchdogErrorMask");
                this.RaisePropertyChangedEvent("ErrorHandlerMask");
                this.RaisePropertyChangedEvent("SendEmergency");
            }
        }
        #endregion

        /// <summary>
        /// Plain auto-property that raises no change event. Map does not copy it, and
        /// ExecuteDefaults neither reads nor writes it.
        /// </summary>
        [TrackChanges]
        [System.ComponentModel.Description("Restore defaults")]
        public bool RestoreDefaults { get; set; }
    }
}
