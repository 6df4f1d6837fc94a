// The Styleable arrays that Resource.Styleable.Designer.cs assigns (aapt declares them from the app's
// resources and those of the libraries it uses).
namespace TalriZa.Droid
{
    public partial class Resource
    {
        public partial class Styleable
        {
            /// <summary>
            /// Each array is declared with no initializer, so it is null until it is assigned;
            /// anything that reads one earlier gets null.
            /// </summary>
            public static int[] ActionBar;
            public static int[] ActionBarLayout;
            public static int[] ActionMenuItemView;
            public static int[] ActionMenuView;
            public static int[] ActionMode;
            public static int[] ActivityChooserView;
            public static int[] AlertDialog;
            public static int[] AppBarLayout;
            public static int[] AppBarLayoutStates;
            /// <summary>
            /// By the Android styleable convention, a name ending in _Layout holds the layout
            /// attributes that a parent of that kind reads from its children.
            /// </summary>
            public static int[] AppBarLayout_Layout;
            public static int[] AppCompatImageView;
            public static int[] AppCompatSeekBar;
            public static int[] AppCompatTextHelper;
            public static int[] AppCompatTextView;
            /// <summary>
            /// Under the same convention, each array lists the attribute resource ids of one
            /// declare-styleable, in the order used to index a TypedArray obtained with it.
            /// </summary>
            public static int[] AppCompatTheme;
            public static int[] BottomNavigationView;
            public static int[] BottomSheetBehavior_Layout;
            public static int[] ButtonBarLayout;
            public static int[] CardView;
            public static int[] CollapsingToolbarLayout;
            public static int[] CollapsingToolbarLayout_Layout;
            public static int[] ColorStateListItem;
            public static int[] CompoundButton;
            public static int[] CoordinatorLayout;
            /// <summary>
            /// CoordinatorLayout and CoordinatorLayout_Layout are separate arrays: the first holds
            /// the layout's own attributes, the second holds those set on its children.
            /// </summary>
            public static int[] CoordinatorLayout_Layout;
            public static int[] DesignTheme;
            public static int[] DrawerArrowToggle;
            public static int[] FloatingActionButton;
            public static int[] FloatingActionButton_Behavior_Layout;
            public static int[] FloatingLabelEditText;
            public static int[] FontFamily;
            public static int[] FontFamilyFont;
            public static int[] ForegroundLinearLayout;
            public static int[] LinearLayoutCompat;
            public static int[] LinearLayoutCompat_Layout;
            public static int[] ListPopupWindow;
            public static int[] LoadingImageView;
            public static int[] MapAttrs;
            public static int[] MediaRouteButton;
            public static int[] MenuGroup;
            public static int[] MenuItem;
            public static int[] MenuView;
            public static int[] NavigationView;
            /// <summary>
            /// The fields are public and not readonly, so any code can replace an array at run
            /// time.
            /// </summary>
            public static int[] PickerView;
            public static int[] PopupWindow;
            public static int[] PopupWindowBackgroundState;
            public static int[] ProgressWheel;
            public static int[] RecycleListView;
            public static int[] RecyclerView;
            public static int[] ScrimInsetsFrameLayout;
            public static int[] ScrollingViewBehavior_Layout;
            public static int[] SearchView;
            public static int[] SignInButton;
            public static int[] SnackbarLayout;
            public static int[] Spinner;
            public static int[] SwitchCompat;
            public static int[] TabItem;
            public static int[] TabLayout;
            public static int[] TextAppearance;
            public static int[] TextInputLayout;
            public static int[] Toolbar;
            /// <summary>
            /// View is a member of this class, so inside Resource.Styleable the bare name View
            /// refers to this array rather than to Android's View type.
            /// </summary>
            public static int[] View;
            public static int[] ViewBackgroundHelper;
            public static int[] ViewStubCompat;
        }
    }
}
