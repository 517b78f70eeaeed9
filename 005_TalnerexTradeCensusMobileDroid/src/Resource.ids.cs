/*
 * Declares compile-time Android resource ids and the styleable attribute arrays as nested partial
 * classes of Resource, so that other declarations of the same classes merge into one type per
 * resource kind. Each id follows the standard 0xPPTTEEEE layout: package 0x7F for the app itself,
 * then a type byte, then an entry index. For example, 2130837504 is 0x7F020000, the first
 * drawable. Disabling warning 1591 stops the compiler from asking for XML docs on these public
 * members.
 */
#pragma warning disable 1591
// The ids of the app's own resources (Resources/ beside src/) and the Styleable fields that the
// truncated Resource.designer.cs assigns but does not declare, as the Android build generates them.

namespace Talnerex.TradeCensus.Mobile.Droid {
    
    
    public partial class Resource {
        
        public partial class Drawable {
            
            // aapt resource value: 0x7F020000
            public const int accomplishments_completedsurvey = 2130837504;
            
            // aapt resource value: 0x7F020001
            public const int accomplishments_coverageratio = 2130837505;
            
            // aapt resource value: 0x7F020002
            public const int accomplishments_knownoutlets = 2130837506;
            
            // aapt resource value: 0x7F020003
            public const int accomplishments_menu = 2130837507;
            
            // aapt resource value: 0x7F020004
            public const int accomplishments_pendingdsurvey = 2130837508;
            
            // aapt resource value: 0x7F020005
            public const int accomplishments_qualityratio = 2130837509;
            
            // aapt resource value: 0x7F020006
            public const int accomplishments_rejectedsurvey = 2130837510;
            
            // aapt resource value: 0x7F020007
            public const int backchecksurvey_menu = 2130837511;
            
            // aapt resource value: 0x7F020008
            public const int Circle = 2130837512;
            
            // aapt resource value: 0x7F020009
            public const int createsurvey_menu = 2130837513;
            
            // aapt resource value: 0x7F02000A
            public const int draftsurvey_menu = 2130837514;
            
            // aapt resource value: 0x7F02000B
            public const int EmployeeHome = 2130837515;
            
            // aapt resource value: 0x7F02000C
            public const int home_menu = 2130837516;
            
            // aapt resource value: 0x7F02000D
            public const int icon = 2130837517;
            
            // aapt resource value: 0x7F02000E
            public const int logout_menu = 2130837518;
            
            // aapt resource value: 0x7F02000F
            public const int mapspin = 2130837519;
            
            // aapt resource value: 0x7F020010
            public const int menu_mainnavy = 2130837520;
            
            // aapt resource value: 0x7F020011
            public const int menu_mainwhite = 2130837521;
            
            // aapt resource value: 0x7F020012
            public const int overviewmap_menu = 2130837522;
            
            // aapt resource value: 0x7F020013
            public const int reworksurvey_menu = 2130837523;
            
            // aapt resource value: 0x7F020014
            public const int sync_menu = 2130837524;
            
            /// <summary>
            /// Drawable ids share the type byte 02. Their entries run from 0x0000 to 0x0014 in
            /// alphabetical order, ignoring case, with no gaps. A new drawable placed
            /// alphabetically among them shifts every id after it, so no id may be stored or
            /// persisted as a number. The private constructor only blocks instances; the constants
            /// are used through the class name.
            /// </summary>
            private Drawable() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7F030000
            public const int Toolbar = 2130903040;
            
            /// <summary>
            /// Layout ids use type byte 03, so Toolbar here is 0x7F030000. It does not clash with
            /// Styleable.Toolbar, because each name lives in its own nested class.
            /// </summary>
            private Layout() {
            }
        }
        
        public partial class Style {
            
            // aapt resource value: 0x7F050000
            public const int splashscreen = 2131034112;
            
            // aapt resource value: 0x7F050001
            public const int Theme_Splash = 2131034113;
            
            /// <summary>
            /// Style ids use type byte 05, so splashscreen is 0x7F050000 and Theme_Splash is the
            /// next entry. No type 04 class appears, so the style ids skip from 03 straight to 05.
            /// </summary>
            private Style() {
            }
        }
        
        public partial class Styleable {
            
            /// <summary>
            /// Unlike the constants above, these fields are static, mutable and have no
            /// initializer. Each one is therefore null until something assigns it, and any code
            /// that indexes one before then gets a NullReferenceException. In the Android styleable
            /// pattern, each array holds attribute ids in a fixed order. That order is what the
            /// per-attribute index constants rely on when reading values returned for the array.
            /// </summary>
            public static int[] ActionBar;
            
            public static int[] ActionBarLayout;
            
            public static int[] ActionMenuItemView;
            
            public static int[] ActionMode;
            
            public static int[] ActivityChooserView;
            
            public static int[] AlertDialog;
            
            public static int[] AppBarLayout;
            
            public static int[] AppBarLayoutStates;
            
            public static int[] AppBarLayout_Layout;
            
            public static int[] AppCompatImageView;
            
            public static int[] AppCompatSeekBar;
            
            public static int[] AppCompatTextHelper;
            
            public static int[] AppCompatTextView;
            
            public static int[] AppCompatTheme;
            
            public static int[] BottomNavigationView;
            
            public static int[] BottomSheetBehavior_Layout;
            
            public static int[] ButtonBarLayout;
            
            public static int[] CardView;
            
            public static int[] CirclePageIndicator;
            
            public static int[] CollapsingToolbarLayout;
            
            public static int[] CollapsingToolbarLayout_Layout;
            
            public static int[] ColorStateListItem;
            
            public static int[] CompoundButton;
            
            public static int[] CoordinatorLayout;
            
            public static int[] CoordinatorLayout_Layout;
            
            public static int[] DesignTheme;
            
            public static int[] DrawerArrowToggle;
            
            public static int[] FloatingActionButton;
            
            public static int[] FloatingActionButton_Behavior_Layout;
            
            public static int[] FontFamily;
            
            public static int[] FontFamilyFont;
            
            public static int[] ForegroundLinearLayout;
            
            public static int[] LinearLayoutCompat;
            
            public static int[] LinearLayoutCompat_Layout;
            
            public static int[] ListPopupWindow;
            
            public static int[] LoadingImageView;
            
            /// <summary>
            /// Like every other entry in this class, MapAttrs is only declared here. It has no
            /// length and no contents until it is assigned.
            /// </summary>
            public static int[] MapAttrs;
            
            public static int[] MediaRouteButton;
            
            public static int[] MenuGroup;
            
            public static int[] MenuItem;
            
            public static int[] MenuView;
            
            public static int[] NavigationView;
            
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
            
            /// <summary>
            /// This is an attribute array and not a layout id, so it has nothing to do with
            /// Resource.Layout.Toolbar despite the shared name.
            /// </summary>
            public static int[] Toolbar;
            
            public static int[] View;
            
            public static int[] ViewBackgroundHelper;
            
            public static int[] ViewPagerIndicator;
            
            /// <summary>
            /// The list closes on ViewStubCompat, sorted like the rest. Adding a field that is
            /// never assigned leaves it null rather than empty.
            /// </summary>
            public static int[] ViewStubCompat;
            
        }
    }
}
#pragma warning restore 1591
