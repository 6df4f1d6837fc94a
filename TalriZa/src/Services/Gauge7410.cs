/*
 * Streams live readings from a Bluetooth gauge into the app. The constructor wraps the session in
 * a Gauge7410Interface and at once starts a long-running background task that polls it. Each
 * reading goes to the main thread as a "LiveReadingMessage". Batching is reported as unsupported
 * and its members do nothing. Dispose cancels the polling task, waits a bounded time for it, and
 * then disposes the interface.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using Galtadex.Mobile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Services
{
	public class Gauge7410 : IGauge
	{
		/// <summary>
		/// Milliseconds EndLiveReading waits for the polling task after cancelling, before it gives
		/// up and carries on.
		/// </summary>
		private const int CancelLiveReadingTimeout = 3000;

		private IBluetoothDeviceInfo _device;
		private IGaugeType _gaugeType;
		private Gauge7410Interface _interface;
		private Task _liveReadingTask;
		private IModelService _modelService;
		/// <summary>
		/// The polling task checks this field rather than the captured token, and EndLiveReading
		/// nulls it together with _liveReadingTask.
		/// </summary>
		private CancellationTokenSource _ts;

		public Gauge7410(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
		{
			_interface = new Gauge7410Interface(session);
			_device = device;
			_gaugeType = gaugeType;
			_modelService = modelService;
			// Polling starts here, so readings flow from construction until Dispose.
			StartLiveReading();
		}

		~Gauge7410()
		{
			Dispose(false);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public IBluetoothDeviceInfo BluetoothDevice
		{
			get
			{
				return _device;
			}
		}

		public IGaugeType GaugeType
		{
			get
			{
				return _gaugeType;
			}
		}

		public string SerialNumber
		{
			get
			{
				// Skips the five-character prefix and one more character, so "-CME5 1234" gives
				// "1234"; any other description gives an empty string.
				if (_device.Description.StartsWith("-CME5", StringComparison.OrdinalIgnoreCase) && _device.Description.Length > 6)
				{
					return _device.Description.Substring(6);
				}
				return "";
			}
		}

		public bool SupportsBatching
		{
			get
			{
				return false;
			}
		}

		public bool SupportsLiveReading
		{
			get
			{
				return true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath)
		{
		}

		public void EndBatching()
		{
		}

		public List<IGaugeBatch> GetBatches()
		{
			return new List<IGaugeBatch>();
		}

		public void StartBatching()
		{
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			// take a copy to prevent thread issues
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void Dispose(bool disposing)
		{
			// Only an explicit Dispose stops polling and releases the interface; the finalizer
			// path does nothing here.
			if (disposing)
			{
				// get rid of managed resources
				EndLiveReading();
				if (_interface != null)
				{
					_interface.Dispose();
					_interface = null;
				}
			}
		}

		private void EndLiveReading()
		{
			if (_ts != null && _liveReadingTask != null)
			{
				_ts.Cancel();
				// Wait throws an AggregateException if the task ended cancelled or faulted; the
				// exception is swallowed so that disposal still proceeds.
				try
				{
					// give it a small amount of time to land
					// let it timeout after 3 seconds to prevent any lockups
					_liveReadingTask.Wait(CancelLiveReadingTimeout);
				}
				catch
				{
				}
				_liveReadingTask = null;
				_ts = null;
			}
		}

		private void StartLiveReading()
		{
			_ts = new CancellationTokenSource();
			CancellationToken ct = _ts.Token;
			_liveReadingTask = Task.Factory.StartNew(() =>
			{
				// After an exception is logged, this outer loop restarts the read cycle, so a
				// failed read does not end polling.
				while (!_ts.IsCancellationRequested)
				{
					try
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							RaisePropertyChanged("SupportsBatching");
							RaisePropertyChanged("SupportsLiveReading");
						});
						// clear the live readings
						_interface.ClearLiveReadings();
						// read them
						while (!_ts.IsCancellationRequested)
						{
							Gauge7410Interface.Galtadex7410GaugeLiveReadingItem item = _interface.GetLiveReading();
							if (item != null)
							{
								// The timestamp is taken on the worker thread when the packet is
								// read, not when the main thread delivers the message.
								var scanReading = new Gauge7410LiveReading(DateTime.Now, item);
								Device.BeginInvokeOnMainThread(() =>
								{
									MessagingCenterHelper.Send<TalriZa.PageModels.ILiveReadingMessageParams>(this, "LiveReadingMessage", scanReading);
								});
							}

							// Polls about every 100 ms, and each GetLiveReading call consumes at
							// most one packet.
							Thread.Sleep(100);
						}
					}
					catch (Exception ex)
					{
						LogHelper.Log(ex.ToString());
					}
				}
			}, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}
	}
}
