/*
 * Turns packets from a Bluetooth session into gauge readings, one packet per GetLiveReading call,
 * and can first drain packets already queued.
 */
using System;

namespace TalriZa.Services
{
	public class Gauge7410Interface : IDisposable
	{
		private const int CancelCommsTimeout = 3000;

		private bool _disposed;

		private IBluetoothSession _connectionSession;

		public Gauge7410Interface(IBluetoothSession session)
		{
			_connectionSession = session;
		}

		~Gauge7410Interface()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void ClearLiveReadings()
		{
			while (_connectionSession.PacketsAvailable > 0)
			{
				_connectionSession.ReadPacket();
			}
		}

		public Galtadex7410GaugeLiveReadingItem GetLiveReading()
		{
			if (_connectionSession.PacketsAvailable > 0)
			{
				// each packet is a two byte buffer
				var packet = _connectionSession.ReadPacket();
				// A packet of any other length is still consumed, but it is dropped and the call
				// returns null.
				if (packet.Length == 2)
				{
					// some calculations specific to this gauge
					double scaling = 0.02752293578;
					// Only the first byte is used; a byte of 228 gives (228 - 218) * 0.02752293578
					// + 6 ≈ 6.2752, which the next line rounds to one decimal, 6.3.
					double value = (packet[0] - 218) * scaling + 6;
					value = (int)Math.Round(value * 10d) / 10d;
					return new Galtadex7410GaugeLiveReadingItem()
					{
						Value = value
					};
				}
			}
			return null;
		}

		private void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				this._disposed = true;
			}
		}

		public class Galtadex7410GaugeLiveReadingItem
		{
			public double Value { get; set; }
		}
	}
}
