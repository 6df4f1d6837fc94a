/*
 * Builds the page's visual tree from its XAML at runtime, caches two named controls and supplies
 * data templates for a statistics area. The header template makes a bold, centred, tappable label
 * whose command comes from the page's own binding context, while the item template binds each
 * header and value pair.
 */
using Galtadex.Mobile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages {
    [XamlFilePath("D:\\Projects\\Software\\TalriZa-cross\\App\\source\\TalriZa\\TalriZa\\Pages\\Batch\\" +
                  "Ultrasonic\\UltrasonicBatchReadingsPage.xaml")]
    public partial class UltrasonicBatchReadingsPage : FreshBasePage {
        
        
        /// <summary>
        /// Call this before using StatisticsGrid or ReadingsList, because FindByName can only find
        /// them once LoadFromXaml has created the named elements.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(UltrasonicBatchReadingsPage));
            StatisticsGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Galtadex.Mobile.StringPairGrid>(this, "StatisticsGrid");
            ReadingsList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Galtadex.Mobile.MycoSafeListView>(this, "ReadingsList");
        }

        private DataTemplate CreateStatisticsHeaderTemplate() {
            return new DataTemplate(() => {
                var button = new MycoLabelButton();
                // The binding source is the page, so the command is read from the page's
                // BindingContext rather than from the header item's own context, which supplies
                // LongNameAndUnit.
                button.SetBinding(MycoLabelButton.CommandProperty, new Binding("BindingContext.SelectStatisticsCommand", source: this));
                button.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                button.SetValue(MycoLabel.FontSizeProperty, 15);
                button.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Fill);
                button.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                button.SetBinding(MycoLabel.TextProperty, new Binding("LongNameAndUnit"));
                button.SetValue(MycoLabel.TextColorProperty, Helpers.ColorHelper.GaltadexOrange);
                button.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                return button;
            });
        }

        private DataTemplate CreateStatisticsItemTemplate() {
            return new DataTemplate(() => {
                var item = new StringPairGridItem();
                item.SetBinding(StringPairGridItem.HeaderProperty, new Binding("Header"));
                item.SetBinding(StringPairGridItem.ValueProperty, new Binding("Value"));
                return item;
            });
        }
    }
}
