/*
 * Feeds a RecyclerView with a flat row sequence built from a list of groups: each group adds a
 * header row and, when expanded, one row per item, and a single footer row closes the list. The
 * position arithmetic is repeated in ItemCount, GetItemViewType, GetItemInfo and SelectItem, so
 * all four must agree on that layout and on IsHidden. A header tap flips the group's expand state
 * and then reports the inserted or removed range. A value tap records the selected item,
 * highlights its row and pushes the item to the list view's SelectedItem. Replacing Items moves
 * the collection-changed subscription to the new list and rebinds every row.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using Xamarin.Forms;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace Galtadex.Mobile.Droid
{
    public class FoldableListViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Supplies ItemsSource, ItemTemplate, GroupDisplayBinding and AllowSelection, and receives
        /// SelectedItem when a row is tapped.
        /// </summary>
        private FoldableListView _foldableListView;

        /// <summary>
        /// Outer list of groups; every element is enumerated as an IList whose entries are the
        /// group's rows.
        /// </summary>
        private IList _items;

        /// <summary>
        /// Row view that currently carries the highlight, kept so the next selection or a cleared
        /// selection can reset its background.
        /// </summary>
        private View _lastSelected;

        /// <summary>
        /// Used to look up the on-screen holder for an adapter position when a highlight has to be
        /// applied outside binding.
        /// </summary>
        private RecyclerView _recycleView;

        /// <summary>
        /// Compared by reference with bound items, so a recycled row that is rebound to the
        /// selected item gets its highlight back.
        /// </summary>
        private object _selectedItem;

        /// <summary>
        /// These three values are the view types returned by GetItemViewType and handled by
        /// OnCreateViewHolder.
        /// </summary>
        public const int ItemTypeHeader = 0;

        public const int ItemTypeValue = 1;

        public const int ItemTypeFooter = 2;

        /// <summary>
        /// Expanded flags keyed by group index for groups that do not carry their own expand state;
        /// a missing key counts as collapsed, so such groups start folded.
        /// </summary>
        private Dictionary<int, bool> _visible = new Dictionary<int, bool>();

        public FoldableListViewAdapter(IList items, FoldableListView foldableListView, RecyclerView recycleView)
        {
            _items = items;
            _foldableListView = foldableListView;
            _recycleView = recycleView;
        }

        public override int ItemCount
        {
            get
            {
                // A collapsed group counts as its header alone and an expanded group as header
                // plus rows; the final +1 is the footer, and a null list gives zero. Example: an
                // expanded group of 3 and a collapsed group of 5 give 4 + 1 + 1 = 6.
                int result = 0;
                int groupIndex = 0;
                if (Items != null)
                {
                    foreach (IList list in Items)
                    {
                        if (IsHidden(groupIndex))
                        {
                            result++;
                        }
                        else
                        {
                            result += list.Count + 1;
                        }
                        groupIndex++;
                    }
                    return result + 1;
                }
                return 0;
            }
        }

        public IList Items
        {
            get
            {
                return _items;
            }

            set
            {
                // Unsubscribing from the old list first stops a replaced collection from still
                // triggering refreshes on this adapter.
                INotifyCollectionChanged notifyCollectionChanged = _items as INotifyCollectionChanged;
                if (notifyCollectionChanged != null)
                {
                    notifyCollectionChanged.CollectionChanged -= NewColleciton_CollectionChanged;
                }
                _items = value;
                INotifyCollectionChanged notifyCollectionChanged2 = _items as INotifyCollectionChanged;
                if (notifyCollectionChanged2 != null)
                {
                    notifyCollectionChanged2.CollectionChanged += NewColleciton_CollectionChanged;
                }
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Walks the groups with num at each header position: a match is a header, num already past
        /// the position means the row lies inside the previous group, and a position equal to num
        /// after the last group is the footer. Example with groups of 3 (expanded) and 5
        /// (collapsed): position 2 sees num jump to 4, which is past 2, so it is a value; position
        /// 5 ends with num 5, so it is the footer.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            int num = 0;
            int groupIndex = 0;
            foreach (ICollection collection in Items)
            {
                if (position == num)
                {
                    return 0;
                }
                if (num > position)
                {
                    return 1;
                }
                if (IsHidden(groupIndex))
                {
                    num++;
                }
                else
                {
                    num += collection.Count + 1;
                }
                groupIndex++;
            }
            if (position != num)
            {
                return 1;
            }
            return 2;
        }

        public bool IsHidden(int groupIndex)
        {
            // A group object that exposes its own expand state takes precedence over the adapter's
            // dictionary.
            IFoldableListViewExpandState foldableListViewExpandState = Items[groupIndex] as IFoldableListViewExpandState;
            if (foldableListViewExpandState != null)
            {
                return !foldableListViewExpandState.Expanded;
            }
            bool flag;
            return !_visible.TryGetValue(groupIndex, out flag) || !flag;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IList itemsSource = _foldableListView.ItemsSource;
            int groupIndex;
            int groupPosStart;
            int groupPosCount;
            // For a header position this returns null but still fills groupIndex, which the header
            // branch needs.
            object itemInfo = GetItemInfo(position, out groupIndex, out groupPosStart, out groupPosCount);
            int itemViewType = GetItemViewType(position);
            if (itemViewType != 0)
            {
                if (itemViewType == 1)
                {
                    FoldableListViewValueCell foldableListViewValueCell = holder as FoldableListViewValueCell;
                    if (itemInfo != null)
                    {
                        foldableListViewValueCell.ViewCellContainer.Update(itemInfo);
                        // Reference comparison, so an equal but distinct object is not
                        // highlighted.
                        if (itemInfo == _selectedItem)
                        {
                            SelectView(holder.LayoutPosition, foldableListViewValueCell.ItemView);
                        }
                    }
                }
            }
            else
            {
                FoldableListViewHeaderCell foldableListViewHeaderCell = holder as FoldableListViewHeaderCell;
                object bindingContext = itemsSource[groupIndex];
                // Each header proxy gets its own copy of the group binding, made through the
                // non-public Clone, instead of sharing the list view's instance.
                BindingBase bindable = (BindingBase)_bindingBaseClone.Invoke(_foldableListView.GroupDisplayBinding, new object[] {});
                foldableListViewHeaderCell.HeaderProxy.SetBinding(HeaderProxy.TextProperty, bindable);
                foldableListViewHeaderCell.HeaderProxy.BindingContext = bindingContext;
                // The binding resolves into the proxy's Text, which is then copied into the native
                // TextView.
                string text = foldableListViewHeaderCell.HeaderProxy.Text;
                foldableListViewHeaderCell.HeaderTitle.Text = text;
                if (IsHidden(groupIndex))
                {
                    foldableListViewHeaderCell.BtnExpandToggle.SetImageResource(Resource.Drawable.circle_plus);
                    return;
                }
                foldableListViewHeaderCell.BtnExpandToggle.SetImageResource(Resource.Drawable.circle_minus);
            }
        }

        /// <summary>
        /// Looks up the group from the holder's current LayoutPosition, so a recycled header
        /// toggles the group it shows now.
        /// </summary>
        private void HandleHeaderToggle(FoldableListViewHeaderCell holder)
        {
            int groupIndex;
            int groupPosStart;
            int groupPosCount;
            GetItemInfo(holder.LayoutPosition, out groupIndex, out groupPosStart, out groupPosCount);
            IFoldableListViewExpandState foldableListViewExpandState = Items[groupIndex] as IFoldableListViewExpandState;
            if (IsHidden(groupIndex))
            {
                if (foldableListViewExpandState != null)
                {
                    foldableListViewExpandState.Expanded = true;
                }
                else
                {
                    _visible.Add(groupIndex, true);
                }
                // The state is changed before notifying, so ItemCount already reflects the new row
                // count when the RecyclerView queries it; the range starts one after the header
                // and spans the group's rows.
                NotifyItemRangeInserted(groupPosStart, groupPosCount);
                holder.BtnExpandToggle.SetImageResource(Resource.Drawable.circle_minus);
                return;
            }
            if (foldableListViewExpandState != null)
            {
                foldableListViewExpandState.Expanded = false;
            }
            else
            {
                _visible.Remove(groupIndex);
            }
            NotifyItemRangeRemoved(groupPosStart, groupPosCount);
            holder.BtnExpandToggle.SetImageResource(Resource.Drawable.circle_plus);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case 0:
                    {
                        // Both the title and the toggle image call the same toggle handler.
                        View itemView = ((LayoutInflater)parent.Context.GetSystemService("layout_inflater")).Inflate(Resource.Layout.list_header, parent, false);
                        FoldableListViewHeaderCell holder = new FoldableListViewHeaderCell(itemView);
                        holder.HeaderTitle.Click += delegate
                        {
                            HandleHeaderToggle(holder);
                        };
                        holder.BtnExpandToggle.Click += delegate
                        {
                            HandleHeaderToggle(holder);
                        };
                        return holder;
                    }
                case 1:
                    {
                        // A fresh ViewCell from the template per holder; the binding context stays
                        // null until OnBindViewHolder supplies the row item.
                        ViewCell viewCell = _foldableListView.ItemTemplate.CreateContent() as ViewCell;
                        viewCell.BindingContext = null;
                        viewCell.Parent = _foldableListView;
                        FoldableListViewCellContainer foldableListViewCellContainer = new FoldableListViewCellContainer(parent.Context, viewCell, parent, _foldableListView);
                        FoldableListViewValueCell holder = new FoldableListViewValueCell(foldableListViewCellContainer);
                        foldableListViewCellContainer.Click += delegate
                        {
                            if (_foldableListView.AllowSelection)
                            {
                                int num;
                                int num2;
                                int num3;
                                // LayoutPosition is read at click time because the holder may have
                                // been rebound to another row since creation.
                                object itemInfo = GetItemInfo(holder.LayoutPosition, out num, out num2, out num3);
                                _selectedItem = itemInfo;
                                RecyclerView.ViewHolder viewHolder = _recycleView.FindViewHolderForAdapterPosition(holder.LayoutPosition);
                                if (viewHolder != null)
                                {
                                    SelectView(holder.LayoutPosition, viewHolder.ItemView);
                                }
                                // _selectedItem is set first, so when the renderer relays this
                                // property change into SelectItem, the item matches and no second
                                // highlight runs.
                                _foldableListView.SelectedItem = itemInfo;
                            }
                        };
                        return holder;
                    }
                case 2:
                    return new FoldableListFooterCell(new FolderListViewFooterView(parent.Context, _foldableListView));
            }
            return null;
        }

        /// <summary>
        /// Sets the selection from outside and highlights the row only if its holder is currently
        /// on screen; a null item just clears the last highlight.
        /// </summary>
        public void SelectItem(object item)
        {
            if (_selectedItem != item)
            {
                _selectedItem = item;
                if (item != null)
                {
                    int num = 0;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        IList list = Items[i] as IList;
                        int num2 = list.IndexOf(item);
                        if (num2 != -1)
                        {
                            // num is the group's header position, so the row sits at num + 1 +
                            // index. Example: the second item of an expanded first group is at 0 +
                            // 1 + 1 = 2.
                            RecyclerView.ViewHolder viewHolder = _recycleView.FindViewHolderForAdapterPosition(num + 1 + num2);
                            if (viewHolder != null)
                            {
                                SelectView(num2, viewHolder.ItemView);
                            }
                        }
                        // Advances num past this group exactly as ItemCount counts it.
                        num += ((!IsHidden(i)) ? (Items[i] as IList).Count + 1 : 1);
                    }
                    return;
                }
                if (_lastSelected != null)
                {
                    UnsetSelectedBackground(_lastSelected);
                    _lastSelected = null;
                }
            }
        }

        /// <summary>
        /// Returns the row object at a position, or null for headers and the footer. It also
        /// reports the group containing the position, the first row position after its header and
        /// its row count. Example with a first group of 3 rows: position 2 is inside 0 &lt; 2 &lt;
        /// 4, so the result is list[2 - 0 - 1], the second item, and groupPosStart is 1.
        /// </summary>
        private object GetItemInfo(int position, out int groupIndex, out int groupPosStart, out int groupPosCount)
        {
            IList itemsSource = _foldableListView.ItemsSource;
            int num = 0;
            int num2 = 0;
            object result = null;
            groupIndex = -1;
            groupPosStart = -1;
            groupPosCount = -1;
            foreach (IList list in itemsSource)
            {
                groupIndex = num2;
                groupPosStart = num + 1;
                groupPosCount = list.Count;
                if (position == num)
                {
                    break;
                }
                if (IsHidden(num2))
                {
                    num++;
                }
                else
                {
                    if (position > num && position < num + list.Count + 1)
                    {
                        result = list[position - num - 1];
                        break;
                    }
                    num += list.Count + 1;
                }
                num2++;
            }
            return result;
        }

        private void NewColleciton_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Refreshes only while the Java peer still exists; a disposed adapter has a zero
            // Handle.
            if (base.Handle != IntPtr.Zero)
            {
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Only one row keeps the highlight: the previous one is cleared before the new view is
        /// stored.
        /// </summary>
        private void SelectView(int index, View view)
        {
            if (_lastSelected != null)
            {
                UnsetSelectedBackground(_lastSelected);
            }
            _lastSelected = view;
            if (view != null)
            {
                SetSelectedBackground(view, false);
            }
        }

        private void SetSelectedBackground(View view, bool isContextTarget = false)
        {
            // Picks one of two theme attributes by the flag, then falls back to a fixed color
            // resource if the theme does not resolve it.
            int value = (!isContextTarget) ? 16843664 : 16843662;
            Color backgroundColor;
            using (TypedValue typedValue = new TypedValue())
            {
                if (_recycleView.Context.Theme.ResolveAttribute(value, typedValue, true))
                {
                    backgroundColor = view.Context.Resources.GetColor(typedValue.ResourceId);
                }
                else
                {
                    backgroundColor = view.Context.Resources.GetColor(17170451);
                }
            }
            // Fades the highlight from opaque to transparent over 250 ms by rewriting the captured
            // color's alpha on each frame.
            ValueAnimator valueAnimator = ValueAnimator.OfInt(new int[]
            {
                255,
                0
            });
            valueAnimator.SetDuration(250L);
            valueAnimator.Update += delegate (object sender, ValueAnimator.AnimatorUpdateEventArgs e)
            {
                backgroundColor.A = (byte)(int)e.Animation.AnimatedValue;
                view.SetBackgroundColor(backgroundColor);
            };
            valueAnimator.Start();
        }

        private void UnsetSelectedBackground(View view)
        {
            // Resource 0 removes the background drawable.
            view.SetBackgroundResource(0);
        }

        /// <summary>
        /// Looked up once per type; each header bind invokes it to copy the group binding.
        /// </summary>
        private static MethodInfo _bindingBaseClone = typeof(BindingBase).GetMethod("Clone", BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
