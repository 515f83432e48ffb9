// Stand-in for the InteractiveDataDisplay.WPF chart library, which no registry here serves. It
// draws nothing: Chart only holds its content and LineGraph only keeps the values it is given,
// so that the configurator's live charts build and run their code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InteractiveDataDisplay.WPF
{
	public class Chart : ContentControl
	{
	}

	public class LineGraph : FrameworkElement
	{
		public string Description { get; set; }

		public Brush Stroke { get; set; }

		public double StrokeThickness { get; set; }

		/// <summary>
		/// The values of the last PlotY call.
		/// </summary>
		public List<object> PlottedValues { get; private set; } = new List<object>();

		public void PlotY(IEnumerable values)
		{
			PlottedValues = values.Cast<object>().ToList();
		}
	}
}
