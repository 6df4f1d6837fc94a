using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Services
{
	public class Gauge510 : IGauge, INotifyPropertyChanged, IDisposable
	{
		private const int CancelLiveReadingTimeout = 3000; // 3 secs.

		private IBluetoothDeviceInfo _device;

		private Gauge510Setup _gaugeSetup;

		private IGaugeType _gaugeType;

		private Gauge510Interface _interface;

		private Task _liveReadingTask;

		private IModelService _modelService;

		private bool _sendGaugeStatus;

		private CancellationTokenSource _ts;

		private bool _stopGauge;

		private bool _abandonMeasurement;

		private bool? _shouldSaveMeasurement;

		private Gauge510Builds _build = Gauge510Builds.Unknown;

		public Gauge510(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device,
			IGaugeType gaugeType)
		{
			_interface = new Gauge510Interface(session);
			_device = device;
			_gaugeType = gaugeType;
			// get model service
			_modelService = modelService;
			// subscribe to messages
			MessagingCenterHelper.Subscribe(this, "RequestGaugeStatusMessage",
				(x) => { _sendGaugeStatus = true; });
			MessagingCenterHelper.Subscribe<Gauge510Setup>(this, "StartAdhesionMeasurementMessage",
				(x, y) => { SetGaugeSetup(y); });
			MessagingCenterHelper.Subscribe(this, "StopAdhesionMeasurementMessage",
				(x) => { _stopGauge = true; });
			MessagingCenterHelper.Subscribe<bool>(this,
				"ShouldSaveAdhesionMeasurementAnswerMessage",
				(x, y) => { _shouldSaveMeasurement = y; });
			MessagingCenterHelper.Subscribe(this, "AbandonAdhesionMeasurementMessage",
				(x) => { _abandonMeasurement = true; });
			// always start live reading
			StartLiveReading();
		}

		~Gauge510()
		{
			Dispose(false);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public IBluetoothDeviceInfo BluetoothDevice { get { return _device; } }

		public IGaugeType GaugeType { get { return _gaugeType; } }

		public string SerialNumber
		{
			get
			{
				// Skips "E-510" and the one character after it, e.g. "E-510 12345" gives "12345".
				// Other descriptions give an empty string.
				if (_device.Description.StartsWith("E-510", StringComparison.InvariantCulture)) { return _device.Description.Substring(6); }
				return "";
			}
		}

		/// <summary>
		/// Stays false until the live task has read the build. PropertyChanged is then raised on
		/// the main thread.
		/// </summary>
		public bool SupportsBatching { get { return _build == Gauge510Builds.Top; } }

		public bool SupportsLiveReading { get { return true; } }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project,
			string projectRelativePath)
		{
			// HACK:
			// we will also add a transparent png to any adhesion readings we download for use when drawing on adhesion images later
			byte[] transparentImageBytes;
			Assembly assemblyForResource = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
			using (MemoryStream memory = new MemoryStream())
			{
				using (Stream stream = assemblyForResource.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
				{
					stream.CopyTo(memory);
					transparentImageBytes = memory.ToArray();
				}
			}
			// END HACK

			// handle each request in turn
			foreach (Gauge510Batch req in batchRequest)
			{
				// create required batch
				Batch batch =
						_modelService.GetBatch<AdhesionBatch>(project,
							System.IO.Path.Combine(projectRelativePath,
								_modelService.GetNextAvailableBatchName<AdhesionBatch>(project, projectRelativePath, req.Name)),
							BatchSync.Flags.All);
				// set some info
				batch.GaugeType = GaugeType.Description;
				batch.GaugePCBId = "";
				batch.GaugeId = SerialNumber;
				batch.GaugeUserId = "";
				// The gauge's own name is kept here, since the file name may differ to avoid
				// clashing with existing batches.
				batch.OriginalId = req.Name;
				batch.HasDateTime = true;
				batch.HasRelativeTime = true;
				batch.CreatedDate = req.CreatedDate;
				batch.UpdatedDate = req.UpdatedDate;
				// handle each slot within the batch separately
				if (!req.HasSubBatches)
				{
					// load data entries (it seems some gauge newer Mablethorpe builds don't store relative time data inside the batch data)
					Gauge510Interface.ReadingProgress prog = new Gauge510Interface.ReadingProgress();
					// The data-entry pass must finish first, because the entry pass continues with
					// the same progress object.
					while (_interface.ProcessDataEntry((ushort)req.Slot, prog))
					{
						// Yields the thread between entries.
						System.Threading.Thread.Sleep(0);
					}
					// load each entry in turn
					while (_interface.ProcessEntry((ushort)req.Slot, prog, batch as AdhesionBatch))
					{
						// wait, yield
						System.Threading.Thread.Sleep(0);
					}
					// handle fixed batches
					if (req.IsFixed && req.FixedReadings > 0)
					{
						batch.AddFixedBatchCollect(transparentImageBytes, req.FixedReadings);
					}
				}
				else
				{
					// handle fixed batches
					if (req.FixedReadings > 0)
					{
						batch.AddFixedBatchCollect(transparentImageBytes, req.FixedReadings);
					}
					// handle auto batches
					List<Gauge510Batch> subBatches = req.GetSubBatches();
					for (int subBatchIdx = 0; subBatchIdx < subBatches.Count; ++subBatchIdx)
					{
						// remember where we are
						int subBatchStart = batch.RowCount;
						// load data entries (it seems some gauge newer Mablethorpe builds don't store relative time data inside the batch data)
						Gauge510Interface.ReadingProgress prog = new Gauge510Interface.ReadingProgress();
						while (_interface.ProcessDataEntry((ushort)subBatches[subBatchIdx].Slot, prog))
						{
							System.Threading.Thread.Sleep(0);
						}
						// load each entry in turn
						while (_interface.ProcessEntry((ushort)subBatches[subBatchIdx].Slot, prog, batch as AdhesionBatch))
						{
							// wait, yield
							System.Threading.Thread.Sleep(0);
						}
						// add sub batch details
						if (batch.RowCount - subBatchStart > 0)
						{
							batch.AddSubBatch(subBatches[subBatchIdx].Name, subBatchStart, batch.RowCount - subBatchStart);
						}
					}
				}
				// always display all columns if nothing in this batch
				if (batch.IncludedCount == 0)
				{
					batch.VisibleColumns = batch.DefaultVisibleColumns;
				}
				else
				{
					batch.ShowColumnsThatHaveData();
				}
				// save batch
				_modelService.SyncBatch(batch, BatchSync.Flags.All);
			}
		}

		/// <summary>
		/// The link is closed first because the restarted live task opens its own.
		/// </summary>
		public void EndBatching()
		{
			// disable batching
			_interface.DisableBatching();
			// close interface
			_interface.CloseLink();
			// restart live reading
			StartLiveReading();
		}

		public List<IGaugeBatch> GetBatches()
		{
			List<Gauge510Batch> result = new List<Gauge510Batch>();
			// Created and Touched count seconds from 1970 in local time, e.g. 86400 gives 2
			// January 1970 00:00 local.
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
			// enumerate all batches in gauge
			List<Gauge510Batch> batches = _interface.GetBatchList().Select(x =>
				new Gauge510Batch
				{
					// unicode name to string
					Name =
						Encoding.Unicode.GetString(
							x.Name.SelectMany(y => BitConverter.GetBytes(y)).ToArray())
							.Trim('\0'),
					Icon = IndexedType.AdhesionBatchFile.GetInfo().Icon,
					IndexedType = IndexedType.AdhesionBatchFile,
					FixedReadings = x.FixedBatchSize,
					IsFixed = (x.BatchType & 1) != 0,
					Slot = x.Batch,
					AutoBatchPreviousSlot = x.FixedBatchPrev,
					CreatedDate = epoch.AddSeconds(x.Created),
					UpdatedDate = epoch.AddSeconds(x.Touched),
				}).ToList();

			// bundle auto batches into parent batches
			for (int i = 0; i < batches.Count; ++i)
			{
				// A batch whose previous slot is 0xFFFF heads a chain. If another batch names its
				// slot as previous, the head and its successors are bundled into one parent.
				// Batches with any other previous slot only appear through such a chain.
				if (batches[i].AutoBatchPreviousSlot == Gauge510Batch.EmptySlot && batches.Find(x => x.AutoBatchPreviousSlot == batches[i].Slot) != null)
				{
					// create batch
					Gauge510Batch abp = new Gauge510Batch
					{
						FixedReadings = batches[i].FixedReadings,
						Icon = batches[i].Icon,
						IndexedType = batches[i].IndexedType,
						Slot = -1,
						CreatedDate = batches[i].CreatedDate,
						UpdatedDate = batches[i].UpdatedDate,
						Name = batches[i].Name.SafeSubstring(0, batches[i].Name.Length - 2)
					};
					// get sub batches
					abp.AddSubBatch(batches[i]);
					Gauge510Batch prevBatch = batches[i];
					Gauge510Batch repeatBatch;
					// Find returns the first match, so only one successor per slot is followed.
					// The chain ends when no batch points back to the last one added.
					while ((repeatBatch = batches.Find(x => x.AutoBatchPreviousSlot == prevBatch.Slot)) != null)
					{
						abp.AddSubBatch(repeatBatch);
						prevBatch = repeatBatch;
					}

					result.Add(abp);
				}
				else if (batches[i].AutoBatchPreviousSlot == Gauge510Batch.EmptySlot)
				{
					result.Add(batches[i]);
				}
			}

			return result.Cast<IGaugeBatch>().ToList();
		}

		/// <summary>
		/// Reading and clearing happen under one lock, so each setup is taken once. A setup set
		/// before it is taken replaces the earlier one.
		/// </summary>
		public Gauge510Setup GetGaugeSetupAndClear()
		{
			lock (this)
			{
				Gauge510Setup result = _gaugeSetup;
				_gaugeSetup = null;
				return result;
			}
		}

		public void SetGaugeSetup(Gauge510Setup gaugeSetup)
		{
			lock (this)
			{
				_gaugeSetup = gaugeSetup;
			}
		}

		/// <summary>
		/// The live task holds the link and closes it on exit, so it must end before batching opens
		/// its own link.
		/// </summary>
		public void StartBatching()
		{
			// shut down any live readings; the live task closes the link when it ends, so it
			// must have ended before the link is opened for batching
			EndLiveReading(Timeout.Infinite);
			// open interface
			_interface.Link();
			// enable batching
			_interface.EnableBatching();
		}

		protected void RaisePropertyChanged(
			[CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Subscriptions are removed on both the dispose and finalizer paths. The link is only
		/// touched when disposing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				EndLiveReading();
				if (_interface != null)
				{
					_interface.Dispose();
					_interface = null;
				}
			}
			// cleanup messaging
			MessagingCenterHelper.Unsubscribe(this, "RequestGaugeStatusMessage");
			MessagingCenterHelper.Unsubscribe<Gauge510Setup>(this, "StartAdhesionMeasurementMessage");
			MessagingCenterHelper.Unsubscribe(this, "StopAdhesionMeasurementMessage");
			MessagingCenterHelper.Unsubscribe<bool>(this, "ShouldSaveAdhesionMeasurementAnswerMessage");
			MessagingCenterHelper.Unsubscribe(this, "AbandonAdhesionMeasurementMessage");
		}

		private void EndLiveReading(int timeout = CancelLiveReadingTimeout)
		{
			// shut down live reading
			if (_ts != null && _liveReadingTask != null)
			{
				_ts.Cancel();
				try
				{
					// Waits at most timeout (3 seconds unless told otherwise). Any exception from the
					// task is ignored, and the fields are cleared whether or not it has finished.
					_liveReadingTask.Wait(timeout);
				}
				catch { }
				_liveReadingTask = null;
				_ts = null;
			}
		}

		private void StartLiveReading()
		{
			// start new live reading task
			_ts = new CancellationTokenSource();
			CancellationToken ct = _ts.Token;
			_liveReadingTask = Task.Factory.StartNew(() =>
			{
				try
				{
					_interface.Link();
					try
					{
						// ensure batching is disabled, this also helps older builds understand this software supports batching)
						_interface.DisableBatching();
						// get build details
						_build = _interface.GetBuild();
						Device.BeginInvokeOnMainThread(() =>
						{
							RaisePropertyChanged(nameof(SupportsBatching));
							RaisePropertyChanged(nameof(SupportsLiveReading));
						});
						// start a read loop
						Gauge510Interface.LiveSettings? liveSettings = null;
						List<float> plotData = new List<float>();
						Gauge510Interface.LiveReading? lastLiveReading = null;
						while (!ct.IsCancellationRequested)
						{
							// check live settings for changes or if gauge load has just been initiated
							Gauge510Interface.LiveSettings newLiveSettings = _interface.GetLiveSettings();
							// The status is sent on the first pass, on request, or when any of the
							// six settings differs from the last values sent.
							if (_sendGaugeStatus || liveSettings == null || liveSettings.Value.DollySize != newLiveSettings.DollySize || liveSettings.Value.HoldTime != newLiveSettings.HoldTime ||
									liveSettings.Value.Limit != newLiveSettings.Limit || liveSettings.Value.LimitEnabled != newLiveSettings.LimitEnabled ||
									liveSettings.Value.TargetRate != newLiveSettings.TargetRate || liveSettings.Value.PullToMax != newLiveSettings.PullToMax)
							{
								liveSettings = newLiveSettings;
								_sendGaugeStatus = false;
								// Limit and TargetRate are held in millionths and HoldTime in
								// thousandths. For example, 2500000 becomes 2.5 and 1500 becomes
								// 1.5.
								Gauge510GaugeStatus status = new Gauge510GaugeStatus(this, newLiveSettings.LimitEnabled != 0, newLiveSettings.Limit / 1000000.0f,
									newLiveSettings.TargetRate / 1000000.0f, newLiveSettings.HoldTime / 1000.0f, newLiveSettings.DollySize, newLiveSettings.PullToMax != 0);
								Device.BeginInvokeOnMainThread(() =>
								{
									MessagingCenterHelper.Send<Gauge510GaugeStatus>(this, "GaugeStatusMessage", status);
								});
							}
							// check for gauge load start
							Gauge510Setup gaugeSetup = GetGaugeSetupAndClear();
							if (gaugeSetup != null)
							{
								// clear the abandoned state
								_abandonMeasurement = false;
								// check current state is valid, if not abort and inform app
								Gauge510Interface.MeasurementState curState = _interface.GetCurrentState();
								// A new reading can only start from Suspended or Idle. Otherwise
								// the state is polled every 250 ms until one of these is reached
								// or the measurement is abandoned.
								if (curState != Gauge510Interface.MeasurementState.Suspended && curState != Gauge510Interface.MeasurementState.Idle)
								{
									// inform app
									Device.BeginInvokeOnMainThread(() =>
									{
										MessagingCenterHelper.Send<string>(this, "InvalidAdhesionStateMessage",
											AppResources.WaitingForMotorToRewind);
									});
									// wait until the gauge is idle
									while (!_abandonMeasurement)
									{
										curState = _interface.GetCurrentState();
										if (curState == Gauge510Interface.MeasurementState.Suspended || curState == Gauge510Interface.MeasurementState.Idle)
										{
											Thread.Sleep(2000); // HACK: delay to enable the gauge display the burst reading text
											break;
										}
										Thread.Sleep(250);
									}
								}
								// if we are not abandoning the measurement, start measuring
								if (!_abandonMeasurement)
								{
									// apply settings for new reading
									_interface.SetLiveSettings(new Gauge510Interface.LiveSettings
									{
										LimitEnabled = (byte)(gaugeSetup.LimitEnabled ? 1 : 0),
										Limit = (uint)(gaugeSetup.Limit * 1000000),
										TargetRate = (uint)(gaugeSetup.TargetRate * 1000000),
										HoldTime = (uint)(gaugeSetup.HoldTime * 1000),
										DollySize = gaugeSetup.DollySize,
										PullToMax = (byte)(gaugeSetup.PullToMax ? 1 : 0),
									});
									// clear the plot
									plotData.Clear();
									// clear the previous reading
									lastLiveReading = null;
									// clear the previous question answer state
									_shouldSaveMeasurement = null;
									// clear the stop state
									_stopGauge = false;
									// delay a little before starting
									Thread.Sleep(250);
									// start the measurement
									while (!_abandonMeasurement)
									{
										// start
										_interface.StartMeasurement();
										// HACK: WORKAROUND A HACK FOR SPECIFIC GAUGE FIRMWARE, __PAUSE__ PREVENTS THE SAVE QUESTION DIALOG LOOP
										Thread.Sleep(250);
										Gauge510Interface.MeasurementState newState = _interface.GetCurrentState();
										if (newState == Gauge510Interface.MeasurementState.Running)
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												// An empty text clears the prompt shown in the app.
												MessagingCenterHelper.Send<string>(this, "InvalidAdhesionStateMessage", "");
											});
											break;
										}
										if (newState == Gauge510Interface.MeasurementState.Idle)
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												MessagingCenterHelper.Send<string>(this, "InvalidAdhesionStateMessage",
													AppResources.PleaseConfirmReadingOnGauge);
											});
										}
										else if (newState == Gauge510Interface.MeasurementState.Suspended)
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												MessagingCenterHelper.Send<string>(this, "InvalidAdhesionStateMessage",
													AppResources.MotorIsSuspended);
											});
										}
									}
									// remember the last save requested and its state
									Gauge510Interface.SaveReadingState saveReadingState = Gauge510Interface.SaveReadingState.None;
									bool queryAlternator = false;
									// read data as gauge completes readings
									while (!_abandonMeasurement)
									{
										// get gauge points
										Gauge510Interface.PullPoints points = _interface.GetPoints();
										// add readings to plot list
										int plotReadingsCount = 0;
										// NaN points are skipped. plotReadingsCount counts only
										// this pass's new points, and the end check uses it to
										// tell when plotting has stopped.
										for (int i = 0; i < points.Points.Length; ++i)
										{
											if (!Double.IsNaN(points.Points[i].Log))
											{
												plotData.Add(points.Points[i].Log);
												++plotReadingsCount;
											}
										}
										Gauge510PlotData currentReading = new Gauge510PlotData(plotData.ToArray());
										Device.BeginInvokeOnMainThread(() =>
										{
											MessagingCenterHelper.Send<Gauge510PlotData>(this, "AdhesionPlotDataMessage", currentReading);
										});
										// only check other values on alternate cycles
										if (!queryAlternator)
										{
											// delay a little before switching task
											Thread.Sleep(100);
											// get last live reading only if it is a real value
											Gauge510Interface.LiveReading newLiveReading = _interface.GetLiveReading();
											// A NaN value keeps the previous reading, so the final
											// result uses the last real value seen.
											if (!Single.IsNaN(newLiveReading.Value))
											{
												lastLiveReading = newLiveReading;
											}
											// check for a stop request to abort reading
											if (_stopGauge)
											{
												_stopGauge = false;
												_interface.StopMeasurement();
											}
											// check for save request
											Gauge510Interface.SaveReadingState newSaveReadingRequest = _interface.GetLiveReadingQuestionState();
											// Only a change in question state is passed to the
											// app. Pending asks the question, and Accept or
											// Decline withdraws it.
											if (newSaveReadingRequest != saveReadingState)
											{
												saveReadingState = newSaveReadingRequest;
												if (newSaveReadingRequest == Gauge510Interface.SaveReadingState.Pending)
												{
													Device.BeginInvokeOnMainThread(() =>
													{
														MessagingCenterHelper.Send<bool>(this,
															"ShouldSaveAdhesionMeasurementQuestionMessage", true);
													});
												}
												if (newSaveReadingRequest == Gauge510Interface.SaveReadingState.Accept ||
														newSaveReadingRequest == Gauge510Interface.SaveReadingState.Decline)
												{
													Device.BeginInvokeOnMainThread(() =>
													{
														MessagingCenterHelper.Send<bool>(this,
															"ShouldSaveAdhesionMeasurementQuestionMessage", false);
													});
												}
											}
											// check for any app save-measurement answer
											if (_shouldSaveMeasurement != null)
											{
												// An answer from the app overrides the state read
												// from the gauge and is written back to it. It is
												// cleared so it is sent only once.
												saveReadingState = _shouldSaveMeasurement.Value
													? Gauge510Interface.SaveReadingState.Accept
													: Gauge510Interface.SaveReadingState.Decline;
												_shouldSaveMeasurement = null;
												_interface.SetLiveReadingQuestionState(saveReadingState);
											}
											// only end measurement if a save question has been dealt with and we are not still plotting
											if (plotReadingsCount == 0 && saveReadingState != Gauge510Interface.SaveReadingState.None &&
													saveReadingState != Gauge510Interface.SaveReadingState.Pending)
											{
												// abort once gauge state has changed to finished.
												if (points.MeasurementState == Gauge510Interface.MeasurementState.Idle ||
														points.MeasurementState == Gauge510Interface.MeasurementState.Suspended)
												{
													// send to app and leave load gauge page
													Gauge510Interface.LiveReading reading = lastLiveReading.GetValueOrDefault();
													Gauge510LiveReading finalReading = new Gauge510LiveReading(
														saveReadingState == Gauge510Interface.SaveReadingState.Accept, lastLiveReading.HasValue ? reading.Value : Single.NaN,
														reading.Status, reading.Duration, plotData.ToArray());
													Device.BeginInvokeOnMainThread(() =>
													{
														MessagingCenterHelper.Send<Gauge510LiveReading>(this, "AdhesionReadingMessage",
															finalReading);
													});
													break;
												}
											}
										}
										// update
										queryAlternator = !queryAlternator;
										// delay a little
										Thread.Sleep(250);
									}
									// Stop the gauge when the measurement was abandoned rather
									// than finished.
									if (_abandonMeasurement)
									{
										_interface.StopMeasurement();
									}
								}
							}

							// delay a little more
							Thread.Sleep(500);
						}
					}
					finally
					{
						// close interface
						_interface.CloseLink();
					}
				}
				catch (Exception e)
				{
					LogHelper.Log(e.ToString());
				}
			}, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}
	}
}
