/*
 * Builds the page in code: a name entry, a selectable message list, a floating new-message button
 * and a popup that appears for selections.
 */
using Galtadex.Mobile;
using TalriZa.Converters;
using TalriZa.Portable.Extensions;
using TalriZa.TriggerActions;
using Xamarin.Forms;
using IMultiValueConverter = Galtadex.Mobile.IMultiValueConverter;
using MultiBinding = Galtadex.Mobile.MultiBinding;

namespace TalriZa.Pages
{
    public partial class MessageDetailsPage : ModalCancelSavePage
    {
        #region Methods

        /// <summary>
        /// The new-message button moves down 100 units whenever items are selected, or the page's
        /// popup or keyboard is active.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "booleanOrConverter", new BooleanOrConverter() },
                { "booleanAndConverter", new BooleanAndConverter() },
                { "inverseBooleanConverter", new InverseBooleanConverter() }
            };

            Title = "Message".Translate();

            SetBinding(CancelCommandProperty, new Binding("CancelCommand"));

            SetBinding(DoneCommandProperty, new Binding("DoneCommand"));

            #region Toolbar Items

            var clearSelectionToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                Text = "ClearSelection".Translate()
            };
            clearSelectionToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("ClearSelectionCommand"));
            MenuItems.Add(clearSelectionToolbarItem);

            var selectToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Priority = 2,
                Text = "Select".Translate()
            };
            selectToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("SelectCommand"));
            MenuItems.Add(selectToolbarItem);

            var selectAllToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Priority = 3,
                Text = "SelectAll".Translate()
            };
            selectAllToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("SelectAllCommand"));
            MenuItems.Add(selectAllToolbarItem);

            #endregion

            var rootLayout = new RelativeLayout();

            #region Message Content

            var contentLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            var floatingName = new FloatingLabelEntryEx
            {
                Margin = new Thickness(15, 10, 15, 5),
                Placeholder = "Name".Translate()
            };
            floatingName.SetBinding(FloatingLabelEntry.FocusOnDisplayProperty, new Binding("IsNew"));
            floatingName.SetBinding(FloatingLabelEntry.IsInvalidProperty, new Binding("MessageNameInvalid"));
            floatingName.SetValue(FloatingLabelEntry.PlaceholderColorProperty,
                new Color(0.6666666865348816, 0.6666666865348816, 0.6666666865348816, 1.0));
            floatingName.SetValue(FloatingLabelEntryEx.ShowBarcodeButtonProperty, true);
            floatingName.SetBinding(FloatingLabelEntry.TextProperty, new Binding("MessageName"));
            contentLayout.Children.Add(floatingName);

            var separator = new BoxView
            {
                BackgroundColor = new Color(0.800000011920929, 0.800000011920929, 0.800000011920929, 1.0),
                HeightRequest = 1
            };
            contentLayout.Children.Add(separator);

            var messageListView = new MycoSafeListView
            {
                Margin = new Thickness(0, 2.5, 0, 0),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = new BoxView { HeightRequest = 100, Color = Color.Transparent },
                ItemTemplate = new DataTemplate(LoadMessageItemTemplate)
            };
            Grid.SetRow(messageListView, 1);
            Grid.SetColumn(messageListView, 0);
            messageListView.SetValue(MycoSafeListView.FullRefreshProperty, true);
            messageListView.SetBinding(MycoSafeListView.ItemsSourceProperty, new Binding("Messages"));
            messageListView.SetBinding(MycoSafeListView.SelectedItemProperty,
                new Binding("SelectedMessageItem", BindingMode.TwoWay));
            contentLayout.Children.Add(messageListView);

            ListView = messageListView;

            rootLayout.Children.Add(contentLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            #endregion

            #region New Message Button

            var newMessageButton = new ActionButton();
            newMessageButton.SetValue(ActionButton.ButtonColorProperty,
                new Color(0.9529411792755127, 0.47058823704719543, 0.1411764770746231, 1.0));
            newMessageButton.SetBinding(ActionButton.CommandProperty, new Binding("NewMessageCommand"));
            newMessageButton.SetValue(ActionButton.HasShadowProperty, true);
            newMessageButton.SetValue(ActionButton.SourceProperty,
                new ImageSourceConverter().ConvertFromInvariantString("plus.png"));

            #region Set Action Button Visibility Trigger

            var actionButtonHiddenBinding = new MultiBinding
            {
                Converter = (IMultiValueConverter)Resources["booleanOrConverter"],

                Bindings =
                {
                    new Binding("HasSelected"),
                    new Binding("IsPopupActive", source: this),
                    new Binding("IsKeyboardActive", source: this)
                }
            };

            var isVisibleTrigger = new MultiTrigger(typeof(ActionButton))
            {
                Conditions =
                {
                    new BindingCondition
                    {
                        Binding = actionButtonHiddenBinding, Value = "false"
                    }
                },

                EnterActions =
                {
                    new TranslateTriggerAction
                    {
                        TranslateY = 0
                    }
                },

                ExitActions =
                {
                    new TranslateTriggerAction
                    {
                        TranslateY = 100
                    }
                }
            };

            newMessageButton.Triggers.Add(isVisibleTrigger);

            #endregion

            rootLayout.Children.Add(newMessageButton,
                Constraint.RelativeToParent(parent => parent.Width - 100),
                Constraint.RelativeToParent(parent => parent.Height - 100),
                Constraint.Constant(75),
                Constraint.Constant(75));

            #endregion

            #region ActionButtonPopup

            var actionButtonPopup = new MycoContainer();
            actionButtonPopup.SetValue(MycoContainer.TransparentInputProperty, false);

            var popupVisibleBinding = new MultiBinding
            {
                Converter = (IMultiValueConverter)Resources["booleanAndConverter"],

                Bindings =
                {
                    new Binding("HasSelected")
                }
            };

            actionButtonPopup.SetBinding(IsVisibleProperty, popupVisibleBinding);

            var popupGrid = new MycoGrid();
            popupGrid.SetValue(MycoGrid.PaddingProperty, new Thickness(25, 25, 25, 25));
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var popupBackground = new MycoShapeView();
            popupBackground.SetValue(MycoGrid.ColumnProperty, 0);
            popupBackground.SetValue(MycoGrid.RowProperty, 0);
            popupBackground.SetValue(MycoShapeView.HasShadowProperty, true);
            popupBackground.SetValue(MycoShapeView.ShapeProperty, MycoShapes.RoundedRectangle);
            popupBackground.SetValue(MycoShapeView.ShapeColorProperty, Color.White);
            popupGrid.Children.Add(popupBackground);

            var popupContentGrid = new MycoGrid();
            popupContentGrid.SetValue(MycoView.MarginProperty, new Thickness(25, 0, 25, 0));
            popupContentGrid.SetValue(MycoGrid.ColumnProperty, 0);
            popupContentGrid.SetValue(MycoGrid.RowProperty, 0);
            popupContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popupContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popupContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            //Show Selected Counter

            var selectedCounter = new MycoLabel();
            selectedCounter.SetValue(MycoGrid.ColumnProperty, 0);
            selectedCounter.SetValue(MycoGrid.RowProperty, 0);
            selectedCounter.SetValue(MycoLabel.FontSizeProperty, 16);
            selectedCounter.SetBinding(MycoLabel.TextProperty, new Binding("SelectedItems"));
            selectedCounter.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            popupContentGrid.Children.Add(selectedCounter);

            var moreGrid = new MycoGrid();
            moreGrid.SetValue(MycoGrid.ColumnProperty, 1);
            moreGrid.SetValue(MycoGrid.RowProperty, 0);
            moreGrid.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
            moreGrid.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
            moreGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            moreGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14) });
            moreGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });

            var dotDotDotButton = new MycoPopupButton();
            dotDotDotButton.SetValue(MycoGrid.ColumnProperty, 0);
            dotDotDotButton.SetValue(MycoGrid.RowProperty, 0);
            dotDotDotButton.SetValue(MycoView.HeightRequestProperty, 45d);
            dotDotDotButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
            dotDotDotButton.SetValue(MycoImage.ImageHeightProperty, 32d);
            dotDotDotButton.SetValue(MycoImage.ImageWidthProperty, 32d);
            dotDotDotButton.SetValue(MycoImage.SourceProperty,
                new ImageSourceConverter().ConvertFromInvariantString("dotdothires.png"));
            dotDotDotButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
            dotDotDotButton.SetValue(MycoView.WidthRequestProperty, 45d);

            //Clear Selection Right Click Menu

            var clearSelectionMenuItem = new MycoPopupMenuItem();
            clearSelectionMenuItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("ClearSelectionCommand"));
            clearSelectionMenuItem.SetValue(MycoPopupMenuItem.PriorityProperty, 1);
            clearSelectionMenuItem.Text = "ClearSelection".Translate();
            dotDotDotButton.MenuItems.Add(clearSelectionMenuItem);

            //Delete Right Click Menu

            var deleteMenuItem = new MycoPopupMenuItem();
            deleteMenuItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("DeleteCommand"));
            deleteMenuItem.SetValue(MycoPopupMenuItem.PriorityProperty, 3);
            deleteMenuItem.Text = "Delete".Translate();
            dotDotDotButton.MenuItems.Add(deleteMenuItem);

            moreGrid.Children.Add(dotDotDotButton);

            var moreLabel = new MycoLabel();
            moreLabel.SetValue(MycoGrid.ColumnProperty, 0);
            moreLabel.SetValue(MycoGrid.RowProperty, 1);
            moreLabel.SetValue(MycoLabel.FontSizeProperty, 8);
            moreLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
            moreLabel.Text = "More".Translate();
            moreLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            moreLabel.SetValue(MycoLabel.WordWrapProperty, true);
            moreGrid.Children.Add(moreLabel);

            popupContentGrid.Children.Add(moreGrid);

            popupGrid.Children.Add(popupContentGrid);

            actionButtonPopup.SetValue(MycoContainer.ContentProperty, popupGrid);

            rootLayout.Children.Add(actionButtonPopup,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height - 120),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(130));

            #endregion

            Content = rootLayout;
        }

        #endregion
    }
}
