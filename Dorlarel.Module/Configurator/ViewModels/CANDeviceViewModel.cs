using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorlarel.Communication.CAN;
using Dorlarel.Shared;
using Dorlarel.UI.General;
using InteractiveDataDisplay.WPF;
using NLog;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Dorlarel.Module.Configurator.ViewModels
{
    /// <summary>
    /// ViewModel of a CAN device
    /// </summary>
    public class CANDeviceViewModel : ViewModelBase
    {
        private List<CANObject> _mappableObjects = new List<CANObject>(); // Mappable objects of the PDO

        private byte _nodeId; // Node ID
        private int _serialNo; // Serial number (SDO 0x01020004)

        private uint _deviceType; // Profile type list (SDO 0x1000)
        private string _deviceName = ""; // Device Model (SDO 0x1008)
        private string _hardwareVersion = ""; // Hardware Version (SDO 0x1009)
        private string _softwareVersion = ""; // Software Version (SDO 0x100A)

        private DateTime? _configurationTimeStamp; // Device configuration timestamp
        private NMTState? _state; // NMT state
        private NMTStartupBehaviour _startupBehaviour; // Startup behaviour (SDO 0x02010001)
        private uint _heartbeatTime; // Producer heartbeat time, in ms (SDO 0x1017)
        private DateTime? _lastHeartbeat; // timestamp of last heartbeat

        /// <summary>
        /// COB ID of the TPDO 1 defined by the application
        /// </summary>
        public uint _tpdo1CobId; // (SDO 0x1800 - Sub 1)
        /// <summary>
        /// Event-mode (255) is the starting value until a device value is read.
        /// </summary>
        private TransmissionType _pdo1TransmissionTYpe = TransmissionType.Asynchronous; // Transmission type of the TPDO 1
        private uint _pdo1EventTime; // Transmission event time in ms (SDO 0x1800 - Sub 5)
        private uint _tpdo1MappingObject1; // Mapping object 1 (SDO 0x1A00 - Sub 1)

        /// <summary>
        /// COB ID of the TPDO 2 defined by the application
        /// </summary>
        public uint _tpdo2CobId; // (SDO 0x1801 - Sub 1)
        private TransmissionType _pdo2TransmissionTYpe = TransmissionType.Asynchronous; // Transmission type of the TPDO 2
        private uint _pdo2EventTime; // Transmission event time in ms (SDO 0x1801 - Sub 5)
        private uint _tpdo2MappingObject1; // Mapping object 1 (SDO 0x1A01 - Sub 1)
        private uint _tpdo2MappingObject2; // Mapping object 2 (SDO 0x1A01 - Sub 2)
        private uint _tpdo2MappingObject3; // Mapping object 3 (SDO 0x1A01 - Sub 3)
        private uint _tpdo2MappingObject4; // Mapping object 4 (SDO 0x1A01 - Sub 4)
        private uint _tpdo1MappingObject2; // Mapping object 2 (SDO 0x1A00 - Sub 2)
        private uint _tpdo1MappingObject3; // Mapping object 3 (SDO 0x1A00 - Sub 3)
        private uint _tpdo1MappingObject4; // Mapping object 4 (SDO 0x1A00 - Sub 4)

        private VendorCode _vendorCode; // Device vendor (SDO 0x1018 - Sub 1)
        private ProductCode _productCode; // Product code (SDO 0x1018 - Sub 2)
        private byte _errorRegister; // Error register (SDO 0x1001)
        private uint _manufacturerStatusRegister; // 0x1C00

        private ErrorBehaviour _communicationErrorBehaviour; // Communication error behaviour (SDO 0x02020006)
        private ErrorBehaviour _manufacturerErrorBehaviour; // Manufacturer error behaviour (SDO 0x02020001)

        private bool _di; // Digital Input availability flag
        private decimal? _slopeLongitudinal; // Longitudinal slope in 0.001°
        private decimal? _slopeLateral; // Lateral slope in 0.001°
        private Brush _statusColor;
        private readonly ObservableCollection<decimal> _historySlopeLongitudinal = new ObservableCollection<decimal>();
        private readonly ObservableCollection<decimal> _historySlopeLateral = new ObservableCollection<decimal>();
        private int _totalDevices;

        /// <summary>
        /// Constructor of the class CANDeviceViewModel
        /// </summary>
        public CANDeviceViewModel()
        {
            // Every device starts green until a status update changes the colour.
            _statusColor = Brushes.Green;
        }

        /// <summary>
        /// Makes a clone for crash or compare in (eventual) rollback
        /// </summary>
        /// <returns></returns>
        public virtual CANDeviceViewModel Clone()
        {
            // The clone starts from the constructor defaults, so any property that Map does not
            // copy keeps its default value in the clone.
            var clone = new CANDeviceViewModel();
            Map(clone);
            return clone;
        }

        /// <summary>
        /// Updates the clone.
        /// </summary>
        /// <param name="clone"></param>
        /// <remarks>
        /// his clone is done before overwriting the local values with the network values and then be used 
        /// to compare to track which info was updated and color it accordingly.
        /// </remarks>
        /// <returns></returns>
        protected virtual void Map(CANDeviceViewModel clone)
        {
            clone.VendorCode = VendorCode;
            clone.ProductCode = ProductCode;
            clone.ErrorRegister = ErrorRegister;
            clone.ManufacturerStatusRegister = ManufacturerStatusRegister;
            clone.SlopeLongitudinal = SlopeLongitudinal;
            clone.SlopeLateral = SlopeLateral;

            clone.NodeId = NodeId;
            clone.SerialNo = SerialNo;
            clone.StartupBehaviour = StartupBehaviour;
            clone.HeartbeatTime = HeartbeatTime;
            clone.CommunicationErrorBehaviour = CommunicationErrorBehaviour;
            clone.ManufacturerErrorBehaviour = ManufacturerErrorBehaviour;
            clone.TotalDevices = TotalDevices;

            clone.TPDO1CobId = TPDO1CobId;
            clone.TPDO1TransmissionType = TPDO1TransmissionType;
            clone.TPDO1EventTime = TPDO1EventTime;
            clone.TPDO1MappingObject1 = TPDO1MappingObject1;
            clone.TPDO1MappingObject2 = TPDO1MappingObject2;
            clone.TPDO1MappingObject3 = TPDO1MappingObject3;
            clone.TPDO1MappingObject4 = TPDO1MappingObject4;

            clone.TPDO2CobId = TPDO2CobId;
            clone.TPDO2TransmissionType = TPDO2TransmissionType;
            clone.TPDO2EventTime = TPDO2EventTime;
            clone.TPDO2MappingObject1 = TPDO2MappingObject1;
            clone.TPDO2MappingObject2 = TPDO2MappingObject2;
            clone.TPDO2MappingObject3 = TPDO2MappingObject3;
            clone.TPDO2MappingObject4 = TPDO2MappingObject4;

            clone.ProductCode = ProductCode;
            clone.ConfigurationTimeStamp = ConfigurationTimeStamp;
            // Items are appended to the target's list without clearing it first. On the fresh
            // instance made by Clone this yields the same items, but mapping into an already
            // filled object adds them again. The list holds the same CANObject references as the
            // source.
            foreach (var mappableObject in MappableObjects)
                clone.MappableObjects.Add(mappableObject);
        }

        /// <summary>
        /// The list is exposed directly, so callers fill it in place. Its contents decide what the
        /// mapping descriptions return.
        /// </summary>
        public List<CANObject> MappableObjects
        {
            get { return _mappableObjects; }
        }

        protected bool ReadBooleaninMask(uint mask, uint destination_bit)
        {
            // This returns true only when every bit of destination_bit is set in mask. With a
            // multi-bit destination, a partial match counts as false.
            return ((mask & destination_bit) == destination_bit);
        }
        protected uint UpdateBooleanInMask(uint mask, uint destination_bit, bool value)
        {
            // This clears or sets only the given bits. uint.MaxValue - x equals ~x, so the
            // subtraction works as a bit mask. For example, clearing 0x80000000 from 0x80000181
            // gives 0x00000181, and setting it again restores 0x80000181.
            return (value) ? (mask | destination_bit) : (mask & (uint.MaxValue - destination_bit));
        }
        /// <summary>
        /// When this top bit of a COB ID is set, the PDO is marked invalid. That is why the Enabled
        /// properties invert it.
        /// </summary>
        public const uint cobid_invalid_bit = 0x80000000;

        /// <summary>
        /// TPDO1 active flag defined by the application (cob_id & 0x80000000)
        /// </summary>
        [TrackChanges,
        Description("TPDO1 Enabled")]
        public bool TPDO1Enabled
        {
            get
            {
                // Enabled is the inverse of the invalid bit. A COB ID of 0x80000181 reads as
                // disabled, and 0x00000181 reads as enabled.
                return !ReadBooleaninMask(TPDO1CobId, cobid_invalid_bit);
            }
            set
            {
                // Only the invalid bit changes here, so the rest of the COB ID is kept. The
                // TPDO1CobId setter raises the change for both properties.
                TPDO1CobId = UpdateBooleanInMask(TPDO1CobId, cobid_invalid_bit, !value);
            }
        }
        /// <summary>
        /// TPDO2 Active flag defined by the application (cob_id & 0x80000000)
        /// </summary>
        [TrackChanges,
        Description("TPDO2 Enabled")]
        public bool TPDO2Enabled
        {
            get
            {
                return !ReadBooleaninMask(TPDO2CobId, cobid_invalid_bit);
            }
            set
            {
                // As with TPDO1, only the top bit changes and the TPDO2CobId setter raises the
                // change for both properties.
                TPDO2CobId = UpdateBooleanInMask(TPDO2CobId, cobid_invalid_bit, !value);
            }
        }
        /// <summary>
        /// Node ID.
        /// </summary>
        [TrackChanges(Format = "X2"),
        Description("Node Id (hex.)")]
        public byte NodeId
        {
            get { return _nodeId; }
            set { SetProperty(ref _nodeId, value); }
        }

        /// <summary>
        /// Serial number.
        /// </summary>
        public int SerialNo
        {
            get { return _serialNo; }
            set { SetProperty(ref _serialNo, value); }
        }

        /// <summary>
        /// Device Type.
        /// </summary>
        public uint DeviceType
        {
            get { return _deviceType; }
            set { SetProperty(ref _deviceType, value); }
        }

        /// <summary>
        /// Device name.
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value); }
        }

        /// <summary>
        /// Hardware version.
        /// </summary>
        public string HardwareVersion
        {
            get { return _hardwareVersion; }
            set { SetProperty(ref _hardwareVersion, value); }
        }

        /// <summary>
        /// Software version.
        /// </summary>
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set { SetProperty(ref _softwareVersion, value); }
        }

        /// <summary>
        /// Configuration timestamp.
        /// </summary>
        public DateTime? ConfigurationTimeStamp
        {
            get { return _configurationTimeStamp; }
            set { SetProperty(ref _configurationTimeStamp, value); }
        }

        /// <summary>
        /// NMT state.
        /// </summary>
        public NMTState? State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        /// <summary>
        /// Determines the startup behaviour of the device
        /// </summary>
        [TrackChanges,
        Description("Startup behaviour")]
        public NMTStartupBehaviour StartupBehaviour
        {
            get { return _startupBehaviour; }
            set { SetProperty(ref _startupBehaviour, value); }
        }

        /// <summary>
        /// Producer heartbeat.
        /// </summary>
        [TrackChanges,
        Description("Heartbeat (ms)")]
        public uint HeartbeatTime
        {
            get { return _heartbeatTime; }
            set { SetProperty(ref _heartbeatTime, value); }
        }

        /// <summary>
        /// Last heartbeat timestamp.
        /// </summary>
        public DateTime? LastHeartbeat
        {
            get { return _lastHeartbeat; }
            set { SetProperty(ref _lastHeartbeat, value); }
        }

        /// <summary>
        /// TPDO 1 COB ID defined by the application
        /// </summary>
        public uint TPDO1CobId
        {
            get { return _tpdo1CobId; }
            set { SetProperty(ref _tpdo1CobId, value); RaisePropertyChangedEvent(nameof(TPDO1Enabled)); }
        }
        /// <summary>
        /// Transmission type
        /// </summary>
        [TrackChanges,
        Description("TPDO1 transmission type")]
        public TransmissionType TPDO1TransmissionType
        {
            get { return _pdo1TransmissionTYpe; }
            set { SetProperty(ref _pdo1TransmissionTYpe, value); }
        }
        /// <summary>
        /// Transmission event time in ms
        /// </summary>
        [TrackChanges,
        Description("TPDO1 event time (ms)")]
        public uint TPDO1EventTime
        {
            get { return _pdo1EventTime; }
            set { SetProperty(ref _pdo1EventTime, value); }
        }
        /// <summary>
        /// Mapping object 1
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO1 object 1")]
        public uint TPDO1MappingObject1
        {
            get
            {
                return _tpdo1MappingObject1;
            }
            set
            {
                SetProperty(ref _tpdo1MappingObject1, value);
                // The description is derived from this mapping value, so it is refreshed here. The
                // string must match the property name exactly, otherwise the binding silently
                // never updates.
                RaisePropertyChangedEvent("TPDO1MappingObject1Description");
            }
        }

        /// <summary>
        /// TPDO 2 COB ID defined by the application
        /// </summary>
        public uint TPDO2CobId
        {
            get { return _tpdo2CobId; }
            set { SetProperty(ref _tpdo2CobId, value); RaisePropertyChangedEvent(nameof(TPDO2Enabled)); }
        }
        /// <summary>
        /// Transmission type
        /// </summary>
        [TrackChanges,
        Description("TPDO2 transmission type")]
        public TransmissionType TPDO2TransmissionType
        {
            get { return _pdo2TransmissionTYpe; }
            set { SetProperty(ref _pdo2TransmissionTYpe, value); }
        }
        /// <summary>
        /// Transmission event time in ms
        /// </summary>
        [TrackChanges,
        Description("TPDO2 event time (ms)")]
        public uint TPDO2EventTime
        {
            get { return _pdo2EventTime; }
            set { SetProperty(ref _pdo2EventTime, value); }
        }
        /// <summary>
        /// Mapping object 1
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO2 object 1")]
        public uint TPDO2MappingObject1
        {
            get
            {
                return _tpdo2MappingObject1;
            }
            set
            {
                SetProperty(ref _tpdo2MappingObject1, value);
                // This refreshes the derived description for TPDO2 object 1. The name must match
                // that property exactly for the binding to update.
                RaisePropertyChangedEvent("TPDO2MappingObject1Description");
            }
        }
        /// <summary>
        /// Mapping object 2
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO2 object 2")]
        public uint TPDO2MappingObject2
        {
            get
            {
                return _tpdo2MappingObject2;
            }
            set
            {
                SetProperty(ref _tpdo2MappingObject2, value);
                RaisePropertyChangedEvent("TPDO2MappingObject2Description");
            }
        }
        /// <summary>
        /// Mapping object 3
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO2 object 3")]
        public uint TPDO2MappingObject3
        {
            get
            {
                return _tpdo2MappingObject3;
            }
            set
            {
                SetProperty(ref _tpdo2MappingObject3, value);
                RaisePropertyChangedEvent("TPDO2MappingObject3Description");
            }
        }
        /// <summary>
        /// Mapping object 4
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO2 object 4")]
        public uint TPDO2MappingObject4
        {
            get
            {
                return _tpdo2MappingObject4;
            }
            set
            {
                SetProperty(ref _tpdo2MappingObject4, value);
                RaisePropertyChangedEvent("TPDO2MappingObject4Description");
            }
        }

        /// <summary>
        /// Mapping object 2
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO1 object 2")]
        public uint TPDO1MappingObject2
        {
            get
            {
                return _tpdo1MappingObject2;
            }
            set
            {
                SetProperty(ref _tpdo1MappingObject2, value);
                RaisePropertyChangedEvent("TPDO1MappingObject2Description");
            }
        }
        /// <summary>
        /// Mapping object 3
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO1 object 3")]
        public uint TPDO1MappingObject3
        {
            get
            {
                return _tpdo1MappingObject3;
            }
            set
            {
                SetProperty(ref _tpdo1MappingObject3, value);
                RaisePropertyChangedEvent("TPDO1MappingObject3Description");
            }
        }
        /// <summary>
        /// Mapping object 4
        /// </summary>
        [TrackChanges(Format = "X8"),
        Description("TPDO1 object 4")]
        public uint TPDO1MappingObject4
        {
            get
            {
                return _tpdo1MappingObject4;
            }
            set
            {
                SetProperty(ref _tpdo1MappingObject4, value);
                RaisePropertyChangedEvent("TPDO1MappingObject4Description");
            }
        }

        /// <summary>
        /// Defines the vendor for the device
        /// </summary>
        public VendorCode VendorCode
        {
            get { return _vendorCode; }
            set { SetProperty(ref _vendorCode, value); }
        }

        /// <summary>
        /// Defines the product code for the device
        /// </summary>
        public ProductCode ProductCode
        {
            get { return _productCode; }
            set { SetProperty(ref _productCode, value); }
        }
        /// <summary>
        /// returns if the device is a dual axis sensor
        /// </summary>
        public bool IsDualAxes
        {
            get
            {
                // Only these three product codes count as dual-axis. Any other code, including the
                // default, gives false.
                return ProductCode == ProductCode.Horizontal90 ||
                       ProductCode == ProductCode.Horizontal30 ||
                       ProductCode == ProductCode.Horizontal180;
            }
        }

        /// <summary>
        /// Error register
        /// </summary>
        public byte ErrorRegister
        {
            get { return _errorRegister; }
            set { SetProperty(ref _errorRegister, value); }
        }
        public uint ManufacturerStatusRegister
        {
            get { return _manufacturerStatusRegister; }
            // Several flags are read out of this register, so every one of them is refreshed on
            // each write. Each name must match a bindable property exactly, otherwise its binding
            // is silently left stale.
            set
            {
                SetProperty(ref _manufacturerStatusRegister, value);
                RaisePropertyChangedEvent("LongitudinalCrossTilt");
                RaisePropertyChangedEvent("LateralCrossTilt");
                RaisePropertyChangedEvent("LongitudinalOutOfRange");
                RaisePropertyChangedEvent("LateralOutOfRange");
                RaisePropertyChangedEvent("TemperatureUnderReach");
                RaisePropertyChangedEvent("TemperatureOverReach");
                RaisePropertyChangedEvent("ActualPowerError");
                RaisePropertyChangedEvent("SinceLastResetPowerError");
            }
        }

        /// <summary>
        /// Defines the behaviour when a communication error occurrs
        /// </summary>
        [TrackChanges,
        Description("Error behaviour - Communication")]
        public ErrorBehaviour CommunicationErrorBehaviour
        {
            get { return _communicationErrorBehaviour; }
            set { SetProperty(ref _communicationErrorBehaviour, value); }
        }

        /// <summary>
        /// Defines the behaviour when a manufacturer error occurrs
        /// </summary>
        [TrackChanges,
        Description("Error behaviour - Manufacturer")]
        public ErrorBehaviour ManufacturerErrorBehaviour
        {
            get { return _manufacturerErrorBehaviour; }
            set { SetProperty(ref _manufacturerErrorBehaviour, value); }
        }

        public string TPDO1MappingObject1Description
        {
            get
            {
                // "N/A" is returned only when no mappable objects are loaded at all. If objects
                // are loaded but none has a matching key, the result is null.
                if (MappableObjects.Count > 0)
                {
                    return MappableObjects.Where(x => x.Key == TPDO1MappingObject1).FirstOrDefault()?.Name;
                }
                else
                {
                    return "N/A";
                }
            }
        }
        public string TPDO1MappingObject2Description
        {
            get
            {
                if (MappableObjects.Count > 0)
                {
                    return MappableObjects.Where(x => x.Key == TPDO1MappingObject2).FirstOrDefault()?.Name;
                }
                else
                {
                    return "N/A";
                }
            }
        }
        public string TPDO1MappingObject3Description
        {
            get
            {
                if (MappableObjects.Count > 0)
                {
                    return MappableObjects.Where(x => x.Key == TPDO1MappingObject3).FirstOrDefault()?.Name;
                }
                else
                {
                    return "N/A";
                }
            }
        }
        public string TPDO1MappingObject4Description
        {
            get
            {
                if (MappableObjects.Count > 0)
                {
                    return MappableObjects.Where(x => x.Key == TPDO1MappingObject4).FirstOrDefault()?.Name;
                }
                else
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// True if device has the Digital Input optional input
        /// </summary>
        public bool DI
        {
            get
            {
                return _di;
            }
            set
            {
                SetProperty(ref _di, value);
                // No_DI is always the inverse of DI, so it has to be refreshed together with it.
                RaisePropertyChangedEvent("No_DI");
            }
        }
        public bool No_DI
        {
            get
            {
                return !DI;
            }
        }
        /// <summary>
        /// Longitudinal axis
        /// </summary>
        public decimal? SlopeLongitudinal
        {
            get { return _slopeLongitudinal; }
            set
            {
                SetProperty(ref _slopeLongitudinal, value);
                if (value.HasValue)
                {
                    // Every non-null write adds an entry, even when the value equals the current
                    // one. The newest reading is always at index 0.
                    HistorySlopeLongitudinal.Insert(0, value.Value);
                    // The history is trimmed from the oldest end. Lowering MaxDataToStore only
                    // shrinks the history on the next non-null reading, never at once. A null
                    // reading leaves the history untouched.
                    while (HistorySlopeLongitudinal.Count > MaxDataToStore)
                    {
                        HistorySlopeLongitudinal.RemoveAt(HistorySlopeLongitudinal.Count - 1);
                    }
                }
            }
        }
        /// <summary>
        /// Lateral axis
        /// </summary>
        public decimal? SlopeLateral
        {
            get { return _slopeLateral; }
            set
            {
                SetProperty(ref _slopeLateral, value);
                if (value.HasValue)
                {
                    // This mirrors the longitudinal history: newest reading first, every non-null
                    // write recorded, and null readings skipped.
                    HistorySlopeLateral.Insert(0, value.Value);
                    while(HistorySlopeLateral.Count>MaxDataToStore)
                    {
                        HistorySlopeLateral.RemoveAt(HistorySlopeLateral.Count - 1);
                    }
                }
            }
        }
        /// <summary>
        /// This caps both slope histories. At the default of 250, the 251st reading pushes out the
        /// oldest one.
        /// </summary>
        public uint MaxDataToStore { get; set; } = 250;

        /// <summary>
        /// History for longitudinal axis
        /// </summary>
        public ObservableCollection<decimal> HistorySlopeLongitudinal
        {
            get { return _historySlopeLongitudinal; }
        }
        /// <summary>
        /// History for lateral axis
        /// </summary>
        public ObservableCollection<decimal> HistorySlopeLateral
        {
            get { return _historySlopeLateral; }
        }

        /// <summary>
        /// gets and sets the color of the the display's status. It consist of, when there is an error(red), when no device is detected(blue) and when no error is detected(green)
        /// </summary>
        public Brush StatusColor
        {
            get { return _statusColor; }
            set
            {
                SetProperty(ref _statusColor, value);
            }
        }
        /// <summary>
        /// Color representation of the device based in its node ID
        /// </summary>
        public Brush Color
        {
            // The colour is built from NodeId alone, so equal node IDs always get equal colours. A
            // new brush is created on every read.
            get
            {
                byte r, g, b, step;
                step = 10;
                // NodeId % 3 picks the channel that starts bright (0 gives red, 1 gives green, 2
                // gives blue), and NodeId / 3 dims it by 5 per step.
                r = (byte)((NodeId % 3 == 0) ? (255 - ((NodeId / 3) * 5)) : 0);
                g = (byte)((NodeId % 3 == 1) ? (255 - ((NodeId / 3) * 5)) : 0);
                b = (byte)((NodeId % 3 == 2) ? (255 - ((NodeId / 3) * 5)) : 0);
                // The bright channel drops by NodeId * 10 and the other two rise by it. For NodeId
                // 4, green starts at 250 and becomes 210, while red and blue become 40, giving
                // (40, 210, 40). NodeId 0 gives pure red (255, 0, 0).
                r = (byte)((r == 0) ? (r + (NodeId * step)) : (r - (NodeId * step)));
                // The arithmetic is done in int and cast to byte, so out-of-range results wrap
                // modulo 256 in the default unchecked context. For NodeId 30, red is 205 - 300 =
                // -95, which wraps to 161, and green and blue are 300, which wraps to 44.
                g = (byte)((g == 0) ? (g + (NodeId * step)) : (g - (NodeId * step)));
                b = (byte)((b == 0) ? (b + (NodeId * step)) : (b - (NodeId * step)));
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, r, g, b));
            }
        }
        /// <summary>
        /// Total amount of devices in the network
        /// </summary>
        public int TotalDevices
        {
            get { return _totalDevices; }
            set 
            { 
                SetProperty(ref _totalDevices, value);
                // CanChangeBaudrate is derived from this count, so it is refreshed here.
                RaisePropertyChangedEvent("CanChangeBaudrate");
            }
        }
        public bool CanChangeBaudrate
        {
            get 
            { 
                // A speed change is allowed only with exactly one device on the network. Zero
                // devices and two or more devices both give false.
                return 1 == TotalDevices;  
            }
        }
    }
}
