/*
 * Builds in code the labels that a readings sheet's data templates produce. The value label's
 * text, strike-through and colour follow the bound item's Value, IsDeleted and Status. The header
 * label is a grey, bold cell bound to Text. Each LoadDataTemplate call returns a new label with
 * its own NameScope, and the value label's status triggers are given that same scope.
 */
namespace TalriZa.Pages {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Galtadex.Mobile;
    using TalriZa.PageModels;

    public partial class UltrasonicBatchReadingsPage : global::Galtadex.Mobile.FreshBasePage {
        
        private sealed partial class ReadingValueTemplate {
            /// <summary>
            /// Each call builds a new label and scope, so every templated item gets its own
            /// instance. The grid settings place it in column 5, row 0 of the enclosing MycoGrid.
            /// </summary>
            internal System.Object LoadDataTemplate() {
                MycoLabel label = new MycoLabel();
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(label, nameScope);
                label.SetValue(MycoGrid.ColumnProperty, 5);
                label.SetValue(MycoGrid.RowProperty, 0);
                label.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                label.SetValue(MycoLabel.FontSizeProperty, 14);
                label.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                label.SetBinding(MycoLabel.StrikeThroughProperty, new Binding("IsDeleted"));
                label.SetBinding(MycoLabel.TextProperty, new Binding("Value"));
                label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                // The four triggers compare the bound Status with one value each: Default gives
                // black, AboveSpecification and BelowSpecification give red, and
                // WithinSpecification gives green. When no trigger matches, TextColor keeps
                // whatever value it has without them.
                label.Triggers.Add(CreateStatusTrigger(nameScope, ReadingStatus.Default, Color.FromHex("#000000")));
                label.Triggers.Add(CreateStatusTrigger(nameScope, ReadingStatus.AboveSpecification, Color.FromHex("#FF0000")));
                label.Triggers.Add(CreateStatusTrigger(nameScope, ReadingStatus.BelowSpecification, Color.FromHex("#FF0000")));
                label.Triggers.Add(CreateStatusTrigger(nameScope, ReadingStatus.WithinSpecification, Color.FromHex("#00AA00")));
                return label;
            }

            /// <summary>
            /// While the bound Status equals status, the returned trigger sets TextColor to
            /// textColor, and it reverts when they differ.
            /// </summary>
            private static DataTrigger CreateStatusTrigger(NameScope nameScope, ReadingStatus status, Color textColor) {
                DataTrigger trigger = new DataTrigger(typeof(MycoLabel));
                // The trigger is given the scope the caller passes in, which LoadDataTemplate also
                // set on the label.
                NameScope.SetNameScope(trigger, nameScope);
                trigger.Binding = new Binding("Status");
                trigger.Value = status;
                trigger.Setters.Add(new Setter {
                    Property = MycoLabel.TextColorProperty,
                    Value = textColor
                });
                return trigger;
            }
        }
        
        private sealed class ColumnHeaderTemplate {
            internal object[] parentValues;
            internal UltrasonicBatchReadingsPage root;
            internal System.Object LoadDataTemplate() {
                MycoLabel label = new MycoLabel();
                NameScope.SetNameScope(label, new NameScope());
                // The RGBA components (0.8, 0.8, 0.8, 1) give an opaque light grey behind the
                // header text.
                label.SetValue(MycoView.BackgroundColorProperty, new Color(0.8, 0.8, 0.8, 1));
                label.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                label.SetValue(MycoLabel.FontSizeProperty, 14);
                label.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                label.SetBinding(MycoLabel.TextProperty, new Binding("Text"));
                label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                return label;
            }
        }
        
        private sealed partial class RowTemplate {
            internal object[] parentValues;
            internal UltrasonicBatchReadingsPage root;
        }
    }
}
