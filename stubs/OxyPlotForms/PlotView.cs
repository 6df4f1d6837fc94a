// Stand-in for OxyPlot.Xamarin.Forms (not served by any registry): the view the chart
// pages put in XAML with Model="{Binding ...}". It holds the bound PlotModel and draws nothing.
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}
