// Stand-in for the OxyPlot.Wpf package, which the NuGet registry here does not serve.
// It holds only what housekeeping_element calls: the PlotView control, which keeps its
// PlotModel but draws nothing, and the OxyColor.ToBrush() extension. The plot model itself
// is the real OxyPlot.Core.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public PlotModel Model { get; set; }

        public void ResetAllAxes()
        {
            Model?.ResetAllAxes();
        }
    }

    public static class ConverterExtensions
    {
        public static SolidColorBrush ToBrush(this OxyColor color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
