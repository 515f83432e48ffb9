/*
 * Plots live longitudinal and lateral slope histories of CAN devices in two line-graph panels,
 * refreshed by a 50 ms dispatcher timer that the constructor starts. Each tick splits the view
 * model's devices into plotted and hidden sets and computes padded axis ranges. It then adds or
 * updates one LineGraph per device and direction, drops lines of hidden or vanished devices, and
 * replots two scale series that set the axis span. The graphs list and the panels' children are
 * changed together so that they stay in step. Buttons stop or restart the timer, clear histories
 * and copy the plot area to the clipboard.
 */
using InteractiveDataDisplay.WPF;
using Dorlarel.Module.Configurator.ViewModels;
using Dorlarel.Shared;
using Dorlarel.UI.General;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Dorlarel.Module
{
	/// <summary>
	/// Interaction logic for CANConfiguratorView.xaml
	/// </summary>
	public partial class CANConfiguratorView : UserControl
	{
		/// <summary>
		/// Ticks run on the UI dispatcher, so the handler can touch controls directly; the start
		/// and stop buttons toggle it.
		/// </summary>
		private DispatcherTimer dispatcherTimer = new DispatcherTimer();
		/// <summary>
		/// Every LineGraph currently placed in either panel, looked up by Name; entries are added
		/// and removed together with the panel children.
		/// </summary>
		private List<LineGraph> graphs = new List<LineGraph>();
		/// <summary>
		/// Reused buffer for the scale series, cleared before each fill.
		/// </summary>
		private List<decimal> rangeData = new List<decimal>();

		public CANConfiguratorView()
		{
			InitializeComponent();
			DataContext = new CANConfiguratorViewModel();
			dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
			dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
			dispatcherTimer.Start();
		}

		/// <summary>
		/// Uses the same device filter as the plotted set in the tick. min and max are seeded from
		/// the first device's history, or stay zero if that history is empty, then widened by each
		/// device's range and padded by 2.5. Example: histories spanning -1 to 4 give -3.5 and 6.5.
		/// countLateral sums lateral history lengths whichever direction is asked for.
		/// </summary>
		private void GetMinMaxRange(out decimal min, out decimal max, bool longitudinal, out int countLateral)
		{
			List<CANDeviceViewModel> devices =
				(((CANConfiguratorViewModel)DataContext).
				Devices.Where(i => (i.StatusColor != Brushes.Red) && (i.State == null || i.State == Communication.CAN.NMTState.Operational))).ToList();
			max = default(decimal);
			min = default(decimal);
			countLateral = 0;
			if (devices.Count() > 0)
			{
				try
				{
					// Min and Max throw on an empty sequence; the catch leaves the seed at zero.
					min = longitudinal ? devices[0].HistorySlopeLongitudinal.Min() : devices[0].HistorySlopeLateral.Min();
					max = longitudinal ? devices[0].HistorySlopeLongitudinal.Max() : devices[0].HistorySlopeLateral.Max();
				}
				catch { }
			}
			foreach (var device in devices)
			{
				decimal dataMin = default(decimal);
				decimal dataMax = default(decimal);
				bool hasData = false;

				countLateral += device.HistorySlopeLateral.Count();

				try
				{
					dataMin = longitudinal ? device.HistorySlopeLongitudinal.Min() : device.HistorySlopeLateral.Min();
					dataMax = longitudinal ? device.HistorySlopeLongitudinal.Max() : device.HistorySlopeLateral.Max();
					hasData = true;
				}
				catch { }
				// A device with an empty history is skipped.
				if (hasData)
				{
					if (dataMax > max)
					{
						max = dataMax;
					}
					if (dataMin < min)
					{
						min = dataMin;
					}
				}
			}
			// The padding keeps the extreme points off the plot edges.
			max += 2.5m;
			min -= 2.5m;
		}

		private void DispatcherTimer_Tick(object sender, EventArgs e)
		{
			CANConfiguratorViewModel vm = (CANConfiguratorViewModel)DataContext;

			// This set is red devices plus those that are neither Operational nor without state.
			// Their lines are removed; the next loop plots the others.
			var hiddenDevices = vm.Devices.Where(i => (i.StatusColor == Brushes.Red) || !(i.State == null || i.State == Communication.CAN.NMTState.Operational)).ToList();
			var plottedDevices = vm.Devices.Where(i => (i.StatusColor != Brushes.Red) && ((i.State == null || i.State == Communication.CAN.NMTState.Operational))).ToList();

			decimal dataMinLongitudinal;
			decimal dataMaxLongitudinal;

			decimal dataMinLateral;
			decimal dataMaxLateral;

			int countLateral;

			// Both calls compute the same lateral count, so overwriting it in the second call
			// changes nothing.
			GetMinMaxRange(out dataMinLongitudinal, out dataMaxLongitudinal, true, out countLateral);
			GetMinMaxRange(out dataMinLateral, out dataMaxLateral, false, out countLateral);

			// The lateral row collapses to zero height when no plotted device has any lateral
			// history.
			if (countLateral > 0)
			{
				rowLongitudinal.Height = new GridLength(20, GridUnitType.Star);
				rowLateral.Height = new GridLength(20, GridUnitType.Star);
			}
			else
			{
				rowLongitudinal.Height = new GridLength(20, GridUnitType.Star);
				rowLateral.Height = new GridLength(0);
			}


			foreach (var dev in hiddenDevices)
			{
				// NodeId 10 gives "longitudinal0A"; these two names per node are the keys into
				// graphs.
				var graphName = string.Format("longitudinal{0:X2}", dev.NodeId);
				var graph = graphs.Where(x => x.Name.Equals(graphName)).FirstOrDefault();
				if (null != graph)
				{
					graph.Visibility = Visibility.Collapsed;
					linesLongitudinal.Children.Remove(graph);
					graphs.Remove(graph);
				}

				graphName = string.Format("lateral{0:X2}", dev.NodeId);
				graph = graphs.Where(x => x.Name.Equals(graphName)).FirstOrDefault();
				if (null != graph)
				{
					graph.Visibility = Visibility.Collapsed;
					linesLateral.Children.Remove(graph);
					graphs.Remove(graph);
				}

			}

			foreach (var dev in plottedDevices)
			{
				// Each plotted device's history cap follows the view model's selected point count.
				dev.MaxDataToStore = vm.SelectedDataPoint;

				var graphName = string.Format("longitudinal{0:X2}", dev.NodeId);
				var graph = graphs.Where(x => x.Name.Equals(graphName)).FirstOrDefault();
				if (null == graph)
				{
					graph = CreateLineGraph(dev, graphName, linesLongitudinal);
					graphs.Add(graph);
				}
				graph.Description = GetGraphDescription(dev);
				// The history is plotted in the reverse of its stored order.
				graph.PlotY(dev.HistorySlopeLongitudinal.Reverse());
				graph.Visibility = Visibility.Visible;

				graphName = string.Format("lateral{0:X2}", dev.NodeId);
				graph = graphs.Where(x => x.Name.Equals(graphName)).FirstOrDefault();
				if (null == graph)
				{
					graph = CreateLineGraph(dev, graphName, linesLateral);
					graphs.Add(graph);
				}
				graph.Description = GetGraphDescription(dev);
				graph.PlotY(dev.HistorySlopeLateral.Reverse());
				graph.Visibility = Visibility.Visible;
			}


			// Removes at most one graph per tick whose Tag matches no current device. The break
			// leaves the foreach before the modified list is enumerated again; any further stale
			// graphs go on later ticks.
			try
			{
				foreach (var graph in graphs)
				{
					var dev = vm.Devices.Where(x => x.NodeId == (byte)graph.Tag).FirstOrDefault();
					if (null == dev)
					{
						// Graph names carry either prefix; a name containing this fragment belongs
						// to the longitudinal panel.
						if (graph.Name.Contains("ongitudina"))
						{
							linesLongitudinal.Children.Remove(graph);
						}
						else
						{
							linesLateral.Children.Remove(graph);
						}
						graphs.Remove(graph);
						break;
					}
				}
			}
			catch { }

			// The scale series is max followed by SelectedDataPoint - 1 copies of min. For
			// example, 3 points give [max, min, min], so it spans the padded range across the same
			// x extent as the histories.
			rangeData.Clear();
			rangeData.Add(dataMaxLongitudinal);
			for (int i = 0; i < vm.SelectedDataPoint - 1; i++)
			{
				rangeData.Add(dataMinLongitudinal);
			}
			lgScaleLongitudinal.PlotY(rangeData);

			rangeData.Clear();
			rangeData.Add(dataMaxLateral);
			for (int i = 0; i < vm.SelectedDataPoint - 1; i++)
			{
				rangeData.Add(dataMinLateral);
			}
			lgScaleLateral.PlotY(rangeData);
		}

		/// <summary>
		/// The Tag holds the NodeId, which the stale-graph sweep casts back to byte to match a
		/// device.
		/// </summary>
		private LineGraph CreateLineGraph(CANDeviceViewModel dev, string graphName, Grid grid)
		{
			LineGraph graph = new LineGraph();
			graph.Tag = dev.NodeId;
			graph.Name = graphName;
			grid.Children.Add(graph);
			graph.Stroke = dev.Color;
			graph.StrokeThickness = 3;
			return graph;
		}

		/// <summary>
		/// The node id is shown as two hex digits, and the product code and software version are
		/// added only for DIS devices.
		/// </summary>
		private string GetGraphDescription(CANDeviceViewModel dev)
		{
			switch (dev.VendorCode)
			{
				case VendorCode.DIS:
					return $"0x{dev.NodeId:X2} - {dev.ProductCode} - {dev.SoftwareVersion}";
				case VendorCode.AKS:
					return $"0x{dev.NodeId:X2} - AKS";
				case VendorCode.Sick:
					return $"0x{dev.NodeId:X2} - Sick";
				default:
					return $"0x{dev.NodeId:X2} - Other";
			}
		}

		/// <summary>
		/// The next tick plots the emptied histories, and the lateral row then collapses.
		/// </summary>
		private void btnClearLive_Click(object sender, RoutedEventArgs e)
		{
			var vm = (CANConfiguratorViewModel)DataContext;
			foreach (var dev in vm.Devices)
			{
				dev.HistorySlopeLongitudinal.Clear();
				dev.HistorySlopeLateral.Clear();
			}
		}

		/// <summary>
		/// Stopping the timer freezes the plot; the button states keep only the opposite action
		/// enabled.
		/// </summary>
		private void btnStopLive_CLick(object sender, RoutedEventArgs e)
		{
			dispatcherTimer.Stop();
			btnStartLive.IsEnabled = true;
			btnStopLive.IsEnabled = false;
		}

		private void btnStartLive_CLick(object sender, RoutedEventArgs e)
		{
			dispatcherTimer.Start();
			btnStopLive.IsEnabled = true;
			btnStartLive.IsEnabled = false;
		}

		/// <summary>
		/// Renders at the element's actual size, rounded to whole pixels, at 96 DPI. Drawing
		/// through a VisualBrush into a fresh DrawingVisual puts the element at the origin of the
		/// bitmap, whatever its offset within its parent.
		/// </summary>
		public static void CopyUIElementToClipboard(FrameworkElement element)
		{
			double actualWidth = element.ActualWidth;
			double actualHeight = element.ActualHeight;

			RenderTargetBitmap renderBitmap =
				new RenderTargetBitmap(
					(int)Math.Round(actualWidth),
					(int)Math.Round(actualHeight),
					96d,
					96d,
					PixelFormats.Default);
			DrawingVisual visual = new DrawingVisual();

			using (DrawingContext dc = visual.RenderOpen())
			{
				VisualBrush visualBrush = new VisualBrush(element);
				dc.DrawRectangle(visualBrush, null,
					new Rect(new System.Windows.Point(), new System.Windows.Size(actualWidth, actualHeight)));
			}

			renderBitmap.Render(visual);

			Clipboard.SetImage(renderBitmap);
		}

		private void btnCopyLive_CLick(object sender, RoutedEventArgs e)
		{
			CopyUIElementToClipboard(gridGraphs);
		}

		/// <summary>
		/// Gives the view model its closing hook when the control leaves the tree.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (DataContext is IClosing viewModel)
			{
				viewModel.OnClosing();
			}
		}
		

	}
}
