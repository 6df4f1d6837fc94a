/*
 * Declares the Myco family of Xamarin.Forms controls and small helpers for building pages in code.
 * Most types only store values in bindable properties. A few copy a value onto a built-in property
 * through a property-changed callback: MycoLabel's WordWrap and StrikeThrough, and MycoContainer's
 * TransparentInput. Grid placement lives only in Xamarin.Forms.Grid's attached properties.
 * MycoGrid re-exposes them, MycoGridInfo wraps one object to read and write them, and
 * BindableObjectExtensions sets them in chains, so all three routes change the same values.
 * MycoCommand is a minimal ICommand that can always execute.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// The base of the Myco views: a plain box with a background, placed in a MycoGrid by its
    /// attached Row and Column.
    /// </summary>
    public class MycoView : View
    {
        /// <summary>
        /// The property is typed as object, so it accepts any value without conversion. No default
        /// is given, so it starts as null.
        /// </summary>
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(object), typeof(MycoView));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>
        /// The view's place in its MycoGrid; setting a member sets the attached property.
        /// </summary>
        public MycoGridInfo Grid => new MycoGridInfo(this);
    }

    /// <summary>
    /// Holds only a reference to one object and forwards each read and write to MycoGrid's static
    /// accessors. Because no state is kept, a fresh wrapper on every Grid access is harmless, and
    /// two wrappers of the same view always see the same values. For example, label.Grid.Row = 2
    /// ends in Xamarin.Forms.Grid.SetRow(label, 2), exactly what label.Row(2) does.
    /// </summary>
    public class MycoGridInfo
    {
        private readonly BindableObject _view;

        internal MycoGridInfo(BindableObject view)
        {
            _view = view;
        }

        public int Column
        {
            get => MycoGrid.GetColumn(_view);
            set => MycoGrid.SetColumn(_view, value);
        }

        public int Row
        {
            get => MycoGrid.GetRow(_view);
            set => MycoGrid.SetRow(_view, value);
        }

        public int ColumnSpan
        {
            get => MycoGrid.GetColumnSpan(_view);
            set => MycoGrid.SetColumnSpan(_view, value);
        }

        public int RowSpan
        {
            get => MycoGrid.GetRowSpan(_view);
            set => MycoGrid.SetRowSpan(_view, value);
        }
    }

    /// <summary>
    /// The static members below hide Grid's own with the new keyword but point at the very same
    /// BindableProperty objects, so a value set through MycoGrid is the one the base Grid layout
    /// reads. The full Xamarin.Forms.Grid name is needed inside this class because the simple name
    /// Grid resolves to this class's Grid property, of type MycoGridInfo, which has none of these
    /// members.
    /// </summary>
    public class MycoGrid : Grid
    {
        /// <summary>
        /// The grid's own place in a parent MycoGrid, as MycoView.Grid.
        /// </summary>
        public MycoGridInfo Grid => new MycoGridInfo(this);

        public static new readonly BindableProperty RowProperty = Xamarin.Forms.Grid.RowProperty;
        public static new readonly BindableProperty ColumnProperty = Xamarin.Forms.Grid.ColumnProperty;
        public static new readonly BindableProperty RowSpanProperty = Xamarin.Forms.Grid.RowSpanProperty;
        public static new readonly BindableProperty ColumnSpanProperty = Xamarin.Forms.Grid.ColumnSpanProperty;

        public static new int GetRow(BindableObject view) => Xamarin.Forms.Grid.GetRow(view);
        public static new void SetRow(BindableObject view, int value) => Xamarin.Forms.Grid.SetRow(view, value);
        public static new int GetColumn(BindableObject view) => Xamarin.Forms.Grid.GetColumn(view);
        public static new void SetColumn(BindableObject view, int value) => Xamarin.Forms.Grid.SetColumn(view, value);
        public static new int GetRowSpan(BindableObject view) => Xamarin.Forms.Grid.GetRowSpan(view);
        public static new void SetRowSpan(BindableObject view, int value) => Xamarin.Forms.Grid.SetRowSpan(view, value);
        public static new int GetColumnSpan(BindableObject view) => Xamarin.Forms.Grid.GetColumnSpan(view);
        public static new void SetColumnSpan(BindableObject view, int value) => Xamarin.Forms.Grid.SetColumnSpan(view, value);
    }

    public class MycoLabel : Label
    {
        /// <summary>
        /// The label's place in its MycoGrid, as MycoView.Grid.
        /// </summary>
        public MycoGridInfo Grid => new MycoGridInfo(this);

        /// <summary>
        /// The callback runs only when the value changes, so a label whose WordWrap is never set
        /// keeps Label's own LineBreakMode. Setting false gives TailTruncation, and setting true
        /// again gives WordWrap. Setting LineBreakMode directly does not update WordWrap.
        /// </summary>
        public static readonly BindableProperty WordWrapProperty =
            BindableProperty.Create(nameof(WordWrap), typeof(bool), typeof(MycoLabel), true,
                propertyChanged: (b, o, n) => ((MycoLabel)b).LineBreakMode = (bool)n ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation);

        /// <summary>
        /// Overwrites TextDecorations as a whole: turning StrikeThrough off sets None, which also
        /// drops an underline set directly on the label.
        /// </summary>
        public static readonly BindableProperty StrikeThroughProperty =
            BindableProperty.Create(nameof(StrikeThrough), typeof(bool), typeof(MycoLabel), false,
                propertyChanged: (b, o, n) => ((MycoLabel)b).TextDecorations = (bool)n ? TextDecorations.Strikethrough : TextDecorations.None);

        /// <summary>
        /// Whether the text is cut at the label's bounds rather than drawn past them.
        /// </summary>
        public static readonly BindableProperty IsClippedToBoundsProperty =
            BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(MycoLabel), false);

        public bool WordWrap
        {
            get => (bool)GetValue(WordWrapProperty);
            set => SetValue(WordWrapProperty, value);
        }

        public bool StrikeThrough
        {
            get => (bool)GetValue(StrikeThroughProperty);
            set => SetValue(StrikeThroughProperty, value);
        }

        public bool IsClippedToBounds
        {
            get => (bool)GetValue(IsClippedToBoundsProperty);
            set => SetValue(IsClippedToBoundsProperty, value);
        }
    }

    /// <summary>
    /// Hosts Myco content among ordinary Forms views.
    /// </summary>
    public class MycoContainer : ContentView
    {
        /// <summary>
        /// A one-way copy into InputTransparent on each change. Setting InputTransparent directly
        /// leaves TransparentInput unchanged, so the two can disagree.
        /// </summary>
        public static readonly BindableProperty TransparentInputProperty =
            BindableProperty.Create(nameof(TransparentInput), typeof(bool), typeof(MycoContainer), false,
                propertyChanged: (b, o, n) => ((MycoContainer)b).InputTransparent = (bool)n);

        /// <summary>
        /// Defaults to true and is only stored; no callback is attached to it.
        /// </summary>
        public static readonly BindableProperty LayoutMeasureProperty =
            BindableProperty.Create(nameof(LayoutMeasure), typeof(bool), typeof(MycoContainer), true);

        public bool TransparentInput
        {
            get => (bool)GetValue(TransparentInputProperty);
            set => SetValue(TransparentInputProperty, value);
        }

        public bool LayoutMeasure
        {
            get => (bool)GetValue(LayoutMeasureProperty);
            set => SetValue(LayoutMeasureProperty, value);
        }
    }

    public class MycoImage : Image
    {
        /// <summary>
        /// The image's place in its MycoGrid, as MycoView.Grid.
        /// </summary>
        public MycoGridInfo Grid => new MycoGridInfo(this);

        /// <summary>
        /// Both sizes default to -1 and are only stored, with no callback or validation attached.
        /// </summary>
        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(MycoImage), -1d);

        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(MycoImage), -1d);

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }
    }

    public enum MycoShapes
    {
        Rectangle,
        RoundedRectangle
    }

    public class MycoShapeView : MycoView
    {
        public static readonly BindableProperty ShapeProperty =
            BindableProperty.Create(nameof(Shape), typeof(MycoShapes), typeof(MycoShapeView), MycoShapes.Rectangle);

        public static readonly BindableProperty ShapeColorProperty =
            BindableProperty.Create(nameof(ShapeColor), typeof(Color), typeof(MycoShapeView), Color.Default);

        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(MycoShapeView), false);

        public static readonly BindableProperty IsFrameProperty =
            BindableProperty.Create(nameof(IsFrame), typeof(bool), typeof(MycoShapeView), false);

        public MycoShapes Shape
        {
            get => (MycoShapes)GetValue(ShapeProperty);
            set => SetValue(ShapeProperty, value);
        }

        public Color ShapeColor
        {
            get => (Color)GetValue(ShapeColorProperty);
            set => SetValue(ShapeColorProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public bool IsFrame
        {
            get => (bool)GetValue(IsFrameProperty);
            set => SetValue(IsFrameProperty, value);
        }
    }

    public class MycoRadialProgress : MycoView
    {
        /// <summary>
        /// No coercion or range check is attached, so any double, negative ones included, is stored
        /// as given.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(MycoRadialProgress), 0d);

        public static readonly BindableProperty ShowTextProperty =
            BindableProperty.Create(nameof(ShowText), typeof(bool), typeof(MycoRadialProgress), false);

        public static readonly BindableProperty SuffixTextProperty =
            BindableProperty.Create(nameof(SuffixText), typeof(string), typeof(MycoRadialProgress), null);

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }

        public string SuffixText
        {
            get => (string)GetValue(SuffixTextProperty);
            set => SetValue(SuffixTextProperty, value);
        }
    }

    /// <summary>
    /// Draws indicators over a background picture, one per item; where each goes, its colour, text
    /// and visibility come from the item through the Item*Binding bindings.
    /// </summary>
    public class MycoIndicatorView : MycoView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(MycoIndicatorView));

        public static readonly BindableProperty BackgroundSourceProperty =
            BindableProperty.Create(nameof(BackgroundSource), typeof(ImageSource), typeof(MycoIndicatorView));

        public System.Collections.IEnumerable ItemsSource
        {
            get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ImageSource BackgroundSource
        {
            get => (ImageSource)GetValue(BackgroundSourceProperty);
            set => SetValue(BackgroundSourceProperty, value);
        }

        /// <summary>
        /// These four are plain properties, not bindable ones. They cannot be the target of a
        /// binding themselves, and changing one raises no property-changed notification.
        /// </summary>
        public BindingBase ItemColorBinding { get; set; }

        public BindingBase ItemRectangleBinding { get; set; }

        public BindingBase ItemTextBinding { get; set; }

        public BindingBase ItemVisibleBinding { get; set; }
    }

    public class MycoTapGestureRecognizer : GestureRecognizer
    {
    }

    /// <summary>
    /// CanExecute is always true, and the event's add and remove accessors discard handlers, so
    /// CanExecuteChanged never reaches a subscriber. That matches a can-execute that never changes.
    /// </summary>
    public class MycoCommand : ICommand
    {
        private readonly Action<object> _execute;

        /// <summary>
        /// The action is not checked here; a null action fails with a NullReferenceException only
        /// when Execute runs.
        /// </summary>
        public MycoCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>
    /// Each helper returns the same instance typed as T, so a chain keeps the concrete type. For
    /// example, new MycoLabel().Row(1).Column(2).ColumnSpan(2) yields that MycoLabel with all three
    /// attached values set.
    /// </summary>
    public static class BindableObjectExtensions
    {
        /// <summary>
        /// Sets a binding and hands the object back, so bindings can be chained.
        /// </summary>
        public static T Bind<T>(this T bindable, BindableProperty property, BindingBase binding) where T : BindableObject
        {
            bindable.SetBinding(property, binding);
            return bindable;
        }

        /// <summary>
        /// Places the view in a row of its grid and hands it back, so placements can be chained.
        /// </summary>
        public static T Row<T>(this T view, int row) where T : BindableObject
        {
            Xamarin.Forms.Grid.SetRow(view, row);
            return view;
        }

        /// <summary>
        /// Like Row, these write Xamarin.Forms.Grid's attached values, the same ones MycoGridInfo
        /// and MycoGrid read. They take effect only once the view is a child of a Grid.
        /// </summary>
        public static T Column<T>(this T view, int column) where T : BindableObject
        {
            Xamarin.Forms.Grid.SetColumn(view, column);
            return view;
        }

        public static T RowSpan<T>(this T view, int span) where T : BindableObject
        {
            Xamarin.Forms.Grid.SetRowSpan(view, span);
            return view;
        }

        public static T ColumnSpan<T>(this T view, int span) where T : BindableObject
        {
            Xamarin.Forms.Grid.SetColumnSpan(view, span);
            return view;
        }
    }
}
