/*
 * Shows a single reading as one map pin, together with its latitude and longitude as
 * degree-minute-second text. Opened first hides the location, waits for the map, builds the pin
 * with SetupPin, waits for the pin animation and then sets HasLocation from the reading. The pin's
 * description and colour are worked out as on the batch map: visible column values joined by " |
 * ", and green unless some column is outside its limits.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TalriZa.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using TalriZa.Services;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class BatchReadingMapPageModel : BatchReadingPageModel<IBatchReading>
    {
        /// <summary>
        /// Backing field for HasLocation; the setter raises a notification only when the value
        /// really changes.
        /// </summary>
        private bool _hasLocation;

        public bool HasLocation
        {
            get
            {
                return _hasLocation;
            }

            set
            {
                if (_hasLocation == value)
                {
                    return;
                }

                _hasLocation = value;
                RaisePropertyChanged();
            }
        }

        public class ReadingLocation : ILocationViewModel
        {
            public string Description { get; set; }

            public double Latitude { get; set; }

            public double Longitude { get; set; }

            public string Title { get; set; }

            public Color Color { get; set; }

            public ICommand Command { get; set; }
        }

        private ObservableCollectionFast<ILocationViewModel> _items = new ObservableCollectionFast<ILocationViewModel>();

        public ObservableCollectionFast<ILocationViewModel> Items
        {
            get => _items;

            set
            {
                if (Equals(_items, value))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gives the degree-minute-second text for the coordinate, or the NoLocation resource text
        /// when the reading has no location; Longitude works the same way.
        /// </summary>
        public string Latitude
        {
            get
            {
                if (!Reading.HasLocation)
                {
                    return AppResources.NoLocation;
                }

                return LocationHelper.FormatToDegreeMinuteSeconds(Reading.Latitude);
            }
        }

        public string Longitude
        {
            get
            {
                if (!Reading.HasLocation)
                {
                    return AppResources.NoLocation;
                }

                return LocationHelper.FormatToDegreeMinuteSeconds(Reading.Longitude);
            }
        }

        protected async override Task Opened()
        {
            await base.Opened();

            // Setting this to false first means the final assignment is a real change, so the view
            // is notified even when the previous value was already true.
            HasLocation = false;
            await Task.Delay(500);  // let the map initialize... can't move pins before that
            SetupPin();
            await Task.Delay(500);  // wait for the new pin animation
            HasLocation = Reading.HasLocation;
        }

        /// <summary>
        /// Leaves Items untouched when the reading has no location. Otherwise it clears the
        /// collection so exactly one pin remains, titled with Reading.Id as is, with no plus-one
        /// offset.
        /// </summary>
        private void SetupPin()
        {
            int[] columnIndexes = Reading.Batch.GetVisibleColumnIndexes();

            if (Reading.HasLocation)
            {
                string sValue = "";
                bool inLimits = true;

                foreach (int columnIndex in columnIndexes)
                {
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        sValue += " | ";
                    }
                    sValue += Reading.ToDisplayStringWithUnit(columnIndex);
                    inLimits &= !Reading.IsOutsideLimits(columnIndex);
                }

                Items.Clear();
                Items.Add(new ReadingLocation
                {
                    Title = string.Format("#{0}", Reading.Id),
                    Description = sValue,
                    Latitude = Reading.Latitude,
                    Longitude = Reading.Longitude,
                    Color = inLimits ? Color.Green : Color.Red
                });
            }
        }
    }
}
