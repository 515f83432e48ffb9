/*
 * Provides a one-wire configurator view model with a single scan command, whose availability check
 * is CanScanNodes and whose action is ExecuteScanNodes, plus an NLog logger for the class.
 */
using Dorlarel.UI.General;
using NLog;

namespace Dorlarel.Module.Configurator.ViewModels
{
    class OneWireConfiguratorViewModel : ViewModelBase
    {
        #region Fields
        Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor
        public OneWireConfiguratorViewModel()
        {
            ScanCommand = new RelayCommand(ExecuteScanNodes, CanScanNodes);
        }
        #endregion

        #region Properties
        public RelayCommand ScanCommand { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Returns true unconditionally, so this check never blocks the scan command.
        /// </summary>
        public bool CanScanNodes() { return true; }
        public void ExecuteScanNodes(object parameter) { 
        }

        #endregion
    }
}
