/*
 * Keeps a live list of the nodes that CANHandler.Instance has found on the CAN bus and lets the
 * user edit the selected node and write the changes back to it. A 100 ms UI-thread timer builds
 * one view model per node id, copies live values into it, sets a heartbeat status colour, and
 * drops nodes that are gone. Selecting a node makes a cloned EditDevice. Each tick and each edit
 * recomputes Variances by comparing SelectedDevice with that copy, and this list both enables Save
 * and Cancel and decides what is written. Saving runs on a worker thread: each difference becomes
 * one or more SDO writes to the selected node id, followed by a store, a node reset and, for some
 * changes, a bus rescan. The worker and the timer meet through CANHandler's found-device list and
 * the ClearViewModels flag, which hands the clearing of Devices to the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Dorlarel.Communication.CAN;
using Dorlarel.Communication.CAN.Devices;
using Dorlarel.Shared;
using Dorlarel.UI.General;
using NLog;

namespace Dorlarel.Module.Configurator.ViewModels
{
    internal class CANConfiguratorViewModel : ViewModelBase, IClosing
    {
        /// <summary>
        /// Used for two kinds of entry: Debug entries when DI-specific mapping throws during a
        /// tick, and Info entries when a new baudrate or node id is written.
        /// </summary>
        private Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Profile numbers 0 to 5 are added to 0x3021 to get the object index of each profile.
        /// </summary>
        private const byte profile0 = 0;
        private const byte profile1 = 1;
        private const byte profile2 = 2;
        private const byte profile3 = 3;
        private const byte profile4 = 4;
        private const byte profile5 = 5;


        /// <summary>
        /// Created and started in the constructor, so polling starts as soon as the view model
        /// exists. Only OnClosing stops it.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Offered choices for SelectedDataPoint, filled once in the constructor.
        /// </summary>
        public ObservableCollection<uint> DataPointRanges { get; set; } = new ObservableCollection<uint>();
        private uint _selectedDataPoint = 250;
        /// <summary>
        /// Holds one view model per node id. In this class only the timer tick adds, removes or
        /// clears entries, so the collection is changed only on the UI thread.
        /// </summary>
        public ItemsChangeObservableCollection<CANDeviceViewModel> Devices { get; set; } = new ItemsChangeObservableCollection<CANDeviceViewModel>();

        /// <summary>
        /// Refilled in place by DataChanged instead of being replaced, so bindings keep the same
        /// collection instance. CanSave and CanCancel read its count.
        /// </summary>
        public ObservableCollection<Dorlarel.Shared.Variance> Variances { get; set; } = new ObservableCollection<Dorlarel.Shared.Variance>();

        public CANConfiguratorViewModel()
        {
            // Each command pairs an execute method with a predicate. AutoDetectBaudrate is enabled
            // only while a baudrate is set, and running it clears that baudrate, which disables
            // the command again.
            this.AutoDetectBaudrateCommand = new RelayCommand(this.ExecuteAutoDetectBaudrate, CanDetectBaudrate);

            this.SaveCommand = new RelayCommand(this.ExecuteSave, CanSave);
            this.CancelCommand = new RelayCommand(this.ExecuteCancel, CanCancel);
            this.RestoreDefaultsCommand = new RelayCommand(this.ExecuteRestoreDefaults, CanRestoreDefaults);
            this.ScanNodesCommand = new RelayCommand(this.ExecuteScanNodes, CanScanNodes);
            this.NMTStateCommand = new RelayCommand(this.ExecuteNMTState, CanNMTState);
            this.CopyDataCommand = new RelayCommand(this.ExecuteCopyData, CanCopyData);

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            // 100 ms interval. The tick uses this period for heartbeat checks, polling and the
            // Green/LightGreen toggle, so changing it changes how fast the status colour
            // alternates.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();

            // Offered data point counts. The default of 250 is set on _selectedDataPoint.
            DataPointRanges.Add(25);
            DataPointRanges.Add(50);
            DataPointRanges.Add(100);
            DataPointRanges.Add(250);
            DataPointRanges.Add(500);

            // The baudrates in the order ScanBaudrate tries them.
            Baudrates = EnumExtenstions.GetWithOrder(typeof(DISBaudrate)).Cast<DISBaudrate>().ToList();
        }

        /// <summary>
        /// The setter stores a different value without raising a change notification. An equal
        /// value is ignored.
        /// </summary>
        public uint SelectedDataPoint
        {
            get { return this._selectedDataPoint; }
            set
            {
                if (value != this._selectedDataPoint)
                {
                    this._selectedDataPoint = value;
                }
            }
        }

        /// <summary>
        /// Set by ExecuteScanNodes on the worker thread and read by the next tick. The tick resets
        /// it before it clears Devices, so a second scan that sets it again is handled on a later
        /// tick.
        /// </summary>
        public bool ClearViewModels = false;
        /// <summary>
        /// Runs every 100 ms on the UI thread. It makes sure there is one view model per found
        /// node, copies the live values into it, and drops view models whose node has gone.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The clear runs before the rebuild loop, so new view models can be created on the
            // same tick from whatever FoundDevices holds by then.
            if (this.ClearViewModels)
            {
                this.ClearViewModels = false;
                this.Devices.Clear();
            }


            // Singleton handler. The same instance is used for discovery, polling and all writes
            // in this class.
            var handler = Dorlarel.Communication.CAN.CANHandler.Instance;


            // Iterates over a snapshot because FoundDevices can be filled from other threads while
            // this loop runs.
            foreach (var canNode in handler.FoundDevices.ToArray())
            {
                // Matching uses the node id only. A node that comes back with the same id reuses
                // its old view model and keeps its MappableObjects list and colour.
                var d = this.Devices.Where(n => n.NodeId == canNode.NodeId).FirstOrDefault();

                //added completely new device
                if (d == null)
                {
                    //base device 
                    if (canNode.GetType() == typeof(BaseCANDevice))
                    {
                        // The base check uses the exact type, while the DI check uses "is" and so
                        // also matches DI subclasses. If a type passed more than one check, the
                        // last assignment in this sequence would win.
                        d = new CANDeviceViewModel();
                    }


                    //early longitudinal / lateral device
                    if (canNode is DI_CANDevice)
                    {
                        d = new DI_CANDeviceViewModel();
                    }


                    //QG65 CAN Device
                    if (canNode.GetType() == typeof(QG65_CANDevice))
                    {
                        d = new QG65_CANDeviceViewModel();
                    }

                    //add viewmodel
                    this.Devices.Add(d);
                }

                // Red nodes are not polled. This avoids sending requests to nodes that have
                // stopped sending heartbeats.
                if (d.StatusColor != Brushes.Red)
                {
                    canNode.RequestErrorStatusInfo();
                }

                // Copies every shared field and recomputes StatusColor. This is where a node can
                // turn Red, which stops polling on the following ticks.
                MapCANDeviceNodeData(canNode, d);

                // Matches the exact type, so subclasses of DI_CANDeviceViewModel get only the base
                // mapping.
                if (d.GetType() == typeof(DI_CANDeviceViewModel))
                {
                    // A failing cast or mapping for one node is logged and skipped. The loop goes
                    // on with the remaining nodes, so a single bad node cannot stop the whole
                    // tick.
                    try
                    {
                        MapDI_CANDeviceNodeData((DI_CANDevice)canNode, (DI_CANDeviceViewModel)d);
                    }
                    catch (Exception ex)
                    {
                        logger.Debug(ex, "MapDI_CANDeviceNodeData");
                    }
                }

            }

            //remove old missed devices
            var miss = new List<CANDeviceViewModel>();
            // Removal is split into a collect pass and a remove pass, because removing from
            // Devices while enumerating it would throw.
            foreach (var canView in this.Devices)
            {
                // Any view model whose node id is no longer in FoundDevices is dropped. After
                // InitCAN empties FoundDevices, this removes every entry until nodes answer the
                // scan.
                var found = handler.FoundDevices.FindExact(n => n.NodeId == canView.NodeId);
                if (found == null)
                {
                    miss.Add(canView);
                }
            }

            foreach (var m in miss)
            {
                // Removing the selected view model here does not clear SelectedDevice, so
                // EditDevice and Variances keep referring to it.
                this.Devices.Remove(m);
            }

            // The variances are recomputed every tick, because SelectedDevice is refreshed from
            // live data while EditDevice keeps the user's edits.
            DataChanged();
        }


        /// <summary>
        /// Static one-way copy from a node to its view model. It never writes back to the node. If
        /// either argument is null, it returns before changing anything.
        /// </summary>
        private static void MapCANDeviceNodeData(BaseCANDevice canNode, CANDeviceViewModel d)
        {
            if (d == null)
            {
                return;
            }
            if (canNode == null)
            {
                return;
            }
            d.NodeId = canNode.NodeId;
            d.VendorCode = canNode.VendorCode;
            d.ProductCode = canNode.ProductCode;
            d.ErrorRegister = canNode.ErrorRegister;
            d.ManufacturerStatusRegister = canNode.ManufacturerStatusRegister;
            d.DeviceName = canNode.DeviceName;
            d.DeviceType = canNode.DeviceType;
            // DI is copied as it stands on both types.
            d.DI = canNode.DI;
            d.State = canNode.State;
            d.StartupBehaviour = canNode.StartupBehaviour;
            d.HeartbeatTime = canNode.HeartbeatTime;
            d.LastHeartbeat = canNode.LastHeartbeat;
            d.SerialNo = canNode.SerialNo;
            d.HardwareVersion = canNode.HardwareVersion;
            d.SoftwareVersion = canNode.SoftwareVersion;
            d.ConfigurationTimeStamp = canNode.ConfigurationTimeStamp;
            d.SlopeLongitudinal = canNode.SlopeLongitudinal;
            d.SlopeLateral = canNode.SlopeLateral;
            d.CommunicationErrorBehaviour = canNode.CommunicationErrorBehaviour;
            d.ManufacturerErrorBehaviour = canNode.ManufacturerErrorBehaviour;
            d.TotalDevices = canNode.TotalDevices;
            d.TPDO1CobId = canNode.TPDO1CobId;
            d.TPDO1TransmissionType = canNode.TPDO1TransmissionType;
            d.TPDO1EventTime = canNode.TPDO1EventTime;
            d.TPDO1MappingObject1 = canNode.TPDO1MappingObject1;
            d.TPDO1MappingObject2 = canNode.TPDO1MappingObject2;
            d.TPDO1MappingObject3 = canNode.TPDO1MappingObject3;
            d.TPDO1MappingObject4 = canNode.TPDO1MappingObject4;

            d.TPDO2CobId = canNode.TPDO2CobId;
            d.TPDO2TransmissionType = canNode.TPDO2TransmissionType;
            d.TPDO2EventTime = canNode.TPDO2EventTime;

            d.TPDO2MappingObject1 = canNode.TPDO2MappingObject1;
            d.TPDO2MappingObject2 = canNode.TPDO2MappingObject2;
            d.TPDO2MappingObject3 = canNode.TPDO2MappingObject3;
            d.TPDO2MappingObject4 = canNode.TPDO2MappingObject4;


            // The mappable object list is filled only once per view model, sorted by description.
            // Later changes on the node are not picked up.
            if (d.MappableObjects.Count == 0)
            {
                // The list is sorted by LongDescription before it is added, so the mapping choices
                // appear in that order.
                foreach (var canObject in canNode.MappableObjects.OrderBy(x => x.LongDescription))
                {
                    d.MappableObjects.Add(canObject);
                }
            }

            //calculate status from last heartbeat
            if (d.LastHeartbeat.HasValue)
            {
                // Heartbeat age drives the colour. For example, at 0.4 s a Red node turns Green
                // and a Green or LightGreen node keeps its colour. At 3 s the colour flips between
                // Green and LightGreen on every tick. At 6 s it flips first and is then forced to
                // Red by the check below.
                if ((DateTime.Now - d.LastHeartbeat.Value).TotalSeconds > 1)
                {
                    if (d.StatusColor == Brushes.Green)
                    {
                        d.StatusColor = Brushes.LightGreen;
                    }
                    else
                    {
                        d.StatusColor = Brushes.Green;
                    }
                }
                else if (d.StatusColor == Brushes.Red)
                {
                    // This is the only path from Red back to Green. It needs a heartbeat no older
                    // than one second.
                    d.StatusColor = Brushes.Green;
                }

                // This runs after the flip, so Red overrides both Green and LightGreen once the
                // heartbeat is more than 5 s old.
                if ((DateTime.Now - d.LastHeartbeat.Value).TotalSeconds > 5)
                {
                    d.StatusColor = Brushes.Red;
                }
            }
        }

        /// <summary>
        /// Has no null checks. The caller casts both arguments and catches any exception from this
        /// copy.
        /// </summary>
        private static void MapDI_CANDeviceNodeData(DI_CANDevice canNode, DI_CANDeviceViewModel d)
        {
            d.Baudrate = canNode.Baudrate;
            d.TerminationResistor = canNode.TerminationResistor;
            d.FunctionMode = canNode.FunctionMode;
            d.ApplicationProfile = canNode.ApplicationProfile;
            d.ManufacturerStatusRegisterMask = canNode.ManufacturerStatusRegisterMask;
            d.Zeroing = canNode.Zeroing;     
            // The node's Inversion* properties are copied into the view model's Inverse*
            // properties. SaveChanges later writes these back as bit 0 of the operating
            // parameters.
            d.InverseLongitudinal = canNode.InversionLongitudinal;
            d.InverseLateral = canNode.InversionLateral;

            d.OperatingParameterLongitudinal = canNode.OperatingParameterLongitudinal;
            d.OperatingParameterLateral = canNode.OperatingParameterLateral;

            // Profile 0 carries only the output filter and the two moving averages. Profiles 1 to
            // 5 also carry the beta, filter, confidence, speed and restore values.
            d.Profile0_OUTPUT_FILTER = canNode.Profile0_OUTPUT_FILTER;
            d.Profile0_MOVING_AVERAGE_TPDO1 = canNode.Profile0_MOVING_AVERAGE_TPDO1;
            d.Profile0_MOVING_AVERAGE_TPDO2 = canNode.Profile0_MOVING_AVERAGE_TPDO2;


            d.Profile1_MAX_BETA = canNode.Profile1_MAX_BETA;
            d.Profile1_T_AN_FILTER = canNode.Profile1_T_AN_FILTER;
            d.Profile1_A_CONFIDENCE = canNode.Profile1_A_CONFIDENCE;
            d.Profile1_INIT_SPEED = canNode.Profile1_INIT_SPEED;
            d.Profile1_T_BETA_RESTORE = canNode.Profile1_T_BETA_RESTORE;
            d.Profile1_OUTPUT_FILTER = canNode.Profile1_OUTPUT_FILTER;
            d.Profile1_MOVING_AVERAGE_TPDO1 = canNode.Profile1_MOVING_AVERAGE_TPDO1;
            d.Profile1_MOVING_AVERAGE_TPDO2 = canNode.Profile1_MOVING_AVERAGE_TPDO2;

            d.Profile2_MAX_BETA = canNode.Profile2_MAX_BETA;
            d.Profile2_T_AN_FILTER = canNode.Profile2_T_AN_FILTER;
            d.Profile2_A_CONFIDENCE = canNode.Profile2_A_CONFIDENCE;
            d.Profile2_INIT_SPEED = canNode.Profile2_INIT_SPEED;
            d.Profile2_T_BETA_RESTORE = canNode.Profile2_T_BETA_RESTORE;
            d.Profile2_OUTPUT_FILTER = canNode.Profile2_OUTPUT_FILTER;
            d.Profile2_MOVING_AVERAGE_TPDO1 = canNode.Profile2_MOVING_AVERAGE_TPDO1;
            d.Profile2_MOVING_AVERAGE_TPDO2 = canNode.Profile2_MOVING_AVERAGE_TPDO2;

            d.Profile3_MAX_BETA = canNode.Profile3_MAX_BETA;
            d.Profile3_T_AN_FILTER = canNode.Profile3_T_AN_FILTER;
            d.Profile3_A_CONFIDENCE = canNode.Profile3_A_CONFIDENCE;
            d.Profile3_INIT_SPEED = canNode.Profile3_INIT_SPEED;
            d.Profile3_T_BETA_RESTORE = canNode.Profile3_T_BETA_RESTORE;
            d.Profile3_OUTPUT_FILTER = canNode.Profile3_OUTPUT_FILTER;
            d.Profile3_MOVING_AVERAGE_TPDO1 = canNode.Profile3_MOVING_AVERAGE_TPDO1;
            d.Profile3_MOVING_AVERAGE_TPDO2 = canNode.Profile3_MOVING_AVERAGE_TPDO2;

            d.Profile4_MAX_BETA = canNode.Profile4_MAX_BETA;
            d.Profile4_T_AN_FILTER = canNode.Profile4_T_AN_FILTER;
            d.Profile4_A_CONFIDENCE = canNode.Profile4_A_CONFIDENCE;
            d.Profile4_INIT_SPEED = canNode.Profile4_INIT_SPEED;
            d.Profile4_T_BETA_RESTORE = canNode.Profile4_T_BETA_RESTORE;
            d.Profile4_OUTPUT_FILTER = canNode.Profile4_OUTPUT_FILTER;
            d.Profile4_MOVING_AVERAGE_TPDO1 = canNode.Profile4_MOVING_AVERAGE_TPDO1;
            d.Profile4_MOVING_AVERAGE_TPDO2 = canNode.Profile4_MOVING_AVERAGE_TPDO2;


            d.Profile5_MAX_BETA = canNode.Profile5_MAX_BETA;
            d.Profile5_T_AN_FILTER = canNode.Profile5_T_AN_FILTER;
            d.Profile5_A_CONFIDENCE = canNode.Profile5_A_CONFIDENCE;
            d.Profile5_INIT_SPEED = canNode.Profile5_INIT_SPEED;
            d.Profile5_T_BETA_RESTORE = canNode.Profile5_T_BETA_RESTORE;
            d.Profile5_OUTPUT_FILTER = canNode.Profile5_OUTPUT_FILTER;
            d.Profile5_MOVING_AVERAGE_TPDO1 = canNode.Profile5_MOVING_AVERAGE_TPDO1;
            d.Profile5_MOVING_AVERAGE_TPDO2 = canNode.Profile5_MOVING_AVERAGE_TPDO2;
        }

        /// <summary>
        /// Filled once in the constructor. It is not refreshed later.
        /// </summary>
        public List<DISBaudrate> Baudrates { get; set; }
        public RelayCommand AutoDetectBaudrateCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand RestoreDefaultsCommand { get; private set; }
        public RelayCommand ScanNodesCommand { get; private set; }
        public RelayCommand NMTStateCommand { get; private set; }
        public RelayCommand CopyDataCommand { get; private set; }

        /// <summary>
        /// Derived from SelectedBaudrate. The SelectedBaudrate setter raises the change event for
        /// this property.
        /// </summary>
        public bool BaudrateIsSelected
        {
            get
            {
                return this.SelectedBaudrate.HasValue;
            }
        }
        private DISBaudrate? _selectedBaudrate;

        public DISBaudrate? SelectedBaudrate
        {
            get { return _selectedBaudrate; }
            set
            {
                // The BaudrateIsSelected notification below is raised even when SetProperty finds
                // the value unchanged.
                this.SetProperty(ref _selectedBaudrate, value);
                this.RaisePropertyChangedEvent(nameof(this.BaudrateIsSelected));
            }
        }

        private byte _selectedNodeId;

        /// <summary>
        /// Follows the selection. It is set when a device is selected and keeps its last value when
        /// the selection is cleared.
        /// </summary>
        public byte SelectedNodeId
        {
            get { return this._selectedNodeId; }
            set
            {
                this.SetProperty(ref this._selectedNodeId, value);
            }
        }

        public CANDeviceViewModel EditDevice
        {
            get { return this._editDevice; }
            // Each new EditDevice gets a Trigger handler so edits refresh the variance list. The
            // handler is never removed from an old EditDevice.
            set
            {
                SetProperty(ref this._editDevice, value);
                if (this._editDevice != null)
                {
                    this._editDevice.Trigger += new TriggerHandler(this.DataChanged);

                    //update variances
                    this.DataChanged();
                }
            }
        }

        /// <summary>
        /// Variances hold the differences between the live device and the edited copy. Save and
        /// Cancel are enabled only while the list is not empty.
        /// </summary>
        private void DataChanged()
        {
            // Both copies are needed for a comparison. With either one missing, the previous
            // Variances are left as they are.
            if (this.EditDevice == null || SelectedDevice == null)
            {
                return;
            }

            // The live device is compared against the edited copy. Each variance Name must match a
            // property name used as a case label in SaveChanges for that difference to be written.
            var vars = this.SelectedDevice.DetailedCompare(this.EditDevice);
            this.Variances.Clear();
            foreach (var v in vars)
            {
                this.Variances.Add(v);
            }
        }

        private CANDeviceViewModel _editDevice;
        private CANDeviceViewModel _selectedDevice;

        public CANDeviceViewModel SelectedDevice
        {
            get { return this._selectedDevice; }
            // Selecting a device makes a fresh copy for editing, which throws away any unsaved
            // edits.
            set
            {
                this.SetProperty(ref this._selectedDevice, value);

                if (value != null)
                {
                    this.EditDevice = value.Clone();
                    // Setting EditDevice above has already recomputed the variances, so the list
                    // matches the new selection before SelectedNodeId changes.
                    this.SelectedNodeId = value.NodeId;
                }
                else
                {
                    this.EditDevice = null;
                }
                // Also affects CanRestoreDefaults and CanNMTState, which both depend on
                // IsItemSelected.
                this.RaisePropertyChangedEvent(nameof(this.IsItemSelected));
            }
        }


        public bool IsItemSelected
        {
            get
            {
                return this.SelectedDevice != null;
            }
        }

        /// <summary>
        /// True only while a baudrate is set, so auto-detect can be requested only when it would
        /// change something.
        /// </summary>
        public bool CanDetectBaudrate()
        {
            return this.SelectedBaudrate.HasValue;
        }

        /// <summary>
        /// Only clears the baudrate. Detection happens later, inside ExecuteScanNodes, which calls
        /// ExecuteDetectBaudrate when no baudrate is set.
        /// </summary>
        public void ExecuteAutoDetectBaudrate(object parameter)
        {
            this.SelectedBaudrate = null;
        }

        /// <summary>
        /// Command requery is raised both before and after the scan, so buttons that depend on the
        /// baudrate are disabled while the scan blocks and updated once it ends.
        /// </summary>
        public void ExecuteDetectBaudrate(object parameter)
        {
            this.SelectedBaudrate = null;
            CommandManager.InvalidateRequerySuggested();
            // ScanBaudrate blocks the calling thread until it returns. When reached from
            // ExecuteScanNodes during a save, that is the worker thread.
            this.SelectedBaudrate = CANHandler.Instance.ScanBaudrate();
            CommandManager.InvalidateRequerySuggested();
        }

 

        /// <summary>
        /// Save is blocked while a save or restore is running and when the edit copy matches the
        /// live device.
        /// </summary>
        public bool CanSave()
        {
            return !this.Busy && this.Variances.Count > 0;
        }

        /// <summary>
        /// Uses the same rule as Save, so Cancel is offered only when there is something to
        /// discard.
        /// </summary>
        public bool CanCancel()
        {
            return this.CanSave();
        }

        /// <summary>
        /// Restore is offered whenever a device is selected, even if there are no edits.
        /// </summary>
        public bool CanRestoreDefaults()
        {
            return this.IsItemSelected;
        }

        /// <summary>
        /// Set to true before the worker starts and back to false after it ends. CanSave reads it.
        /// </summary>
        private bool _busy;

        public bool Busy
        {
            get { return this._busy; }
            set { this.SetProperty(ref this._busy, value); }
        }

        /// <summary>
        /// Walks the difference list in order and sends the matching write for each entry, always
        /// reading the value from EditDevice rather than from the variance. Unknown names match no
        /// case and send nothing. The store runs unless a restore was among the differences, then
        /// the node is reset, and a rescan follows when scanNodes is set. For example, differences
        /// HeartbeatTime and NodeId give SetHeartbeatTime, ChangeNodeId, a store, a reset and a
        /// rescan.
        /// </summary>
        private void SaveChanges()
        {
            bool scanNodes = false;
            bool writeParameters = true;
            // A snapshot is taken because the timer keeps replacing the contents of Variances on
            // the UI thread while this loop runs on a worker thread.
            var diffs = this.Variances.ToList();
            // These flags make sure each TPDO's four mapping entries are written once per save,
            // however many of them differ.
            bool tpdo1MappingDone = false;
            bool tpdo2MappingDone = false;

            foreach (var diff in diffs)
            {
                // Each variance is written as its own SDO. Some changes set scanNodes because the
                // node's identity or PDO layout changes, so the list must be rebuilt afterwards.
                switch (diff.Name)
                {
                    // nameof keeps these labels in step if a view model property is renamed. The
                    // names produced by DetailedCompare must still match them.
                    case nameof(this.EditDevice.HeartbeatTime):
                        this.SetHeartbeatTime();
                        break;
                    case nameof(this.EditDevice.StartupBehaviour):
                        this.SetStartupBehaviour();
                        break;
                    case nameof(this.EditDevice.CommunicationErrorBehaviour):
                        this.SetCommunicationErrorBehaviour();
                        break;
                    case nameof(this.EditDevice.ManufacturerErrorBehaviour):
                        this.SetManufacturerErrorBehaviour();
                        break;
                    case nameof(this.EditDevice.TPDO1TransmissionType):
                        this.SetTPDO1TransmissionType();
                        break;
                    case nameof(this.EditDevice.TPDO1EventTime):
                        this.SetTPDO1EventTime();
                        break;
                    case nameof(this.EditDevice.TPDO2TransmissionType):
                        this.SetTPDO2TransmissionType();
                        break;
                    case nameof(this.EditDevice.TPDO2EventTime):
                        this.SetTPDO2EventTime();
                        break;
                    // Labels for DI-only settings use the DI_CANDeviceViewModel type name. Their
                    // handlers cast EditDevice or check SelectedDevice before writing.
                    case nameof(DI_CANDeviceViewModel.Baudrate):
                        this.SetBaudrate();
                        scanNodes = true;
                        break;
                    case nameof(DI_CANDeviceViewModel.ApplicationProfile):
                        this.SetApplicationProfile();
                        break;
                    case nameof(DI_CANDeviceViewModel.TerminationResistor):
                        this.SetTerminationResistor();
                        break;
                    case nameof(DI_CANDeviceViewModel.FunctionMode):
                        this.SetFunctionMode();
                        scanNodes = true;
                        break;
                    // ChangeNodeId writes to the current id. Later writes in this loop, the store
                    // and the reset all still address SelectedDevice.NodeId, which is the old id.
                    case nameof(this.EditDevice.NodeId):
                        this.ChangeNodeId();
                        scanNodes = true;
                        break;

                    case nameof(DI_CANDeviceViewModel.InverseLongitudinal):
                        this.ChangeInverseLongitudinal();
                        break;
                    case nameof(DI_CANDeviceViewModel.InverseLateral):
                        this.ChangeInverseLateral();
                        break;
                    // Profile 0 has only three cases: the output filter and the two moving
                    // averages.
                    case nameof(DI_CANDeviceViewModel.Profile0_OUTPUT_FILTER):
                        this.SetOutputFilter(profile0, ((DI_CANDeviceViewModel)this.EditDevice).Profile0_OUTPUT_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile0_MOVING_AVERAGE_TPDO1):
                        this.SetTPDOMovingAverage(profile0, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, ((DI_CANDeviceViewModel)this.EditDevice).Profile0_MOVING_AVERAGE_TPDO1);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile0_MOVING_AVERAGE_TPDO2):
                        this.SetTPDOMovingAverage(profile0, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, ((DI_CANDeviceViewModel)this.EditDevice).Profile0_MOVING_AVERAGE_TPDO2);
                        break;

                    // Each of profiles 1 to 5 has seven cases. MAX_BETA, T_AN_FILTER, A_CONFIDENCE
                    // and T_BETA_RESTORE are written as signed bytes through ChangeProfileValue.
                    // OUTPUT_FILTER and the two moving averages use their own writers.
                    case nameof(DI_CANDeviceViewModel.Profile1_MAX_BETA):
                        this.ChangeProfileValue(profile1, DI_CANDevice.od_subindex_specific_application_profile_MAX_BETA, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_MAX_BETA);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile1_T_AN_FILTER):
                        this.ChangeProfileValue(profile1, DI_CANDevice.od_subindex_specific_application_profile_T_AN_FILTER, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_T_AN_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile1_A_CONFIDENCE):
                        this.ChangeProfileValue(profile1, DI_CANDevice.od_subindex_specific_application_profile_A_CONFIDENCE, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_A_CONFIDENCE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile1_OUTPUT_FILTER):
                        this.SetOutputFilter(profile1, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_OUTPUT_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile1_MOVING_AVERAGE_TPDO1):
                        this.SetTPDOMovingAverage(profile1, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_MOVING_AVERAGE_TPDO1);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile1_MOVING_AVERAGE_TPDO2):
                        this.SetTPDOMovingAverage(profile1, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_MOVING_AVERAGE_TPDO2);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile1_T_BETA_RESTORE):
                        this.ChangeProfileValue(profile1, DI_CANDevice.od_subindex_specific_application_profile_T_BETA_RESTORE, ((DI_CANDeviceViewModel)this.EditDevice).Profile1_T_BETA_RESTORE);
                        break;

                    case nameof(DI_CANDeviceViewModel.Profile2_MAX_BETA):
                        this.ChangeProfileValue(profile2, DI_CANDevice.od_subindex_specific_application_profile_MAX_BETA, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_MAX_BETA);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile2_T_AN_FILTER):
                        this.ChangeProfileValue(profile2, DI_CANDevice.od_subindex_specific_application_profile_T_AN_FILTER, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_T_AN_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile2_A_CONFIDENCE):
                        this.ChangeProfileValue(profile2, DI_CANDevice.od_subindex_specific_application_profile_A_CONFIDENCE, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_A_CONFIDENCE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile2_T_BETA_RESTORE):
                        this.ChangeProfileValue(profile2, DI_CANDevice.od_subindex_specific_application_profile_T_BETA_RESTORE, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_T_BETA_RESTORE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile2_OUTPUT_FILTER):
                        this.SetOutputFilter(profile2, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_OUTPUT_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile2_MOVING_AVERAGE_TPDO1):
                        this.SetTPDOMovingAverage(profile2, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_MOVING_AVERAGE_TPDO1);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile2_MOVING_AVERAGE_TPDO2):
                        this.SetTPDOMovingAverage(profile2, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, ((DI_CANDeviceViewModel)this.EditDevice).Profile2_MOVING_AVERAGE_TPDO2);
                        break;

                    case nameof(DI_CANDeviceViewModel.Profile3_MAX_BETA):
                        this.ChangeProfileValue(profile3, DI_CANDevice.od_subindex_specific_application_profile_MAX_BETA, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_MAX_BETA);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile3_T_AN_FILTER):
                        this.ChangeProfileValue(profile3, DI_CANDevice.od_subindex_specific_application_profile_T_AN_FILTER, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_T_AN_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile3_A_CONFIDENCE):
                        this.ChangeProfileValue(profile3, DI_CANDevice.od_subindex_specific_application_profile_A_CONFIDENCE, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_A_CONFIDENCE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile3_T_BETA_RESTORE):
                        this.ChangeProfileValue(profile3, DI_CANDevice.od_subindex_specific_application_profile_T_BETA_RESTORE, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_T_BETA_RESTORE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile3_OUTPUT_FILTER):
                        this.SetOutputFilter(profile3, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_OUTPUT_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile3_MOVING_AVERAGE_TPDO1):
                        this.SetTPDOMovingAverage(profile3, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_MOVING_AVERAGE_TPDO1);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile3_MOVING_AVERAGE_TPDO2):
                        this.SetTPDOMovingAverage(profile3, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, ((DI_CANDeviceViewModel)this.EditDevice).Profile3_MOVING_AVERAGE_TPDO2);
                        break;

                    case nameof(DI_CANDeviceViewModel.Profile4_MAX_BETA):
                        this.ChangeProfileValue(profile4, DI_CANDevice.od_subindex_specific_application_profile_MAX_BETA, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_MAX_BETA);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile4_T_AN_FILTER):
                        this.ChangeProfileValue(profile4, DI_CANDevice.od_subindex_specific_application_profile_T_AN_FILTER, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_T_AN_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile4_A_CONFIDENCE):
                        this.ChangeProfileValue(profile4, DI_CANDevice.od_subindex_specific_application_profile_A_CONFIDENCE, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_A_CONFIDENCE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile4_T_BETA_RESTORE):
                        this.ChangeProfileValue(profile4, DI_CANDevice.od_subindex_specific_application_profile_T_BETA_RESTORE, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_T_BETA_RESTORE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile4_OUTPUT_FILTER):
                        this.SetOutputFilter(profile4, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_OUTPUT_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile4_MOVING_AVERAGE_TPDO1):
                        this.SetTPDOMovingAverage(profile4, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_MOVING_AVERAGE_TPDO1);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile4_MOVING_AVERAGE_TPDO2):
                        this.SetTPDOMovingAverage(profile4, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, ((DI_CANDeviceViewModel)this.EditDevice).Profile4_MOVING_AVERAGE_TPDO2);
                        break;

                    case nameof(DI_CANDeviceViewModel.Profile5_MAX_BETA):
                        this.ChangeProfileValue(profile5, DI_CANDevice.od_subindex_specific_application_profile_MAX_BETA, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_MAX_BETA);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile5_T_AN_FILTER):
                        this.ChangeProfileValue(profile5, DI_CANDevice.od_subindex_specific_application_profile_T_AN_FILTER, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_T_AN_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile5_A_CONFIDENCE):
                        this.ChangeProfileValue(profile5, DI_CANDevice.od_subindex_specific_application_profile_A_CONFIDENCE, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_A_CONFIDENCE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile5_T_BETA_RESTORE):
                        this.ChangeProfileValue(profile5, DI_CANDevice.od_subindex_specific_application_profile_T_BETA_RESTORE, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_T_BETA_RESTORE);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile5_OUTPUT_FILTER):
                        this.SetOutputFilter(profile5, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_OUTPUT_FILTER);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile5_MOVING_AVERAGE_TPDO1):
                        this.SetTPDOMovingAverage(profile5, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO1, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_MOVING_AVERAGE_TPDO1);
                        break;
                    case nameof(DI_CANDeviceViewModel.Profile5_MOVING_AVERAGE_TPDO2):
                        this.SetTPDOMovingAverage(profile5, DI_CANDevice.od_subindex_specific_application_profile_MOVING_AVERAGE_TPDO2, ((DI_CANDeviceViewModel)this.EditDevice).Profile5_MOVING_AVERAGE_TPDO2);
                        break;

                    // Bit 31 of the COB-ID means "PDO not valid". So enabling clears the bit and
                    // disabling sets it, the reverse of the flag.
                    case nameof(CANDeviceViewModel.TPDO1Enabled):
                        //activation inversed
                        this.ChangeTPDOEnabled(BaseCANDevice.od_index_tpdo1, BaseCANDevice.od_subindex_tpdo1_cobid, CANDeviceViewModel.cobid_invalid_bit, this.EditDevice.TPDO1CobId, this.EditDevice.TPDO1Enabled);
                        break;
                    case nameof(CANDeviceViewModel.TPDO2Enabled):
                        //activation inversed
                        this.ChangeTPDOEnabled(BaseCANDevice.od_index_tpdo2, BaseCANDevice.od_subindex_tpdo2_cobid, CANDeviceViewModel.cobid_invalid_bit, this.EditDevice.TPDO2CobId, this.EditDevice.TPDO2Enabled);
                        break;

                    // Each flag owns one bit of the 32-bit mask at 0x301E. The new value starts
                    // from the edited mask, which holds every flag changed in this save, so each
                    // write keeps the other changes.
                    case nameof(DI_CANDeviceViewModel.LongitudinalCrossTiltMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_longitudinal_cross_tilt_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).LongitudinalCrossTiltMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.LateralCrossTiltMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_lateral_cross_tilt_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).LateralCrossTiltMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.LongitudinalOutOfRangeMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_longitudinal_out_of_range_indication,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).LongitudinalOutOfRangeMask);
                        break;
                    case nameof(DI_CANDeviceViewModel.LateralOutOfRangeMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_lateral_out_of_range_indication,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).LateralOutOfRangeMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.TemperatureUnderReachMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_temperature_under_reach,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).TemperatureUnderReachMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.TemperatureOverReachMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_temperature_over_reach,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).TemperatureOverReachMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.ActualPowerErrorMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_actual_power_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).ActualPowerErrorMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.SinceLastResetPowerErrorMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_since_last_reset_power_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).SinceLastResetPowerErrorMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.EepromErrorMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_eeprom_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).EepromErrorMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.FlashErrorMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_flash_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).FlashErrorMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.SensorErrorMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_sensor_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).SensorErrorMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.WatchdogErrorMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_watchdog_error,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).WatchdogErrorMask);
                        break;

                    case nameof(DI_CANDeviceViewModel.ErrorHandlerMask):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_error_handler,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).ErrorHandlerMask);
                        break;

                    // SendEmergency is not a mask flag by name, but it is written the same way, as
                    // the status_send_emcy bit in the same 32-bit mask.
                    case nameof(DI_CANDeviceViewModel.SendEmergency):
                        this.ChangeManufacturerStatusRegisterMask(DI_CANDeviceViewModel.status_send_emcy,
                            ((DI_CANDeviceViewModel)this.EditDevice).ManufacturerStatusRegisterMask,
                            ((DI_CANDeviceViewModel)this.EditDevice).SendEmergency);
                        break;

                    // The four mapping fields of one TPDO are written together by a single
                    // SetTPDO1Mapping call. tpdo1MappingDone keeps that from running again when several of
                    // the four differ.
                    case nameof(CANDeviceViewModel.TPDO1MappingObject1):
                    case nameof(CANDeviceViewModel.TPDO1MappingObject2):
                    case nameof(CANDeviceViewModel.TPDO1MappingObject3):
                    case nameof(CANDeviceViewModel.TPDO1MappingObject4):
                        {
                            if (tpdo1MappingDone)
                            {
                                break;
                            }
                            else
                            {
                                tpdo1MappingDone = true;
                                this.SetTPDO1Mapping();
                                scanNodes = true;
                                break;
                            }
                        }
                    // Same guard as for TPDO1, using tpdo2MappingDone for the TPDO2 mapping.
                    case nameof(CANDeviceViewModel.TPDO2MappingObject1):
                    case nameof(CANDeviceViewModel.TPDO2MappingObject2):
                    case nameof(CANDeviceViewModel.TPDO2MappingObject3):
                    case nameof(CANDeviceViewModel.TPDO2MappingObject4):
                        {
                            if (tpdo2MappingDone)
                            {
                                break;
                            }
                            else
                            {
                                tpdo2MappingDone = true;
                                this.SetTPDO2Mapping();
                                scanNodes = true;
                                break;
                            }
                        }
                    // Restore replaces every setting on the node, so no store is sent afterwards.
                    // Other differences in the same list are still written first or after,
                    // depending on their order in Variances.
                    case nameof(DI_CANDeviceViewModel.RestoreDefaults):
                        this.RestoreAllParameters();
                        scanNodes = true;
                        writeParameters = false;
                        break;
                }
            }


            // The store runs after every write, so all the changes from this save are kept
            // together. It is followed by a reset so the node takes them on.
            if (writeParameters)
            {
                this.WriteSave();
            }

            // The reset goes to the node id the device had before the save. After a node-id change
            // it is still sent to the old id.
            this.SetMode(NMTCommand.ResetNode);


            // The rescan runs last, after the reset, so it finds the node at whatever id, baudrate
            // and PDO layout it came back with.
            if (scanNodes)
            {
                this.ExecuteScanNodes(null);
            }
        }

        /// <summary>
        /// Writing runs off the UI thread so the timer keeps updating. Busy disables Save and
        /// Cancel until it ends.
        /// </summary>
        public async void ExecuteSave(object parameter)
        {
            // Set on the UI thread before the worker starts, so Save and Cancel are disabled at
            // once.
            this.Busy = true;

            // SaveChanges blocks for its sleeps and SDO writes. Running it through Task.Run keeps
            // the dispatcher free, so timer ticks go on during the save.
            await Task.Run(() =>
            {
                this.SaveChanges();
            });

            // Runs after the await, back on the UI thread, once the whole save, including any
            // rescan, has finished.
            this.Busy = false;
        }

        /// <summary>
        /// Throws away the edits by cloning the live device again. The EditDevice setter then
        /// recomputes Variances against the fresh copy.
        /// </summary>
        public void ExecuteCancel(object parameter)
        {
            if (this.SelectedDevice != null)
            {
                this.EditDevice = this.SelectedDevice.Clone();
            }
        }

        /// <summary>
        /// Busy is cleared even when the user answers No.
        /// </summary>
        public async void ExecuteRestoreDefaults(object parameter)
        {
            // The confirmation is shown on the UI thread before any work starts. Answering No
            // sends nothing.
            if (MessageBoxResult.Yes == MessageBox.Show("Restore customer defaults?", "DIS Configurator", MessageBoxButton.YesNo))
            {
                this.Busy = true;
                // Restore, reset and rescan run in this order on a worker thread.
                // RestoreAllParameters alone waits 1 s, and the scan waits another second before
                // it probes.
                await Task.Run(() => 
                {
                    this.RestoreAllParameters();
                    this.SetMode(NMTCommand.ResetNode);
                    this.ExecuteScanNodes(null);
                });
            }
            this.Busy = false;
        }

        /// <summary>
        /// Does nothing without a selected baudrate. Otherwise it drops the found devices and the
        /// selection, then reopens the bus at that rate.
        /// </summary>
        public void InitCAN()
        {
            // Without a known baudrate this is a no-op, so callers must set or detect
            // SelectedBaudrate first. ExecuteScanNodes does this.
            if (this.SelectedBaudrate.HasValue)
            {
                CANHandler.Instance.ClearFoundDevices();
                // Clearing the selection also clears EditDevice and turns off IsItemSelected,
                // which disables the commands that need a selected node.
                this.SelectedDevice = null;

                CANHandler.Instance.Uninitialize();
                // The bus is opened in normal mode with the DIS baudrate converted to the
                // adapter's value.
                CANHandler.Instance.Initialize(CANUtils.DISToPCANBaudrate(this.SelectedBaudrate), TPCANMode.Normal, true);
                // Short pause so the adapter is ready before the first frames are sent.
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Closes the bus without touching the device list or the selection.
        /// </summary>
        public void DeinitCAN()
        {
            CANHandler.Instance.Uninitialize();
        }

        /// <summary>
        /// Writes the edited transmission type as a 1-byte value to the selected node's TPDO1
        /// parameter object. Like the other writers, it pauses 50 ms so that chained writes in
        /// SaveChanges do not go out back to back.
        /// </summary>
        public void SetTPDO1TransmissionType()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1, BaseCANDevice.od_subindex_tpdo1_transmission_type, (int)EditDevice.TPDO1TransmissionType, 0x01, true);
            System.Threading.Thread.Sleep(50);
        }
        /// <summary>
        /// Same as the TPDO1 version, but on the TPDO2 parameter object.
        /// </summary>
        public void SetTPDO2TransmissionType()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2, BaseCANDevice.od_subindex_tpdo2_transmission_type, (int)EditDevice.TPDO2TransmissionType, 0x01, true);
            System.Threading.Thread.Sleep(50);
        }
        /// <summary>
        /// The type check is on SelectedDevice, but the value comes from EditDevice, which is a
        /// clone of it. The pause runs even when nothing is sent.
        /// </summary>
        public void SetTerminationResistor()
        {
            if (this.SelectedDevice is DI_CANDeviceViewModel)
            {
                var d = (DI_CANDeviceViewModel)this.EditDevice;
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_termination_resistor, DI_CANDevice.od_subindex_termination_resistor, (int)d.TerminationResistor, 0x01, true);
            }
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Written as 1 byte. SaveChanges sets scanNodes for this change, so the node list is
        /// rebuilt after the reset.
        /// </summary>
        public void SetFunctionMode()
        {
            if (this.SelectedDevice is DI_CANDeviceViewModel)
            {
                var d = (DI_CANDeviceViewModel)this.EditDevice;
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_function_mode, DI_CANDevice.od_subindex_function_mode, (int)d.FunctionMode, 0x01, true);
            }
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Profile settings live at one object per profile, 0x3021 plus the profile number. For
        /// example, profile 3 is object 0x3024. The output filter is sub 6 and is 2 bytes wide.
        /// </summary>
        public void SetOutputFilter(int profile, uint value)
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, (uint)(DI_CANDevice.od_index_specific_application_profile_0 + profile), DI_CANDevice.od_subindex_specific_application_profile_OUTPUT_FILTER, (int)value, 0x02, true);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Moving-average values are 1 byte, at sub 7 for TPDO1 and sub 8 for TPDO2.
        /// </summary>
        public void SetTPDOMovingAverage(int profile, byte subIndex, byte value)
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, (uint)(DI_CANDevice.od_index_specific_application_profile_0 + profile), subIndex, value, 0x01, true);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Only a DI device gets the write. A base or QG65 view model still takes the 50 ms pause.
        /// </summary>
        public void SetApplicationProfile()
        {
            if (this.SelectedDevice is DI_CANDeviceViewModel)
            {
                var d = (DI_CANDeviceViewModel)this.EditDevice;
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_application_profile, DI_CANDevice.od_subindex_application_profile, (int)d.ApplicationProfile, 0x01, true);
            }
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Event time is written 2 bytes wide, unlike the 1-byte transmission type at the same TPDO
        /// object.
        /// </summary>
        public void SetTPDO1EventTime()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1, BaseCANDevice.od_subindex_tpdo1_event_time, (int)this.EditDevice.TPDO1EventTime, 0x02, true);
            System.Threading.Thread.Sleep(50);
        }
        /// <summary>
        /// Same as SetTPDO1EventTime, but on the TPDO2 parameter object.
        /// </summary>
        public void SetTPDO2EventTime()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2, BaseCANDevice.od_subindex_tpdo2_event_time, (int)this.EditDevice.TPDO2EventTime, 0x02, true);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Called at most once per save, through the tpdo1MappingDone guard, whenever any of the
        /// four TPDO1 mapping entries differs.
        /// </summary>
        public void SetTPDO1Mapping()
        {
            // The first write sets bit 31 of the COB-ID so the PDO is disabled while its mapping
            // is rewritten.
            uint cob_id = this.EditDevice.TPDO1CobId | CANDeviceViewModel.cobid_invalid_bit;
            // Worked cases: with all four entries non-zero the count stays 4, with all four zero
            // it drops to 0, and with entries A, B, 0, 0 it ends at 2.
            byte mapCnt = 4;
            // Counts the used entries from the end. The count stops at the first non-zero entry
            // seen from entry 4, so a gap is still counted. For example, entries 1=A, 2=0, 3=B,
            // 4=0 give a count of 3.
            if (this.EditDevice.TPDO1MappingObject4 == 0)
            {
                mapCnt--;
                if (this.EditDevice.TPDO1MappingObject3 == 0)
                {
                    mapCnt--;
                    if (this.EditDevice.TPDO1MappingObject2 == 0)
                    {
                        mapCnt--;
                        if (this.EditDevice.TPDO1MappingObject1 == 0)
                        {
                            mapCnt--;
                        }
                    }
                }
            }


            // The order matters: disable the PDO, set the mapping count to 0, write the four
            // entries, set the real count, then write the COB-ID from EditDevice. That last write
            // enables or disables the PDO as TPDO1Enabled chose.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1, BaseCANDevice.od_subindex_tpdo1_cobid, (int)cob_id, 0x04, true);
            System.Threading.Thread.Sleep(50);

            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1_mapping, BaseCANDevice.od_subindex_tpdo1_mapping_no_of_entries, 0, 0x01, true);
            System.Threading.Thread.Sleep(50);

            // All four entries are written, zeros included, so unused slots on the node are
            // overwritten with the edited zeros.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1_mapping, BaseCANDevice.od_subindex_tpdo1_mapping_object1, (int)this.EditDevice.TPDO1MappingObject1, 0x04, true);
            System.Threading.Thread.Sleep(50);
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1_mapping, BaseCANDevice.od_subindex_tpdo1_mapping_object2, (int)this.EditDevice.TPDO1MappingObject2, 0x04, true);
            System.Threading.Thread.Sleep(50);
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1_mapping, BaseCANDevice.od_subindex_tpdo1_mapping_object3, (int)this.EditDevice.TPDO1MappingObject3, 0x04, true);
            System.Threading.Thread.Sleep(50);
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1_mapping, BaseCANDevice.od_subindex_tpdo1_mapping_object4, (int)this.EditDevice.TPDO1MappingObject4, 0x04, true);
            System.Threading.Thread.Sleep(50);

            // Writing the count last activates the new mapping. Until then the node sees count 0
            // and maps nothing.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1_mapping, BaseCANDevice.od_subindex_tpdo1_mapping_no_of_entries, mapCnt, 0x01, true);
            System.Threading.Thread.Sleep(50);

            //(de)activate pdo
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo1, BaseCANDevice.od_subindex_tpdo1_cobid, (int)this.EditDevice.TPDO1CobId, 0x04, true);
            System.Threading.Thread.Sleep(50);
        }
        /// <summary>
        /// Called at most once per save, through the tpdo2MappingDone guard.
        /// </summary>
        public void SetTPDO2Mapping()
        {
            // Same sequence as SetTPDO1Mapping, but on objects 0x1801 and 0x1A01.
            uint cob_id = this.EditDevice.TPDO2CobId | CANDeviceViewModel.cobid_invalid_bit;
            byte mapCnt = 4;
            // Same end-first count as for TPDO1. For example, entries 0, 0, 0, C give 4.
            if (this.EditDevice.TPDO2MappingObject4 == 0)
            {
                mapCnt--;
                if (this.EditDevice.TPDO2MappingObject3 == 0)
                {
                    mapCnt--;
                    if (this.EditDevice.TPDO2MappingObject2 == 0)
                    {
                        mapCnt--;
                        if (this.EditDevice.TPDO2MappingObject1 == 0)
                        {
                            mapCnt--;
                        }
                    }
                }
            }


            // cob_id here has the invalid bit set, so TPDO2 is disabled while its mapping is
            // replaced.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2, BaseCANDevice.od_subindex_tpdo2_cobid, (int)cob_id, 0x04, true);
            System.Threading.Thread.Sleep(50);

            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2_mapping, BaseCANDevice.od_subindex_tpdo2_mapping_no_of_entries, 0, 0x01, true);
            System.Threading.Thread.Sleep(50);

            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2_mapping, BaseCANDevice.od_subindex_tpdo2_mapping_object1, (int)this.EditDevice.TPDO2MappingObject1, 0x04, true);
            System.Threading.Thread.Sleep(50);
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2_mapping, BaseCANDevice.od_subindex_tpdo2_mapping_object2, (int)this.EditDevice.TPDO2MappingObject2, 0x04, true);
            System.Threading.Thread.Sleep(50);
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2_mapping, BaseCANDevice.od_subindex_tpdo2_mapping_object3, (int)this.EditDevice.TPDO2MappingObject3, 0x04, true);
            System.Threading.Thread.Sleep(50);
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2_mapping, BaseCANDevice.od_subindex_tpdo2_mapping_object4, (int)this.EditDevice.TPDO2MappingObject4, 0x04, true);
            System.Threading.Thread.Sleep(50);

            // The real count is written only after all four entries, matching the TPDO1 order.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2_mapping, BaseCANDevice.od_subindex_tpdo2_mapping_no_of_entries, mapCnt, 0x01, true);
            System.Threading.Thread.Sleep(50);

            //(de)activate pdo
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_tpdo2, BaseCANDevice.od_subindex_tpdo2_cobid, (int)this.EditDevice.TPDO2CobId, 0x04, true);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// SelectedBaudrate is switched to the new rate before the write. Because scanNodes is set,
        /// the later rescan reopens the bus at the rate the node will use after reset.
        /// </summary>
        public void SetBaudrate()
        {
            if (this.SelectedDevice is DI_CANDeviceViewModel)
            {
                var d = (DI_CANDeviceViewModel)this.EditDevice;
                var baudrate = d.Baudrate;
                this.SelectedBaudrate = d.Baudrate;
                logger.Info(string.Format("setting new baudrate: {0}", baudrate));
                // The enum is cast to a byte and sent to the node's current id at the current bus
                // rate. The store and reset later in SaveChanges follow at that same rate.
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_baudrate, BaseCANDevice.od_subindex_baudrate, (byte)baudrate, 0x01, true);
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Always true, so a scan can be started at any time, including while a save is running.
        /// </summary>
        public bool CanScanNodes()
        {
            return true;
        }

        /// <summary>
        /// Runs on a worker thread during a save or restore. If no baudrate is known, it is
        /// detected first, then the bus is reopened and the list is emptied.
        /// </summary>
        public void ExecuteScanNodes(object parameter)
        {
            // Detection runs only when no baudrate is set, for example after
            // ExecuteAutoDetectBaudrate has cleared it.
            if (!this.SelectedBaudrate.HasValue)
            {
                this.ExecuteDetectBaudrate(parameter);
            }

            // InitCAN empties FoundDevices and clears the selection before reopening the bus, so
            // only nodes that answer this scan come back.
            this.InitCAN();
            // The device list is cleared on the next timer tick, so the clear happens on the UI
            // thread rather than here.
            this.ClearViewModels = true;
            // Waits one second so the tick clears the old list before the new replies arrive.
            System.Threading.Thread.Sleep(1000);

            // Sends an SDO read of object 0x1000 to every valid node id from 1 to 127. Nodes that
            // answer appear in FoundDevices.
            for (byte i = 0x01; i <= 0x7F; i++)
            {
                //NodeID            
                CANHandler.Instance.SDOMessage(i, BaseCANDevice.od_index_device_type, BaseCANDevice.od_subindex_device_type, false);
            }


        }

        /// <summary>
        /// The NMT command goes to the selected node only. SaveChanges and the restore path use it
        /// with ResetNode.
        /// </summary>
        public void SetMode(NMTCommand value)
        {
            CANHandler.Instance.NetworkManagement(this.SelectedDevice.NodeId, value);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Written 4 bytes wide. It and the other communication writers below pause 100 ms rather
        /// than 50 ms.
        /// </summary>
        public void SetStartupBehaviour()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_startup_behaviour, BaseCANDevice.od_subindex_startup_behaviour, (int)this.EditDevice.StartupBehaviour, 0x04, true);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Communication and manufacturer error behaviour share one object index and differ only in
        /// subindex. Each is a 1-byte write.
        /// </summary>
        public void SetCommunicationErrorBehaviour()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_error_behaviour, BaseCANDevice.od_subindex_error_behaviour_communication_error, (int)this.EditDevice.CommunicationErrorBehaviour, 0x01, true);
            System.Threading.Thread.Sleep(100);
        }

        public void SetManufacturerErrorBehaviour()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_error_behaviour, BaseCANDevice.od_subindex_error_behaviour_manufacturer_error, (int)this.EditDevice.ManufacturerErrorBehaviour, 0x01, true);
            System.Threading.Thread.Sleep(100);
        }
        /// <summary>
        /// Written 2 bytes wide. After the reset, the heartbeat age checks in MapCANDeviceNodeData
        /// depend on the new interval.
        /// </summary>
        public void SetHeartbeatTime()
        {
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_heartbeat_time, BaseCANDevice.od_subindex_heartbeat_time, (int)this.EditDevice.HeartbeatTime, 0x02, true);
            System.Threading.Thread.Sleep(100);
        }
        /// <summary>
        /// The write goes to the old id, SelectedDevice.NodeId, and carries the new id from
        /// EditDevice as one byte.
        /// </summary>
        public void ChangeNodeId()
        {
            // X2 formats the id as two hex digits. For example, node 10 is logged as 0A.
            logger.Info(string.Format("setting new  node id: {0:X2}", EditDevice.NodeId));
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_node_id, BaseCANDevice.od_subindex_node_id, this.EditDevice.NodeId, 0x01, true);
            System.Threading.Thread.Sleep(50);
        }
        private void ChangeInverseLongitudinal()
        {
            if (this.SelectedDevice is DI_CANDeviceViewModel)
            {
                var d = (DI_CANDeviceViewModel)this.EditDevice;
                // Bit 0 of the operating parameter is the inversion bit. OR with 0x01 sets it, and
                // AND with 0xFE clears it while keeping bits 1 to 7.
                if (d.InverseLongitudinal == Inversion.Enabled)
                {
                    //OperatingParameterLongitudinal Inversion bit
                    CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_longitudinal_operating_parameter, DI_CANDevice.od_subindex_longitudinal_operating_parameter, d.OperatingParameterLongitudinal | 0x01, 0x01, true);
                }
                else
                {
                    CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_longitudinal_operating_parameter, DI_CANDevice.od_subindex_longitudinal_operating_parameter, d.OperatingParameterLongitudinal & 0xfe, 0x01, true);
                }
            }
            System.Threading.Thread.Sleep(50);
        }

        private void ChangeInverseLateral()
        {
            if (this.SelectedDevice is DI_CANDeviceViewModel)
            {
                var d = (DI_CANDeviceViewModel)this.EditDevice;
                // For example, an operating parameter of 0x06 is sent as 0x07 when inversion is
                // enabled, and 0x07 is sent as 0x06 when it is disabled.
                if (d.InverseLateral == Inversion.Enabled)
                {
                    //OperatingParameterLateral Inversion bit
                    CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_lateral_operating_parameter, DI_CANDevice.od_subindex_lateral_operating_parameter, d.OperatingParameterLateral | 0x01, 0x01, true);
                }
                else
                {
                    CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_lateral_operating_parameter, DI_CANDevice.od_subindex_lateral_operating_parameter, d.OperatingParameterLateral & 0xfe, 0x01, true);
                }
            }
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Profile values are signed bytes at subs 1, 2, 3 and 5 of object 0x3021 plus the profile
        /// number.
        /// </summary>
        private void ChangeProfileValue(int profile, byte subindex, sbyte value)
        {
            // The sbyte keeps its sign when it is widened to int, so -5 is passed as -5.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, (uint)(DI_CANDevice.od_index_specific_application_profile_0 + profile), subindex, value, 0x01, true);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// index and subIndex pick the TPDO's COB-ID entry, bit is the invalid bit, and mask
        /// carries the edited COB-ID, so only the invalid bit can change.
        /// </summary>
        private void ChangeTPDOEnabled(uint index, byte subIndex, uint bit, uint mask, bool value)
        {
            // For example, with a mask of 0x00000181: enabled sends 0x00000181, and disabled sends
            // 0x80000181.
            if (value)
            {
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, index, subIndex, (int)(mask & ~bit), 0x04, true);
            }
            else
            {
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, index, subIndex, (int)(mask | bit), 0x04, true);
            }
            System.Threading.Thread.Sleep(50);
        }
        /// <summary>
        /// mask is the edited 32-bit mask at the time of the call and bit is the one flag to set or
        /// clear. The whole 4-byte result is written at once.
        /// </summary>
        private void ChangeManufacturerStatusRegisterMask(uint bit, uint mask, bool value)
        {
            // For example, a mask of 0x00000003 with bit 0x04 set gives 0x00000007. With bit 0x02
            // cleared it gives 0x00000001.
            if (value)
            {
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_manufacturer_status_register_mask, DI_CANDevice.od_subindex_manufacturer_status_register_mask, (int)(mask | bit), 0x04, true);
            }
            else
            {
                CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, DI_CANDevice.od_index_manufacturer_status_register_mask, DI_CANDevice.od_subindex_manufacturer_status_register_mask, (int)(mask & ~bit), 0x04, true);
            }
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Called from SaveChanges and from ExecuteRestoreDefaults. Both follow it with a reset and
        /// a rescan.
        /// </summary>
        protected void RestoreAllParameters()
        {
            // Writes the restore-defaults command to object 0x1011 sub 1 as one 4-byte value. The
            // node reloads defaults and reboots, which is why the caller sends no store afterwards
            // (writeParameters is false) and rescans the bus.
            CANHandler.Instance.SDOMessage(this.SelectedDevice.NodeId, BaseCANDevice.od_index_restore_parameters, BaseCANDevice.od_subindex_restore_parameters_restore_all, 0x64616F6C, 0x04, true);
            //wait there save and send boot
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Has no pause of its own. In SaveChanges, the SetMode call that follows supplies the next
        /// 50 ms wait.
        /// </summary>
        public void WriteSave()
        {
            CANHandler.Instance.StoreAllParameters(this.SelectedDevice.NodeId);
        }

        /// <summary>
        /// NMT commands need a selected node, since they are addressed to its id.
        /// </summary>
        public bool CanNMTState()
        {
            return this.IsItemSelected;
        }

        public void ExecuteNMTState(object parameter)
        {
            // The command parameter must be a boxed NMTCommand. A value of another type fails the
            // cast, and null fails to unbox.
            NMTCommand value = (NMTCommand)parameter;
            CANHandler.Instance.NetworkManagement(SelectedDevice.NodeId, value);
        }

        /// <summary>
        /// Always true. With no devices, or only empty histories, the clipboard gets a single empty
        /// header line.
        /// </summary>
        public bool CanCopyData()
        {
            return true;
        }

        /// <summary>
        /// Adds a column of history values per series, separated by tabs, with a header "Node : id
        /// - description". Empty series add no column.
        /// </summary>
        private void AddSeriesToCopyData(CANDeviceViewModel node,string description,ref string descriptionLine, List<string> lines,ObservableCollection<decimal> series)
        {
            // Tab-separated values, so the copied block splits into columns when pasted into a
            // spreadsheet.
            var separator = "\t";
            if (series.Count>0)
            {
                // Only the first header gets no leading tab, because descriptionLine is shared by
                // reference across all calls.
                if (descriptionLine!=string.Empty)
                {
                    descriptionLine = descriptionLine + separator;
                }
                // For example, node 5 with longitudinal values 1.2, 1.3 and lateral value 0.4
                // gives the header "Node : 05 - Longitudinal", a tab, and "Node : 05 - Lateral".
                // The value rows become "1.2", a tab and "0.4" on the first row, and "1.3" alone
                // on the second.
                descriptionLine = descriptionLine + $"Node : {node.NodeId:X2} - {description}";
               
                // Every value of each series is copied. Longer series add rows; shorter ones
                // leave later rows without that column, which shifts columns.
                for (int i = 0; i < series.Count; i++)
                {
                    // Rows that already exist get a tab and the new value appended. Rows beyond
                    // the current count are started with the value alone, without a leading tab.
                    if (lines.Count>i)
                    {
                        lines[i] = lines[i] + separator + series[i].ToString();
                    }
                    else
                    {
                        lines.Add(series[i].ToString());
                    }
                }                
            }
        }

        public void ExecuteCopyData(object parameter)
        {
            var lines = new List<string>();           
            var descriptionLine = string.Empty;
            
            // Longitudinal is added before lateral for each node, and nodes are taken in Devices
            // order, so columns follow that order.
            foreach (var node in Devices)
            {
                AddSeriesToCopyData(node, "Longitudinal", ref descriptionLine, lines, node.HistorySlopeLongitudinal);
                AddSeriesToCopyData(node, "Lateral", ref descriptionLine, lines, node.HistorySlopeLateral);               
            }
            // The header row goes first, above the value rows.
            lines.Insert(0, descriptionLine);           

            // Rows are joined with the platform newline. Called from the command on the UI thread,
            // where the clipboard can be used.
            Clipboard.SetText(string.Join( Environment.NewLine, lines.ToArray()));
        }

        /// <summary>
        /// Stops the timer before closing the bus, so no tick polls an uninitialised handler.
        /// </summary>
        public void OnClosing()
        {
            // This is the only place the timer is stopped.
            this.dispatcherTimer.Stop();
            CANHandler.Instance.Uninitialize();
        }
    }
}
