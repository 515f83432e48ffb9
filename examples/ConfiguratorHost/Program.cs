using System;
using System.Windows;
using Dorlarel.Module;

namespace Dorlarel.Examples
{
	/// <summary>
	/// A host for the configurator: one window holding a CANConfiguratorView.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			var window = new Window { Title = "CAN configurator", Width = 1400, Height = 800, Content = new CANConfiguratorView() };
			new Application().Run(window);
		}
	}
}
