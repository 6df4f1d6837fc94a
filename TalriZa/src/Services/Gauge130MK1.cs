/*
 * Exposes one Bluetooth gauge through IGauge by switching a shared Gauge130MK1Interface between
 * two modes. On construction and after EndBatching, a long-running task links, turns batching off
 * and reads the build type. It then polls a live reading every 500 ms and posts each one to
 * MessagingCenter on the main thread until cancelled. StartBatching stops that task before
 * relinking and enabling batching. GetBatches groups the gauge's batch slots into chains, and
 * DownloadBatchesTo reads each slot's entries into SurfaceCleanlinessBatch models and syncs them,
 * so batch calls belong between StartBatching and EndBatching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Galtadex.Mobile;

using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using TalriZa.Helpers;

using Xamarin.Forms;


namespace TalriZa.Services
{
	public class Gauge130MK1 : IGauge
	{
		#region Private Members

		// ------------------------------------------------------------------------
		const int CancelLiveReadingTimeout = 3000;

		// ------------------------------------------------------------------------
		Gauge130MK1Interface		_interface;
		IBluetoothDeviceInfo		_device;
		/// <summary>
		/// Set by the live-reading task from the gauge and stays Unknown until that read succeeds,
		/// so SupportsBatching is false until then.
		/// </summary>
		Gauge130MK1Builds 			_build = Gauge130MK1Builds.Unknown;
		IGaugeType					_gaugeType;
		IModelService				_modelService;
		/// <summary>
		/// _liveReadingTask and _ts are set together by StartLiveReading and cleared together by
		/// EndLiveReading; a null pair means no polling task is running.
		/// </summary>
		Task						_liveReadingTask;
		CancellationTokenSource		_ts;

		#endregion

		#region Public Methods

		// ------------------------------------------------------------------------
		public Gauge130MK1 (IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
		{
			_interface		= new Gauge130MK1Interface (session);
			_device			= device;
			_gaugeType		= gaugeType;
			_modelService	= modelService;

			// Polling begins at once, so the interface is linked in the background as soon as the
			// gauge object exists.
			StartLiveReading ();
		}

		#endregion

		#region IGauge

		// ------------------------------------------------------------------------
		public IBluetoothDeviceInfo BluetoothDevice
		{
			get
			{
				return _device;
			}
		}

		// ------------------------------------------------------------------------
		public IGaugeType GaugeType
		{
			get
			{
				return _gaugeType;
			}
		}

		// ------------------------------------------------------------------------
		public string SerialNumber
		{
			get
			{
				// The serial number is whatever follows the first 14 characters of a description
				// with the expected prefix; any other description gives an empty string.
				if (_device.Description.StartsWith ("GALTADEX-130", StringComparison.InvariantCulture))
				{
					return _device.Description.Substring (14);
				}

				return "";
			}
		}

		// ------------------------------------------------------------------------
		public event PropertyChangedEventHandler PropertyChanged;

		// ------------------------------------------------------------------------
		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		// ------------------------------------------------------------------------
		public bool SupportsBatching
		{
			get
			{
				// Only the Top build reports batch support; the live-reading task raises
				// PropertyChanged for this property once the build is known.
				return _build == Gauge130MK1Builds.Top;
			}
		}

		// ------------------------------------------------------------------------
		public bool SupportsLiveReading
		{
			get
			{
				return true;
			}
		}

		// ------------------------------------------------------------------------
		public void DownloadBatchesTo (IReadOnlyList<IGaugeBatch> batchRequest, 
										Project project, 
										string projectRelativePath)
		{
			// Reads an embedded transparent PNG once per call and passes its bytes to every
			// fixed-size collection added below.
			var assembly = AppDomain.CurrentDomain.GetAssemblies ().SingleOrDefault (x => x.GetName ().Name == "TalriZa.Portable");
			byte[] transparentImage;

			using (var ms = new MemoryStream ())
			{
				using (Stream stream = assembly.GetManifestResourceStream ("TalriZa.Portable.transparent.png"))
				{
					stream.CopyTo (ms);
					transparentImage = ms.ToArray ();
				}
			}

			foreach (Gauge130MK1Batch batch in batchRequest)
			{
				// Each gauge batch becomes a new model under the next unused name based on the
				// gauge batch name, so a download does not reuse an existing batch path.
				var batchPath = System.IO.Path.Combine (projectRelativePath, _modelService.GetNextAvailableBatchName<SurfaceCleanlinessBatch> (project, projectRelativePath, batch.Name));
				var batchModel = _modelService.GetBatch<SurfaceCleanlinessBatch> (project, batchPath, BatchSync.Flags.All);

				batchModel.GaugeType = GaugeType.Description;
				batchModel.GaugePCBId = "";
				batchModel.GaugeId = SerialNumber;
				batchModel.GaugeUserId = "";
				batchModel.OriginalId = batch.Name;
				batchModel.HasDateTime = true;
				batchModel.HasRelativeTime = true;
				batchModel.CreatedDate = batch.CreatedDate;
				batchModel.UpdatedDate = batch.UpdatedDate;

				// A plain batch is read from its own slot; a chained batch has Slot -1 (see
				// GetBatches) and is read slot by slot from its sub-batches into the same model.
				if (!batch.HasSubBatches)
				{
					var progress = new Gauge130MK1Interface.ReadingProgress ();
				
					// ProcessEntry returns true while pages keep coming; the same progress object
					// carries the open state and the latest calibration between calls.
					while (_interface.ProcessEntry ((ushort) batch.Slot, progress, batchModel))
					{
						System.Threading.Thread.Sleep (0);
					}

					if (batch.IsFixed && batch.FixedReadings > 0)
					{
						batchModel.AddFixedBatchCollect (transparentImage, batch.FixedReadings);
					}
				}
				else
				{
					if (batch.FixedReadings > 0)
					{
						batchModel.AddFixedBatchCollect (transparentImage, batch.FixedReadings);
					}
				
					var subBatches = batch.GetSubBatches ();

					for (int batchCount = 0; batchCount < subBatches.Count; batchCount ++)
					{
						// Rows added by each chained slot are recorded as a named sub-batch by
						// start and count: 5 rows before and 8 after gives AddSubBatch(name, 5,
						// 3). A slot that added nothing is not recorded.
						var initialRowCount = batchModel.RowCount;
						var progress = new Gauge130MK1Interface.ReadingProgress ();

						while (_interface.ProcessEntry ((ushort) subBatches[batchCount].Slot, progress, batchModel))
						{
							System.Threading.Thread.Sleep (0);
						}

						if (batchModel.RowCount - initialRowCount > 0)
						{
							batchModel.AddSubBatch (subBatches[batchCount].Name, initialRowCount, batchModel.RowCount - initialRowCount);
						}
					}
				}

				// ProcessEntry cleared VisibleColumns on its first call, so they are set again
				// here: defaults when no reading counts toward stats, otherwise only the columns
				// holding data.
				if (batchModel.IncludedCount == 0)
				{
					batchModel.VisibleColumns = batchModel.DefaultVisibleColumns;
				}
				else
				{
					batchModel.ShowColumnsThatHaveData ();
				}

				_modelService.SyncBatch (batchModel, BatchSync.Flags.All);
			}
		}

		// ------------------------------------------------------------------------
		public void EndBatching ()
		{
			// Turns the gauge's batching flag off before closing the link, then hands the link
			// back to the polling task.
			_interface.DisableBatching ();
			_interface.CloseLink ();

			StartLiveReading ();
		}

		// ------------------------------------------------------------------------
		public List<IGaugeBatch> GetBatches ()
		{
			var localBatches = new List<Gauge130MK1Batch> ();
			// Gauge times are seconds since 1970, added to a local-kind epoch.
			var epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
			// Names arrive as a sequence of values whose bytes are joined and decoded as UTF-16,
			// with null padding trimmed; bit 0 of BatchType marks a fixed-size batch.
			var allBatches = _interface.GetBatchList ()
									.Select (x => new Gauge130MK1Batch 
				{ 
					Name				= System.Text.Encoding.Unicode.GetString (
												x.Name.SelectMany (y => BitConverter.GetBytes (y)).ToArray ()).Trim ('\0'),
					Icon				= IndexedType.SurfaceCleanlinessBatchFile.GetInfo ().Icon,
					IndexedType			= IndexedType.SurfaceCleanlinessBatchFile,
					FixedReadings		= x.FixedBatchSize,
					IsFixed				= (x.BatchType & 1) != 0,
					Slot				= x.Batch,
					AutoBatchPreviousSlot = x.FixedBatchPrev,
					CreatedDate			= epoch.AddSeconds (x.Created),
					UpdatedDate			= epoch.AddSeconds (x.Touched)
				}).ToList ();

			// Only chain heads (no previous slot) reach the result. A head that another slot
			// points back to becomes a grouping batch with Slot -1, its name minus the last two
			// characters, and sub-batches following the chain forward. A lone head is returned as
			// it is, and slots that point back to a predecessor appear only as sub-batches.
			for (int count = 0; count < allBatches.Count; count ++)
			{
				if (allBatches[count].AutoBatchPreviousSlot == Gauge130MK1Batch.EmptySlot)
				{
					var batch = allBatches.Find (x => x.AutoBatchPreviousSlot == allBatches[count].Slot);

					if (batch != null)
					{
						var newBatch								= new Gauge130MK1Batch ();

						newBatch.FixedReadings						= allBatches[count].FixedReadings;
						newBatch.Icon								= allBatches[count].Icon;
						newBatch.IndexedType						= allBatches[count].IndexedType;
						newBatch.Slot								= -1;
						newBatch.Name								= allBatches[count].Name.SafeSubstring(0, allBatches[count].Name.Length - 2);
						newBatch.AddSubBatch (allBatches[count]);

						var prevBatch								= allBatches[count];

						// Walks forward by finding the slot whose previous slot is the current
						// one, until no slot does.
						while ((batch = allBatches.Find (x => x.AutoBatchPreviousSlot == prevBatch.Slot)) != null)
						{
							newBatch.AddSubBatch (batch);
							prevBatch = batch;
						}

						localBatches.Add (newBatch);
					}
					else
					{
						localBatches.Add (allBatches[count]);
					}
				}
			}

			return localBatches.Cast<IGaugeBatch> ().ToList ();
		}


		// ------------------------------------------------------------------------
		public void StartBatching ()
		{
			// Live reading must stop before relinking, since it shares the same interface and
			// link, which it closes when it ends.
			EndLiveReading (Timeout.Infinite);
			_interface.Link ();
			// Link must come first, because EnableBatching writes a remote variable over the new
			// channels.
			_interface.EnableBatching ();
		}

		#endregion

		#region Private Methods

		// ------------------------------------------------------------------------
		protected void RaisePropertyChanged ([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			// Copying the delegate first keeps a handler removed on another thread from making it
			// null between the check and the call.
			PropertyChangedEventHandler localChanged = PropertyChanged;

			if (localChanged != null)
			{
				localChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		}

		// ------------------------------------------------------------------------
		~Gauge130MK1 ()
		{
			// The finalizer path does nothing; the interface and polling task are released only
			// through Dispose().
			Dispose (false);
		}

		// ------------------------------------------------------------------------
		void Dispose (bool disposing)
		{
			if (disposing)
			{
				// Live reading ends before the interface is disposed because the polling task
				// still uses it; this waits up to the default timeout.
				EndLiveReading ();

				if (_interface != null)
				{
					_interface.Dispose ();
					_interface = null;
				}
			}
		}

		// ------------------------------------------------------------------------
		void EndLiveReading (int timeout = CancelLiveReadingTimeout)
		{
			// Waits at most timeout (3 s unless told otherwise) for the polling task. Its exceptions
			// are ignored, and the fields are cleared even if it has not finished.
			if (_ts != null && _liveReadingTask != null)
			{
				_ts.Cancel ();

				try
				{
					_liveReadingTask.Wait (timeout);
				}
				catch
				{
				}

				_liveReadingTask = null;
				_ts = null;
			}
		}

		// ------------------------------------------------------------------------
		void StartLiveReading ()
		{
			_ts = new CancellationTokenSource ();
			var ct = _ts.Token;

			// Runs on a dedicated long-running thread; the token is also passed, so a cancel
			// issued before the task starts keeps it from running.
			_liveReadingTask = Task.Factory.StartNew (() => 
			{
				try
				{
					_interface.Link ();

					try
					{
						// The gauge is taken out of batching mode and its build type is read
						// before polling; PropertyChanged is raised through the main thread so
						// listeners are notified there.
						_interface.DisableBatching ();

						_build = _interface.GetBuild ();

						Device.BeginInvokeOnMainThread (() =>
						{
							RaisePropertyChanged ("SupportsBatching");
							RaisePropertyChanged ("SupportsLiveReading");
						});

						while (!ct.IsCancellationRequested)
						{
							double[] newValue;

							// A failed or unparsed reading is skipped. Cancellation is checked
							// once per 500 ms pass, so stopping can take up to one pass plus the
							// remote read timeouts.
							if (_interface.GetLiveReading (out newValue))
							{
								var scanReading = new Gauge130MK1LiveReading (DateTime.Now, newValue, false);

								Device.BeginInvokeOnMainThread (() =>
								{
									MessagingCenterHelper.Send<ILiveReadingMessageParams> (this, "LiveReadingMessage", scanReading);
								});
							}

							Thread.Sleep (500);
						}
					}
					finally
					{
						// The link is closed whether the loop ends by cancellation or by an
						// exception, which is then logged and swallowed.
						_interface.CloseLink ();
					}
				}
				catch (Exception e)
				{
					Galtadex.Mobile.LogHelper.Log (e.ToString ());
				}
			}, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		#endregion
	}
}
