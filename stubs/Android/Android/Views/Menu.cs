// Stand-in for Android's options menu: the items an activity adds to its action bar.
using System.Collections.Generic;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        IMenuItem SetIcon(int iconRes);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public enum ShowAsAction
    {
        Always = 2,
    }

    internal sealed class Menu : IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        /// <summary>
        /// Group and order are ignored here, unlike Android, which sorts items by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title);
            Items.Add(item);
            return item;
        }
    }

    internal sealed class MenuItem : IMenuItem
    {
        public MenuItem(int itemId, string title)
        {
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }

        public string Title { get; }

        public int IconRes { get; private set; }

        public IMenuItem SetIcon(int iconRes)
        {
            IconRes = iconRes;
            return this;
        }

        /// <summary>
        /// Ignored here, while Android uses it to place the item.
        /// </summary>
        public void SetShowAsAction(ShowAsAction actionEnum)
        {
        }
    }
}
