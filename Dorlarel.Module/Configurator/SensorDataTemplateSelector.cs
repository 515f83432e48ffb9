/*
 * Picks a row template for a CAN device entry by its DeviceType: one device type gets the QG65
 * template, and all other types get the DI template. Items that are not device view models get no
 * template.
 */
using Dorlarel.Communication.CAN.Devices;
using Dorlarel.Module.Configurator.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Dorlarel.Module.Configurator
{
	public class SensorDataTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			CANDeviceViewModel viewModel = item as CANDeviceViewModel;

			if (null == viewModel)
			{
				return null;
			}


			// Both inclino dynamic types resolve to the same resource as the fallback;
			// FindResource searches upward from the container.
			if (viewModel.DeviceType == BaseCANDevice.device_type_dis_inclino_dynamic_c1)
			{
				return element.FindResource("DISDI_ItemTemplate") as DataTemplate;
			}
			else if (viewModel.DeviceType == BaseCANDevice.device_type_dis_inclino_dynamic_c2)
			{
				return element.FindResource("DISDI_ItemTemplate") as DataTemplate;
			}
			else if (viewModel.DeviceType == BaseCANDevice.device_type_dis_qg65)
			{
				return element.FindResource("DISQG65_ItemTemplate") as DataTemplate;
			}

			return element.FindResource("DISDI_ItemTemplate") as DataTemplate;
		}
	}
}
