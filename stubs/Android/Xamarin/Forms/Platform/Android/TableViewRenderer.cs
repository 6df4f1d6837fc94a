// Stand-in for Xamarin.Forms.Platform.Android's TableViewRenderer: a TableView shown as a list view
// whose rows are the sections' headers (their titles) and cells (the text of a text cell, the renderer
// of a view cell's view), made by the model renderer the renderer asks for.
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }
            var listView = Control;
            if (listView == null)
            {
                listView = new global::Android.Widget.ListView(Context);
                SetNativeControl(listView);
            }
            listView.Adapter = GetModelRenderer(listView, e.NewElement);
        }

        protected virtual TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view)
        {
            return new TableViewModelRenderer(Context, listView, view);
        }
    }

    public abstract class CellAdapter : BaseAdapter<object>
    {
        /// <summary>
        /// The context is ignored in this stub; Xamarin.Forms' CellAdapter keeps it and throws
        /// ArgumentNullException when it is null.
        /// </summary>
        protected CellAdapter(Context context)
        {
        }
    }

    public class TableViewModelRenderer : CellAdapter
    {
        private readonly Context _context;
        private readonly TableView _view;

        public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view) : base(context)
        {
            _context = context;
            _view = view;
            ((ITableViewController)view).ModelChanged += (s, e) => NotifyDataSetChanged();
        }

        private ITableModel Model => ((ITableViewController)_view).Model;

        public override int Count => Rows().Count;

        public override object this[int position]
        {
            get
            {
                var (section, row) = Rows()[position];
                return row < 0 ? (object)Model.GetSectionTitle(section) : Model.GetCell(section, row);
            }
        }

        public override long GetItemId(int position) => position;

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            var (section, row) = Rows()[position];
            if (row < 0)
            {
                return new TextView(_context) { Text = Model.GetSectionTitle(section) };
            }
            var cell = Model.GetCell(section, row);
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                var renderer = Platform.GetRenderer(viewCell.View);
                if (renderer == null)
                {
                    renderer = Platform.CreateRenderer(viewCell.View, _context);
                    Platform.SetRenderer(viewCell.View, renderer);
                }
                return renderer.View;
            }
            // Any other cell is shown as plain text here (a text or switch cell's text, an entry
            // cell's label, otherwise empty), unlike Xamarin.Forms, which builds each cell's own
            // native view, such as a switch or an entry field.
            return new TextView(_context) { Text = CellText(cell) };
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return textCell.Text;
                case EntryCell entryCell:
                    return entryCell.Label;
                case SwitchCell switchCell:
                    return switchCell.Text;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Each section's header (row -1), then its cells.
        /// </summary>
        private List<(int Section, int Row)> Rows()
        {
            var rows = new List<(int Section, int Row)>();
            var model = Model;
            for (var section = 0; section < model.GetSectionCount(); section++)
            {
                rows.Add((section, -1));
                for (var row = 0; row < model.GetRowCount(section); row++)
                {
                    rows.Add((section, row));
                }
            }
            return rows;
        }
    }
}
