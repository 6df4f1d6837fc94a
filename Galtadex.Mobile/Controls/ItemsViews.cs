/*
 * Builds views from templates for each item of a bound collection and places them as children of
 * stacks and grids. RepeaterView, StringPairGrid and MycoSheet clear and regenerate all of their
 * children when a source or template changes. RepeaterView.Follow moves their collection-changed
 * handler from the old collection to the new one, so later additions and removals trigger the same
 * full rebuild. RepeaterView.CreateView is shared with the sheet for turning one item into one
 * view. The paging types show a single child by setting IsVisible from SelectedIndex after
 * children are built or the index changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// One child per item of ItemsSource, made from ItemTemplate (a ViewCell's view is taken out of
    /// the cell), kept in step as the collection changes.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        /// <summary>
        /// A new source triggers Rebuild with both the old and the new value, so the
        /// collection-changed handler can be moved off the previous collection before the view is
        /// regenerated from the new one.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView),
                propertyChanged: (b, o, n) => ((RepeaterView)b).Rebuild(o as IEnumerable, n as IEnumerable));

        /// <summary>
        /// A template change passes nulls because the source and its subscription stay the same;
        /// only the children need to be regenerated.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView),
                propertyChanged: (b, o, n) => ((RepeaterView)b).Rebuild(null, null));

        public RepeaterView()
        {
            // Items are stacked with no gap between them unless Spacing is set again later.
            Spacing = 0;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        private void Rebuild(IEnumerable oldItems, IEnumerable newItems)
        {
            // Unsubscribing from the old collection first keeps a replaced collection from still
            // rebuilding this view when it changes.
            Follow(oldItems, newItems, OnItemsChanged);
            // Null sender and args are passed because OnItemsChanged reads neither.
            OnItemsChanged(null, null);
        }

        /// <summary>
        /// Moves a collection-changed handler from the old items to the new ones.
        /// </summary>
        internal static void Follow(object oldItems, object newItems, NotifyCollectionChangedEventHandler handler)
        {
            // Sources that are plain IEnumerable, such as arrays or lists, are skipped, so they
            // are read again only when a property changes. Removal works even though each call
            // passes a new delegate, because delegates built from the same method on the same
            // target compare equal.
            if (oldItems is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= handler;
            }
            if (newItems is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += handler;
            }
        }

        /// <summary>
        /// Every change, whatever its Action, discards all children and recreates one view per
        /// item, so views do not survive between changes and any per-view state is lost.
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            // With either value missing, the layout stays empty and OnChildrenBuilt is not called.
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                Children.Add(CreateView(ItemTemplate, item));
            }
            // Subclasses adjust the finished children here; MycoPagingView uses it to apply
            // SelectedIndex visibility.
            OnChildrenBuilt();
        }

        protected virtual void OnChildrenBuilt()
        {
        }

        /// <summary>
        /// MycoSheet also calls this for its header and cell views.
        /// </summary>
        internal static View CreateView(DataTemplate template, object item)
        {
            // A selector picks a template per item; the container argument is null because no
            // ListView or other container is involved.
            var selected = template is DataTemplateSelector selector ? selector.SelectTemplate(item, null) : template;
            var content = selected.CreateContent();
            // Content that is neither a ViewCell nor a View makes the cast throw
            // InvalidCastException.
            var view = content is ViewCell cell ? cell.View : (View)content;
            // Setting the item as BindingContext lets the template's bindings resolve against that
            // item.
            view.BindingContext = item;
            return view;
        }
    }

    /// <summary>
    /// Shows one child at a time, the one at SelectedIndex.
    /// </summary>
    public class PagingLayout : Grid
    {
        /// <summary>
        /// TwoWay, so a bound source sees index changes made on the control.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(PagingLayout), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((PagingLayout)b).ShowSelected());

        public PagingLayout()
        {
            // Reapplying on every ChildAdded keeps a newly added child hidden unless its position
            // equals SelectedIndex.
            ChildAdded += (s, e) => ShowSelected();
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        private void ShowSelected()
        {
            // Exactly one child is visible when SelectedIndex is in range; with three children and
            // SelectedIndex 1, only the second shows. A negative or too-large index hides every
            // child.
            for (var i = 0; i < Children.Count; i++)
            {
                Children[i].IsVisible = i == SelectedIndex;
            }
        }
    }

    public class MycoPagingLayout : PagingLayout
    {
    }

    /// <summary>
    /// Pages made from ItemTemplate, one per item, showing the one at SelectedIndex.
    /// </summary>
    public class MycoPagingView : RepeaterView
    {
        /// <summary>
        /// A change reapplies visibility to the current children through OnChildrenBuilt without
        /// rebuilding them.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(MycoPagingView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((MycoPagingView)b).OnChildrenBuilt());

        public static readonly BindableProperty AllowSwipeProperty =
            BindableProperty.Create(nameof(AllowSwipe), typeof(bool), typeof(MycoPagingView), true);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool AllowSwipe
        {
            get => (bool)GetValue(AllowSwipeProperty);
            set => SetValue(AllowSwipeProperty, value);
        }

        protected override void OnChildrenBuilt()
        {
            // Runs after each rebuild and each SelectedIndex change; an index outside 0 to
            // Children.Count - 1 leaves no page visible.
            for (var i = 0; i < Children.Count; i++)
            {
                Children[i].IsVisible = i == SelectedIndex;
            }
        }
    }

    /// <summary>
    /// Tiles made from ItemTemplate, one per item.
    /// </summary>
    public class GridView : RepeaterView
    {
        /// <summary>
        /// Neither this nor TileSize has a propertyChanged callback, so changing them does not
        /// rebuild the children.
        /// </summary>
        public static readonly BindableProperty FixedCountProperty =
            BindableProperty.Create(nameof(FixedCount), typeof(int), typeof(GridView), 0);

        public static readonly BindableProperty TileSizeProperty =
            BindableProperty.Create(nameof(TileSize), typeof(double), typeof(GridView), 100d);

        public int FixedCount
        {
            get => (int)GetValue(FixedCountProperty);
            set => SetValue(FixedCountProperty, value);
        }

        public double TileSize
        {
            get => (double)GetValue(TileSizeProperty);
            set => SetValue(TileSizeProperty, value);
        }
    }

    /// <summary>
    /// Header and value pairs, one per item, made from a template whose content is a
    /// StringPairGridItem, laid out in up to MaxColumns pairs a row.
    /// </summary>
    public class StringPairGrid : Grid
    {
        /// <summary>
        /// A new source moves the collection-changed subscription and rebuilds.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(StringPairGrid),
                propertyChanged: (b, o, n) => ((StringPairGrid)b).Follow(o, n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(StringPairGrid),
                propertyChanged: (b, o, n) => ((StringPairGrid)b).Rebuild());

        /// <summary>
        /// FontFamily and FontSize trigger no rebuild; each label binds to them instead, so changes
        /// apply to existing labels.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(StringPairGrid));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(StringPairGrid), 14d);

        /// <summary>
        /// The default of 1 puts one header and value pair on each row.
        /// </summary>
        public static readonly BindableProperty MaxColumnsProperty =
            BindableProperty.Create(nameof(MaxColumns), typeof(int), typeof(StringPairGrid), 1,
                propertyChanged: (b, o, n) => ((StringPairGrid)b).Rebuild());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public int MaxColumns
        {
            get => (int)GetValue(MaxColumnsProperty);
            set => SetValue(MaxColumnsProperty, value);
        }

        private void Follow(object oldItems, object newItems)
        {
            RepeaterView.Follow(oldItems, newItems, OnItemsChanged);
            Rebuild();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            // Values below 1 are treated as 1, which also keeps the modulo and division below from
            // dividing by zero.
            var columns = System.Math.Max(1, MaxColumns);
            var index = 0;
            foreach (var item in ItemsSource)
            {
                // The template's content must be a StringPairGridItem or the cast throws; the item
                // becomes its BindingContext so the template's own bindings can set Header and
                // Value from the item.
                var pair = (StringPairGridItem)ItemTemplate.CreateContent();
                pair.BindingContext = item;
                var header = new Label { FontAttributes = FontAttributes.Bold };
                // The labels bind to the pair, not the item, so later changes to the pair's Header
                // or Value reach the text.
                header.SetBinding(Label.TextProperty, new Binding(nameof(StringPairGridItem.Header), source: pair));
                var value = new Label();
                value.SetBinding(Label.TextProperty, new Binding(nameof(StringPairGridItem.Value), source: pair));
                foreach (var label in new[] { header, value })
                {
                    label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
                    label.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
                }
                // Each pair takes two grid columns: the header at column index % columns * 2, the
                // value just right of it, both in row index / columns. With MaxColumns 2, the
                // fourth item (index 3) lands in row 1 with its header in column 2 and its value
                // in column 3.
                Children.Add(header, index % columns * 2, index / columns);
                Children.Add(value, index % columns * 2 + 1, index / columns);
                index++;
            }
        }
    }

    /// <summary>
    /// Holds one header and value pair produced by a StringPairGrid ItemTemplate; the grid reads
    /// both through bindings.
    /// </summary>
    public class StringPairGridItem : BindableObject
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(StringPairGridItem));

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(StringPairGridItem));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }

    /// <summary>
    /// The parameterless constructor picks RecycleElement caching; the other constructor lets the
    /// caller choose the strategy.
    /// </summary>
    public class MycoSafeListView : ListView
    {
        public static readonly BindableProperty FullRefreshProperty =
            BindableProperty.Create(nameof(FullRefresh), typeof(bool), typeof(MycoSafeListView), false);

        public static readonly BindableProperty ScrollToNewProperty =
            BindableProperty.Create(nameof(ScrollToNew), typeof(bool), typeof(MycoSafeListView), false);

        public MycoSafeListView()
            : base(ListViewCachingStrategy.RecycleElement)
        {
        }

        public MycoSafeListView(ListViewCachingStrategy strategy)
            : base(strategy)
        {
        }

        public bool FullRefresh
        {
            get => (bool)GetValue(FullRefreshProperty);
            set => SetValue(FullRefreshProperty, value);
        }

        public bool ScrollToNew
        {
            get => (bool)GetValue(ScrollToNewProperty);
            set => SetValue(ScrollToNewProperty, value);
        }
    }

    /// <summary>
    /// MycoSheet.Rebuild uses this to choose whether Columns or Rows sets how many cells go in one
    /// line.
    /// </summary>
    public enum MycoSheetDirection
    {
        Right,
        Down
    }

    /// <summary>
    /// A spreadsheet: fixed headers along the top and the left made from FixedTemplate (one per item of
    /// ColumnsSource and RowsSource), and cells made from ItemTemplate, filled along the rows (Right)
    /// or down the columns (Down).
    /// </summary>
    public class MycoSheet : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable));
        public static readonly BindableProperty RowsProperty = Create(nameof(Rows), typeof(int), 0);
        public static readonly BindableProperty RowsSourceProperty = Create(nameof(RowsSource), typeof(IEnumerable));
        public static readonly BindableProperty ColumnsProperty = Create(nameof(Columns), typeof(int), 0);
        public static readonly BindableProperty ColumnsSourceProperty = Create(nameof(ColumnsSource), typeof(IEnumerable));
        public static readonly BindableProperty CellWidthProperty = Create(nameof(CellWidth), typeof(double), 60d);
        public static readonly BindableProperty CellHeightProperty = Create(nameof(CellHeight), typeof(double), 60d);
        public static readonly BindableProperty DirectionProperty = Create(nameof(Direction), typeof(MycoSheetDirection), MycoSheetDirection.Right);
        /// <summary>
        /// Made without the shared Create helper, so changing the selection does not rebuild the
        /// sheet; the default is -1.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(MycoSheet), -1, BindingMode.TwoWay);
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate));
        public static readonly BindableProperty FixedTemplateProperty = Create(nameof(FixedTemplate), typeof(DataTemplate));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int Rows { get => (int)GetValue(RowsProperty); set => SetValue(RowsProperty, value); }
        public IEnumerable RowsSource { get => (IEnumerable)GetValue(RowsSourceProperty); set => SetValue(RowsSourceProperty, value); }
        public int Columns { get => (int)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }
        public IEnumerable ColumnsSource { get => (IEnumerable)GetValue(ColumnsSourceProperty); set => SetValue(ColumnsSourceProperty, value); }
        public double CellWidth { get => (double)GetValue(CellWidthProperty); set => SetValue(CellWidthProperty, value); }
        public double CellHeight { get => (double)GetValue(CellHeightProperty); set => SetValue(CellHeightProperty, value); }
        public MycoSheetDirection Direction { get => (MycoSheetDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate FixedTemplate { get => (DataTemplate)GetValue(FixedTemplateProperty); set => SetValue(FixedTemplateProperty, value); }

        /// <summary>
        /// Every property made here shares one callback, so a change to any of them, counts and
        /// cell sizes included, rebuilds the whole sheet. Values that are not collections pass
        /// through Follow without subscribing.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue = null)
        {
            return BindableProperty.Create(name, type, typeof(MycoSheet), defaultValue,
                propertyChanged: (b, o, n) => ((MycoSheet)b).Follow(o, n));
        }

        /// <summary>
        /// Old and new values of the collection properties swap the collection-changed handler, so
        /// items, rows and columns sources that raise change events all trigger rebuilds.
        /// </summary>
        private void Follow(object oldItems, object newItems)
        {
            RepeaterView.Follow(oldItems, newItems, OnItemsChanged);
            Rebuild();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            Children.Clear();
            // Headers occupy row 0 and column 0, starting at index 1 in each, so cell (0, 0) stays
            // empty. A missing source adds no headers on that side.
            if (FixedTemplate != null)
            {
                var column = 1;
                foreach (var header in ColumnsSource ?? new object[0])
                {
                    Children.Add(RepeaterView.CreateView(FixedTemplate, header), column++, 0);
                }
                var row = 1;
                foreach (var header in RowsSource ?? new object[0])
                {
                    Children.Add(RepeaterView.CreateView(FixedTemplate, header), 0, row++);
                }
            }
            // Headers are still shown when there are no cells to place.
            if (ItemTemplate == null || ItemsSource == null)
            {
                return;
            }
            var index = 0;
            foreach (var item in ItemsSource)
            {
                var across = Direction == MycoSheetDirection.Right;
                // Right uses Columns as the line length and Down uses Rows; counts below 1 become
                // 1.
                var perLine = System.Math.Max(1, across ? Columns : Rows);
                var line = index / perLine;
                var place = index % perLine;
                Children.Add(RepeaterView.CreateView(ItemTemplate, item), 1 + (across ? place : line), 1 + (across ? line : place));
                index++;
            }
        }
    }
}
