/*
 * Builds the batch labels page in code: secondary toolbar commands, a scrolling list bound to
 * Labels, a floating add button offering three label kinds, and a delete/more bar shown when items
 * are selected and no file action is active.
 */
using System;
using Galtadex.Mobile;
using TalriZa.Converters;
using TalriZa.TriggerActions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using MultiBinding = Galtadex.Mobile.MultiBinding;
using IMultiValueConverter = Galtadex.Mobile.IMultiValueConverter;
using TranslateExtension = TalriZa.Portable.Extensions.TranslateExtension;

namespace TalriZa.Pages
{
	public partial class ProjectBatchLabelsPage : FreshBasePage
	{
		/// <summary>
		/// When a XAML file provider serves markup for this type, that markup is loaded instead and
		/// all code below is skipped.
		/// </summary>
		private void InitializeComponent()
		{
			if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null &&
				global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider.Invoke(this.GetType()) != null)
			{
				__InitComponentRuntime();
				return;
			}

			string Translate(string key)
			{
				var extension = new TranslateExtension { Text = key };
				return (string)((IMarkupExtension)extension).ProvideValue(
					new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider());
			}

			var nameScope = new NameScope();
			NameScope.SetNameScope(this, nameScope);
			((INameScope)nameScope).RegisterName("ProjectBatchLabelsPage", this);

			var booleanToGridLengthConverter = new BooleanToGridLengthConverter();
			var booleanOrConverter = new BooleanOrConverter();
			var booleanAndConverter = new BooleanAndConverter();
			var inverseBooleanConverter = new InverseBooleanConverter();
			var resources = new ResourceDictionary();
			this.Resources = resources;
			booleanToGridLengthConverter.ValueWhenFalse = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0");
			booleanToGridLengthConverter.ValueWhenTrue = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("18");
			resources.Add("booleanToGridLengthConverter", booleanToGridLengthConverter);
			resources.Add("booleanOrConverter", booleanOrConverter);
			resources.Add("booleanAndConverter", booleanAndConverter);
			resources.Add("inverseBooleanConverter", inverseBooleanConverter);

			this.Title = Translate("BatchLabels");

			var clearSelectionItem = new ToolbarItem();
			clearSelectionItem.SetBinding(MenuItem.CommandProperty, new Binding("ClearSelectionCommand"));
			clearSelectionItem.Order = ToolbarItemOrder.Secondary;
			clearSelectionItem.Priority = 1;
			clearSelectionItem.Text = Translate("ClearSelection");
			this.MenuItems.Add(clearSelectionItem);

			var selectItem = new ToolbarItem();
			selectItem.SetBinding(MenuItem.CommandProperty, new Binding("SelectCommand"));
			selectItem.Order = ToolbarItemOrder.Secondary;
			selectItem.Priority = 2;
			selectItem.Text = Translate("Select");
			this.MenuItems.Add(selectItem);

			var selectAllItem = new ToolbarItem();
			selectAllItem.SetBinding(MenuItem.CommandProperty, new Binding("SelectAllCommand"));
			selectAllItem.Order = ToolbarItemOrder.Secondary;
			selectAllItem.Priority = 3;
			selectAllItem.Text = Translate("SelectAll");
			this.MenuItems.Add(selectAllItem);

			var layout = new RelativeLayout();

			var scrollView = new ScrollView();
			scrollView.Orientation = ScrollOrientation.Vertical;

			var repeaterView = new global::Galtadex.Mobile.RepeaterView();
			((INameScope)nameScope).RegisterName("RepeaterView", repeaterView);
			this.RepeaterView = repeaterView;
			repeaterView.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0d, 0d, 0d, 100d));
			repeaterView.SetBinding(global::Galtadex.Mobile.RepeaterView.ItemsSourceProperty, new Binding("Labels"));
			var itemTemplate = new DataTemplate();
			var templateLoader = new LabelRowTemplate();
			templateLoader.parentValues = new object[] { itemTemplate, repeaterView, scrollView, layout, this };
			templateLoader.root = this;
			((IDataTemplate)itemTemplate).LoadTemplate = new Func<object>(templateLoader.LoadDataTemplate);
			repeaterView.SetValue(global::Galtadex.Mobile.RepeaterView.ItemTemplateProperty, itemTemplate);
			scrollView.Content = repeaterView;

			layout.Children.Add(scrollView,
				Constraint.Constant(0d),
				Constraint.Constant(0d),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			var actionButton = new ActionButton();
			actionButton.SetValue(ActionButton.ButtonColorProperty,
				new Color(0.9529411792755127, 0.47058823704719543, 0.1411764770746231, 1d));
			actionButton.SetValue(ActionButton.HasShadowProperty, true);
			actionButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanCreateLabel"));
			actionButton.SetValue(ActionButton.SourceProperty, ImageSource.FromFile("plus.png"));

			var textOnlyItem = new MycoPopupMenuItem();
			textOnlyItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("NewLabelCommand"));
			textOnlyItem.SetValue(MycoPopupMenuItem.CommandParameterProperty, "TextOnly");
			textOnlyItem.SetValue(MycoPopupMenuItem.PriorityProperty, 1);
			textOnlyItem.Text = Translate("TextOnly");
			actionButton.MenuItems.Add(textOnlyItem);

			var dropDownItem = new MycoPopupMenuItem();
			dropDownItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("NewLabelCommand"));
			dropDownItem.SetValue(MycoPopupMenuItem.CommandParameterProperty, "DropDown");
			dropDownItem.SetValue(MycoPopupMenuItem.PriorityProperty, 2);
			dropDownItem.Text = Translate("DropDown");
			actionButton.MenuItems.Add(dropDownItem);

			var combinedItem = new MycoPopupMenuItem();
			combinedItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("NewLabelCommand"));
			combinedItem.SetValue(MycoPopupMenuItem.CommandParameterProperty, "Combined");
			combinedItem.SetValue(MycoPopupMenuItem.PriorityProperty, 3);
			combinedItem.Text = Translate("Combined");
			actionButton.MenuItems.Add(combinedItem);

			var hideButtonBinding = new MultiBinding();
			hideButtonBinding.Converter = booleanOrConverter;
			hideButtonBinding.Bindings.Add(new Binding("HasSelected"));
			hideButtonBinding.Bindings.Add(new Binding("IsPopupActive", source: this));
			hideButtonBinding.Bindings.Add(new Binding("IsKeyboardActive", source: this));
			var hideButtonCondition = new BindingCondition();
			hideButtonCondition.Value = "false";
			hideButtonCondition.Binding = (BindingBase)hideButtonBinding;
			var hideButtonTrigger = new MultiTrigger(typeof(ActionButton));
			hideButtonTrigger.Conditions.Add(hideButtonCondition);
			hideButtonTrigger.EnterActions.Add(new TranslateTriggerAction { TranslateY = 0d });
			hideButtonTrigger.ExitActions.Add(new TranslateTriggerAction { TranslateY = 100d });
			actionButton.Triggers.Add(hideButtonTrigger);

			layout.Children.Add(actionButton,
				Constraint.RelativeToParent(parent => parent.Width - 100d),
				Constraint.RelativeToParent(parent => parent.Height - 100d),
				Constraint.Constant(75d),
				Constraint.Constant(75d));

			var selectionBar = new MycoContainer();
			selectionBar.SetValue(MycoContainer.TransparentInputProperty, false);
			var selectionBarVisibility = new MultiBinding();
			selectionBarVisibility.Converter = booleanAndConverter;
			selectionBarVisibility.Bindings.Add(new Binding("HasSelected"));
			selectionBarVisibility.Bindings.Add(new Binding("HasFileAction", converter: inverseBooleanConverter));
			selectionBar.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)selectionBarVisibility);

			var selectionBarGrid = new MycoGrid();
			selectionBarGrid.SetValue(MycoGrid.PaddingProperty, new Thickness(25d, 25d, 25d, 25d));
			selectionBarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			selectionBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var background = new MycoShapeView();
			background.SetValue(MycoGrid.ColumnProperty, 0);
			background.SetValue(MycoGrid.RowProperty, 0);
			background.SetValue(MycoShapeView.HasShadowProperty, true);
			background.SetValue(MycoShapeView.ShapeProperty, MycoShapes.RoundedRectangle);
			background.SetValue(MycoShapeView.ShapeColorProperty, Color.White);
			selectionBarGrid.Children.Add(background);

			var contentGrid = new MycoGrid();
			contentGrid.SetValue(MycoView.MarginProperty, new Thickness(25d, 0d, 25d, 0d));
			contentGrid.SetValue(MycoGrid.ColumnProperty, 0);
			contentGrid.SetValue(MycoGrid.RowProperty, 0);
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var selectedItemsLabel = new MycoLabel();
			selectedItemsLabel.SetValue(MycoGrid.ColumnProperty, 0);
			selectedItemsLabel.SetValue(MycoGrid.RowProperty, 0);
			selectedItemsLabel.SetValue(MycoLabel.FontSizeProperty, 16);
			selectedItemsLabel.SetBinding(MycoLabel.TextProperty, new Binding("SelectedItems"));
			selectedItemsLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			contentGrid.Children.Add(selectedItemsLabel);

			var deleteGrid = new MycoGrid();
			deleteGrid.SetValue(MycoGrid.ColumnProperty, 1);
			deleteGrid.SetValue(MycoGrid.RowProperty, 0);
			deleteGrid.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			deleteGrid.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			deleteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			deleteGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14d) });
			deleteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64d) });

			var deleteButton = new MycoImageButton();
			deleteButton.SetValue(MycoGrid.ColumnProperty, 0);
			deleteButton.SetValue(MycoGrid.RowProperty, 0);
			deleteButton.SetBinding(MycoImageButton.CommandProperty, new Binding("DeleteCommand"));
			deleteButton.SetValue(MycoView.HeightRequestProperty, 45d);
			deleteButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			deleteButton.SetValue(MycoImage.ImageHeightProperty, 32d);
			deleteButton.SetValue(MycoImage.ImageWidthProperty, 32d);
			deleteButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("trashorange.png"));
			deleteButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			deleteButton.SetValue(MycoView.WidthRequestProperty, 45d);
			deleteGrid.Children.Add(deleteButton);

			var deleteLabel = new MycoLabel();
			deleteLabel.SetValue(MycoGrid.ColumnProperty, 0);
			deleteLabel.SetValue(MycoGrid.RowProperty, 1);
			deleteLabel.SetValue(MycoLabel.FontSizeProperty, 8);
			deleteLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
			deleteLabel.Text = Translate("Delete");
			deleteLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			deleteLabel.SetValue(MycoLabel.WordWrapProperty, true);
			deleteGrid.Children.Add(deleteLabel);
			contentGrid.Children.Add(deleteGrid);

			var moreGrid = new MycoGrid();
			moreGrid.SetValue(MycoGrid.ColumnProperty, 2);
			moreGrid.SetValue(MycoGrid.RowProperty, 0);
			moreGrid.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			moreGrid.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			moreGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			moreGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14d) });
			moreGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64d) });

			var moreButton = new MycoPopupButton();
			moreButton.SetValue(MycoGrid.ColumnProperty, 0);
			moreButton.SetValue(MycoGrid.RowProperty, 0);
			moreButton.SetValue(MycoView.HeightRequestProperty, 45d);
			moreButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			moreButton.SetValue(MycoImage.ImageHeightProperty, 32d);
			moreButton.SetValue(MycoImage.ImageWidthProperty, 32d);
			moreButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("dotdothires.png"));
			moreButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			moreButton.SetValue(MycoView.WidthRequestProperty, 45d);

			var moreClearSelectionItem = new MycoPopupMenuItem();
			moreClearSelectionItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("ClearSelectionCommand"));
			moreClearSelectionItem.SetValue(MycoPopupMenuItem.PriorityProperty, 1);
			moreClearSelectionItem.Text = Translate("ClearSelection");
			moreButton.MenuItems.Add(moreClearSelectionItem);

			var moreDeleteItem = new MycoPopupMenuItem();
			moreDeleteItem.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding("DeleteCommand"));
			moreDeleteItem.SetValue(MycoPopupMenuItem.PriorityProperty, 3);
			moreDeleteItem.Text = Translate("Delete");
			moreButton.MenuItems.Add(moreDeleteItem);
			moreGrid.Children.Add(moreButton);

			var moreLabel = new MycoLabel();
			moreLabel.SetValue(MycoGrid.ColumnProperty, 0);
			moreLabel.SetValue(MycoGrid.RowProperty, 1);
			moreLabel.SetValue(MycoLabel.FontSizeProperty, 8);
			moreLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
			moreLabel.Text = Translate("More");
			moreLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			moreLabel.SetValue(MycoLabel.WordWrapProperty, true);
			moreGrid.Children.Add(moreLabel);
			contentGrid.Children.Add(moreGrid);

			selectionBarGrid.Children.Add(contentGrid);
			selectionBar.SetValue(MycoContainer.ContentProperty, selectionBarGrid);

			layout.Children.Add(selectionBar,
				Constraint.Constant(0d),
				Constraint.RelativeToParent(parent => parent.Height - 120d),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.Constant(130d));

			this.SetValue(ContentPage.ContentProperty, layout);
		}

		private global::Galtadex.Mobile.RepeaterView RepeaterView;

		/// <summary>
		/// Loads the markup that a XAML file provider serves for this page, then finds the named
		/// list in it.
		/// </summary>
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProjectBatchLabelsPage));
			RepeaterView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Galtadex.Mobile.RepeaterView>(this, "RepeaterView");
		}
	}
}
