/*
 * Builds the page's view in code: a bordered 2x2 grid of quadrant readings above five
 * caption/value rows for mean, minimum, maximum, pass and fail. Quadrant and value labels take
 * their text from bindings on the page's binding context. Data triggers recolor each quadrant
 * label by its reading status. The pass and fail rows bind their visibility to ShowPassFail.
 */
using TalriZa.PageModels;
using TalriZa.Portable.Extensions;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurfaceCleanlinessBatchReadingQuadrantPage : FreshBasePage
    {
		public SurfaceCleanlinessBatchReadingQuadrantPage ()
		{
			InitializeComponent ();
            Icon = (FileImageSource)ImageSource.FromFile("quadrant.png");
        }

        /// <summary>
        /// Row 0 is the only Star row, so the quadrant area gets whatever height is left after the
        /// five 30-unit rows. Inside quadrantGrid, the 1-unit rows and columns at indices 0, 2 and
        /// 4 show its black background through zero spacing as border lines. The four white labels
        /// fill the Star cells at indices 1 and 3.
        /// </summary>
        private void InitializeComponent()
        {
            Icon = (FileImageSource)ImageSource.FromFile("quadrant.png");

            var layoutGrid = new Grid
            {
                Margin = new Thickness(10)
            };
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var quadrantGrid = new Grid
            {
                Margin = new Thickness(10),
                BackgroundColor = Color.Black,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            quadrantGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            quadrantGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            quadrantGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            quadrantGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            quadrantGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            quadrantGrid.Children.Add(CreateQuadrantLabel(0, 1, 1));
            quadrantGrid.Children.Add(CreateQuadrantLabel(1, 1, 3));
            quadrantGrid.Children.Add(CreateQuadrantLabel(2, 3, 1));
            quadrantGrid.Children.Add(CreateQuadrantLabel(3, 3, 3));

            var squareView = new SquareContentView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = quadrantGrid
            };
            Grid.SetRow(squareView, 0);
            Grid.SetColumn(squareView, 0);
            Grid.SetColumnSpan(squareView, 2);
            layoutGrid.Children.Add(squareView);

            layoutGrid.Children.Add(CreateCaptionLabel("Mean", 1, null));
            layoutGrid.Children.Add(CreateValueLabel("Mean", 1, null));
            layoutGrid.Children.Add(CreateCaptionLabel("Minimum", 2, null));
            layoutGrid.Children.Add(CreateValueLabel("Minimum", 2, null));
            layoutGrid.Children.Add(CreateCaptionLabel("Maximum", 3, null));
            layoutGrid.Children.Add(CreateValueLabel("Maximum", 3, null));
            layoutGrid.Children.Add(CreateCaptionLabel("Pass", 4, "ShowPassFail"));
            layoutGrid.Children.Add(CreateValueLabel("Pass", 4, "ShowPassFail"));
            layoutGrid.Children.Add(CreateCaptionLabel("Fail", 5, "ShowPassFail"));
            layoutGrid.Children.Add(CreateValueLabel("Fail", 5, "ShowPassFail"));

            Content = layoutGrid;
        }

        /// <summary>
        /// Index selects the bound Quadrant entry, and row and column must name a Star cell. For
        /// example, index 2 goes to row 3, column 1, the bottom-left quadrant.
        /// </summary>
        private static Label CreateQuadrantLabel(int index, int row, int column)
        {
            var label = new Label
            {
                BackgroundColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, "Quadrant[" + index + "].Text");
            label.TextColor = Color.Black;
            label.VerticalTextAlignment = TextAlignment.Center;

            string statusPath = "Quadrant[" + index + "].Status";
            // Above and below specification share red, within specification is green, and the
            // label falls back to the black set above when no status matches.
            label.Triggers.Add(CreateStatusTrigger(statusPath, ReadingStatus.Default, Color.FromHex("#000000")));
            label.Triggers.Add(CreateStatusTrigger(statusPath, ReadingStatus.AboveSpecification, Color.FromHex("#FF0000")));
            label.Triggers.Add(CreateStatusTrigger(statusPath, ReadingStatus.BelowSpecification, Color.FromHex("#FF0000")));
            label.Triggers.Add(CreateStatusTrigger(statusPath, ReadingStatus.WithinSpecification, Color.FromHex("#00AA00")));
            return label;
        }

        /// <summary>
        /// The setter applies while the bound value equals status and is undone when it stops
        /// matching.
        /// </summary>
        private static DataTrigger CreateStatusTrigger(string statusPath, ReadingStatus status, Color textColor)
        {
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(statusPath),
                Value = status
            };
            trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = textColor });
            return trigger;
        }

        private static Label CreateCaptionLabel(string textKey, int row, string visibilityPath)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            // With a null path the label stays always visible.
            if (visibilityPath != null)
                label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            // The caption is translated once here and is not bound, so it keeps the language in
            // effect at construction.
            label.Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null);
            label.TextColor = Color.Black;
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        private static Label CreateValueLabel(string valuePath, int row, string visibilityPath)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(label, row);
            // The value sits in column 1, end-aligned, opposite its caption in column 0.
            Grid.SetColumn(label, 1);
            if (visibilityPath != null)
                label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            label.SetBinding(Label.TextProperty, valuePath);
            label.TextColor = Color.Black;
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }
	}
}
