/*
 * Builds the map pins for a batch, with one pin per reading that has a location plus a pin for the
 * device's current position. Opened subscribes to the geolocator's PositionChanged event, rebuilds
 * the reading pins and then adds the position pin; Closed unsubscribes. UpdateLocations swaps in a
 * whole new Items collection built on a worker thread. AddCurrentPosition changes Items in place,
 * removing its previous pin before adding a new one. A statistics update also rebuilds the reading
 * pins.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using TalriZa.Services;
using TalriZa.Model;
using TalriZa.Helpers;
using System.Windows.Input;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using System.Collections.Generic;
using TalriZa.MVVM;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class BatchMapPageModel : BatchPageModel<Model.Batch>
    {
        /// <summary>
        /// Pin data the map binds to: green marks a reading within its limits, red-orange one
        /// outside them, and blue the device position.
        /// </summary>
        public class ReadingLocation : ILocationViewModel
        {
            public string Description { get; set; }

            public double Latitude { get; set; }

            public double Longitude { get; set; }

            public string Title { get; set; }

            public Color Color { get; set; }

            public ICommand Command { get; set; }
        }

        /// <summary>
        /// The pin that shows the device position. It is kept so AddCurrentPosition can remove it
        /// before adding a new one, and it is null when there is no usable position.
        /// </summary>
        private ReadingLocation _currentPosition;

        private ICachedGeoLocator _geoLocator;

        private ObservableCollectionFast<ILocationViewModel> _items = new ObservableCollectionFast<ILocationViewModel>();

        public BatchMapPageModel(IModelService modelService, ICachedGeoLocator geoLocator)
            : base(modelService)
        {
            _geoLocator = geoLocator;
        }

        public ObservableCollectionFast<ILocationViewModel> Items
        {
            get => _items;

            set
            {
                // Only a different collection instance replaces the current one and raises a
                // change notification, so the bound map rebinds once per rebuild.
                if (Equals(_items, value))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged();
            }
        }

        private IRelayCommand ReadingCommand
        {
            get
            {
                return AddCommand(() =>
                {
                }, () => false);
            }
        }

        protected override async Task Closed()
        {
            // Matches the subscription in Opened, so position changes no longer reach this page
            // model after the page closes.
            this._geoLocator.PositionChanged -= this.HandlePositionChanged;

            await base.Closed();
        }

        protected override async Task OnStatsiticsUpdated()
        {
            await base.OnStatsiticsUpdated();

            await this.UpdateLocations();
        }

        protected override async Task Opened()
        {
            await base.Opened();

            // The order matters: UpdateLocations replaces Items, so AddCurrentPosition must run
            // after it or its pin would end up in the discarded collection.
            this._geoLocator.PositionChanged += this.HandlePositionChanged;

            await this.UpdateLocations();

            this.AddCurrentPosition();
        }

        /// <summary>
        /// Removes the old position pin first, so repeated position changes never stack pins; a
        /// position with a NaN coordinate adds no pin and leaves _currentPosition null.
        /// </summary>
        private void AddCurrentPosition()
        {
            if (_currentPosition != null)
            {
                this.Items.Remove(this._currentPosition);
            }

            this._currentPosition = null;
            if (!(double.IsNaN(this._geoLocator.Position.Latitude) || double.IsNaN(this._geoLocator.Position.Latitude)))
            { 
                this._currentPosition = new ReadingLocation
                {
                    Title = AppResources.Current,
                    Description = "",
                    Latitude = this._geoLocator.Position.Latitude,
                    Longitude = this._geoLocator.Position.Longitude,
                    Color = Color.Blue,
                };

                this.Items.Add(this._currentPosition);
            }
        }

        private void HandlePositionChanged(object sender, EventArgs e)
        {
            this.AddCurrentPosition();
        }

        private async Task UpdateLocations()
        {
            // The readings are turned into pins off the UI thread, and the finished collection is
            // assigned in one step after the await instead of being filled item by item while
            // bound.
            Items = await Task.Run(() =>
            {
                Dictionary<int, IBatchReading> mActiveReadings = Batch.GetReadings(0);
                var viewModels = new ObservableCollectionFast<ILocationViewModel>();
                int[] columnIndexes = Batch.GetVisibleColumnIndexes();

                // Readings without a location get no pin. The pin title is the key plus one, so
                // key 0 shows as "#1".
                foreach (KeyValuePair<int, IBatchReading> kvp in mActiveReadings)
                {
                    if (kvp.Value.HasLocation)
                    {
                        string sValue = "";
                        bool inLimits = true;

                        // The description joins the display strings of the visible columns with "
                        // | ", for example "5 mm | 7 mm". A single column outside its limits makes
                        // the pin red; with no visible columns the description is empty and the
                        // pin stays green.
                        foreach (int columnIndex in columnIndexes)
                        {
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                sValue += " | ";
                            }
                            sValue += kvp.Value.ToDisplayStringWithUnit(columnIndex);
                            inLimits &= ! kvp.Value.IsOutsideLimits(columnIndex);
                        }

                        viewModels.Add(new ReadingLocation
                        {
                            Title = string.Format("#{0}", kvp.Key + 1),
                            Description = sValue,
                            Latitude = kvp.Value.Latitude,
                            Longitude = kvp.Value.Longitude,
                            Color = inLimits ?  Color.Green : Color.FromHex("FF1100"),
                            Command = ReadingCommand
                        });
                    }
                }

                return viewModels;
            });
        }
    }
}
