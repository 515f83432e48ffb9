/*
 * Models a CANopen node reached through the Peak.Can.Basic types. It keeps a catalogue of
 * object-dictionary entries, sends SDO reads and writes through the shared CANHandler, and caches
 * every reply in RegisterData under a key built from index and subindex. Typed properties such as
 * DeviceType, SerialNo and the TPDO settings read back from that cache, so they return zero or an
 * empty string until a reply for that entry has been handled. Incoming TPDO1 frames are decoded
 * into longitudinal and lateral slopes: the TPDO1 mapping entries locate each value in the frame,
 * and per-node options loaded from a JSON file adjust it. A measurement runs from BeginMeasure,
 * which clears stored frames and starts collecting, to EndMeasure, which stops collecting and
 * converts each stored frame; Configure writes settings by SDO and then stores them on the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorlarel.Shared;
using Dorlarel.UI.General;
using NLog;
using Peak.Can.Basic;

namespace Dorlarel.Communication.CAN.Devices
{
    /// <summary>
    /// Basis device, which is overwritten by the specific device (like the dis-inclinometer)
    /// </summary>
    public class BaseCANDevice : Device, INodeSupport
    {
        /// <summary>
        /// Node id a device has until NodeId is assigned; the NodeId backing field starts with it.
        /// </summary>
        public const byte unknown_node = 0xFF;

        public const uint device_type_unknown = 0X00000000;
        public const uint device_type_dis_inclino_dynamic_c1 = 0X0101019A;
        public const uint device_type_dis_inclino_dynamic_c2 = 0X0102019A;
        public const uint device_type_dis_inclino_dynamic_c1_no_profile = 0X1010000;
        public const uint device_type_dis_inclino_dynamic_c2_no_profile = 0X1020000;
        public const uint device_type_dis_qg65 = 0X00040191;
        public const uint device_type_posital_dynamic = 0X0004019A;



        /// <summary>
        /// Object-dictionary indices and subindices used below. Each pair is combined by
        /// CreateMultiplexorKey into the RegisterData key and matched against the Index and
        /// SubIndex of entries in Objects.
        /// </summary>
        public const UInt32 od_index_device_type = 0x1000;
        public const Byte od_subindex_device_type = 0x00;

        public const UInt32 od_index_error_register = 0x1001;
        public const Byte od_subindex_error_register = 0x00;

        public const UInt32 od_index_manufacturer_status_register = 0x1002;
        public const Byte od_subindex_manufacturer_status_register = 0x00;

        public const UInt32 od_index_manufacturer_device_name = 0x1008;
        public const Byte od_subindex_manufacturer_device_name = 0x00;

        public const UInt32 od_index_manufacturer_hardware_version = 0x1009;
        public const Byte od_subindex_manufacturer_hardware_version = 0x00;

        public const UInt32 od_index_manufacturer_software_version = 0x100A;
        public const Byte od_subindex_manufacturer_software_version = 0x00;

        public const UInt32 od_index_store_parameters = 0x1010;
        public const Byte od_subindex_store_parameters_save_all = 0x01;
        public const Byte od_subindex_store_parameters_save_communication = 0x02;

        public const UInt32 od_index_restore_parameters = 0x1011;
        public const Byte od_subindex_restore_parameters_restore_all = 0x01;

        public const UInt32 od_index_high_resolution_timestamp = 0x1013;
        public const Byte od_subindex_high_resolution_timestamp = 0x00;

        public const UInt32 od_index_heartbeat_time = 0x1017;
        public const Byte od_subindex_heartbeat_time = 0x00;

        public const UInt32 od_index_identity = 0x1018;
        public const Byte od_subindex_identity_vendor_code = 0x01;
        public const Byte od_subindex_identity_product_code = 0x02;
        public const Byte od_subindex_identity_revision_number = 0x03;
        public const Byte od_subindex_identity_serial_no = 0x04;

        public const UInt32 od_index_verify_configuration = 0x1020;
        public const Byte od_subindex_verify_configuration_date = 0x01;
        public const Byte od_subindex_verify_configuration_time = 0x02;

        public const UInt32 od_index_error_behaviour = 0x1029;
        public const Byte od_subindex_error_behaviour_communication_error = 0x01;
        public const Byte od_subindex_error_behaviour_manufacturer_error = 0x02;

        public const UInt32 od_index_tpdo1 = 0x1800;
        public const Byte od_subindex_tpdo1_cobid = 0x01;
        public const Byte od_subindex_tpdo1_transmission_type = 0x02;
        public const Byte od_subindex_tpdo1_inhibit_time = 0x03;
        public const Byte od_subindex_tpdo1_event_time = 0x05;

        public const UInt32 od_index_tpdo2 = 0x1801;
        public const Byte od_subindex_tpdo2_cobid = 0x01;
        public const Byte od_subindex_tpdo2_transmission_type = 0x02;
        public const Byte od_subindex_tpdo2_inhibit_time = 0x03;
        public const Byte od_subindex_tpdo2_event_time = 0x05;

        public const UInt32 od_index_tpdo1_mapping = 0x1A00;
        public const Byte od_subindex_tpdo1_mapping_no_of_entries = 0x00;
        public const Byte od_subindex_tpdo1_mapping_object1 = 0x01;
        public const Byte od_subindex_tpdo1_mapping_object2 = 0x02;
        public const Byte od_subindex_tpdo1_mapping_object3 = 0x03;
        public const Byte od_subindex_tpdo1_mapping_object4 = 0x04;

        public const UInt32 od_index_tpdo2_mapping = 0x1A01;
        public const Byte od_subindex_tpdo2_mapping_no_of_entries = 0x00;
        public const Byte od_subindex_tpdo2_mapping_object1 = 0x01;
        public const Byte od_subindex_tpdo2_mapping_object2 = 0x02;
        public const Byte od_subindex_tpdo2_mapping_object3 = 0x03;
        public const Byte od_subindex_tpdo2_mapping_object4 = 0x04;

        public const UInt32 od_index_startup_behaviour = 0x1F80;
        public const Byte od_subindex_startup_behaviour = 0x00;

        public const UInt32 od_index_node_id = 0x3000;
        public const Byte od_subindex_node_id = 0x00;

        public const UInt32 od_index_baudrate = 0x3001;
        public const Byte od_subindex_baudrate = 0x00;

        /// <summary>
        /// The handler comes from CANHandler.Instance, so every device in the process shares it and
        /// sends through the same connection.
        /// </summary>
        protected CANHandler comm = CANHandler.Instance;

        /// <summary>
        /// Set by BeginMeasure and cleared by EndMeasure; while it is true, HandleTPDO1Message
        /// appends each TPDO1 frame to datapoints.
        /// </summary>
        protected bool measuring;

        /// <summary>
        /// True only while HandleTPDO1Message is appending a frame; EndMeasure polls it so it does
        /// not read datapoints while a frame is still being added.
        /// </summary>
        protected bool handlingMeasurement;

        /// <summary>
        /// Scratch holder for the frame being stored; HandleTPDO1Message sets it and resets it to
        /// null once the frame is in datapoints.
        /// </summary>
        protected byte[][] data;

        /// <summary>
        /// One entry per TPDO1 frame received while measuring; each entry is an array holding one
        /// copy of the frame's data bytes, which HandleData reads as item[0].
        /// </summary>
        protected List<byte[][]> datapoints = new List<byte[][]>();

        protected byte sampleSequence;

        /// <summary>
        /// Cache of the last value read for each entry, keyed by CreateMultiplexorKey. Expedited
        /// SDO replies and DeviceType store a uint, segmented replies store the byte array from
        /// SDOdata, so readers must check the type before casting.
        /// </summary>
        public Dictionary<UInt32, object> RegisterData = new Dictionary<uint, object>();

        /// <summary>
        /// Catalogue of known entries. SDO handling, Configure and AddToSubList look entries up
        /// here by index and subindex, and an entry missing from this list is simply skipped by
        /// those lookups.
        /// </summary>
        public List<CANObject> Objects = new List<CANObject>();

        /// <summary>
        /// Cleared by Connect, Disconnect and both reply handlers.
        /// </summary>
        public bool waitingForSDOAnswer = false;

        public UInt32 lastSDOIndex = 0x0000;

        /// <summary>
        /// Payload of a segmented transfer. It must be filled, together with od_indexSegmented and
        /// od_subindexSegmented, before HandleTSDOMessageSegmented is called, because that method
        /// reads all three.
        /// </summary>
        public Byte[] SDOdata;

        public UInt32 od_indexSegmented;

        public Byte od_subindexSegmented;

        /// <summary>
        /// Day zero for the configuration date: WriteConfigurationTimestamp counts days from it and
        /// ConfigurationTimeStamp adds the stored day count back onto it.
        /// </summary>
        public static DateTime PrincipalDate = new DateTime(1984, 1, 1);

        public UInt32 pos = 0;

        public UInt32 sdoError = 0;


        /// <summary>
        /// Marker in the slope start fields meaning that no TPDO1 mapping entry matched a slope
        /// object.
        /// </summary>
        private const int INDEX_NOT_FOUND = -1;
        /// <summary>
        /// Catalogue entries for the two slopes, chosen by FindSlopeIndices. CalculateSlopeValue
        /// reads their DataType to decide signed or unsigned decoding.
        /// </summary>
        private CANObject LongitudinalObject;
        private CANObject LateralObject;


        /// <summary>
        /// Registers the base catalogue every device shares; subclasses can add more entries to
        /// Objects after this runs. The string entries are given size 0, so Configure would write
        /// them with a byte count of 0.
        /// </summary>
        public BaseCANDevice()
        {
            Objects.Add(new CANObject(0x0000, 0x00, DataType.Unsigned8, 0, "<none>", true));

            Objects.Add(new CANObject(od_index_identity, od_subindex_identity_product_code, DataType.Unsigned32, 32, "Product code", false, false, "Dorlarel.Shared.ProductCode"));
            Objects.Add(new CANObject(od_index_identity, od_subindex_identity_serial_no, DataType.Unsigned32, 32, "Serial no."));
            Objects.Add(new CANObject(od_index_identity, od_subindex_identity_revision_number, DataType.Unsigned32, 32, "Revision number", false,
                false, "X8"));
            Objects.Add(new CANObject(od_index_device_type, od_subindex_device_type, DataType.Unsigned32, 32, "Device type"));
            Objects.Add(new CANObject(od_index_startup_behaviour, od_subindex_startup_behaviour, DataType.Unsigned32, 32, "NMT startup behaviour", false, false, "Dorlarel.Shared.NMTStartupBehaviour"));
            Objects.Add(new CANObject(od_index_error_register, od_subindex_error_register, DataType.Unsigned8, 8, "Error register", true));
            Objects.Add(new CANObject(od_index_high_resolution_timestamp, od_subindex_high_resolution_timestamp, DataType.Unsigned32, 32,
                "High Resolution Timestamp", true, false));
            Objects.Add(new CANObject(od_index_manufacturer_status_register, od_subindex_manufacturer_status_register, DataType.Unsigned32, 32,
                "Manufacturer status register"));
            
            Objects.Add(new CANObject(od_index_manufacturer_device_name, od_subindex_manufacturer_device_name, DataType.String, 0,
                "Manufacturer device name"));

            Objects.Add(new CANObject(od_index_heartbeat_time, od_subindex_heartbeat_time, DataType.Unsigned16, 16,
                "Heartbeat time (ms)"));

            Objects.Add(new CANObject(od_index_error_behaviour, od_subindex_error_behaviour_communication_error, DataType.Unsigned8, 8,
                "Error behaviour - communication error"));
            Objects.Add(new CANObject(od_index_error_behaviour, od_subindex_error_behaviour_manufacturer_error, DataType.Unsigned8, 8,
                "Error behaviour - manufacturer error"));

            Objects.Add(new CANObject(od_index_manufacturer_hardware_version, od_subindex_manufacturer_hardware_version, DataType.String, 0,
                "Manufacturer hardware version"));
            Objects.Add(new CANObject(od_index_manufacturer_software_version, od_subindex_manufacturer_software_version, DataType.String, 0,
                "Manufacturer software version"));

            Objects.Add(new CANObject(od_index_store_parameters, od_subindex_store_parameters_save_all, DataType.Unsigned32, 32, "Store all parameters", false, false, "X8"));
            Objects.Add(new CANObject(od_index_store_parameters, od_subindex_store_parameters_save_communication, DataType.Unsigned32, 32, "Store communication parameters", false, false, "X8"));

            Objects.Add(new CANObject(od_index_tpdo1, od_subindex_tpdo1_cobid, DataType.Unsigned32, 32, "TPDO1 cobId", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo1, od_subindex_tpdo1_transmission_type, DataType.Unsigned8, 8, "TPDO1 transmission type", false, false, "Dorlarel.Shared.TransmissionType"));
            Objects.Add(new CANObject(od_index_tpdo1, od_subindex_tpdo1_inhibit_time, DataType.Unsigned16, 16, "TPDO1 inhibit time"));
            Objects.Add(new CANObject(od_index_tpdo1, od_subindex_tpdo1_event_time, DataType.Unsigned16, 16, "TPDO1 event time"));

            Objects.Add(new CANObject(od_index_tpdo2, od_subindex_tpdo2_cobid, DataType.Unsigned32, 32, "TPDO2 cobId", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo2, od_subindex_tpdo2_transmission_type, DataType.Unsigned8, 8, "TPDO2 transmission type", false, false, "Dorlarel.Shared.TransmissionType"));
            Objects.Add(new CANObject(od_index_tpdo2, od_subindex_tpdo2_inhibit_time, DataType.Unsigned16, 16, "TPDO2 inhibit time"));
            Objects.Add(new CANObject(od_index_tpdo2, od_subindex_tpdo2_event_time, DataType.Unsigned16, 16, "TPDO2 event time"));

            Objects.Add(new CANObject(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_no_of_entries, DataType.Unsigned8, 8, "TPDO1 mapping no. of entries"));
            Objects.Add(new CANObject(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object1, DataType.Unsigned32, 32, "TPDO1 mapping object1", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object2, DataType.Unsigned32, 32, "TPDO1 mapping object2", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object3, DataType.Unsigned32, 32, "TPDO1 mapping object3", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object4, DataType.Unsigned32, 32, "TPDO1 mapping object4", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_no_of_entries, DataType.Unsigned8, 8, "TPDO2 mapping no. of entries"));
            Objects.Add(new CANObject(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object1, DataType.Unsigned32, 32, "TPDO2 mapping object1", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object2, DataType.Unsigned32, 32, "TPDO2 mapping object2", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object3, DataType.Unsigned32, 32, "TPDO2 mapping object3", false, false, "X8"));
            Objects.Add(new CANObject(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object4, DataType.Unsigned32, 32, "TPDO2 mapping object4", false, false, "X8"));

            Objects.Add(new CANObject(od_index_node_id, od_subindex_node_id, DataType.Unsigned8, 8, "Node id", false, false, "X2"));
            Objects.Add(new CANObject(od_index_baudrate, od_subindex_baudrate, DataType.Unsigned8, 8, "Baudrate"));



        }

        /// <summary>
        /// Written to the log by EndMeasure.
        /// </summary>
        protected uint countMessages;

        /// <summary>
        /// Sends an SDO read to this node. Before sending, it clears DataReceived on the matching
        /// catalogue entry, if there is one. With wait false, the call is passed on to CANHandler
        /// with wait set to false.
        /// </summary>
        protected TPCANStatus SDOMessage(UInt32 index, Byte subIndex, bool wait = true)
        {
            CANObject lpDO = Objects.Where(x => x.Index == index && x.SubIndex == subIndex)
                .FirstOrDefault();
            if (lpDO != null)
            {
                lpDO.DataReceived = false;
            }
            return comm.SDOMessage(NodeId, index, subIndex, wait);
        }

        /// <summary>
        /// Sends an SDO write of the low size bytes of data to this node. The catalogue is not
        /// consulted, so the caller chooses the byte count, as Configure does from the object's
        /// Size.
        /// </summary>
        protected TPCANStatus SDOMessage(UInt32 index, Byte subIndex, Int32 data, byte size, bool wait = true)
        {
            return comm.SDOMessage(NodeId, index, subIndex, data, size, wait);
        }

        /// <summary>
        /// Both reads pass wait as false.
        /// </summary>
        public void RequestErrorStatusInfo()
        {
            SDOMessage(od_index_error_register, od_subindex_error_register, false);
            SDOMessage(od_index_manufacturer_status_register, od_subindex_manufacturer_status_register, false);
        }

        /// <summary>
        /// Reads the identity, version strings, configuration timestamp, heartbeat, error
        /// behaviour, startup behaviour, both TPDO setups, node id and baud rate. Replies land in
        /// RegisterData through HandleTSDOMessage or HandleTSDOMessageSegmented, and the typed
        /// properties then read them from there.
        /// </summary>
        public virtual void RequestInfo()
        {
            logger.Debug(string.Format("0x{0:X2} RequestInfo", this.NodeId));

            
             RequestErrorStatusInfo();

             SDOMessage(od_index_identity, od_subindex_identity_serial_no);
             SDOMessage(od_index_identity, od_subindex_identity_vendor_code);
             SDOMessage(od_index_identity, od_subindex_identity_product_code);
             SDOMessage(od_index_identity, od_subindex_identity_revision_number);
             SDOMessage(od_index_manufacturer_device_name, od_subindex_manufacturer_device_name);
             SDOMessage(od_index_manufacturer_hardware_version, od_subindex_manufacturer_hardware_version);
             SDOMessage(od_index_manufacturer_software_version, od_subindex_manufacturer_software_version);
             SDOMessage(od_index_verify_configuration, od_subindex_verify_configuration_date);
             SDOMessage(od_index_verify_configuration, od_subindex_verify_configuration_time);

             SDOMessage(od_index_heartbeat_time, od_subindex_heartbeat_time);
             SDOMessage(od_index_error_behaviour, od_subindex_error_behaviour_communication_error);
             SDOMessage(od_index_error_behaviour, od_subindex_error_behaviour_manufacturer_error);
             SDOMessage(od_index_startup_behaviour, od_subindex_startup_behaviour);
             SDOMessage(od_index_tpdo1, od_subindex_tpdo1_cobid);
             SDOMessage(od_index_tpdo1, od_subindex_tpdo1_transmission_type);
             SDOMessage(od_index_tpdo1, od_subindex_tpdo1_inhibit_time);
             SDOMessage(od_index_tpdo1, od_subindex_tpdo1_event_time);
             SDOMessage(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_no_of_entries);
             SDOMessage(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object1);
             SDOMessage(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object2);
             SDOMessage(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object3);
             SDOMessage(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object4);

             // These TPDO2 reads go straight to comm rather than through SDOMessage, so the
             // DataReceived flags of their catalogue entries are not reset first. TPDO2 inhibit
             // time is not in this list.
             comm.SDOMessage(this.NodeId, od_index_tpdo2, od_subindex_tpdo2_cobid);
             comm.SDOMessage(this.NodeId, od_index_tpdo2, od_subindex_tpdo2_transmission_type);
             comm.SDOMessage(this.NodeId, od_index_tpdo2, od_subindex_tpdo2_event_time);
             comm.SDOMessage(this.NodeId, od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_no_of_entries);
             comm.SDOMessage(this.NodeId, od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object1);
             comm.SDOMessage(this.NodeId, od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object2);
             comm.SDOMessage(this.NodeId, od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object3);
             comm.SDOMessage(this.NodeId, od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object4);

             SDOMessage(od_index_node_id, od_subindex_node_id);
             SDOMessage(od_index_baudrate, od_subindex_baudrate);
        }

        /// <summary>
        /// A new list of the catalogue entries flagged Mappable, built on every read; it is null
        /// only if Objects is null.
        /// </summary>
        public List<CANObject> MappableObjects
        {
            get
            {
                return Objects?.Where(x => x.Mappable).ToList();
            }
        }

        /// <summary>
        /// Registers this device with the shared handler and then reads the serial number. The
        /// reply is cached, which fills SerialNo.
        /// </summary>
        public override void Connect()
        {
            comm.HandleDevice(this);
            waitingForSDOAnswer = false;
            comm.SDOMessage(this.NodeId, od_index_identity, od_subindex_identity_serial_no);
        }

        /// <summary>
        /// Logs the text from ReadConfig before releasing the shared handler. Because the handler
        /// is the shared instance, Uninitialize acts on the connection every device uses.
        /// </summary>
        public override void Disconnect()
        {
            string logText = ReadConfig();
            logger.Info(logText);
            comm.Uninitialize();
            waitingForSDOAnswer = false;
        }

        /// <summary>
        /// Section header in EDS/DCF style, with the index as four hex digits and the subindex in
        /// decimal. For example, 0x1A00 with subindex 0x0A gives "[1A00sub10]".
        /// </summary>
        public static string CreateEDSKey(UInt32 index, Byte subIndex)
        {
            return String.Format("[{0:X4}sub{1}]", index, subIndex);
        }

        /// <summary>
        /// Index in the upper 16 bits, subindex in the low byte. For example, 0x1018 with subindex
        /// 4 gives 0x10180004.
        /// </summary>
        public static UInt32 CreateMultiplexorKey(UInt32 index, Byte subIndex)
        {
            return (index << 16) + subIndex;
        }

        /// <summary>
        /// Inverse of CreateMultiplexorKey for the subindex: 0x10180004 gives 4.
        /// </summary>
        public static Byte GetSubindexFromMultiplexor(UInt32 multiplexor)
        {
            return (Byte)(multiplexor & 0x000000ff);
        }

        /// <summary>
        /// Inverse of CreateMultiplexorKey for the index: 0x10180004 gives 0x1018.
        /// </summary>
        public static UInt32 GetIndexFromMultiplexor(UInt32 multiplexor)
        {
            return (multiplexor & 0xffff0000) >> 16;
        }

        /// <summary>
        /// Mode is stored for every value, but only Normal sends an NMT command (Operational).
        /// Other modes change nothing on the bus.
        /// </summary>
        public override void SwitchMode(DeviceMode mode)
        {
            Mode = mode;

            if(mode == DeviceMode.Normal)
            {
                comm.NetworkManagement(this.NodeId, NMTCommand.Operational);
            }

        }

        /// <summary>
        /// Drops trailing zero bytes; zeros inside the array stay. For example, {5,0,7,0,0} becomes
        /// {5,0,7}, and an array of only zeros becomes empty because FindLastIndex returns -1 and
        /// the array is resized to 0. Array.Resize gives a new array, so the caller's array is left
        /// as it was.
        /// </summary>
        public static byte[] TrimEnd(byte[] array)
        {
            int lastIndex = Array.FindLastIndex(array, b => b != 0);
            Array.Resize(ref array, lastIndex + 1);
            return array;
        }

        /// <summary>
        /// Decodes an expedited SDO reply: bytes 1 and 2 hold the index (low byte first), byte 3
        /// the subindex, and bytes 4 to 7 the value.
        /// </summary>
        public void HandleTSDOMessage(TPCANMsg msg)
        {
            waitingForSDOAnswer = false;

            // Bits 2 and 3 of the command byte count the value bytes that are not used. With 0x4F
            // the count is 3 and only DATA[4] is read; with 0x4B the count is 2 and DATA[4..5] are
            // read; with 0x43 the count is 0 and all four bytes are read.
            Byte unusedBytes = (Byte)((msg.DATA[0] & 0x0C) >> 2);
            UInt32 index = msg.DATA[1] + ((UInt32)msg.DATA[2] << 8);
            Byte subIndex = msg.DATA[3];
            UInt32 multiplexor = CreateMultiplexorKey(index, subIndex);

            // The value is built from the low byte up, so DATA[4] is its least significant byte.
            UInt32 data = msg.DATA[4];
            if (unusedBytes < 3)
            {
                data = data + ((UInt32)msg.DATA[5] << 8);
            }
            if (unusedBytes < 2)
            {
                data = data + ((UInt32)msg.DATA[6] << 16);
            }
            if (unusedBytes < 1)
            {
                data = data + ((UInt32)msg.DATA[7] << 24);
            }

            logger.Trace(String.Format("0x{0:X2} HandleTSDOMessage 0x{1:X4}::{2:X2}, unused bytes: {3}, data: 0x{4:X8}", this.NodeId, index, subIndex, unusedBytes, data));

            // The newest reply replaces any older value for the same key.
            if (RegisterData.ContainsKey(multiplexor))
            {
                RegisterData[multiplexor] = data;
            }
            else
            {
                RegisterData.Add(multiplexor, data);
            }

            // The catalogue entry also receives the value when one exists; replies for entries not
            // in the catalogue are only cached.
            CANObject lpDO = Objects.Where(x => x.Index == index && x.SubIndex == subIndex)
                .FirstOrDefault();
            if (lpDO != null)
            {
                lpDO.Data = data;
            }
        }

        /// <summary>
        /// Handle a response of a segmented SDO
        /// Register the content
        /// </summary>
        public void HandleTSDOMessageSegmented()
        {
            waitingForSDOAnswer = false;
            // The key comes from the segmented index fields, not from the frame, so those fields
            // must name the entry that was read. The value is cached as the byte array itself, so
            // GetRegisterData returns 0 for it while GetRegisterDataAsString decodes it.
            UInt32 multiplexorSegmented = CreateMultiplexorKey(this.od_indexSegmented, this.od_subindexSegmented);
            if (RegisterData.ContainsKey(multiplexorSegmented))
            {
                RegisterData[multiplexorSegmented] = this.SDOdata;
            }
            else
            {
                RegisterData.Add(multiplexorSegmented, this.SDOdata);
            }

            

            CANObject lpDO = Objects.Where(x => x.Index == od_indexSegmented && x.SubIndex == od_subindexSegmented)
                .FirstOrDefault();
            if (lpDO != null)
            {
                lpDO.Data = SDOdata;
                
            }
        }

        /// <summary>
        /// Latest slopes decoded from TPDO1 frames in Normal mode; they stay null until a frame
        /// holds a mapped slope.
        /// </summary>
        public decimal? SlopeLongitudinal { get; set; }
        public decimal? SlopeLateral { get; set; }

        /// <summary>
        /// Joins two bytes with the first argument as the high byte. For example, 0xFF and 0x38
        /// give 0xFF38, which as a short is -200.
        /// </summary>
        protected static short ConvertToShort(byte msb, byte lsb)
        {
            return (short)((msb << 8) + lsb);
        }

        /// <summary>
        /// Same byte order as ConvertToShort but unsigned: 0xFF and 0x38 give 65336.
        /// </summary>
        protected static ushort ConvertToUshort(byte msb, byte lsb)
        {
            return (ushort)((msb << 8) + lsb);
        }

        private enum Slope
        {
            Longitudinal,
            Lateral
        }

        /// <summary>
        /// The raw value is divided by 100, negated when Mounting is "inversed" in any letter case,
        /// and then the offset for that slope is added. For example, raw 1234 becomes 12.34; when
        /// inversed it becomes -12.34, and with a lateral offset of 0.5 it becomes -11.84. The sign
        /// change comes before the offset, so the offset is never negated.
        /// </summary>
        private decimal CalculateSlopeWithOptions(Slope slope, decimal value)
        {
            decimal calcValue = value/100;
            if (Options != null && Options.Mounting != null)
            {
                if (Options.Mounting.ToLower().Equals("inversed"))
                {
                    calcValue = -1 * calcValue;
                }
            }

            if (Options != null)
            {
                if (slope == Slope.Longitudinal)
                {
                    if (Options.LongitudinalOffset != null)
                    {
                        calcValue = calcValue + Options.LongitudinalOffset.Value;
                    }
                }

                if (Slope.Lateral == slope)
                {
                    if (Options.LateralOffset != null)
                    {
                        calcValue = calcValue + Options.LateralOffset.Value;
                    }
                }
            }

            return calcValue;
        }

        /// <summary>
        /// Reads two bytes starting at index, with the lower address as the low byte. They are
        /// decoded as unsigned when the object is Unsigned16 or when the options set DataTypeSlope
        /// to "unsigned"; otherwise they are decoded as a signed 16-bit value.
        /// </summary>
        private decimal CalculateSlopeValue(CANObject od, int index, byte[] data, Slope slope)
        {
            decimal value;

            bool forceUnsigned = od.DataType == DataType.Unsigned16;
            if (Options != null)
            {
                if (Options.DataTypeSlope != null)
                {
                    if (Options.DataTypeSlope.ToLower().Equals("unsigned"))
                    {
                        forceUnsigned = true;
                    }
                }
            }

            if (forceUnsigned)
            {
                value = ConvertToUshort(data[index + 1], data[index]);
            }
            else
            {
                value = ConvertToShort(data[index + 1], data[index]);
            }

            return CalculateSlopeWithOptions(slope, value);
        }

        /// <summary>
        /// Handles a TPDO1 frame only in Normal mode. The slope offsets are recomputed from the
        /// cached mapping on every frame, so mapping values read later take effect. The live slope
        /// properties are updated whether or not a measurement is running, and true is returned
        /// only when the frame was stored.
        /// </summary>
        public virtual bool HandleTPDO1Message(TPCANMsg msg)
        {
            if (this.Mode != DeviceMode.Normal)
                return false;

            FindSlopeIndices();

            int indexOfLongitudinal = startIndexOfLongitudinal;
            int indexOfLateral = startIndexOfLateral;

            if (indexOfLongitudinal != INDEX_NOT_FOUND)
                SlopeLongitudinal = CalculateSlopeValue(LongitudinalObject, indexOfLongitudinal, msg.DATA, Slope.Longitudinal);
            if (indexOfLateral != INDEX_NOT_FOUND)
                SlopeLateral = CalculateSlopeValue(LateralObject, indexOfLateral, msg.DATA, Slope.Lateral);

            if (!measuring)
                return false;

            handlingMeasurement = true;
            try
            {
                // The frame bytes are copied with ToArray, so the stored data point keeps its
                // values even if the message buffer is reused.
                data = new byte[1][];

                data[0] = msg.DATA.ToArray();

                datapoints.Add(data);
                data = null;
            }
            finally
            {
                handlingMeasurement = false;
            }

            return true;
        }

        /// <summary>
        /// Starts as unknown_node until a node id is assigned.
        /// </summary>
        private Byte _nodeId = unknown_node;

        /// <summary>
        /// Each assignment reloads the options for the new id from the JSON file, so an Options
        /// object left by an earlier id is updated with the new entry, not replaced.
        /// </summary>
        public Byte NodeId
        {
            get => _nodeId;
            set
            {
                _nodeId = value;

                ReadDeviceOptions();
            }
        }

        private void ReadDeviceOptions()
        {
            // The path is relative, so it is resolved against the process's current working
            // directory. When the file is missing, Options is not touched.
            string filepath = @".\nodeinfo.json";
            if (System.IO.File.Exists(filepath))
            {
                var jsonString = System.IO.File.ReadAllText(filepath);
                var res = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Shared.DeviceOptions>>(jsonString);
                // If several entries share a node id, the first one is used.
                var device_options = res.Where(x => x.NodeId == NodeId).FirstOrDefault();
                // When options already exist, only the non-null values from the file overwrite
                // them. Values the file leaves out, or all of them when the file has no entry
                // for the node, keep their current settings.
                if (Options != null && device_options != null)
                {
                    this.CopyValues(Options, device_options);
                }
                else if (Options == null)
                {
                    Options = device_options;
                }
                    
            }

        }

        /// <summary>
        /// Copies each public property of T that can be both read and written whenever the source
        /// value is not null. A value-type property that is not nullable is never null once boxed,
        /// so it is always copied, default values included. Because a null source value is never
        /// copied, a property cannot be cleared to null this way.
        /// </summary>
        public void CopyValues<T>(T target, T source)
        {
            var props = typeof(T).GetProperties().Where(prop => prop.CanRead && prop.CanWrite);
            foreach (var p in props)
            {
                var value = p.GetValue(source, null);
                if (value != null)
                {
                    p.SetValue(target, value, null);
                }
            }
            
        }

        /// <summary>
        /// These decode the cached bytes of the segmented string reads; the result is empty until a
        /// reply has been cached.
        /// </summary>
        public string DeviceName => GetRegisterDataAsString(od_index_manufacturer_device_name, od_subindex_manufacturer_device_name);
        public string HardwareVersion => GetRegisterDataAsString(od_index_manufacturer_hardware_version, od_subindex_manufacturer_hardware_version);

        /// <summary>
        /// Rebuilds the time written by WriteConfigurationTimestamp: the day count added to
        /// PrincipalDate, plus milliseconds since midnight. If either part is zero, or the sum is
        /// out of range for DateTime so that AddDays or AddMilliseconds throws, the result is null.
        /// </summary>
        public DateTime? ConfigurationTimeStamp
        {
            get
            {
                UInt32 days = GetRegisterData(od_index_verify_configuration, od_subindex_verify_configuration_date);
                UInt32 ms = GetRegisterData(od_index_verify_configuration, od_subindex_verify_configuration_time);

                try
                {
                    if(days != 0 && ms != 0)
                    {
                        DateTime ctDateTime = PrincipalDate.AddDays(days) ;
                        return ctDateTime.AddMilliseconds(ms);
                    }
                    return null;
                }
                catch
                {
                    return null;
                }

            }
        }
        
        /// <summary>
        /// A cached uint is turned into its four bytes in the machine's byte order and then decoded
        /// like a segmented reply. Trailing zero bytes are dropped and Encoding.Default is applied.
        /// An empty string means nothing has been cached for the entry.
        /// </summary>
        protected string GetRegisterDataAsString(UInt32 index, Byte subIndex)
        {
            UInt32 multiplexor = CreateMultiplexorKey(index, subIndex);

            object data = null;

            if (RegisterData.ContainsKey(multiplexor))
            {
                data = RegisterData[multiplexor];
            }

            if (data is uint)
            {
                data = BitConverter.GetBytes((uint)data);
            }

            if (data != null)
            {
                return System.Text.Encoding.Default.GetString(TrimEnd((byte[])data));
            }

            return "";
        }

        /// <summary>
        /// Returns 0 both when the entry was never read and when it holds a byte array from a
        /// segmented reply, so 0 cannot tell these cases apart from a real zero.
        /// </summary>
        protected UInt32 GetRegisterData(UInt32 index, Byte subIndex)
        {
            UInt32 multiplexor = CreateMultiplexorKey(index, subIndex);

            object data = null;

            if (RegisterData.ContainsKey(multiplexor))
            {
                data = RegisterData[multiplexor];
            }

            if (data is uint)
            {
                return (uint)data;
            }

            return 0;
        }

        /// <summary>
        /// Assigning through NodeId means the device options are reloaded here as well.
        /// </summary>
        void INodeSupport.SetNodeId(Byte nodeId)
        {
            NodeId = nodeId;
        }

        /// <summary>
        /// Falls back to the revision number when no software version string is cached. Bits 16 to
        /// 23 are printed as two hex digits and the low byte in decimal, so 0x00020005 gives "V
        /// 02.5". With nothing cached at all, the result is "V 00.0".
        /// </summary>
        protected override string GetVersionDescription()
        {
            string version = GetRegisterDataAsString(od_index_manufacturer_software_version, od_subindex_manufacturer_software_version);
            if (string.IsNullOrEmpty(version))
            {
                var revision = GetRegisterData(od_index_identity, od_subindex_identity_revision_number);
                version =$"V {((revision >> 16) & 0xff).ToString("X2")}.{revision & 0xff}";
            }
            return version;
        }

        public UInt32 DeviceType
        {
            get
            {
                return GetRegisterData(od_index_device_type, od_subindex_device_type);
            }
            // Writes only to the cache and does not send anything to the device, so DI and
            // DeviceType change without a bus transfer.
            set
            {
                UInt32 multiplexor = CreateMultiplexorKey(od_index_device_type, od_subindex_device_type);

                logger.Info(String.Format("Set DeviceType: 0x{0:X8}", value));

                if (RegisterData.ContainsKey(multiplexor))
                {
                    RegisterData[multiplexor] = value;
                }
                else
                {
                    RegisterData.Add(multiplexor, value);
                }
            }
        }

        public DateTime? LastHeartbeat { get; set; }
        public NMTState? State { get; set; }

        /// <summary>
        /// Only the low byte of the cached value reaches the enum cast.
        /// </summary>
        public NMTStartupBehaviour StartupBehaviour => (NMTStartupBehaviour)(Byte)GetRegisterData(od_index_startup_behaviour, od_subindex_startup_behaviour);
        public UInt32 HeartbeatTime => GetRegisterData(od_index_heartbeat_time, od_subindex_heartbeat_time);

        public override int SerialNo => (int)GetRegisterData(od_index_identity, od_subindex_identity_serial_no);

        public UInt32 TPDO1CobId => GetRegisterData(od_index_tpdo1, od_subindex_tpdo1_cobid);
        public TransmissionType TPDO1TransmissionType => (TransmissionType)(Byte)GetRegisterData(od_index_tpdo1, od_subindex_tpdo1_transmission_type);

        /// <summary>
        /// Only the low 16 bits are kept, so an event time cached with higher bits set still gives
        /// a 16-bit value.
        /// </summary>
        public UInt32 TPDO1EventTime => GetRegisterData(od_index_tpdo1, od_subindex_tpdo1_event_time) & 0xFFFF;
        public UInt32 TPDO1MappingObject1 => (GetRegisterData(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object1));
        public UInt32 TPDO1MappingObject2 => (GetRegisterData(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object2));
        public UInt32 TPDO1MappingObject3 => (GetRegisterData(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object3));
        public UInt32 TPDO1MappingObject4 => (GetRegisterData(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_object4));

        public UInt32 TPDO2CobId => GetRegisterData(od_index_tpdo2, od_subindex_tpdo2_cobid);
        public TransmissionType TPDO2TransmissionType => (TransmissionType)(Byte)GetRegisterData(od_index_tpdo2, od_subindex_tpdo2_transmission_type);

        public UInt32 TPDO2EventTime => GetRegisterData(od_index_tpdo2, od_subindex_tpdo2_event_time) & 0xFFFF;
        public UInt32 TPDO2MappingObject1 => (GetRegisterData(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object1));
        public UInt32 TPDO2MappingObject2 => (GetRegisterData(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object2));
        public UInt32 TPDO2MappingObject3 => (GetRegisterData(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object3));
        public UInt32 TPDO2MappingObject4 => (GetRegisterData(od_index_tpdo2_mapping, od_subindex_tpdo2_mapping_object4));

        public VendorCode VendorCode => (VendorCode)GetRegisterData(od_index_identity, od_subindex_identity_vendor_code);
        public ProductCode ProductCode => (ProductCode)GetRegisterData(od_index_identity, od_subindex_identity_product_code);

        public ErrorBehaviour CommunicationErrorBehaviour => (ErrorBehaviour)(byte)GetRegisterData(od_index_error_behaviour, od_subindex_error_behaviour_communication_error);
        public ErrorBehaviour ManufacturerErrorBehaviour => (ErrorBehaviour)(byte)GetRegisterData(od_index_error_behaviour, od_subindex_error_behaviour_manufacturer_error);

        public Byte ErrorRegister => (byte)GetRegisterData(od_index_error_register, od_subindex_error_register);
        public UInt32 ManufacturerStatusRegister => GetRegisterData(od_index_manufacturer_status_register, od_subindex_manufacturer_status_register);

        /// <summary>
        /// True when the cached device type equals one of four device-type constants; with nothing
        /// cached, DeviceType is 0 and this is false.
        /// </summary>
        public bool DI
        {
            get { return DeviceType == device_type_dis_inclino_dynamic_c1 ||
                         DeviceType == device_type_dis_inclino_dynamic_c2 ||
                         DeviceType == device_type_dis_inclino_dynamic_c1_no_profile ||
                         DeviceType == device_type_dis_inclino_dynamic_c2_no_profile; }
        }



        /// <summary>
        /// Byte offsets of each slope within a TPDO1 frame, set by FindSlopeIndices and read by
        /// HandleTPDO1Message and HandleData.
        /// </summary>
        private int startIndexOfLongitudinal  =INDEX_NOT_FOUND;
        private int startIndexOfLateral = INDEX_NOT_FOUND;

        /// <summary>
        /// Catalogue entries that can carry each slope; subclasses fill them, for example through
        /// AddToSubList.
        /// </summary>
        protected List<CANObject> LongitudinalObjects = new List<CANObject>();       
        protected List<CANObject> LateralObjects = new List<CANObject>(); 
     
        private void FindSlopeIndices()
        {
            // Worked out in locals, so a reader on another thread never sees the indices reset.
            int indexOfLongitudinal = INDEX_NOT_FOUND;
            int indexOfLateral = INDEX_NOT_FOUND;

            UInt32 numEntries = 0;
            // The entry count comes from the cached mapping; until it has been read, the count is
            // 0 and neither slope is found.
            UInt32 noEntriesMultiplexor = CreateMultiplexorKey(od_index_tpdo1_mapping, od_subindex_tpdo1_mapping_no_of_entries);
            if (RegisterData.ContainsKey(noEntriesMultiplexor))
            {
                numEntries = (UInt32)RegisterData[noEntriesMultiplexor];
            }

            byte mapobjectIdx = od_subindex_tpdo1_mapping_no_of_entries + 1;
            // Each mapping entry is taken to fill two bytes of the frame, so entry n starts at
            // byte 2n. For example, with two entries where the first maps a longitudinal object
            // and the second a lateral one, the offsets are 0 and 2. If several entries match the
            // same list, the last match wins.
            for (byte loopidx = 0; loopidx < numEntries; loopidx++)
            {
                mapobjectIdx = (byte)(od_subindex_tpdo1_mapping_no_of_entries + 1 + loopidx);
                UInt32 objectMultiplexor =
                    CreateMultiplexorKey(od_index_tpdo1_mapping, mapobjectIdx);
                if (RegisterData.ContainsKey(objectMultiplexor))
                {
                    var val = RegisterData[objectMultiplexor];
                    if (val != null)
                    {
                        // A mapping value holds the mapped index in the upper 16 bits and its
                        // subindex in bits 8 to 15; the low byte is not used here.
                        UInt32 index = (uint)val >> 16;
                        Byte subIndex = (byte)(((uint)val >> 8) & 0xff);

                        CANObject res = LongitudinalObjects
                                                                    .Where(x => x.Index == index && x.SubIndex == subIndex)
                                                                    .FirstOrDefault();
                        if (res != null)
                        {
                            indexOfLongitudinal = loopidx * 2;
                            LongitudinalObject = res;
                        }

                        res = LateralObjects
                            .Where(x => x.Index == index && x.SubIndex == subIndex)
                            .FirstOrDefault();
                        if (res != null)
                        {
                            indexOfLateral = loopidx * 2;
                            LateralObject = res;
                        }
                    }
                }
            }

            // The fields are assigned only after the loop ends.
            startIndexOfLongitudinal = indexOfLongitudinal;
            startIndexOfLateral = indexOfLateral;
        }


        /// <summary>
        /// Stored frames from the previous run are dropped first. The slope offsets are then fixed
        /// from the cached mapping, although each handled TPDO1 frame recomputes them again.
        /// </summary>
        public override void BeginMeasure()
        {
            datapoints.Clear();

            measuring = true;

            FindSlopeIndices();
        }

        /// <summary>
        /// Returns null when neither slope is mapped. Otherwise the count passed to CANMeasurement
        /// is 1 when only longitudinal is mapped and 2 whenever lateral is mapped; the longitudinal
        /// slope goes to Inclination[0] and the lateral slope to Inclination[1]. The offsets used
        /// are those from the latest FindSlopeIndices call, not the ones in force when the frame
        /// arrived.
        /// </summary>
        protected virtual CANMeasurement HandleData(byte[][] item)
        {
            byte dataObjects = 0;
            if (INDEX_NOT_FOUND != startIndexOfLongitudinal)
                dataObjects = 1;
            if (INDEX_NOT_FOUND != startIndexOfLateral)
                dataObjects = 2;

            if (dataObjects == 0)
                return null;

            CANMeasurement res = new CANMeasurement(dataObjects);

            byte[] data = item[0];

            if (startIndexOfLongitudinal != INDEX_NOT_FOUND)
            {
                res.Inclination[0] = CalculateSlopeValue(LongitudinalObject, startIndexOfLongitudinal, data, Slope.Longitudinal);                  
            }
            if (startIndexOfLateral != INDEX_NOT_FOUND)
            {
                res.Inclination[1] = CalculateSlopeValue(LateralObject, startIndexOfLateral, data, Slope.Lateral);
            }

            return res;
        }

        /// <summary>
        /// Stops collection, waits in 100 ms steps until no frame is being stored, and then
        /// converts every stored frame. Frames with no mapped slope produce null entries in the
        /// list. The method throws when no frames were collected at all.
        /// </summary>
        public override List<Measurement> EndMeasure()
        {
            logger.Info($"Number of messages {countMessages}");
            List<Measurement> list = new List<Measurement>();

            measuring = false;

            while (handlingMeasurement)
            {
                logger.Warn("waiting for message processing");
                System.Threading.Thread.Sleep(100);
            }

            data = null;

            foreach (byte[][] item in datapoints)
            {
                CANMeasurement res = HandleData(item);
                list.Add(res);
            }
            if (list.Count == 0)
            {
                throw new Exception(String.Format("No data for: 0x{0:X2}", this.NodeId));
            }

            return list;
        }

        public override string ToString()
        {
            return "General CANDevice";
        }

        /// <summary>
        /// Builds one EDS/DCF-style section (header, ParameterName and Value lines), or an empty
        /// string when nothing is cached for the entry. For example, a cached 1000 with
        /// stringFormat "X8" gives the line "Value=000003E8". With isReal set, the bits of the
        /// cached uint are read as a single-precision float instead.
        /// </summary>
        public string GetValueForDCF(UInt32 index, Byte subIndex, string description,
            bool isReal = false, string stringFormat = "")
        {
            if (!RegisterData.ContainsKey(CreateMultiplexorKey(index, subIndex)))
            { 
                return "";
            }

            string res = CreateEDSKey(index, subIndex) + Environment.NewLine;
            res += "ParameterName=" + description + Environment.NewLine;
            object val = null;
            if (isReal)
            {
                val = BitConverter.ToSingle(BitConverter.GetBytes((uint)RegisterData[CreateMultiplexorKey(index, subIndex)]), 0);
            }
            else
            {
                val = RegisterData[CreateMultiplexorKey(index, subIndex)];
            }
            if (val is uint)
            {
                if (!String.IsNullOrEmpty(stringFormat))
                    res += "Value=" + ((UInt32)val).ToString(stringFormat) + Environment.NewLine;
                else
                    res += "Value=" + val.ToString() + Environment.NewLine;
            }
            else
            {
                res += "Value=" + val.ToString() + Environment.NewLine;
            }

            return res;
        }

        /// <summary>
        /// Does nothing here; Configure calls it when any setting is marked Protected, so
        /// subclasses can override it to unlock the device before the writes.
        /// </summary>
        protected virtual void SendPassword()
        {
            
        }

        /// <summary>
        /// Takes a JSON list of settings. If any setting is PreOperational, the node is switched to
        /// pre-operational first; if any is Protected, SendPassword runs. Each setting with a value
        /// is then written, and afterwards the parameters are stored. Finally the node is reset
        /// when it was put into pre-operational mode and suppressReset is false.
        /// </summary>
        public override void Configure(string settings, bool suppressReset=false)
        {
            List<Dorlarel.Configuration.CANSetting> canSettings =
                Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dorlarel.Configuration.CANSetting>>(settings);

            var enterPreoperational = canSettings.Where(x => x.PreOperational).Count() > 0;
            var send_password = canSettings.Where(x => x.Protected).Count() > 0;
            if (enterPreoperational)
            {
                comm.NetworkManagement(NodeId, NMTCommand.PreOperational);
            }
            if (send_password)
            {
                SendPassword();
            }

            // Settings whose Value is null are skipped, and settings not in the catalogue are only
            // logged.
            foreach (Dorlarel.Configuration.CANSetting item in canSettings)
            {
                if (item.Value != null)
                {
                    UInt32 index = item.IndexAsUint;
                    Byte subIndex = item.SubIndex;

                    CANObject lpDO = Objects.Where(x => x.Index == index && x.SubIndex == subIndex)
                                  .FirstOrDefault();
                    if (lpDO != null)
                    {
                        UInt32 valueToWrite = 0;
                        // Float objects are sent as the IEEE bit pattern of the value. For
                        // example, 1.0 is written as 0x3F800000. Every other type goes through
                        // Convert.ToUInt32, which throws on values that are negative or not
                        // numeric.
                        if (lpDO.DataType == DataType.Float)
                        {
                            valueToWrite = BitConverter.ToUInt32(BitConverter.GetBytes((float)Convert.ToDouble(item.Value)), 0);
                        }
                        else
                        {
                            valueToWrite = Convert.ToUInt32(item.Value);
                        }

                        // The byte count comes from the object's Size in bits, so 16 gives 2 and
                        // the string entries with size 0 give 0.
                        Byte numBytes = (byte)(lpDO.Size / 8);
                        logger.Info($"Configuring {item.Index:X4}:{item.SubIndex} => {valueToWrite} , bytecount={numBytes}");
                        SDOMessage(index, subIndex, (int)valueToWrite, numBytes);

                        System.Threading.Thread.Sleep(100);  // wait for device to apply new setting
                    }
                    else
                    {
                        logger.Warn($"cannot find Object: {index:X4} {subIndex:X2}");
                    }
                }
            }
            
            // A wait of 1000 ms is passed here, shorter than the default of 5000 ms.
            StoreAllParameters(NodeId, 1000);
            if (enterPreoperational && !suppressReset)
            { 
                comm.NetworkManagement(NodeId, NMTCommand.ResetNode);
            }
            
        }

        /// <summary>
        /// Counts devices known to the shared handler, not only this one.
        /// </summary>
        public int TotalDevices
        {
            get
            {
                return comm.FoundDevices.Count();
            }
        }

        /// <summary>
        /// Stores the current day count since PrincipalDate and the milliseconds since local
        /// midnight. For example, at 10:30 the time part is 37,800,000. The nodeId argument is only
        /// logged; both writes go to this device's NodeId.
        /// </summary>
        private void WriteConfigurationTimestamp(byte nodeId)
        {
            DateTime jd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            int sinceDays = (int)((DateTime.Now - PrincipalDate).TotalDays);
            int milisec = (int)((DateTime.Now - jd).TotalMilliseconds);

            logger.Trace($"WriteConfigurationTimestamp: node={nodeId}, days={sinceDays}, milliseconds={milisec}");

            SDOMessage(od_index_verify_configuration, od_subindex_verify_configuration_date, sinceDays, 4);
            SDOMessage(od_index_verify_configuration, od_subindex_verify_configuration_time, milisec, 4);
        }

        /// <summary>
        /// Stamps the configuration time, sends the store-all command with a fixed four-byte value,
        /// then sleeps for waitTime milliseconds. After that it re-reads the device's information
        /// through the instance that the shared handler lists under nodeId, which may be a
        /// different object from this one.
        /// </summary>
        public virtual void StoreAllParameters(byte nodeId, int waitTime=5000, bool requestInfo=true)
        {
            WriteConfigurationTimestamp(nodeId);

            SDOMessage(od_index_store_parameters, od_subindex_store_parameters_save_all, 0x65766173, 0x04);

            System.Threading.Thread.Sleep(waitTime);


            if (requestInfo)
            {
                // request after store
                BaseCANDevice lpDevice = comm.FoundDevices.FindExact(x => x.NodeId == nodeId);
                if (lpDevice != null)
                {
                    lpDevice.RequestInfo();
                }
            }
        }

        /// <summary>
        /// Copies a catalogue entry into a slope list, so the entry must be registered in Objects
        /// before this is called; otherwise only a warning is logged.
        /// </summary>
        protected void AddToSubList(List<CANObject> list, int index, byte subIndex)
        {
            CANObject obj = Objects.Where(x => x.Index == index && x.SubIndex == subIndex).FirstOrDefault();
            if (obj != null)
            {
                list.Add(obj);
            }
            else
            {
                logger.Warn($"AddToSubList item not found in Objects. index: {index:x2} {subIndex}");
            }
        }
    }
}
