/*
 * Runs a CANopen-style master over one PCAN-Basic USB channel as a single shared instance.
 * Initialize opens the channel with retries and starts a long-running reader that waits on a
 * driver-signalled event and drains the receive queue. In Normal mode each frame goes to
 * DispatchMessage, which splits the ID into node id and function code. For unknown nodes it
 * collects identity data in NetworkList through SDO reads, then finds or creates devices in
 * FoundDevices and routes PDO, SDO and heartbeat frames to them. SDOMessage writes requests and
 * can poll a per-device waiting flag that the dispatcher clears, and ScanBaudrate counts
 * listen-only traffic per baud rate.
 */
using Polly;
using Polly.Retry;
using System;
using Peak.Can.Basic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Dorlarel.Communication.CAN.Devices;
using NLog;
using Dorlarel.Shared;
using System.Text;
using System.Windows.Forms;
using NLog.Targets;

namespace Dorlarel.Communication.CAN
{
    public class CANHandler
    {
        #region CAN constants
        /// <summary>
        /// Client command specifiers occupy the top three bits of the first SDO data byte, so the
        /// values are 0, 1, 2, 3 and 4 shifted left by five, for example initiating upload 2
        /// &lt;&lt; 5 = 64.
        /// </summary>
        private const byte sdo_ccs_segment_download = 0;    // 0x00
        private const byte sdo_ccs_initiating_download = 32;   // 0x20
        private const byte sdo_ccs_initiating_upload = 64;   // 0x40
        private const byte sdo_ccs_segment_upload = 96;   // 0x60
        private const byte sdo_ccs_abort = 128;  // 0x80
        /// <summary>
        /// Bits 2 and 3 of the command byte count unused data bytes; 12 is 3 &lt;&lt; 2, meaning
        /// three of the four data bytes are unused.
        /// </summary>
        public const byte sdo_bytes_not_used = 12;   // 0x0C
        private const byte sdo_expedited_transfer = 2;    // 0x02
        public const byte sdo_data_size_specified = 1;    // 0x01

        /// <summary>
        /// Function codes added to a 7-bit node id form the 11-bit frame ID, for example an SDO
        /// request to node 0x05 goes out on 0x600 + 0x05 = 0x605 and its answer comes back on
        /// 0x585.
        /// </summary>
        private const uint cob_pdo1_transmit = 384;  // 0x180
        private const uint cob_sdo_transmit = 1408;   // 0x580
        private const uint cob_sdo_receive = 1536;   // 0x600
        private const uint cob_heartbeat = 1792;   // 0x700
        #endregion

        /// <summary>
        /// Created eagerly when the class is first used; the private constructor keeps this the
        /// only instance.
        /// </summary>
        public static CANHandler Instance { get; } = new CANHandler();

        private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Treats any status other than OK as a failure and retries up to five times after the
        /// first attempt, waiting 1 s, 2 s, … 5 s (15 s in total). When retries run out, Execute
        /// returns the last failing status instead of throwing.
        /// </summary>
        private const int retry_count = 5;
        private RetryPolicy<TPCANStatus> retryPolicy = Policy.HandleResult<TPCANStatus>(r => r != TPCANStatus.PCAN_ERROR_OK).WaitAndRetry(retry_count,
            retryAttempt => TimeSpan.FromSeconds(retryAttempt),
            (outcome, timespan, retryAttempt, context) =>
            {
                // Runs before each wait, so a call that fails every time logs five warnings.
                LogManager.GetCurrentClassLogger().Warn($"Error  {outcome.Result}. Delaying for {timespan.TotalMilliseconds}ms, then making retry {retryAttempt}.");
            });

        /// <summary>
        /// Uses a fixed 100 ms wait but asks the user before every retry, so a failing call blocks
        /// on a dialog up to five times.
        /// </summary>
        private RetryPolicy<TPCANStatus> retryPolicyWithConfirmation = Policy.HandleResult<TPCANStatus>(r => r != TPCANStatus.PCAN_ERROR_OK).WaitAndRetry(retry_count,
            retryAttempt => TimeSpan.FromMilliseconds(100),
            (outcome, timespan, retryAttempt, context) =>
            {
                // Runs on the thread that called Execute, which is the caller of Initialize.
                LogManager.GetCurrentClassLogger().Warn($"Error  {outcome.Result}");

                var res = System.Windows.Forms.MessageBox.Show($"{outcome.Result}. Retry?", "PCAN error", System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Error);
                if (res != DialogResult.Retry)
                {
                    // Cancelling throws out of Execute and aborts the whole Initialize call;
                    // ScanBaudrate catches this exception type separately.
                    throw new  OperationCanceledException();
                }
            });

        /// Holds the event to be signalled by the .NET wrapper when CAN Messages receive.
        private AutoResetEvent m_ReceiveEvent = new AutoResetEvent(false);
        /// <summary>
        /// Every read and write in this class uses this one fixed channel.
        /// </summary>
        private const ushort Channel = PCANBasic.PCAN_USBBUS1;
        /// <summary>
        /// Backing field for Initialized, which also acts as the run flag of the reader loop.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Decides in ReadMessage whether frames are dispatched or only counted.
        /// </summary>
        private TPCANMode Mode;
        /// <summary>
        /// When false, FindNode never creates devices for nodes seen on the bus.
        /// </summary>
        private bool AddFoundNodes;

        /// <summary>
        /// Devices found on the CAN-bus
        /// </summary>
        public ThreadSafeList<BaseCANDevice> FoundDevices{ get; set;} = new  ThreadSafeList<BaseCANDevice>();

        /// <summary>
        /// List of different nodes found in received CAN messages
        /// </summary>
        public List<NetworkEntry> NetworkList = new List<NetworkEntry>();

        /// <summary>
        /// CANDevice of type DI, since this can be replaces for a more specific device
        /// </summary>
        public Type DI_CANDeviceType { get; set; } = typeof(DI_CANDevice);

        /// <summary>
        /// Private construtor to make this class singleton
        /// </summary>
        private CANHandler()
        {            
        }

        /// <summary>
        /// Is the CAN handler initialized (with an actual CAN connection)
        /// </summary>
        public bool Initialized
        {
            // Read repeatedly by the reader loop, by ReadMessages' callers and by SDOMessage.
            get
            {
                return _initialized;
            }
            // Every change is logged; assigning false is what makes ReadCANData leave its loop.
            set
            {
                logger.Info($"CANHandler Initialized = {value}");
                _initialized = value;
            }
        }

        /// <summary>
        /// Empty the device list 
        /// </summary>
        public void ClearFoundDevices()
        {
            // Callers that need atomicity with dispatch, such as Uninitialize, hold OverallLock
            // around this call.
            FoundDevices.Clear();
        }

        /// <summary>
        /// Add or replace a device in the device list and request its info - to keep the node list up to date.
        /// </summary>
        /// <param name="device"></param>
        public void HandleDevice(BaseCANDevice device)
        {
            // Search, remove and add happen under the lock the dispatcher's FindNode also takes,
            // so a node id is never present twice from this path.
            lock (FoundDevices.OverallLock)
            {
                // A device registered for the same node id is replaced rather than kept alongside
                // the new one.
                var sameDevice = FoundDevices.FindExact(n => n.NodeId == device.NodeId);
                if (sameDevice != null)
                {
                    FoundDevices.TryRemove(sameDevice);
                    sameDevice = null;
                }
                FoundDevices.Add(device);
            }

            // The device's info request runs on the thread pool, so the caller is not held while
            // it runs.
            Task.Run(() =>
            {
                RequestInfoForNewNode(device);
            });

            // The caller is still blocked for 500 ms after the request has been started.
            Thread.Sleep(500);

        }

        /// <summary>
        /// Initialise CAN communication
        /// </summary>
        /// <param name="baudrate"></param>
        /// <param name="mode"></param>
        /// <param name="addFoundNodes"></param>
        public void Initialize(TPCANBaudrate baudrate, TPCANMode mode, bool addFoundNodes)
        {
            // Stored even when already initialized, so a repeated call changes dispatch behaviour
            // without reopening the channel; the baudrate is ignored in that case.
            AddFoundNodes = addFoundNodes;
            Mode = mode;

            logger.Debug($"PCAN Initialize: baudrate = {baudrate}, mode = {mode}, addFoundNodes = {addFoundNodes}");
            // The channel is opened only when it is not already open.
            if(!Initialized)
            {
                // The previous reader ends once Initialized is false: only one reader dispatches.
                SpinWait.SpinUntil(() => taskWatchCAN == null || taskWatchCAN.IsCompleted);
                // Listen-only is set on the channel before it is initialized, ON only for
                // ListenOnly mode.
                uint tmp = mode == TPCANMode.ListenOnly ? PCANBasic.PCAN_PARAMETER_ON : PCANBasic.PCAN_PARAMETER_OFF;

                // The status of this call is overwritten below, so only the Initialize outcome
                // decides whether the reader starts.
                var status = retryPolicyWithConfirmation.Execute(() => PCANBasic.SetValue(Channel, TPCANParameter.PCAN_LISTEN_ONLY, ref tmp, (uint)Marshal.SizeOf(tmp)));
                // Reset here so ScanBaudrate counts only frames received at the baud rate being
                // tried.
                MessagesReceived = 0;

                status = retryPolicyWithConfirmation.Execute(() =>
                {
                    try
                    {
                        // The last three arguments are passed unchanged to PCANBasic.Initialize.
                        return PCANBasic.Initialize(Channel, baudrate, TPCANType.PCAN_TYPE_ISA, 0x4, 3);
                    }
                    catch (Exception ex)
                    {
                        // An exception becomes PCAN_ERROR_UNKNOWN so the retry policy treats it
                        // like any failing status and offers the retry dialog.
                        logger.Error("PCAN Initialize exception: " + ex.Message);
                        return TPCANStatus.PCAN_ERROR_UNKNOWN;
                    }
                });
                // On failure Initialized stays false and no reader is started.
                if (status == TPCANStatus.PCAN_ERROR_OK)
                {
                    Initialized = true;
                    // LongRunning gives the polling loop its own thread instead of tying up a pool
                    // thread.
                    taskWatchCAN = Task.Factory.StartNew(() => ReadCANData(), TaskCreationOptions.LongRunning);
                }
            }

        }

        /// <summary>
        /// Kept so the next Initialize can wait until this reader has ended.
        /// </summary>
        Task taskWatchCAN;

        /// <summary>
        /// Uninitialize CAN communication
        /// </summary>
        public void Uninitialize()
        {
            // Does nothing when the channel is not open.
            if (Initialized)
            {
                // Devices are cleared under the same lock the dispatcher uses, because the reader
                // may still be dispatching a frame.
                lock (FoundDevices.OverallLock)
                {
                    ClearFoundDevices();
                }

                // Uninitialize failures are retried with growing delays but never prompt the user.
                retryPolicy.Execute(() => PCANBasic.Uninitialize(Channel));
                // Cleared after the channel is closed; the reader notices within one 5 ms wait and
                // exits.
                Initialized = false;
            }


        }

        /// <summary>
        /// Read CAN messages
        /// </summary>
        private void ReadCANData()
        {
            // Configures the Receive-Event.
            //
            UInt64 iBuffer = Convert.ToUInt64(m_ReceiveEvent.SafeWaitHandle.DangerousGetHandle().ToInt64());
            // Hands the native handle of m_ReceiveEvent to the driver, which signals it when
            // frames arrive. If this fails the task returns and nothing is read.
            TPCANStatus stsResult = retryPolicy.Execute(() => PCANBasic.SetValue(Channel, TPCANParameter.PCAN_RECEIVE_EVENT, ref iBuffer, sizeof(UInt64)));
            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
            {
                logger.Error($"ReadCANData Message Error: {stsResult}");
                return;
            }

            // Because WaitOne times out after 5 ms, the loop rechecks Initialized at least that
            // often even on a silent bus.
            while (Initialized)
            {
                if (m_ReceiveEvent.WaitOne(5))
                {
                    // One signal can stand for several queued frames, so the whole queue is
                    // drained each time.
                    ReadMessages();
                }
            }

        }

        /// <summary>
        /// Counts successfully read frames in both modes; Initialize resets it and ReadMessage
        /// wraps it.
        /// </summary>
        public ulong MessagesReceived;


        /// <summary>
        /// Read all CAN messages that are queued
        /// </summary>
        public void ReadMessages()
        {
            // Statuses are bit flags, so the empty-queue condition is tested with a mask rather
            // than by equality.
            TPCANStatus stsResult;

            // We read at least one time the queue looking for messages.
            // If a message is found, we look again trying to find more.
            // If the queue is empty or an error occurr, we get out from
            // the dowhile statement.
            //
            do
            {
                // Reading continues after frames and after other errors, and stops on illegal
                // operation, an uninitialized channel, or once the receive queue is empty.
                stsResult = ReadMessage();
            } while (stsResult != TPCANStatus.PCAN_ERROR_ILLOPERATION && stsResult != TPCANStatus.PCAN_ERROR_INITIALIZE && !Convert.ToBoolean(stsResult & TPCANStatus.PCAN_ERROR_QRCVEMPTY));
        }

        /// <summary>
        /// Read a CAN message. All messages are read here.
        /// </summary>
        /// <returns></returns>
        public TPCANStatus ReadMessage()
        {
            // Filled by PCANBasic.Read; only used when the status is OK.
            TPCANMsg CANMsg;
            TPCANTimestamp CANTimeStamp;

            // We execute the "Read" function of the PCANBasic
            //
            TPCANStatus stsResult = PCANBasic.Read(Channel, out CANMsg, out CANTimeStamp);

            // Only successfully read frames are counted or dispatched.
            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
            {
                // After passing 100000 the counter restarts at 0. ScanBaudrate's threshold of 10
                // in 500 ms is far below this bound.
                MessagesReceived++;
                if(MessagesReceived > 100000)
                {
                    MessagesReceived = 0;
                }

                // Pairs the frame with its driver timestamp for dispatching.
                var item = new TPCANDATA()
                {
                    CANMsg = CANMsg,
                    CANTimeStamp = CANTimeStamp
                };

                // In ListenOnly mode frames are only counted, which is all ScanBaudrate needs.
                if (TPCANMode.Normal == Mode)
                {
                    // Handle the received message
                    //
                    DispatchMessage(item);
                }
            }

            return stsResult;
        }

        /// <summary>
        /// The low seven bits of a standard ID are the node id, for example 0x585 &amp; 0x7F =
        /// 0x05.
        /// </summary>
        private static byte ExtractNodeId(uint value)
        {
            return (byte)(value & 0x7F);
        }

        /// <summary>
        /// Clears the node id bits and keeps the function code, for example 0x585 &amp; 0xFF80 =
        /// 0x580.
        /// </summary>
        private static uint ExtractCob(uint value)
        {
            return value & 0xFF80;
        }
        /// <summary>
        /// Runs on a pool thread from HandleDevice and DispatchMessage.
        /// </summary>
        private void RequestInfoForNewNode(BaseCANDevice node)
        {
            node.RequestInfo();

        }

        /// <summary>
        /// Handle a received CAN message
        /// </summary>
        /// <param name="item"></param>
        private void DispatchMessage(TPCANDATA item)  
        {
            // Taken from the standard 11-bit frame ID.
            var nodeId = ExtractNodeId(item.CANMsg.ID);
            var cob = ExtractCob(item.CANMsg.ID);

            // the DIS2 will broadcast a dynamic nodeId when starting up. We wont need this node but wait for the one with static nodeId
            if (0x100 == cob && nodeId % 2 == 0)
            {
                // Even node ids seen with function code 0x100 are mapped to the odd id just below,
                // for example 0x0A becomes 0x09.
                nodeId -= 1;
            }

            // no need to handle EMCY
            if (0x80 == cob)
            {
                // Emergency frames are dropped before they can create a network entry.
                return;
            }

            // if we do not know this node, lets ask some info
            //
            NetworkEntry foundEntry = NetworkList.Find(x => x.NodeId == nodeId);
            // The first frame from any node creates an entry and asks for device type, vendor,
            // product code and revision. The answers arrive later through the SDO branch below.
            if (foundEntry == null)
            {
                // new node, hence new node entry
                //
                foundEntry = new NetworkEntry() { NodeId = nodeId };
                NetworkList.Add(foundEntry);

                // The requests are sent without waiting, on a pool thread, because SDOMessage can
                // still sleep up to 2 s for an earlier answer and the reader must keep draining.
                Task.Run(() =>
                {                                        
                    SDOMessage(nodeId, BaseCANDevice.od_index_device_type, BaseCANDevice.od_subindex_device_type, false);                    
                    SDOMessage(nodeId, BaseCANDevice.od_index_identity, BaseCANDevice.od_subindex_identity_vendor_code, false);
                    SDOMessage(nodeId, BaseCANDevice.od_index_identity, BaseCANDevice.od_subindex_identity_product_code, false);
                    SDOMessage(nodeId, BaseCANDevice.od_index_identity, BaseCANDevice.od_subindex_identity_revision_number, false);
                });
            }
            else if (cob_sdo_transmit == cob)
            {
                // we previously sent msg here, lets catch anser and add that to node entry
                //
                var msg = item.CANMsg;

                // SDO payloads are little-endian: bytes 1–2 hold the index, byte 3 the subindex
                // and bytes 4–7 the value. Bytes 12 34 56 78 in positions 4–7 give 0x78563412.
                var index = (uint)(msg.DATA[1] + (msg.DATA[2] << 8));
                var subindex = msg.DATA[3];
                var data = (uint)(msg.DATA[7] << 24) + (uint)(msg.DATA[6] << 16) + (uint)(msg.DATA[5] << 8) + msg.DATA[4];

                // notice that this is read-only variable
                if ((BaseCANDevice.od_index_device_type == index) && BaseCANDevice.od_subindex_device_type == subindex)
                {
                    // Each response fills at most the one field whose index and subindex it
                    // matches.
                    foundEntry.DeviceType = data;
                }
                if ((BaseCANDevice.od_index_identity == index) && BaseCANDevice.od_subindex_identity_product_code == subindex)
                {
                    foundEntry.ProductCode = data;
                }
                if ((BaseCANDevice.od_index_identity == index) && BaseCANDevice.od_subindex_identity_revision_number == subindex)
                {
                    foundEntry.RevisionNumber = data;
                }
                if ((BaseCANDevice.od_index_identity == index) && BaseCANDevice.od_subindex_identity_vendor_code == subindex)
                {
                    foundEntry.VendorCode = data;
                }
            }

            // Until the entry reports complete info, frames from this node go no further,
            // including PDOs and heartbeats.
            if (!foundEntry.CompleteInfo)
            {
                return;
            }

            
            // Finds the node's device, or creates one from the collected device type when
            // AddFoundNodes allows it. Null means neither happened.
            BaseCANDevice node = FindNode(foundEntry, true, out bool isNewNode, foundEntry.DeviceType.Value);
            if (node == null)
            {
                // this type of deviceType/subtype is not supported - exiting here.
                return;
            }

            // Only a device created just now gets an info request here; devices added through
            // HandleDevice already requested theirs.
            if (isNewNode)
            {
                // new node added, request device info. Do this non-blocking.
                Task.Run(() =>
                {
                    RequestInfoForNewNode(node);
                });
            }

            switch (cob)
            {
            // TPDO1 frames are handed to the device only when its node id matches the sender.
            case cob_pdo1_transmit: //0x180
                {
                    if (node != null && node.NodeId == nodeId)
                    {
                        node.HandleTPDO1Message(item.CANMsg);
                    }
                }
                break;
            case cob_sdo_transmit: // 0x580
                // The top three bits of byte 0 give the server command specifier, for example 0x43
                // & 0xE0 = 0x40, shifted right by five gives 2.
                SCS scs = (SCS)((item.CANMsg.DATA[0] & 0xE0) >> 5);

                if (scs == SCS.abort)
                {
                    // The abort code is the little-endian value in bytes 4–7. Clearing the waiting
                    // flag lets a blocked SDOMessage return, and the caller can read sdoError.
                    var abortCode = (uint)(item.CANMsg.DATA[4] + (item.CANMsg.DATA[5] << 8) + (item.CANMsg.DATA[6] << 16) + (item.CANMsg.DATA[7] << 24));
                    logger.Error($"ABORT {abortCode:X8}");

                    node.waitingForSDOAnswer = false;
                    node.sdoError = abortCode;

                }

                // In byte 0, 0x02 marks an expedited transfer, 0x01 a size indication and 0x10 the
                // toggle bit of segment responses.
                var expTransfer = (item.CANMsg.DATA[0] & 0x02) == 0x02;
                var sizeInd = (item.CANMsg.DATA[0] & 0x1) == 0x1;
                var endTransfer = (item.CANMsg.DATA[0] & 0x10) == 0x10;

                // Same little-endian index layout as in the identity branch above.
                var index = (uint)(item.CANMsg.DATA[1] + (item.CANMsg.DATA[2] << 8));

                var subindex = item.CANMsg.DATA[3];

                // segmentetd upload
                if (!expTransfer && scs == SCS.initiate_upload_response)
                {
                    // calculate complete length
                    uint length = (uint)(item.CANMsg.DATA[4] + (item.CANMsg.DATA[5] << 8) + (item.CANMsg.DATA[6] << 16) + (item.CANMsg.DATA[7] << 24));
                    // The buffer is sized from the announced length and restarted at position 0.
                    // Index and subindex are kept for when the last segment arrives.
                    node.SDOdata = new byte[length];
                    node.pos = 0;

                    node.od_indexSegmented = index;
                    node.od_subindexSegmented = subindex;
                    // The first segment request always carries toggle 0.
                    SDOMessageSegment(nodeId, toggle: 0);
                }

                // segmented content
                if (scs == SCS.upload_segment_response)
                {
                    // Bits 1–3 count the unused bytes in this segment and bit 0 marks the last
                    // segment; for example 0x0B gives n = 5 and c = true, so only bytes 1–2 are
                    // copied.
                    byte n = (byte)((item.CANMsg.DATA[0] & 0xE) >> 1);
                    bool c = (item.CANMsg.DATA[0] & 0x1) == 0x1;

                    // A non-final segment carries seven data bytes. The next request flips the
                    // toggle: 0 if this response had 0x10 set, otherwise 16.
                    if (!c)
                    {
                        // Copying stops at the buffer end, so bytes beyond the announced length
                        // are dropped.
                        for (int i = 1; i < 8 && node.SDOdata != null && node.pos < node.SDOdata.Length; i++)
                        {
                            node.SDOdata[node.pos++] = item.CANMsg.DATA[i];
                        }

                        // send another SDO to request more data from service
                        SDOMessageSegment(nodeId, toggle: endTransfer ? (byte)0 : (byte)16);
                    }
                    else
                    {
                        // Only 7 − n bytes of the last segment are data; the device is then told
                        // the buffer is complete.
                        for (int i = 1; i < 8 - n && node.SDOdata != null && node.pos < node.SDOdata.Length; i++)
                        {
                            node.SDOdata[node.pos++] = item.CANMsg.DATA[i];
                        }

                        node.HandleTSDOMessageSegmented();
                    }
                }


                // non segmentetd upload
                if (expTransfer)
                {
                    // Expedited upload answers carry their value in bytes 4–7 and are processed by
                    // the device.
                    node.HandleTSDOMessage(item.CANMsg);
                }


                if (!expTransfer && !sizeInd)
                {
                    // A download confirmation carries neither the expedited nor the size bit; it
                    // only releases a waiting SDOMessage.
                    if (scs == SCS.initiate_download_response)
                    {
                        node.waitingForSDOAnswer = false;
                        // Download is confirmed since there was no size indicator, i.e. a Segmented Download request is reponsed. Exceptions are handled in the HandleTSDOMessage
                        // no need to store result
                    }
                }

                // Expedited answers that also carry a size indication are passed on when the
                // sender matches this device's node id.
                if (node != null && (node.NodeId == nodeId)
                                 && expTransfer
                                 && sizeInd)
                {
                    node.HandleTSDOMessage(item.CANMsg);
                }
                break;

            case cob_heartbeat: // 0x700
                // The lookup runs under OverallLock, as the other FoundDevices lookups in this
                // class do.
                lock (FoundDevices.OverallLock)
                {
                    var heartbeatNode = FoundDevices.FindExact(n => n.NodeId == nodeId);
                    if (heartbeatNode != null)
                    {
                        // Local time of the last heartbeat for this device.
                        heartbeatNode.LastHeartbeat = DateTime.Now;
                        // Byte 0 of a heartbeat is cast directly to NMTState.
                        heartbeatNode.State = (NMTState)item.CANMsg.DATA[0];
                    }
                }
                break;
            }
        }


        /// <summary>
        /// Create a CANDevice based on device type
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public BaseCANDevice CreateDevice(uint deviceType)
        {
            // The DI device types all go through Activator with DI_CANDeviceType, so replacing
            // that property changes what they produce. The type needs a parameterless constructor
            // and must derive from BaseCANDevice, or creation or the cast throws.
            if (BaseCANDevice.device_type_dis_inclino_dynamic_c1 == deviceType)
            {
                // 2 channel DI
                return (BaseCANDevice)Activator.CreateInstance(DI_CANDeviceType);
            }

            if (BaseCANDevice.device_type_dis_inclino_dynamic_c2 == deviceType)
            {
                // 2 channel DI with filter
                return (BaseCANDevice)Activator.CreateInstance(DI_CANDeviceType);
            }
            if (BaseCANDevice.device_type_dis_inclino_dynamic_c1_no_profile == deviceType)
            {
                // 1 channel DI
                return (BaseCANDevice)Activator.CreateInstance(DI_CANDeviceType);
            }

            if (BaseCANDevice.device_type_dis_inclino_dynamic_c2_no_profile == deviceType)
            {
                // 1 channel DI
                return (BaseCANDevice)Activator.CreateInstance(DI_CANDeviceType);
            }

            // This device type gets a plain base device whose options are created when missing and
            // whose slope data type is set to "unsigned".
            if (BaseCANDevice.device_type_posital_dynamic == deviceType)
            {
                var bc = new BaseCANDevice();
                if(bc.Options == null)
                {
                    bc.Options = new DeviceOptions();
                }
                bc.Options.DataTypeSlope = "unsigned";
                return bc;
            }

            if (BaseCANDevice.device_type_dis_qg65 == deviceType)
            {
                // The only device type that maps to a fixed specialised class.
                return new QG65_CANDevice();
            }

            // Unrecognised device types still get a DI device, with a warning.
            logger.Warn($"Creating DI CANDevice for devicetype {deviceType:X8}. Expecting a specialized device here");
            return (BaseCANDevice)Activator.CreateInstance(DI_CANDeviceType);
        }

        /// <summary>
        /// Find a device based on nodeId
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        private BaseCANDevice FindNode(byte nodeId)
        {
            // Matches the exact node id or a placeholder with unknown_node, whichever FindExact
            // returns. A placeholder found here is renamed to the requested node, so even a lookup
            // from SDOMessage claims it.
            lock (FoundDevices.OverallLock)
            {
                var resultingNode =  FoundDevices.FindExact(n => n.NodeId == nodeId || n.NodeId == BaseCANDevice.unknown_node);
                if (resultingNode != null && resultingNode.NodeId == BaseCANDevice.unknown_node)
                {
                    resultingNode.NodeId = nodeId;                    
                }
                return resultingNode;
            }
        }

        /// <summary>
        /// Find a device based on network entry
        /// This will create device entry for devices which are found but not in list and AddFoundNodes is true
        /// </summary>
        /// <param name="networkEntry"></param>
        /// <param name="addIfNotFound"></param>
        /// <param name="isNewNode"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        private BaseCANDevice FindNode(NetworkEntry networkEntry, bool addIfNotFound, out bool isNewNode, uint deviceType = 0)
        {

            // False on every path except when a device is created below.
            isNewNode = false;

            lock (FoundDevices.OverallLock)
            {
                // Same lookup and placeholder claiming as the overload by node id.
                var resultingNode = FoundDevices.FindExact(n => n.NodeId == networkEntry.NodeId || n.NodeId == BaseCANDevice.unknown_node);
                if (resultingNode != null && resultingNode.NodeId == BaseCANDevice.unknown_node)
                {
                    resultingNode.NodeId = networkEntry.NodeId;
                }

                // Devices are created only when the caller asks for it and the handler was
                // initialized with addFoundNodes.
                if (resultingNode == null && addIfNotFound && AddFoundNodes)
                {
                    // A device type of 0 never creates a device.
                    if (deviceType == 0)
                    {
                        // there is no deviceType - do not add this node.
                        return null;
                    }

                    isNewNode = true;
                    logger.Debug($"==> Found new node : 0x{networkEntry.NodeId:X2}, {deviceType:X8}, thread {Thread.CurrentThread.ManagedThreadId}");

                    // The device class is chosen from the device type collected through SDO reads.
                    resultingNode = CreateDevice(deviceType);

                    resultingNode.NodeId = networkEntry.NodeId;

                    // State stays null until the first heartbeat for this node arrives.
                    resultingNode.State = null;
                    resultingNode.DeviceType = deviceType;
                    // Added inside the lock, so concurrent dispatching or HandleDevice cannot add
                    // a second device for this node.
                    FoundDevices.Add(resultingNode);
                }

                return resultingNode;
            }
        }

        /// <summary>
        /// Network management message
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="GoStatus"></param>
        public void NetworkManagement(byte nodeId, NMTCommand GoStatus)
        {
            // The frame has ID 0 and two bytes: the command and the target node id, where node 0
            // addresses every node.
            logger.Debug($"Send NMT '{GoStatus}' message to node(s) {nodeId:X2}");

            TPCANMsg CANMsg = new TPCANMsg();
            CANMsg.DATA = new byte[8];

            CANMsg.ID = 0;
            CANMsg.LEN = 2;
            CANMsg.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;
            CANMsg.DATA[0] = (byte)GoStatus;
            CANMsg.DATA[1] = nodeId;

            // Write failures are retried with growing delays, then only logged.
            TPCANStatus stsResult = retryPolicy.Execute(() => PCANBasic.Write(Channel, ref CANMsg));

            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
                logger.Warn($"NMT Message Error: {stsResult}");
        }

        /// <summary>
        /// Send a CAN SDO message to a node
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <param name="wait"></param>
        /// <returns></returns>
        public TPCANStatus SDOMessage(byte nodeId, uint index, byte subIndex, bool wait = true)
        {
            // Size 0 turns the call into an upload (read) request.
            return SDOMessage(nodeId, index, subIndex, 0, 0, wait);
        }

        /// <summary>
        /// Send a CAN SDO message to a node
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <param name="wait"></param>
        /// <returns></returns>
        public TPCANStatus SDOMessage(byte nodeId, uint index, byte subIndex, int data, byte size, bool wait = true)
        {
            // Without an open channel nothing is sent and PCAN_ERROR_INITIALIZE is returned.
            if (!Initialized)
            {
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            }

            var device =  FindNode(nodeId);
            // Nodes known to be stopped get no SDO at all.
            if (device != null && NMTState.Stopped == device.State)
            {
                return TPCANStatus.PCAN_ERROR_UNKNOWN;
            }

            if (device != null)
            {
                // Waits up to 8 × 250 ms = 2 s for an earlier awaited request to be answered, then
                // sends regardless.
                int trys = 0;
                while (device.waitingForSDOAnswer && trys < 8)
                {
                    trys++;
                    logger.Trace($"NodeID: 0x{nodeId:X2} :: waiting for answer of index 0x{device.lastSDOIndex:X4}, index to send: 0x{index:X4}");
                    Thread.Sleep(250);
                }                
            }

            TPCANMsg CANMsg = new TPCANMsg();
            CANMsg.DATA = new byte[8];
            CANMsg.ID = nodeId + cob_sdo_receive;
            CANMsg.LEN = 8;
            CANMsg.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;


            // Unused-byte count shifted into bits 2–3: size 1 gives 12, 2 gives 8, 3 gives 4. Size
            // 4 and any other size leave 0.
            byte n = 0;
            switch (size)
            {
            case 1:
                n = 12; break;
            case 2:
                n = 8; break;
            case 3:
                n = 4; break;
            }




            // For example a 2-byte write builds 0x20 | 0x02 | 0x01 | 0x08 = 0x2B.
            var command = (byte)(sdo_ccs_initiating_download | (sdo_expedited_transfer | sdo_data_size_specified | n));

            // A read sends the plain upload command 0x40 with zeroed data bytes.
            if (size == 0)
            {
                command = sdo_ccs_initiating_upload;
                data = 0;
            }


            CANMsg.DATA[0] = command;

            // BitConverter returns bytes in machine order; low byte first on little-endian
            // hardware gives the layout the dispatcher decodes. Only the low 16 bits of index are
            // sent.
            var indexBytes = BitConverter.GetBytes(index);
            CANMsg.DATA[1] = indexBytes[0];
            CANMsg.DATA[2] = indexBytes[1];
            CANMsg.DATA[3] = subIndex;

            var dataBytes = BitConverter.GetBytes(data);
            CANMsg.DATA[4] = dataBytes[0];
            CANMsg.DATA[5] = dataBytes[1];
            CANMsg.DATA[6] = dataBytes[2];
            CANMsg.DATA[7] = dataBytes[3];

            logger.Trace($"> SDO NodeId: 0x{ExtractNodeId(CANMsg.ID):X2}, Cob = {ExtractCob(CANMsg.ID):X4} {CANMsg.DATA[0]:X2} {CANMsg.DATA[1]:X2} {CANMsg.DATA[2]:X2} {CANMsg.DATA[3]:X2} {CANMsg.DATA[4]:X2} {CANMsg.DATA[5]:X2} {CANMsg.DATA[6]:X2} {CANMsg.DATA[7]:X2}");


            // The flag is set before writing, so an answer that arrives immediately still finds it
            // set and clears it.
            if (wait && (device != null))
            {
                device.waitingForSDOAnswer = true;
                device.lastSDOIndex = index;
                device.sdoError = 0;
            }

            var stsResult = retryPolicy.Execute(() => PCANBasic.Write(Channel, ref CANMsg));

            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
                logger.Warn($"SDOMessage error {stsResult}");

            // Polls up to 40 × 50 ms, about 2 s after a 10 ms pause. The return value is only the
            // write status, so callers read the outcome from waitingForSDOAnswer and sdoError.
            if (wait && (device != null))
            {
                Thread.Sleep(10);
                int trys = 0;
                while (device.waitingForSDOAnswer && trys < 40)
                {
                    trys++;
                    logger.Trace($"NodeID: 0x{nodeId:X2} :: waiting for answer of index 0x{device.lastSDOIndex:X4}");
                    Thread.Sleep(50);
                }
            }


            return stsResult;
        }


        /// <summary>
        /// Send a CAN segmented SDO message to a node (used for upload i.e. read)
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="toggle"></param>
        /// <returns></returns>
        public TPCANStatus SDOMessageSegment(byte nodeId, byte toggle)
        {
            // Requests the next upload segment: command 0x60 combined with the toggle (0 or 16),
            // all other bytes zero.
            TPCANMsg CANMsg = new TPCANMsg();
            CANMsg.DATA = new byte[8];
            CANMsg.ID = nodeId + cob_sdo_receive;
            CANMsg.LEN = 8;
            CANMsg.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;

            var command = (byte)(sdo_ccs_segment_upload | toggle);

            CANMsg.DATA[0] = command;
            CANMsg.DATA[1] = 0;
            CANMsg.DATA[2] = 0;
            CANMsg.DATA[3] = 0;
            CANMsg.DATA[4] = 0;
            CANMsg.DATA[5] = 0;            
            CANMsg.DATA[6] = 0;
            CANMsg.DATA[7] = 0;

            logger.Trace($"> SDO NodeId: 0x{ExtractNodeId(CANMsg.ID):X2}, Cob = {ExtractCob(CANMsg.ID):X4} {CANMsg.DATA[0]:X2} {CANMsg.DATA[1]:X2} {CANMsg.DATA[2]:X2} {CANMsg.DATA[3]:X2} {CANMsg.DATA[4]:X2} {CANMsg.DATA[5]:X2} {CANMsg.DATA[6]:X2} {CANMsg.DATA[7]:X2}");

            // Called from the reader thread, so retry delays here also pause frame reading.
            TPCANStatus stsResult = retryPolicy.Execute(() => PCANBasic.Write(Channel, ref CANMsg));

            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
                logger.Warn($"SDOMessage error {stsResult}");

            return stsResult;
        }



        /// <summary>
        /// Save all parameters of 2000-BD to NVM (flash)
        /// </summary>
        /// <param name="nodeId"></param>
        public void StoreAllParameters(byte nodeId)
        {
            // Does nothing when no device has this node id; the values 5000 and true go unchanged
            // to the device's method.
            BaseCANDevice deviceConf = FoundDevices.FindExact(x => x.NodeId == nodeId);

            if (deviceConf != null)
            {
                deviceConf.StoreAllParameters(nodeId, 5000, true);
            }
        }

        /// <summary>
        /// Scan for a valid baudrate
        /// </summary>
        /// <returns></returns>
        public DISBaudrate? ScanBaudrate()
        {
            // Time spent listening at each baud rate before the frame count is read.
            int waitMsec = 500;
            // Closes any open channel so each rate starts from a fresh Initialize.
            Uninitialize();
            // Candidate rates are tried in the order GetWithOrder returns.
            var avilableBaudrates = EnumExtenstions.GetWithOrder(typeof(DISBaudrate));

            DISBaudrate? foundBaudrate = null;

            try
            {
                foreach (var item in avilableBaudrates)
                {
                    var baudrate = CANUtils.DISToPCANBaudrate(item);
                    // Listen-only mode keeps the adapter passive on the bus while frames are only
                    // counted, not dispatched.
                    Initialize(baudrate, TPCANMode.ListenOnly, false);
                    Thread.Sleep(waitMsec);

                    // Read before Uninitialize, since the next Initialize resets the counter.
                    var received = MessagesReceived;
                    logger.Debug($"{received} messages received for baudrate: {item}");
                    Uninitialize();

                    // do not use "all messages received", since one node may be selected, i.e 1 messages received at each poll.
                    //
                    if (received >= 10)
                    {
                        // At least 10 frames in 500 ms accepts the rate and stops the scan.
                        foundBaudrate = (DISBaudrate)item;
                        break;
                    }
                }
                logger.Debug($"Found baudrate: {foundBaudrate}");
            }
            catch (OperationCanceledException ex)
            {
                // A Cancel in the retry dialog ends the whole scan.
                logger.Error("ScanBaudrate canceled by user: " + ex.Message);
            }
            catch (Exception ex)
            {
                logger.Error("ScanBaudrate : " + ex.Message);
            }

            // Null when no rate reached 10 frames or the scan was aborted.
            return foundBaudrate;

        }

    }
}
