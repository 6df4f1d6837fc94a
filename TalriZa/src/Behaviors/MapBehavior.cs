/*
 * Keeps a Google Maps control's pins in step with a bound collection of location view models.
 * Assigning ItemsSource rebuilds all pins and fits the camera to the items. If the collection
 * raises change notifications, the handler adds or removes only the affected pins. Each pin
 * carries its view model in Tag, which is how removals find their pin and how a tap reaches that
 * item's Command, and a pin's Clicked handler is detached whenever the pin is taken off the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using TalriZa.Helpers;
using TalriZa.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace TalriZa.Behaviors
{
    public class MapBehavior : BindableBehavior<Map>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<ILocationViewModel>), typeof(MapBehavior),
                propertyChanged: ItemsSourceChanged);

        public IEnumerable<ILocationViewModel> ItemsSource
        {
            get => (IEnumerable<ILocationViewModel>)GetValue(ItemsSourceProperty);
            set
            {
                // Reassigning the same instance returns early, so no redundant change notification
                // is raised.
                if (ReferenceEquals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is MapBehavior behavior))
                return;

            behavior.AddPins();
            // Unsubscribing from the old collection stops its later changes from editing this map.
            if (oldValue is INotifyCollectionChanged occ)
                occ.CollectionChanged -= behavior.HandleCollectionChanged;
            if (newValue is INotifyCollectionChanged ncc)
                ncc.CollectionChanged += behavior.HandleCollectionChanged;
        }

        void AddPins()
        {
            var map = AssociatedObject;
            // Removing from the end keeps the indices still to be visited valid. The handler is
            // detached so a removed pin no longer calls into this behavior.
            for (var i = map.Pins.Count - 1; i >= 0; i--)
            {
                map.Pins[i].Clicked -= PinOnClicked;
                map.Pins.RemoveAt(i);
            }

            if (ItemsSource == null)
                return;

            // ToArray builds every pin before any is added to the map.
            var pins = ItemsSource.Select(x =>
            {
                var pin = new Pin
                {
                    Tag = x,
                    Type = PinType.SearchResult,
                    Position = new Position(x.Latitude, x.Longitude),
                    Label = x.Title,
                    Address = x.Description,
                    Icon = BitmapDescriptorFactory.DefaultMarker(x.Color)
                };
                pin.Clicked += PinOnClicked;
                return pin;
            }).ToArray();

            foreach (var pin in pins)
                map.Pins.Add(pin);
            PositionMap();
        }

        void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var map = AssociatedObject;

            // Each old item is matched to pins by reference equality on Tag. Scanning pins
            // backward lets RemoveAt run without skipping the next pin.
            if (e.Action == NotifyCollectionChangedAction.Replace ||
                e.Action == NotifyCollectionChangedAction.Remove)
            for (var i = 0; i < e.OldItems.Count; i++)
            for (var j = map.Pins.Count - 1; j >= 0; j--)
                if (map.Pins[j].Tag == e.OldItems[i])
                {
                    map.Pins[j].Clicked -= PinOnClicked;
                    map.Pins.RemoveAt(j);
                }

            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                // This is captured before adding, so the camera is refit only when the map had no
                // pins. For example, adding the first item to an empty collection repositions the
                // view, while adding to a map that already shows pins leaves it unchanged.
                var position = map.Pins.Count == 0;
                foreach (ILocationViewModel item in e.NewItems)
                {
                    var pin = new Pin
                    {
                        Tag = item,
                        Type = PinType.SearchResult,
                        Position = new Position(item.Latitude, item.Longitude),
                        Label = item.Title,
                        Address = item.Description,
                        Icon = BitmapDescriptorFactory.DefaultMarker(item.Color)
                    };
                    pin.Clicked += PinOnClicked;
                    map.Pins.Add(pin);
                }

                if (position)
                    PositionMap();
            }

            // Reset removes every pin, and no pins are recreated from ItemsSource here.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                for (var i = map.Pins.Count - 1; i >= 0; i--)
                {
                    map.Pins[i].Clicked -= PinOnClicked;
                    map.Pins.RemoveAt(i);
                }
        }

        void PinOnClicked(object sender, EventArgs eventArgs)
        {
            var pin = sender as Pin;
            if (pin != null && ItemsSource != null)
            {
                // The location is taken from the pin's Tag, so the tapped location's command runs
                // even when two locations share a title.
                var market = pin.Tag as ILocationViewModel;
                // The command runs with a null parameter.
                if (market != null && market.Command != null)
                    market.Command.Execute(null);
            }
        }

        void PositionMap()
        {
            if (ItemsSource == null || !ItemsSource.Any())
                return;

            // The center is the mean of all coordinates, not the middle of the bounding box. For
            // example, latitudes 0, 0 and 3 give a center latitude of 1, while the box spans 0 to
            // 3.
            var centerPosition = new Position(ItemsSource.Average(x => x.Latitude),
                ItemsSource.Average(x => x.Longitude));
            var x1 = ItemsSource.Min(x => x.Longitude);
            var y1 = ItemsSource.Min(x => x.Latitude);
            var x2 = ItemsSource.Max(x => x.Longitude);
            var y2 = ItemsSource.Max(x => x.Latitude);
            // The bounding box's diagonal, from its minimum corner to its maximum corner, is
            // divided by 1.8 and used as a radius in miles. For example, a diagonal of 9 gives a
            // 5-mile radius.
            var distance = LocationHelper.CalculateDistance(y1, x1, y2, x2, 'M') / 1.8;
            AssociatedObject.MoveToRegion(MapSpan.FromCenterAndRadius(centerPosition, Distance.FromMiles(distance)), false);

            // The same move is repeated once after 500 ms, and returning false keeps the timer
            // from firing again.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                AssociatedObject.MoveToRegion(MapSpan.FromCenterAndRadius(centerPosition,
                    Distance.FromMiles(distance)), false);
                return false;
            });
        }
    }
}
