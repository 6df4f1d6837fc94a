/*
 * Builds the view cell for one label row: a checkable label icon, an editable name, a value count
 * and a "next" button, each bound to properties of the row's item, with a grey line under the row.
 * Two of the commands are not taken from the item but from the binding context of an enclosing
 * element named "RepeaterView". That element is found through the name scopes of the objects in
 * parentValues, so parentValues must be filled before LoadDataTemplate runs. The finished cell
 * gets its own name scope, in which it is registered as "LabelCell".
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TalriZa.Portable;

using Galtadex.Mobile;
using TalriZa.TriggerActions;
using TalriZa.Controls;
using TalriZa.Portable.Extensions;
using TalriZa.Converters;

namespace TalriZa.Pages
{
    public partial class ProjectBatchLabelsPage : FreshBasePage
    {
        private sealed partial class LabelRowTemplate
        {
            /// <summary>
            /// Objects searched in order for the named parent; entries that are not BindableObject
            /// are skipped. FindInParents enumerates it directly, so it must not be null.
            /// </summary>
            internal object[] parentValues;
            internal ProjectBatchLabelsPage root;

            internal object LoadDataTemplate()
            {
                // Looked up once per cell. The long-press and next-button commands bind against
                // this object's BindingContext, so the result decides where those commands come
                // from.
                var repeaterView = FindInParents("RepeaterView");

                // Three columns (auto, star, auto) and three rows (auto, auto, a fixed 1-unit
                // row). The icon sits at row 0, column 0, the name at row 0, column 1, the count
                // at row 1, column 1, and the button at row 1, column 2. The separator spans all
                // three columns of the last row.
                var cell = new NoClickViewCell
                {
                    View = new Grid
                    {
                        RowSpacing = 0,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{Width = new GridLength(0,GridUnitType.Auto)},
                            new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(0,GridUnitType.Auto)}
                        },
                        RowDefinitions =
                        {
                            new RowDefinition{ Height = new GridLength(0, GridUnitType.Auto) },
                            new RowDefinition{ Height = new GridLength(0, GridUnitType.Auto) },
                            new RowDefinition{ Height = new GridLength(1) }
                        },

                        Children =
                        {
                            new MycoContainer
                            {
                                // A long press sends the row item itself (Binding.SelfPath) to the
                                // repeater's SingleItemSelectCommand. The check state follows the
                                // item's Selected and IsCheckable values.
                                Content = new MycoCheckImage
                                {
                                    HeightRequest = 45, WidthRequest = 45, Margin= new Thickness(5,10,5,10),
                                    VerticalOptions = LayoutOptions.Center,
                                    Source="label.png"
                                }.Bind(MycoCheckImage.IsCheckableProperty, new Binding("IsCheckable"))
                                .Bind(MycoCheckImage.IsSelectedProperty, new Binding("Selected"))
                                .Bind(MycoCheckImage.LongPressCommandProperty, new Binding( "BindingContext.SingleItemSelectCommand", source: repeaterView ))
                                .Bind(MycoCheckImage.LongPressCommandParameterProperty, new Binding( Binding.SelfPath ))
                            }.Row(0).Column(0),
                            new FloatingLabelEntry
                            {
                               Placeholder = "Name".Translate(),
                               PlaceholderColor = Color.FromHex(@"AAAAAA"),
                                Margin = new Thickness(10, 10, 10, 10),
                            }.Bind(FloatingLabelEntry.TextProperty, new Binding("Name"))
                            .Bind(FloatingLabelEntry.FocusOnDisplayProperty, new Binding("NameIsBlank"))
                            .Row(0).Column(1),
                            new Label
                            {
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(10, 0, 0, 0)
                            }.Row(1).Column(1)
                            .Bind(Label.TextProperty, new Binding("NumberOfValues") )
                            .Bind(Label.IsVisibleProperty, new Binding( "HasOptions" )),
                            new MycoContainer
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Content = new MycoImageButton
                                {
                                    ImageHeight = 32, ImageWidth = 32, WidthRequest = 32, HeightRequest = 48, Margin = new Thickness(0, 0, 10, 0),
                                    Source = "next.png"
                                }
                                .Bind(MycoImageButton.CommandProperty, new Binding("BindingContext.LabelInfoCommand", source: repeaterView))
                                .Bind(MycoImageButton.CommandParameterProperty, new Binding(Binding.SelfPath))
                            }
                            .Row(1).Column(2)
                            .Bind(MycoContainer.IsVisibleProperty, new Binding("HasOptions")),
                            new BoxView{ BackgroundColor = Color.FromRgb(0.8,0.8,0.8), HeightRequest = 1 }
                            .Row(2).Column(0).ColumnSpan(3)
                        }
                    }
                };

                // Each cell gets a new scope, so registering "LabelCell" for every row never puts
                // two entries under that name in one scope.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                nameScope.RegisterName("LabelCell", cell);

                return cell;
            }

            /// <summary>
            /// Returns the first match in parentValues order, or null when no parent's scope knows
            /// the name.
            /// </summary>
            object FindInParents(string name)
            {
                foreach (var parent in parentValues.OfType<BindableObject>())
                {
                    // The null-conditional skips parents that have no name scope, so the search
                    // goes on to the next entry instead of failing.
                    var found = NameScope.GetNameScope(parent)?.FindByName(name);
                    if (found != null)
                        return found;
                }
                return null;
            }
        }
    }
}
