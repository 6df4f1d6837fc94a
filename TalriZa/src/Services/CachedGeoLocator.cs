using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.Services
{
	/// <summary>
	/// Used to cache the current location
	/// </summary>
	public class CachedGeoLocator : ICachedGeoLocator
	{
	    private IApplicationInfoService _applicationInfoService;
	    private IGeolocator _geoLocator;
		/// <summary>
		/// NaN latitude and longitude mark "no fix yet". Callers should test with double.IsNaN,
		/// because NaN never compares equal, even to itself.
		/// </summary>
		private Position _position = new Position {Latitude = double.NaN, Longitude = double.NaN};

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="geoLocator">An instance of the cross platform geo locator</param>
		/// <param name="applicationInfoService">An instance of the application info service</param>
		public CachedGeoLocator(IGeolocator geoLocator, IApplicationInfoService applicationInfoService)
		{
		    _geoLocator = geoLocator;
		    _applicationInfoService = applicationInfoService;
		}

	    /// <summary>
		/// Fired when the position changes
		/// </summary>
		public event EventHandler<EventArgs> PositionChanged;

		/// <summary>
		/// The current position of this device
		/// </summary>
		public Position Position
		{
			get { return _position; }
		}

	    /// <summary>
	    ///     Starts listening for position changes
	    /// </summary>
	    public async Task Start()
		{
			// Without permission or a location provider, nothing is subscribed and Position stays
			// NaN.
			if(await _applicationInfoService.RequestLocationPermissions() && _geoLocator.IsGeolocationAvailable)
			{
				// Each call adds the handler again, so calling Start twice raises PositionChanged
				// twice per update.
				_geoLocator.PositionChanged += HandlePositionChanged;
				// Requests an update roughly every 5000 ms or after 1 unit of movement. The
				// listener is left running if something else already started it.
				if(!_geoLocator.IsListening)
					await _geoLocator.StartListeningAsync(5000, 1);
			}
		}

	    /// <summary>
	    ///     Stops listening for position changes
	    /// </summary>
	    public Task Stop()
		{
			// This checks IsGeolocationEnabled, which Start does not. If location was disabled
			// after Start, the handler stays attached and listening continues.
			if (_geoLocator.IsGeolocationAvailable && _geoLocator.IsGeolocationEnabled)
			{
				_geoLocator.PositionChanged -= HandlePositionChanged;
				return _geoLocator.StopListeningAsync();
			}
			return Task.FromResult(true);
		}

		private void HandlePositionChanged(object sender, PositionEventArgs e)
		{
			// The position is stored before PositionChanged is raised, so handlers reading
			// Position see the new value.
			_position = e.Position;
			PositionChanged?.Invoke(this, new EventArgs());
		}
	}
}
