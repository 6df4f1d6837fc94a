// The library's resource ids, for the resources in Resources/ (aapt would generate this class from
// them). The PickerView attribute ids are the app's (TalriZa.Droid.Resource.Styleable.PickerView); the
// attributes of a styleable are indexed in the order of their names, as aapt orders them.
namespace Galtadex.Mobile.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public static int pvBlankStr = 2130903334;
            public static int pvDisplaySize = 2130903335;
            public static int pvDividerColor = 2130903336;
            public static int pvDividerScale = 2130903337;
            public static int pvTextColor = 2130903338;
            public static int pvTextPaddingH = 2130903339;
            public static int pvTextPaddingV = 2130903340;
            public static int pvTextSize = 2130903341;
        }

        public partial class Color
        {
            public static int indicator_color = 2131034112;
        }

        public partial class Drawable
        {
            public static int circle_minus = 2131165184;
            public static int circle_plus = 2131165185;
            public static int email = 2131165186;
            public static int print = 2131165187;
            public static int thumbs = 2131165188;
        }

        public partial class Id
        {
            public static int btn_expand_toggle = 2131230720;
            public static int header_title = 2131230721;
        }

        public partial class Layout
        {
            public static int list_header = 2131427328;
        }

        public partial class Styleable
        {
            public static int[] PickerView = new int[] { 2130903334, 2130903335, 2130903336, 2130903337, 2130903338, 2130903339, 2130903340, 2130903341 };
            public static int PickerView_pvBlankStr = 0;
            public static int PickerView_pvDisplaySize = 1;
            public static int PickerView_pvDividerColor = 2;
            public static int PickerView_pvDividerScale = 3;
            public static int PickerView_pvTextColor = 4;
            public static int PickerView_pvTextPaddingH = 5;
            public static int PickerView_pvTextPaddingV = 6;
            public static int PickerView_pvTextSize = 7;
        }
    }
}
