/*
 * Adds a sensor zeroing command to the CAN device view model: it writes 0x01 to the QG65 zeroing
 * object-dictionary entry at this NodeId, waits one second, then sends a second SDO message on the
 * same entry. Clone builds a new QG65 instance and hands it to Map, so the copy keeps this subtype
 * and its command.
 */
using Dorlarel.Communication.CAN;
using Dorlarel.Communication.CAN.Devices;
using Dorlarel.UI.General;
using NLog;
using System.Threading;

namespace Dorlarel.Module.Configurator.ViewModels
{
    class QG65_CANDeviceViewModel : CANDeviceViewModel 
    {
        #region Fields

        private byte _zeroing;

        #endregion

        public RelayCommand ZeroingCommand { get; private set; }

        public QG65_CANDeviceViewModel() : base()
        {
            ZeroingCommand = new RelayCommand(ExecuteZeroing, CanZeroing);
        }
        public override CANDeviceViewModel Clone()
        {
            // Created as the QG65 type rather than the base so the clone still carries
            // ZeroingCommand.
            CANDeviceViewModel newItem = new QG65_CANDeviceViewModel();
            Map(newItem);
            return newItem;
        }

        /// <summary>
        /// Metoda za nuliranje senzora
        /// </summary>
        public void ExecuteZeroing(object parameter)
        {
            CANHandler.Instance.SDOMessage(NodeId, QG65_CANDevice.od_index_zeroing, QG65_CANDevice.od_subindex_zeroing, 1, 0x01, true);
            // Blocks the calling thread for one second between the write and the follow-up
            // message.
            System.Threading.Thread.Sleep(1000);
            // Uses the same index and subindex as the write but passes no size or value.
            CANHandler.Instance.SDOMessage(NodeId, QG65_CANDevice.od_index_zeroing, QG65_CANDevice.od_subindex_zeroing, true);        }

        /// <summary>
        /// Property nuliranja
        /// </summary>
        public byte Zeroing
        {
            get { return _zeroing; }
            set
            {
                SetProperty<byte>(ref _zeroing, value, () => Zeroing);
            }
        }

        /// <summary>
        /// Metoda kojom se omogucava izvrsavanje metoda nad CMD - zeroing DIM.
        /// </summary>
        public bool CanZeroing()
        {
            return true;
        }



    }


}
