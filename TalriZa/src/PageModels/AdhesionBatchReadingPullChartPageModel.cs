/*
 * Shows a stored adhesion reading. On open it fills the pull chart, the value and unit from column
 * 0, and attribute editing, which needs batch layers and a popped reading. SetAttributeCommand
 * pushes the layer type modal for the reading. Activated re-reads AttributeString each time the
 * page becomes active.
 */
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using OxyPlot;

namespace TalriZa.PageModels
{
	public class AdhesionBatchReadingPullChartPageModel : BatchReadingPageModel<AdhesionBatchReading>
	{
		private string _attribute;

		public string Attribute
		{
			get => _attribute;
			set
			{
				// Uses the default ordinal comparison, so two nulls count as equal and no change
				// is raised.
				if (string.Equals(_attribute, value))
				{
					return;
				}

				_attribute = value;
				RaisePropertyChanged(nameof(Attribute));
			}
		}

		private bool _canSetAttribute;

		public bool CanSetAttribute
		{
			get => _canSetAttribute;
			set
			{
				if (_canSetAttribute == value)
				{
					return;
				}

				_canSetAttribute = value;
				// Bindings to SetAttributeCommand are notified too, because its can-execute check
				// reads this flag.
				RaisePropertyChanged("SetAttributeCommand");
				RaisePropertyChanged(nameof(CanSetAttribute));
			}
		}

		private PlotModel _pullChartModel;

		public PlotModel PullChartModel
		{
			get => _pullChartModel;
			set
			{
				if (Equals(_pullChartModel, value))
				{
					return;
				}

				_pullChartModel = value;
				RaisePropertyChanged(nameof(PullChartModel));
			}
		}

		/// <summary>
		/// This command has no DependsOn. The CanSetAttribute setter raises a change under this
		/// command's name instead.
		/// </summary>
		public IRelayCommand SetAttributeCommand => AddAsyncCommand(async () =>
		{
			var container = new FreshNavigationContainer<AdhesionBatchReadingLayerTypePageModel, AdhesionBatchReadingAttributePageModelParameter>(FreshIOC.Container.Resolve<AdhesionBatchReadingLayerTypePageModel>(),
				 ColorHelper.GaltadexOrange,
				 new AdhesionBatchReadingAttributePageModelParameter(Reading),
				 nameof(Attribute));

			await CoreMethods.PushNewNavigationServiceModal(container);

		}, () => IsProcessingInput && CanSetAttribute);

		private string _unit;

		public string Unit
		{
			get => _unit;
			set
			{
				if (string.Equals(_unit, value))
				{
					return;
				}

				_unit = value;
				RaisePropertyChanged(nameof(Unit));
			}
		}

		private string _value;

		public string Value
		{
			get => _value;
			set
			{
				if (string.Equals(_value, value))
				{
					return;
				}

				_value = value;
				RaisePropertyChanged(nameof(Value));
			}
		}

		protected override async Task Activated()
		{
			await base.Activated();

			Attribute = Reading.AttributeString;
		}

		protected override async Task Opened()
		{
			await base.Opened();
			PullChartModel = Reading.GetPullChartModel();
			Value = Reading.ToDisplayString(0);
			Unit = Reading.Batch.GetColumn(0).GetUnits().DisplayUnit.ShortName;
			// Attribute setting needs a non-zero Layers value and a reading whose IsPopped is
			// true.
			CanSetAttribute = Reading.Batch.Layers != 0 && Reading.IsPopped;
		}
	}
}
