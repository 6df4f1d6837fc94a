/*
 * Lets the user pick adhesive failure percentages for the layers of one adhesion reading. A shared
 * parameter object carries the layer index, the layer choices and the percentages between pages.
 * Its Save copies them onto the reading and stamps it as modified. The percent page lists the
 * remaining choices in steps of ten, records the pick for the current layer, and passes the same
 * object to the layers page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Galtadex.Mobile;

using TalriZa.Model;

using Xamarin.Forms;

namespace TalriZa.PageModels
{
    public class AdhesionBatchReadingAttributePageModelParameter
    {
		public AdhesionBatchReadingAttributePageModelParameter(AdhesionBatchReading reading)
        {
			Reading = reading;
		}
		
		public int LayerIndex { get; set; }

		public AdhesionBatchLayer0 Layer0 { get; set; }
		public int Layer0Percent { get; set; }

		public AdhesionBatchLayer1 Layer1 { get; set; }
		public int Layer1Percent { get; set; }

		public AdhesionBatchReading Reading { get; }

		public void Save()
		{
			Reading.Layer0 = Layer0;
			Reading.Layer1 = Layer1;
			Reading.Layer0FailurePercent = (byte)Layer0Percent;
			Reading.Layer1FailurePercent = (byte)Layer1Percent;

			// The modified stamp comes from the batch, not from a clock.
			Reading.Modified = Reading.Batch.GetNextReadingModified();
		}
    }
	
    public class AdhesionBatchReadingAdhesivePercentPageModel : FreshBasePageModel<AdhesionBatchReadingAttributePageModelParameter>
    {
        #region Fields - Private

		AdhesionBatchReadingAttributePageModelParameter _attribute;
		ObservableCollection<ListItem> _adhesivePercents = new ObservableCollection<ListItem>();

		#endregion

        #region Bindable Properties

        public ObservableCollection<ListItem> AdhesivePercents
        {
            get
            {
                return _adhesivePercents;
            }
            set
            {
                if (Equals(_adhesivePercents, value))
                {
                    return;
                }
                
				_adhesivePercents = value;
                RaisePropertyChanged(nameof(AdhesivePercents));
            }
        }

		public IRelayCommand<ListItem> ItemSelectedCommand
		{
			get
			{
				return AddAsyncCommand<ListItem>
				(
					 async (arg) =>
					 {
						 // Only indices 0 and 1 store a percent; any other index just navigates
						 // on.
						 switch (_attribute.LayerIndex)
						 {
							 case 0:
								 _attribute.Layer0Percent = arg.Percent;
								 break;
							 case 1:
								 _attribute.Layer1Percent = arg.Percent;
								 break;
						 }

						 // The same parameter instance is passed on, so later pages see the
						 // percent just set.
						 await CoreMethods.PushPageModel<AdhesionBatchReadingAdhesiveLayersPageModel, AdhesionBatchReadingAttributePageModelParameter>(_attribute, false, true);
					 },

					 (arg)=> IsProcessingInput

				 );
			}
		}

        public ListItem SelectedItem
        {
            get
            {
                // Always null, so any non-null selection differs and runs the command. The change
                // event then makes a bound list read back null, which lets the same item be picked
                // again.
                return null;
            }
            set
            {
                if(Equals(SelectedItem,value))
                {
                    return;
                }

				if (value != null)
				{
					ItemSelectedCommand.Execute(value);
				}

				RaisePropertyChanged(nameof(SelectedItem));
            }
        }	
		#endregion
		
        #region Methods - Public

        public override void Init(AdhesionBatchReadingAttributePageModelParameter parameter)
        {
			base.Init(parameter);
			_attribute = parameter;
        }

        #endregion

        #region Methods - Protected

        protected override async System.Threading.Tasks.Task Activated()
        {
            await base.Activated();

			int sum = 0;
			// For a later layer, layer 0's share is deducted so the total cannot pass 100.
			if (_attribute.LayerIndex > 0)
			{
				sum = _attribute.Layer0Percent;
			}

			// Integer division drops partial steps: a layer 0 share of 35 leaves 65, giving 6
			// items (10 to 60). A share of 100 gives an empty list.
			int maxCount = (100 - sum) / 10;
			List<ListItem> items = new List<ListItem>();

			for (int i = 1; i <= maxCount; i++)
			{
				items.Add(new ListItem { Percent = i * 10});
			}

			AdhesivePercents = new ObservableCollection<ListItem>(items);
		}
		#endregion

        public class ListItem
        {
            public string Description
            {
                get
                {
					return string.Format("{0}%",Percent);
				}
            }
            
            public int Percent { get; set; }

		}
	}
}
