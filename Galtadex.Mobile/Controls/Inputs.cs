/*
 * Holds the Forms controls, cells and binding helpers that the pages and the platform renderers
 * use. Most types only declare bindable properties with defaults and no change callbacks. The
 * logic lies in a few places: FloatingLabelEntryEx keeps Text and SelectedIndex in step,
 * CapitalizeFirstLetter swaps the keyboard, ExtendedSwitchCell builds its own label and switch,
 * SegmentedButtonGroup rebuilds its buttons when its segments change, and MultiBinding turns its
 * own converter into a Xamarin.Forms multi-binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galtadex.Mobile
{
    /// <summary>
    /// An entry whose placeholder floats above the text; it can show itself as invalid and take focus
    /// when it is first shown.
    /// </summary>
    public class FloatingLabelEntry : Entry
    {
        /// <summary>
        /// These properties have no change callbacks, so setting one only stores the value for
        /// bindings and for whatever reads the control.
        /// </summary>
        public static readonly BindableProperty IsInvalidProperty =
            BindableProperty.Create(nameof(IsInvalid), typeof(bool), typeof(FloatingLabelEntry), false);

        public static readonly BindableProperty FocusOnDisplayProperty =
            BindableProperty.Create(nameof(FocusOnDisplay), typeof(bool), typeof(FloatingLabelEntry), false);

        public static readonly BindableProperty UpdateOnFocusChangeProperty =
            BindableProperty.Create(nameof(UpdateOnFocusChange), typeof(bool), typeof(FloatingLabelEntry), false);

        public bool IsInvalid
        {
            get => (bool)GetValue(IsInvalidProperty);
            set => SetValue(IsInvalidProperty, value);
        }

        public bool FocusOnDisplay
        {
            get => (bool)GetValue(FocusOnDisplayProperty);
            set => SetValue(FocusOnDisplayProperty, value);
        }

        public bool UpdateOnFocusChange
        {
            get => (bool)GetValue(UpdateOnFocusChangeProperty);
            set => SetValue(UpdateOnFocusChangeProperty, value);
        }
    }

    /// <summary>
    /// A floating-label entry that can also offer a list to pick its text from (ItemsSource, with
    /// SelectedIndex following the text) and a barcode button.
    /// </summary>
    public class FloatingLabelEntryEx : FloatingLabelEntry
    {
        public static readonly BindableProperty ShowBarcodeButtonProperty =
            BindableProperty.Create(nameof(ShowBarcodeButton), typeof(bool), typeof(FloatingLabelEntryEx), false);

        public static readonly BindableProperty BarcodeIsFileNameProperty =
            BindableProperty.Create(nameof(BarcodeIsFileName), typeof(bool), typeof(FloatingLabelEntryEx), false);

        /// <summary>
        /// Each change replaces Keyboard: true gives sentence capitalisation and false gives the
        /// default keyboard, overwriting any keyboard set elsewhere. The default false fires no
        /// callback, so Keyboard is untouched until the property is set.
        /// </summary>
        public static readonly BindableProperty CapitalizeFirstLetterProperty =
            BindableProperty.Create(nameof(CapitalizeFirstLetter), typeof(bool), typeof(FloatingLabelEntryEx), false,
                propertyChanged: (b, o, n) => ((FloatingLabelEntryEx)b).Keyboard = (bool)n ? Keyboard.Create(KeyboardFlags.CapitalizeSentence) : Keyboard.Default);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(FloatingLabelEntryEx));

        /// <summary>
        /// -1 means no item matches. TwoWay lets a binding to the view model get the index that the
        /// text produces.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(FloatingLabelEntryEx), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((FloatingLabelEntryEx)b).OnSelectedIndexChanged());

        public FloatingLabelEntryEx()
        {
            // The lookup uses exact string equality. With items "Red" and "Blue", typing "Blu"
            // gives -1 and "Blue" gives 1. A duplicate item resolves to its first position.
            TextChanged += (s, e) => SelectedIndex = Items.IndexOf(e.NewTextValue);
        }

        public bool ShowBarcodeButton
        {
            get => (bool)GetValue(ShowBarcodeButtonProperty);
            set => SetValue(ShowBarcodeButtonProperty, value);
        }

        public bool BarcodeIsFileName
        {
            get => (bool)GetValue(BarcodeIsFileNameProperty);
            set => SetValue(BarcodeIsFileNameProperty, value);
        }

        public bool CapitalizeFirstLetter
        {
            get => (bool)GetValue(CapitalizeFirstLetterProperty);
            set => SetValue(CapitalizeFirstLetterProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// The list is rebuilt from ItemsSource on every read, so changes to the source are seen
        /// without any notification. A null ItemsSource gives an empty list, so every text maps to
        /// -1.
        /// </summary>
        private List<string> Items => ItemsSource?.Cast<object>().Select(i => i?.ToString()).ToList() ?? new List<string>();

        private void OnSelectedIndexChanged()
        {
            var items = Items;
            // An index out of range, including -1, leaves the text alone. The inequality check
            // skips a write when the index came from typing, so TextChanged and this callback do
            // not call each other again.
            if (SelectedIndex >= 0 && SelectedIndex < items.Count && Text != items[SelectedIndex])
            {
                Text = items[SelectedIndex];
            }
        }
    }

    public class PlaceholderEditor : Editor
    {
        public static readonly BindableProperty ShowBorderProperty =
            BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(PlaceholderEditor), false);

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }
    }

    /// <summary>
    /// The values are bit flags that combine: Top is 3, Bottom is 12 and All is 15.
    /// </summary>
    [Flags]
    public enum RoundedCorners
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        Top = TopLeft | TopRight,
        Bottom = BottomLeft | BottomRight,
        All = Top | Bottom
    }

    public class AdvancedFrame : Frame
    {
        /// <summary>
        /// Corners defaults to All, so a frame rounds every corner unless told otherwise.
        /// </summary>
        public static readonly BindableProperty CornersProperty =
            BindableProperty.Create(nameof(Corners), typeof(RoundedCorners), typeof(AdvancedFrame), RoundedCorners.All);

        public static readonly BindableProperty InnerBackgroundProperty =
            BindableProperty.Create(nameof(InnerBackground), typeof(Color), typeof(AdvancedFrame), Color.Default);

        public RoundedCorners Corners
        {
            get => (RoundedCorners)GetValue(CornersProperty);
            set => SetValue(CornersProperty, value);
        }

        public Color InnerBackground
        {
            get => (Color)GetValue(InnerBackgroundProperty);
            set => SetValue(InnerBackgroundProperty, value);
        }
    }

    /// <summary>
    /// A cell that is not highlighted when tapped.
    /// </summary>
    public class NoClickViewCell : ViewCell
    {
    }

    public class SquareContentView : ContentView
    {
    }

    /// <summary>
    /// A text cell with a check mark; the list's selection sets it.
    /// </summary>
    public class CheckCell : TextCell
    {
        /// <summary>
        /// Checked is TwoWay so that a change to the check mark reaches the bound model.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckCell), false, BindingMode.TwoWay);

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }
    }

    /// <summary>
    /// A text and a switch, made as a view cell: the foldable list shows view cells only (its adapter
    /// takes each row's ViewCell), and the statistics pages put this cell in one.
    /// </summary>
    public class ExtendedSwitchCell : ViewCell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ExtendedSwitchCell));

        public static readonly BindableProperty OnProperty =
            BindableProperty.Create(nameof(On), typeof(bool), typeof(ExtendedSwitchCell), false, BindingMode.TwoWay);

        /// <summary>
        /// The height the cell asks for (its Height), as a view's HeightRequest.
        /// </summary>
        public static readonly BindableProperty HeightRequestProperty =
            BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(ExtendedSwitchCell), -1d,
                propertyChanged: (b, o, n) => ((ExtendedSwitchCell)b).Height = (double)n);

        public ExtendedSwitchCell()
        {
            // The label and the switch share the grid's single cell; the switch sits at the end
            // and the label fills the rest. Both bindings use the cell itself as their source, not
            // its BindingContext.
            var label = new Label { VerticalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            var toggle = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            // Toggling the switch writes On through this TwoWay binding, and On's own TwoWay mode
            // passes the value on to the bound model.
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(On), BindingMode.TwoWay, source: this));
            View = new Grid { Padding = new Thickness(15, 0), Children = { label, toggle } };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool On
        {
            get => (bool)GetValue(OnProperty);
            set => SetValue(OnProperty, value);
        }

        /// <summary>
        /// -1 is the default. The callback copies each new value to the cell's Height, and the
        /// default fires no callback.
        /// </summary>
        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }
    }

    public class ExtendedTextCell : TextCell
    {
    }

    public class ExtendedWebView : WebView
    {
        public static readonly BindableProperty ScaleToFitProperty =
            BindableProperty.Create(nameof(ScaleToFit), typeof(bool), typeof(ExtendedWebView), false);

        public bool ScaleToFit
        {
            get => (bool)GetValue(ScaleToFitProperty);
            set => SetValue(ScaleToFitProperty, value);
        }
    }

    /// <summary>
    /// A segment is a BindableObject, not a view; it supplies only the Title that its button shows.
    /// </summary>
    public class SegmentedButton : BindableObject
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SegmentedButton));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }

    /// <summary>
    /// A row of buttons, one per segment; tapping one makes it the selected segment.
    /// </summary>
    public class SegmentedButtonGroup : StackLayout
    {
        public static readonly BindableProperty OnColorProperty =
            BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(SegmentedButtonGroup), Color.Default);

        /// <summary>
        /// Index 0 is selected by default, and TwoWay sends taps back to the bound model.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedButtonGroup), 0, BindingMode.TwoWay);

        public SegmentedButtonGroup()
        {
            Orientation = StackOrientation.Horizontal;
            var segments = new System.Collections.ObjectModel.ObservableCollection<SegmentedButton>();
            // Every change to the collection clears and rebuilds all the buttons, so there is
            // always one button per segment, in order.
            segments.CollectionChanged += (s, e) =>
            {
                Children.Clear();
                for (var i = 0; i < segments.Count; i++)
                {
                    // The index is copied into a fresh local each time round, because the loop
                    // variable is shared by all iterations; without the copy every handler would
                    // see segments.Count.
                    var index = i;
                    var button = new Button();
                    // The binding uses the segment as its source, so a later change to its Title
                    // updates the button's text.
                    button.SetBinding(Button.TextProperty, new Binding(nameof(SegmentedButton.Title), source: segments[i]));
                    button.Clicked += (b, a) => SelectedIndex = index;
                    Children.Add(button);
                }
            };
            SegmentedButtons = segments;
        }

        /// <summary>
        /// Only a getter exists: the pages fill or change this list, since replacing it would
        /// escape the handler that builds the buttons.
        /// </summary>
        public IList<SegmentedButton> SegmentedButtons { get; }

        public Color OnColor
        {
            get => (Color)GetValue(OnColorProperty);
            set => SetValue(OnColorProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }
    }

    public interface IFoldableListViewExpandState
    {
        bool Expanded { get; set; }
    }

    /// <summary>
    /// Lets a group header's binding be worked out against the group, to read its text.
    /// </summary>
    public class HeaderProxy : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(HeaderProxy));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>
    /// A list of groups, each with a header that folds its items away; its platform renderer shows
    /// the rows.
    /// </summary>
    public class FoldableListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(FoldableListView));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(FoldableListView), null, BindingMode.TwoWay);

        /// <summary>
        /// Selection is allowed by default, and the footer spacing height defaults to 0.
        /// </summary>
        public static readonly BindableProperty AllowSelectionProperty =
            BindableProperty.Create(nameof(AllowSelection), typeof(bool), typeof(FoldableListView), true);

        public static readonly BindableProperty FooterSpacingHeightProperty =
            BindableProperty.Create(nameof(FooterSpacingHeight), typeof(double), typeof(FoldableListView), 0d);

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool AllowSelection
        {
            get => (bool)GetValue(AllowSelectionProperty);
            set => SetValue(AllowSelectionProperty, value);
        }

        public double FooterSpacingHeight
        {
            get => (double)GetValue(FooterSpacingHeightProperty);
            set => SetValue(FooterSpacingHeightProperty, value);
        }

        /// <summary>
        /// These two are plain properties, not bindable ones, so they can be set but never be the
        /// target of a binding.
        /// </summary>
        public BindingBase GroupDisplayBinding { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Several bindings whose values go through one converter into one target property, recomputed
    /// whenever any of them changes.
    /// </summary>
    [ContentProperty(nameof(Bindings))]
    public class MultiBinding : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// Bindings is the content property, so binding elements written inside the extension in
        /// XAML are added to this list.
        /// </summary>
        public IList<BindingBase> Bindings { get; } = new List<BindingBase>();

        public IMultiValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        /// <summary>
        /// Passing null is fine here, because ProvideValue never uses the service provider.
        /// </summary>
        public static implicit operator BindingBase(MultiBinding multiBinding) => multiBinding.ProvideValue(null);

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            // Each call builds a new Forms multi-binding holding its own copy of the bindings
            // list, so adding to Bindings afterwards does not change a binding already made.
            return new Xamarin.Forms.MultiBinding
            {
                Bindings = new List<BindingBase>(Bindings),
                Converter = new Adapter(Converter),
                ConverterParameter = ConverterParameter
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        /// <summary>
        /// It wraps the app's converter in the interface that Xamarin.Forms expects. ConvertBack
        /// throws, so values only flow from the sources to the target.
        /// </summary>
        private class Adapter : Xamarin.Forms.IMultiValueConverter
        {
            private readonly IMultiValueConverter _converter;

            public Adapter(IMultiValueConverter converter)
            {
                // A null converter is stored as it is; Convert then fails the first time the
                // binding evaluates.
                _converter = converter;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
                _converter.Convert(values, targetType, parameter, culture);

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
