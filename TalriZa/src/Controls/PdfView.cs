/*
 * Opens an editing popup for a tapped field on a PDF and writes what the user enters back into
 * that field's model. EditableTapped chooses an editor view from the model's runtime type, or
 * flips check boxes and radio buttons directly. ShowPopupPage wraps the chosen editor in a titled
 * frame with Cancel and OK buttons and remembers it in _editor. The popup's Appearing handler then
 * calls Initialise on that editor, and the OK handler calls StoreResult before closing. Each
 * editor copies its model's value when it is built and writes back only in StoreResult, so Cancel
 * leaves the model as it was.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Controls
{
    /// <summary>
    /// Holds the popup editing flow and four bindable properties. PageCount and SelectedPage are
    /// OneWayToSource, so the values this view sets flow out to the bound source.
    /// </summary>
    public class PdfView : View
    {
        /// <summary>
        /// Contract between the popup and its editor. Initialise runs when the popup appears, and
        /// StoreResult runs only when OK is pressed.
        /// </summary>
        public interface IEditableView
        {
            /// <summary>
            /// Called from HandlePopupAppearing each time the popup page appears, with the editor
            /// already placed in the page.
            /// </summary>
            void Initialise();
            /// <summary>
            /// Copies the edited value into the model; OK_Clicked calls it just before closing the
            /// popup.
            /// </summary>
            void StoreResult();
        }

        /// <summary>
        /// Single-line text editor. It starts with the model's Value and writes it back on OK.
        /// </summary>
        public class EditableTextView : FloatingLabelEntryEx, IEditableView
        {
            /// <summary>
            /// Model this editor writes to; it is read once in the constructor and written only in
            /// StoreResult.
            /// </summary>
            TalriZa.Model.EditableText _model;

            public EditableTextView(TalriZa.Model.EditableText model)
            {
                _model = model;

                Text = model.Value;
                FocusOnDisplay = true;
                Keyboard = Keyboard.Default;
                VerticalOptions = LayoutOptions.Center;
                Margin = new Thickness(10, 0, 10, 20);
                ShowBarcodeButton = true;
            }

            /// <summary>
            /// Nothing to prepare for this editor.
            /// </summary>
            public void Initialise()
            {
            }

            public void StoreResult()
            {
                // Null text is stored as an empty string, so this editor never sets the model's
                // Value to null.
                _model.Value = this.Text ?? "";
            }
        }

        /// <summary>
        /// Bordered multi-line editor. EditableTapped gives it 200 units of height, against 60 for
        /// the single-line editors.
        /// </summary>
        public class EditableMultilineTextView : PlaceholderEditor, IEditableView
        {
            TalriZa.Model.EditableMultilineText _model;

            public EditableMultilineTextView(TalriZa.Model.EditableMultilineText model)
            {
                _model = model;

                Text = model.Value;
                VerticalOptions = LayoutOptions.Fill;
                ShowBorder = true;
                Margin = new Thickness(10, 10, 10, 10);
            }

            public void Initialise()
            {
                // Focus is requested from the popup's Appearing handler, once the page is being
                // shown, rather than in the constructor.
                Focus();
            }

            public void StoreResult()
            {
                _model.Value = this.Text ?? "";
            }
        }

        /// <summary>
        /// Uses the numeric keyboard but keeps the value as text. What is typed is stored as a
        /// string without being parsed.
        /// </summary>
        public class EditableNumberView : FloatingLabelEntry, IEditableView
        {
            TalriZa.Model.EditableNumber _model;

            public EditableNumberView(TalriZa.Model.EditableNumber model)
            {
                _model = model;

                Text = model.Value;
                FocusOnDisplay = true;
                Keyboard = Keyboard.Numeric;
                VerticalOptions = LayoutOptions.Center;
                Margin = new Thickness(10, 0, 10, 20);
            }

            public void Initialise()
            {
            }

            public void StoreResult()
            {
                // Null becomes an empty string, so an empty number field is stored as "".
                _model.Value = this.Text ?? "";
            }
        }

        /// <summary>
        /// Shows the date and the time on two 40-unit rows, each with its own Set button. Both
        /// pickers edit the single working value _value, and only StoreResult passes it to the
        /// model.
        /// </summary>
        public class EditableDateTimeView : Grid, IEditableView
        {
            TalriZa.Model.EditableDateTime _model;

            Label _dateLabel;
            Label _timeLabel;
            /// <summary>
            /// Working copy edited by both pickers; the model does not see it until StoreResult.
            /// </summary>
            DateTime _value;

            public EditableDateTimeView(TalriZa.Model.EditableDateTime model)
            {
                _model = model;

                Margin = new Thickness(10, 10, 10, 10);
                VerticalOptions = LayoutOptions.Center;
                // Columns 0 and 3 hold nothing and act as side spacing. Labels go in column 1 and
                // the Set buttons in column 2, row 0 for the date and row 1 for the time.
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40, GridUnitType.Absolute),
                });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40, GridUnitType.Absolute),
                });

                // With no stored value, the editor starts at the current local date and time.
                _value = _model.DateTimeValue ?? DateTime.Now;

                _dateLabel = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("333333"),
                };
                _timeLabel = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("333333"),
                };
                // Must run after both labels are created, because it writes to each of them.
                UpdateValues();
                Children.Add(_dateLabel, 1, 0);
                Children.Add(_timeLabel, 1, 1);

                MycoContainer setDateContainer = new MycoContainer();
                MycoLabelButton setDateButton = new MycoLabelButton()
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Helpers.ColorHelper.GaltadexOrange,
                    Text = AppResources.Set
                };
                setDateContainer.Content = setDateButton;
                // Each Set button opens a picker while the popup stays open; the handlers are
                // async void, so the button click returns at once.
                setDateButton.Clicked += PickDate_Clicked;

                MycoContainer setTimeContainer = new MycoContainer();
                MycoLabelButton setTimeButton = new MycoLabelButton()
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Helpers.ColorHelper.GaltadexOrange,
                    Text = AppResources.Set
                };
                setTimeContainer.Content = setTimeButton;
                setTimeButton.Clicked += PickTime_Clicked;

                Children.Add(setDateContainer, 2, 0);
                Children.Add(setTimeContainer, 2, 1);
            }


            /// <summary>
            /// Refreshes both labels from _value; it is called once at construction and again after
            /// every pick.
            /// </summary>
            void UpdateValues()
            {
                _dateLabel.Text = DateTimeHelper.SafeToShortDateString(_value);
                _timeLabel.Text = DateTimeHelper.SafeToShortTimeString(_value);
            }

            async void PickTime_Clicked(object sender, EventArgs e)
            {
                var config = new Acr.UserDialogs.TimePromptConfig()
                {
                    SelectedTime = _value.TimeOfDay
                };
                var result = await Acr.UserDialogs.UserDialogs.Instance.TimePromptAsync(config);
                // Keeps the date part of _value and takes the hours, minutes and seconds from the
                // picked TimeSpan, so milliseconds become zero. For example, a value at 09:05:12
                // with 14:30 picked becomes 14:30 on the same day, with seconds taken from the
                // picker's result.
                _value = new DateTime(
                    _value.Year, 
                    _value.Month, 
                    _value.Day,
                    result.SelectedTime.Hours, 
                    result.SelectedTime.Minutes, 
                    result.SelectedTime.Seconds);
                UpdateValues();
            }

            async void PickDate_Clicked(object sender, EventArgs e)
            {
                var config = new Acr.UserDialogs.DatePromptConfig()
                {
                    SelectedDate = _value
                };
                var result = await Acr.UserDialogs.UserDialogs.Instance.DatePromptAsync(config);
                // Takes the year, month and day from the picked date and keeps the current hour,
                // minute and second. A time already set through the other button therefore
                // survives a date change.
                _value = new DateTime(
                    result.SelectedDate.Year,
                    result.SelectedDate.Month,
                    result.SelectedDate.Day, 
                    _value.Hour, 
                    _value.Minute, 
                    _value.Second);
                UpdateValues();
            }

            public void Initialise()
            {
            }

            public void StoreResult()
            {
                // The round-trip "o" format with the invariant culture gives an ISO 8601 string
                // that does not depend on culture. A value rebuilt by a picker has Unspecified
                // kind, so its string has no offset. An untouched DateTime.Now value does include
                // the local offset.
                _model.Value = _value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Date-only variant on a single row. It still stores a full DateTime string, keeping the
        /// time of day _value started with.
        /// </summary>
        public class EditableDateView : Grid, IEditableView
        {
            TalriZa.Model.EditableDate _model;

            Label _dateLabel;
            DateTime _value;

            public EditableDateView(TalriZa.Model.EditableDate model)
            {
                _model = model;

                Margin = new Thickness(10, 10, 10, 10);
                VerticalOptions = LayoutOptions.Center;
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40, GridUnitType.Absolute),
                });

                // Falls back to the current local time when the model has no value, so today's
                // date is shown.
                _value = _model.DateTimeValue ?? DateTime.Now;

                _dateLabel = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("333333"),
                };
                UpdateValues();
                Children.Add(_dateLabel, 1, 0);

                MycoContainer setDateContainer = new MycoContainer();
                MycoLabelButton setDateButton = new MycoLabelButton()
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Helpers.ColorHelper.GaltadexOrange,
                    Text = AppResources.Set
                };
                setDateContainer.Content = setDateButton;
                setDateButton.Clicked += PickDate_Clicked;

                Children.Add(setDateContainer, 2, 0);
            }


            void UpdateValues()
            {
                // The framework's short date format follows the current culture.
                _dateLabel.Text = _value.ToShortDateString();
            }

            async void PickDate_Clicked(object sender, EventArgs e)
            {
                var config = new Acr.UserDialogs.DatePromptConfig()
                {
                    SelectedDate = _value
                };
                var result = await Acr.UserDialogs.UserDialogs.Instance.DatePromptAsync(config);
                // Replaces only the date; the hour, minute and second of the starting value are
                // carried into the stored string.
                _value = new DateTime(
                    result.SelectedDate.Year,
                    result.SelectedDate.Month,
                    result.SelectedDate.Day,
                    _value.Hour,
                    _value.Minute,
                    _value.Second);
                UpdateValues();
            }

            public void Initialise()
            {
            }

            public void StoreResult()
            {
                _model.Value = _value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Time-only variant. The date part of _value comes from the model or from today, and it is
        /// still included in the stored string.
        /// </summary>
        public class EditableTimeView : Grid, IEditableView
        {
            TalriZa.Model.EditableTime _model;

            Label _timeLabel;
            DateTime _value;

            public EditableTimeView(TalriZa.Model.EditableTime model)
            {
                _model = model;

                Margin = new Thickness(10, 10, 10, 10);
                VerticalOptions = LayoutOptions.Center;
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40, GridUnitType.Absolute),
                });

                _value = _model.DateTimeValue ?? DateTime.Now;

                _timeLabel = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("333333"),
                };
                UpdateValues();
                Children.Add(_timeLabel, 1, 0);

                MycoContainer setTimeContainer = new MycoContainer();
                MycoLabelButton setTimeButton = new MycoLabelButton()
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Helpers.ColorHelper.GaltadexOrange,
                    Text = AppResources.Set
                };
                setTimeContainer.Content = setTimeButton;
                setTimeButton.Clicked += PickTime_Clicked;

                Children.Add(setTimeContainer, 2, 0);
            }


            void UpdateValues()
            {
                // Only the time label exists here, so it is the only one refreshed.
                _timeLabel.Text = DateTimeHelper.SafeToShortTimeString(_value);
            }

            async void PickTime_Clicked(object sender, EventArgs e)
            {
                var config = new Acr.UserDialogs.TimePromptConfig()
                {
                    SelectedTime = _value.TimeOfDay
                };
                var result = await Acr.UserDialogs.UserDialogs.Instance.TimePromptAsync(config);
                // Same combination as the date-and-time editor: the date stays, and the time of
                // day comes from the picker.
                _value = new DateTime(
                    _value.Year,
                    _value.Month,
                    _value.Day,
                    result.SelectedTime.Hours,
                    result.SelectedTime.Minutes,
                    result.SelectedTime.Seconds);
                UpdateValues();
            }


            public void Initialise()
            {
            }

            public void StoreResult()
            {
                _model.Value = _value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Read-only entry whose items come from the model's Options, so the user cannot type a
        /// value freely.
        /// </summary>
        public class EditableDropDownView : FloatingLabelEntryEx, IEditableView
        {
            TalriZa.Model.EditableDropDown _model;

            public EditableDropDownView(TalriZa.Model.EditableDropDown model)
            {
                _model = model;
                IsReadOnly = true;
                // The option list is handed over by reference from the model.
                ItemsSource = model.Options;
                Text = model.Value;
                ShowBarcodeButton = true;
                VerticalOptions = LayoutOptions.Center;
                Margin = new Thickness(10, 0, 10, 20);
            }

            public void Initialise()
            {
            }

            public void StoreResult()
            {
                _model.Value = this.Text ?? "";
            }
        }

        /// <summary>
        /// Same as the drop-down editor but not read-only, so the user may type a value that is not
        /// among the Options.
        /// </summary>
        public class EditableDropDownAndTextView : FloatingLabelEntryEx, IEditableView
        {
            TalriZa.Model.EditableDropDownAndText _model;

            public EditableDropDownAndTextView(TalriZa.Model.EditableDropDownAndText model)
            {
                _model = model;
                ItemsSource = model.Options;
                Text = model.Value;
                ShowBarcodeButton = true;
                VerticalOptions = LayoutOptions.Center;
                Margin = new Thickness(10, 0, 10, 20);
            }

            public void Initialise()
            {
            }

            public void StoreResult()
            {
                _model.Value = this.Text ?? "";
            }
        }

        /// <summary>
        /// Lets the user pick or take a photo. The bytes are held in _imageData and shown in
        /// _selectedImage, and only StoreResult hands them to the model.
        /// </summary>
        public class EditableChangeableImageView : Grid, IEditableView
        {
            TalriZa.Model.EditableChangeableImage _model;

            Image _selectedImage;
            byte[] _imageData;

            /// <summary>
            /// Passed as the size limit option to both the pick and the capture calls.
            /// </summary>
            const int MaxStorageDimension = 1024;


            public EditableChangeableImageView(TalriZa.Model.EditableChangeableImage model)
            {
                _model = model;

                // Holds the model's array reference. A pick or capture replaces the field with a
                // new array instead of writing into this one, so the model's bytes stay unchanged
                // until OK.
                _imageData = model.ImageData;

                Margin = new Thickness(10, 10, 10, 10);
                VerticalOptions = LayoutOptions.Center;
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Absolute) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Absolute) });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star),
                });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40, GridUnitType.Absolute),
                });

                _selectedImage = new Image();
                // An empty array leaves the image without a source, so the image area stays blank
                // until a photo is chosen.
                if (_imageData.Length > 0)
                {
                    // The factory creates a new MemoryStream on every call, so the image can
                    // reload the bytes. The lambda reads the field when it runs, not when it is
                    // created.
                    _selectedImage.Source = ImageSource.FromStream(() => new MemoryStream(_imageData));
                }

                // Spans columns 1 and 2 of the star-height row 0, above both buttons in row 1.
                Children.Add(_selectedImage, 1, 3, 0, 1);

                MycoContainer selectPhotoContainer = new MycoContainer();
                MycoLabelButton selectPhotoButton = new MycoLabelButton()
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Helpers.ColorHelper.GaltadexOrange,
                    Text = AppResources.SelectPhoto
                };
                selectPhotoContainer.Content = selectPhotoButton;
                selectPhotoButton.Clicked += SelectPhoto_Clicked;

                MycoContainer takePhotoContainer = new MycoContainer();
                MycoLabelButton takePhotoButton = new MycoLabelButton()
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Helpers.ColorHelper.GaltadexOrange,
                    Text = AppResources.TakePhoto
                };
                takePhotoContainer.Content = takePhotoButton;
                takePhotoButton.Clicked += TakePhoto_Clicked;

                Children.Add(selectPhotoContainer, 1, 1);
                Children.Add(takePhotoContainer, 2, 1);
            }


            /// <summary>
            /// Reads the whole media stream into a byte array in 16 KB chunks. Both streams are
            /// disposed as the method returns.
            /// </summary>
            private byte[] GetMediaData(MediaFile media)
            {
                var buffer = new byte[16384];

                using (MemoryStream ms = new MemoryStream())
                {
                    int read;

                    using (var stream = media.GetStream())
                    {
                        // Read returns 0 only at the end of the stream; a short read just writes
                        // fewer bytes for that chunk.
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ms.Write(buffer, 0, read);
                        }
                        return ms.ToArray();
                    }
                }
            }

            async void SelectPhoto_Clicked(object sender, EventArgs e)
            {
                // The pattern match skips the branch when no IMedia is resolved. When picking is
                // not supported, the click does nothing.
                if (FreshIOC.Container.Resolve<IMedia>() is IMedia appMedia)
                {
                    if (appMedia.IsPickPhotoSupported)
                    {
                        var pickedPhoto = await appMedia.PickPhotoAsync(new StoreCameraMediaOptions
                        {
                            MaxiumSize = MaxStorageDimension
                        });
                        // A null result leaves the current image and data in place.
                        if (pickedPhoto != null)
                        {
                            _imageData = GetMediaData(pickedPhoto);
                            // The source is replaced after _imageData is updated, so the new
                            // factory reads the new bytes.
                            _selectedImage.Source = ImageSource.FromStream(() => new MemoryStream(_imageData));
                        }
                    }
                }
            }

            async void TakePhoto_Clicked(object sender, EventArgs e)
            {
                // Same resolution as above; without an available camera the click does nothing.
                if (FreshIOC.Container.Resolve<IMedia>() is IMedia appMedia)
                {
                    if (appMedia.IsCameraAvailable)
                    {
                        var takenPhoto = await appMedia.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            MaxiumSize = MaxStorageDimension
                        });
                        // A null result leaves the current image and data in place.
                        if (takenPhoto != null)
                        {
                            _imageData = GetMediaData(takenPhoto);
                            _selectedImage.Source = ImageSource.FromStream(() => new MemoryStream(_imageData));
                        }
                    }
                }
            }

            public void Initialise()
            {
            }

            public void StoreResult()
            {
                // Passes on whichever array is current: the model's original one, or the one read
                // from the last photo.
                _model.ImageData = _imageData;
            }
        }

        /// <summary>
        /// Editor of the popup most recently opened, set in ShowPopupPage and read by the Appearing
        /// and OK handlers. Opening another popup replaces it.
        /// </summary>
        private View _editor;
        /// <summary>
        /// Page built by the most recent ShowPopupPage call.
        /// </summary>
        private FreshBasePopupPage _popupPage;

        public static readonly BindableProperty EditablesProperty =
            BindableProperty.Create(nameof(Editables), typeof(IList), typeof(PdfView), null, BindingMode.OneWay);

        public static readonly BindableProperty PdfFilePathProperty =
            BindableProperty.Create(nameof(PdfFilePath), typeof(string), typeof(PdfView), null, BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource with a default of 0, so bound sources receive the values this view
        /// assigns.
        /// </summary>
        public static readonly BindableProperty PageCountProperty =
            BindableProperty.Create(nameof(PageCount), typeof(int), typeof(PdfView), 0, BindingMode.OneWayToSource);

        public static readonly BindableProperty SelectedPageProperty =
            BindableProperty.Create(nameof(SelectedPage), typeof(int), typeof(PdfView), 0, BindingMode.OneWayToSource);

        /// <summary>
        /// Each of these setters returns early when the value is unchanged, so no notification
        /// fires. Otherwise it sets the bindable value and calls OnPropertyChanged for the
        /// property.
        /// </summary>
        public IList Editables
        {
            get { return (IList)GetValue(EditablesProperty); }
            set
            {
                if (Equals(Editables, value))
                {
                    return;
                }

                SetValue(EditablesProperty, value);
                OnPropertyChanged();
            }
        }

        public string PdfFilePath
        {
            get { return (string)GetValue(PdfFilePathProperty); }
            set
            {
                // Ordinal comparison, so paths that differ only in letter case count as different.
                if (string.Equals(PdfFilePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(PdfFilePathProperty, value);
                OnPropertyChanged();
            }
        }

        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set
            {
                if (PageCount == value)
                {
                    return;
                }

                SetValue(PageCountProperty, value);
                OnPropertyChanged();
            }
        }

        public int SelectedPage
        {
            get { return (int)GetValue(SelectedPageProperty); }
            set
            {
                if (SelectedPage == value)
                {
                    return;
                }

                SetValue(SelectedPageProperty, value);
                OnPropertyChanged();
            }
        }


        public PdfView()
        {
        }

        /// <summary>
        /// Builds a 300-wide frame with a title row, the editor and a Cancel/OK row, then pushes it
        /// as a popup without animation. HeightRequest adds 80 for the two 40-unit rows and 20 for
        /// the frame's top and bottom padding to the editor height. A text editor given 60
        /// therefore gets a 160-unit frame.
        /// </summary>
        private async Task ShowPopupPage(string name, View editor, int height)
        {
            // A fresh popup page is made on every call, and the field now points at it.
            _popupPage = new FreshBasePopupPage();
            Grid grid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(40, GridUnitType.Absolute),
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star),
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(40, GridUnitType.Absolute),
            });
            Label label = new Label()
            {
                Text = name,
                Margin = new Thickness(10, 10, 10, 10),
            };
            MycoContainer cancelContainer = new MycoContainer();
            MycoLabelButton labelcln = new MycoLabelButton()
            {
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Helpers.ColorHelper.GaltadexOrange,
                Text = AppResources.Cancel
            };
            cancelContainer.Content = labelcln;
            // Cancel and OK are wired to this view's handlers, which then act on _editor.
            labelcln.Clicked += Cancel_Clicked;

            MycoContainer okContainer = new MycoContainer();
            MycoLabelButton labelok = new MycoLabelButton()
            {
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Helpers.ColorHelper.GaltadexOrange,
                Text = AppResources.OK
            };
            okContainer.Content = labelok;
            labelok.Clicked += OK_Clicked;

            // Title and editor span both columns; Cancel takes column 0 and OK column 1 of the
            // last row.
            grid.Children.Add(label, 0, 2, 0, 1);
            grid.Children.Add(editor, 0, 2, 1, 2);
            grid.Children.Add(cancelContainer, 0, 1, 2, 3);
            grid.Children.Add(okContainer, 1, 2, 2, 3);
            _popupPage.Content = new AdvancedFrame()
            {
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Corners = RoundedCorners.Top,
                CornerRadius = 5f,
                InnerBackground = Color.FromRgb(240, 240, 240),
                WidthRequest = 300,
                HeightRequest = 80 + height + 20,
                Content = grid
            };
            // A tap on the background does not dismiss the popup, so it is closed through the
            // Cancel or OK buttons.
            _popupPage.IsCloseOnBackgroundClick = false;
            _popupPage.Appearing += HandlePopupAppearing;
            _popupPage.Disappearing += HandlePopupDisappearing;
            // Must be set before the push, because the Appearing handler reads it.
            _editor = editor;

            // Pushing without animation; the Appearing handler fires as part of showing this page.
            await Navigation.PushPopupAsync(_popupPage, false);
        }


        /// <summary>
        /// Tests the model's runtime type in order and handles only the first match. The height
        /// passed sets the editor area of the popup. Check boxes and radio buttons flip Checked at
        /// once without a popup, and a model matching none of the listed types is ignored.
        /// </summary>
        public async Task EditableTapped(TalriZa.Model.Editable model)
        {
            if (model is TalriZa.Model.EditableText)
            {
                await ShowPopupPage(model.Name, new EditableTextView(model as TalriZa.Model.EditableText), height: 60);
                return;
            }
            if (model is TalriZa.Model.EditableMultilineText)
            {
                await ShowPopupPage(model.Name, new EditableMultilineTextView(model as TalriZa.Model.EditableMultilineText), height: 200);
                return;
            }
            if (model is TalriZa.Model.EditableNumber)
            {
                await ShowPopupPage(model.Name, new EditableNumberView(model as TalriZa.Model.EditableNumber), height: 60);
                return;
            }
            if (model is TalriZa.Model.EditableDateTime)
            {
                await ShowPopupPage(model.Name, new EditableDateTimeView(model as TalriZa.Model.EditableDateTime), height: 120);
                return;
            }
            if (model is TalriZa.Model.EditableDate)
            {
                await ShowPopupPage(model.Name, new EditableDateView(model as TalriZa.Model.EditableDate), height: 80);
                return;
            }
            if (model is TalriZa.Model.EditableTime)
            {
                await ShowPopupPage(model.Name, new EditableTimeView(model as TalriZa.Model.EditableTime), height: 80);
                return;
            }
            if (model is TalriZa.Model.EditableDropDown)
            {
                await ShowPopupPage(model.Name, new EditableDropDownView(model as TalriZa.Model.EditableDropDown), height: 60);
                return;
            }
            if (model is TalriZa.Model.EditableDropDownAndText)
            {
                await ShowPopupPage(model.Name, new EditableDropDownAndTextView(model as TalriZa.Model.EditableDropDownAndText), height: 60);
                return;
            }
            // Toggles in place; no popup is shown, so there is no OK or Cancel step for this kind
            // of field.
            if (model is TalriZa.Model.EditableCheckBox)
            {
                (model as TalriZa.Model.EditableCheckBox).Checked = !(model as TalriZa.Model.EditableCheckBox).Checked;
                return;
            }
            // Radio buttons are flipped the same way; nothing here clears other buttons in a
            // group.
            if (model is TalriZa.Model.EditableRadioButton)
            {
                (model as TalriZa.Model.EditableRadioButton).Checked = !(model as TalriZa.Model.EditableRadioButton).Checked;
                return;
            }
            if (model is TalriZa.Model.EditableChangeableImage)
            {
                await ShowPopupPage(model.Name, new EditableChangeableImageView(model as TalriZa.Model.EditableChangeableImage), height: 220);
                return;
            }
        }

        /// <summary>
        /// Calls Initialise on the current editor when the popup appears; editors that are not
        /// IEditableView are skipped.
        /// </summary>
        private void HandlePopupAppearing(object sender, EventArgs e)
        {
            if (_editor is IEditableView editorView)
            {
                editorView.Initialise();
            }
        }

        /// <summary>
        /// Stores the editor's result before popping, so the model holds the new value by the time
        /// the popup is gone. If _editor is not an IEditableView, the popup stays open.
        /// </summary>
        private async void OK_Clicked(object sender, EventArgs e)
        {
            if (_editor is IEditableView editorView)
            {
                editorView.StoreResult();
                await PopupNavigation.PopAsync();
            }
        }

        /// <summary>
        /// Closes without calling StoreResult, so the model keeps its earlier value.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Detaches the Appearing and Disappearing handlers from the closing page, so that page no
        /// longer calls back into this view.
        /// </summary>
        private void HandlePopupDisappearing(object sender, EventArgs e)
        {
            (sender as ContentPage).Appearing -= HandlePopupAppearing;
            (sender as ContentPage).Disappearing -= HandlePopupDisappearing;
        }
    }
}
