/*
 * Collects the adhesion-specific settings for a new batch, then writes them into the batch. Init
 * fills the option lists from enum descriptions and builds a hold-time list. Bindable properties
 * hold the user's choices. The limit and target rate are checked against bounds that depend on the
 * chosen dolly size, and CanCreateBatch adds those two checks to the base test. SetupBatch runs
 * the base setup and then copies each choice into Batch. The rate and the limit are converted from
 * display to stored units on the way.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using TalriZa.Extensions;
using TalriZa.Portable;
using System;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class AdhesionBatchNewBatchPageModel : NewBatchPageModel<AdhesionBatch>
	{
		List<string> _cutters = new List<string>();
		AdhesionBatchCutter _cutter;

		List<string> _dollySizes = new List<string>();
		AdhesionBatchDollySize _dollySize;

		int _holdTimeIndex;
		List<string> _holdTimes = new List<string>();

		List<string> _layers = new List<string>();
		AdhesionBatchLayers _layer;

		double? _limit;
		AdhesionBatchPullTo _pullTo;

		List<string> _pullTos = new List<string>();
		List<string> _skirtTypes = new List<string>();
		AdhesionBatchSkirtType _skirtType;

		double? _targetRate;

		public AdhesionBatchNewBatchPageModel (IModelService modelService,IIndexingService indexingService, ICollectTemplateService collectService) :
            base(modelService,indexingService,collectService)
		{
		}

		/// <summary>
		/// Both an out-of-range limit and a missing or out-of-range target rate block creation.
		/// </summary>
		public override bool CanCreateBatch
		{
			get
			{
				return base.CanCreateBatch && !LimitInvalid && !TargetRateInvalid;
			}
		}

		public AdhesionBatchCutter Cutter
		{
			get
			{
				return _cutter;
			}
			set
			{
				if (_cutter != value)
				{
					_cutter = value;
					RaisePropertyChanged(nameof(Cutter));
				}
			}
		}
		
		public List<string> Cutters
		{
			get
			{
				return _cutters;
			}
			set
			{
				if(!Equals(_cutters,value))
				{
					_cutters = value;
					RaisePropertyChanged(nameof(Cutters));
				}	
			}
		}

		/// <summary>
		/// The limit and target-rate bounds and range texts all come from the dolly size, so each
		/// of them is re-raised here.
		/// </summary>
		public AdhesionBatchDollySize DollySize
		{
			get
			{
				return _dollySize;
			}
			set
			{
				if (_dollySize != value)
				{
					_dollySize = value;
					RaisePropertyChanged(nameof(LimitInvalid));
					RaisePropertyChanged(nameof(CanCreateBatch));
					RaisePropertyChanged(nameof(LimitRange));
					RaisePropertyChanged(nameof(TargetRateInvalid));
					RaisePropertyChanged(nameof(TargetRateRange));
					RaisePropertyChanged(nameof(DollySize));
				}
			}
		}
		
		public List<string> DollySizes
		{
			get
			{
				return _dollySizes;
			}
			set
			{
				if(!Equals(_dollySizes,value))
				{
					_dollySizes = value;
					RaisePropertyChanged(nameof(DollySizes));
				}	
			}
		}

		/// <summary>
		/// Index into HoldTimes; index i stands for i / 10, e.g. 25 is "2.5", and SetupBatch stores
		/// 2.5.
		/// </summary>
		public int HoldTimeIndex
		{
			get
			{
				return _holdTimeIndex;
			}
			set
			{
				if(_holdTimeIndex != value)
				{
					_holdTimeIndex = value;
					RaisePropertyChanged(nameof(HoldTimeIndex));
				}	
			}
		}
		
		public List<string> HoldTimes
		{
			get
			{
				return _holdTimes;
			}
			set
			{
				if(!Equals(_holdTimes,value))
				{
					_holdTimes = value;
					RaisePropertyChanged(nameof(HoldTimes));
				}	
			}
		}

		public AdhesionBatchLayers Layer
		{
			get
			{
				return _layer;
			}
			set
			{
				if(_layer != value)
				{
					_layer = value;
					RaisePropertyChanged(nameof(Layer));
				}	
			}
		}
		
		public List<string> Layers
		{
			get
			{
				return _layers;
			}
			set
			{
				if(!Equals(_layers,value))
				{
					_layers = value;
					RaisePropertyChanged(nameof(Layers));
				}	
			}
		}

		/// <summary>
		/// Null means no low limit; a change re-raises the validity flags that read it.
		/// </summary>
		public double? Limit
		{
			get
			{
				return _limit;
			}
			set
			{
				if(!Equals(_limit,value))
				{
					_limit = value;
					RaisePropertyChanged(nameof(LimitInvalid));
					RaisePropertyChanged(nameof(CanCreateBatch));
					RaisePropertyChanged(nameof(Limit));
				}	
			}
		}

		/// <summary>
		/// A value must lie within the dolly size's pressure bounds, compared through
		/// CompareDisplay. Without a value, the limit is invalid only when PullTo is Limit, because
		/// pulling to a limit needs one.
		/// </summary>
		public bool LimitInvalid
		{
			get
			{
				AdhesionUnits units = ModelService.Units.AdhesionUnits;
				if (Limit.HasValue)
				{
					double current = Limit.Value;
					double min = AdhesionBatch.MinPressureForDollySize(DollySize);
					double max = AdhesionBatch.MaxPressureForDollySize(DollySize);

					return units.CompareDisplay(current, min) < 0 || units.CompareDisplay(current, max) > 0;
				}
				else
				{
					return PullTo == AdhesionBatchPullTo.Limit;
				}
			}
		}

		public string LimitRange
		{
			get
			{
				AdhesionUnits units = ModelService.Units.AdhesionUnits;

				string min = units.ToDisplayString(AdhesionBatch.MinPressureForDollySize(DollySize));
				string max = units.ToDisplayString(AdhesionBatch.MaxPressureForDollySize(DollySize));

				return string.Format(AppResources.LimitXXX, min, max, units.DisplayUnit.ShortName);
			}
		}

		/// <summary>
		/// PullTo feeds LimitInvalid, so a change can flip CanCreateBatch even when Limit is
		/// unchanged.
		/// </summary>
		public AdhesionBatchPullTo PullTo
		{
			get
			{
				return _pullTo;
			}
			set
			{
				if (_pullTo != value)
				{
					_pullTo = value;
					RaisePropertyChanged(nameof(LimitInvalid));
					RaisePropertyChanged(nameof(CanCreateBatch));
					RaisePropertyChanged(nameof(PullTo));
				}
			}
		}
		
		public List<string> PullTos
		{
			get
			{
				return _pullTos;
			}
			set
			{
				if(!Equals(_pullTos,value))
				{
					_pullTos = value;
					RaisePropertyChanged(nameof(PullTos));
				}	
			}
		}

		public AdhesionBatchSkirtType SkirtType
		{
			get
			{
				return _skirtType;
			}
			set
			{
				if (_skirtType != value)
				{
					_skirtType = value;
					RaisePropertyChanged(nameof(SkirtType));
				}
			}
		}
		
		public List<string> SkirtTypes
		{
			get
			{
				return _skirtTypes;
			}
			set
			{
				if(!Equals(_skirtTypes,value))
				{
					_skirtTypes = value;
					RaisePropertyChanged(nameof(SkirtTypes));
				}	
			}
		}
				
		public double? TargetRate
		{
			get
			{
				return _targetRate;
			}
			set
			{
				if(!Equals(_targetRate,value))
				{
					_targetRate = value;
					RaisePropertyChanged(nameof(TargetRateInvalid));
					RaisePropertyChanged(nameof(CanCreateBatch));
					RaisePropertyChanged(nameof(TargetRate));
				}	
			}
		}

		/// <summary>
		/// Unlike the limit, a missing target rate is always invalid. CanCreateBatch is therefore
		/// false without one, and SetupBatch reads TargetRate.Value unguarded.
		/// </summary>
		public bool TargetRateInvalid
		{
			get
			{
				AdhesionUnits units = ModelService.Units.AdhesionUnits;
				if (TargetRate.HasValue)
				{
					double current = TargetRate.Value;
					double min = AdhesionBatch.MinTargetRateForDollySize(DollySize);
					double max = AdhesionBatch.MaxTargetRateForDollySize(DollySize);

					return units.CompareDisplay(current,min) < 0 || units.CompareDisplay(current,max) > 0;
				}
				return true;
			}
		}

		public string TargetRateRange
		{
			get
			{
				AdhesionUnits units = ModelService.Units.AdhesionUnits;

				string min = units.ToDisplayString(AdhesionBatch.MinTargetRateForDollySize(DollySize));
				string max = units.ToDisplayString(AdhesionBatch.MaxTargetRateForDollySize(DollySize));

				return string.Format(AppResources.TargetRateXXX, min, max, units.DisplayUnit.ShortName);
			}
		}

		/// <summary>
		/// Lists are filled in place with Add, so their setters and change notifications do not run
		/// here. Each enum list follows the order Enum.GetValues returns.
		/// </summary>
		public override void Init(NewBatchPageModelParameter parameter)
		{
			base.Init(parameter);

			foreach (AdhesionBatchDollySize dollySize in Enum.GetValues(typeof(AdhesionBatchDollySize)))
			{
				DollySizes.Add(dollySize.GetDescription());
			}

			foreach (AdhesionBatchPullTo pullTo in Enum.GetValues(typeof(AdhesionBatchPullTo)))
			{
				PullTos.Add(pullTo.GetDescription());
			}

			foreach (AdhesionBatchLayers layers in Enum.GetValues(typeof(AdhesionBatchLayers)))
			{
				Layers.Add(layers.GetDescription());
			}

			foreach (AdhesionBatchSkirtType skirtType in Enum.GetValues(typeof(AdhesionBatchSkirtType)))
			{
				SkirtTypes.Add(skirtType.GetDescription());
			}

			foreach (AdhesionBatchCutter cutter in Enum.GetValues(typeof(AdhesionBatchCutter)))
			{
				Cutters.Add(cutter.GetDescription());
			}              

			// 301 entries: index 0 is the Off text, then 0.1 up to 30.0 in steps of 0.1, matching
			// the HoldTimeIndex / 10.0 conversion in SetupBatch.
			for (int i = 0; i <= 300; i++)
			{
				if (i == 0)
				{
					HoldTimes.Add(AppResources.Off);
				}
				else
				{
					HoldTimes.Add(string.Format("{0:F1}", (i / 10.0)));
				}
			}		
		}

		public async override Task SetupBatch()
		{
			// The base setup runs first; every assignment below writes to the Batch it leaves in
			// place.
			await base.SetupBatch();
			Batch.DollySize = DollySize;
			// Only the Max option sets PullToMax; every other PullTo value stores false.
			Batch.PullToMax = PullTo == AdhesionBatchPullTo.Max;
			Batch.Layers = Layer;
			Batch.HoldTime = HoldTimeIndex / 10.0;

			Batch.SkirtType = SkirtType;
			Batch.Cutter = Cutter;
			
			Batch.TargetRate = ModelService.Units.AdhesionUnits.ToStoreValue(TargetRate.Value);

			AdhesionUnits units = ModelService.Units.AdhesionUnits;

			// Stored under column 0 and "LowLimit", the keys the live-reading page reads back.
			// With no limit the flag is false and the value is stored as 0.
			Batch.SetLimitEnabled(0,"LowLimit",Limit.HasValue);
			Batch.SetLimitValue(0,"LowLimit",Limit.HasValue ? units.ToStoreValue(Limit.Value) : 0);
		}
	}
}
