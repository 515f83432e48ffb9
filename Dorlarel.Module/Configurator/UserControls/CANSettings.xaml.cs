using Dorlarel.Communication.CAN;
using Dorlarel.Module.Configurator.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorlarel.Module.Configurator.UserControls
{
    /// <summary>
    /// Interaction logic for CANSettings.xaml
    /// </summary>
    public partial class CANSettings : UserControl
    {
        #region Constructor

        public CANSettings()
        {
            this.InitializeComponent();

            // Metadata for a dependency property can be overridden only once per type, so a second
            // CANSettings instance throws here; the empty catch keeps later instances working.
            try
            {
                //set ToolTip to biggest possible time when it won't close
                ToolTipService.ShowDurationProperty.OverrideMetadata(
                    typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            }
            catch
            {
            }
        }
        #endregion
    }
}
