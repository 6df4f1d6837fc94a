/*
 * Three list pages walk the user through describing up to two layers of an adhesion reading, and
 * all of them share one mutable parameter object passed along by navigation. The percent page
 * records a share for the current layer index and pushes the cohesive layers page. The cohesive or
 * adhesive layers page then stores the chosen layer, advances the index and saves. While fewer
 * than two layers are recorded and the first layer's share is below 100, the flow pushes the layer
 * type page for the next layer; otherwise it pops the modal navigation stack. Each page fills its
 * list in Activated from the batch's layer count, so Init must run first to store the parameter.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lists the adhesive layer choices allowed by the batch's layer count and records the pick as
    /// the current layer in the shared parameter.
    /// </summary>
    public class AdhesionBatchReadingAdhesiveLayersPageModel : FreshBasePageModel<AdhesionBatchReadingAttributePageModelParameter>
    {
        /// <summary>
        /// Shared with the other pages of the flow; Init sets it and the selection command mutates
        /// it in place, so later pages see every change.
        /// </summary>
        private AdhesionBatchReadingAttributePageModelParameter _attribute;

        public ObservableCollection<ListItem> AdhesiveLayers
        {
            get { return _adhesiveLayers; }
            set
            {
                if (Equals(_adhesiveLayers, value)) return;
                _adhesiveLayers = value;
                RaisePropertyChanged(() => AdhesiveLayers);
            }
        }

        /// <summary>
        /// Layer 0 takes the adhesive value as is, while layer 1 stores it shifted by 8, so an
        /// adhesive value of 2 becomes layer 1 value 10; the cohesive page applies the shift the
        /// other way round. Any index above 1 sets neither layer but still advances and saves.
        /// </summary>
        public IRelayCommand<ListItem> ItemSelectedCommand => AddAsyncCommand<ListItem>(async listitem =>
        {
            switch (_attribute.LayerIndex)
            {
                case 0:
                    _attribute.Layer0 = (AdhesionBatchLayer0)listitem.AdhesiveLayer; break;
                case 1:
                    _attribute.Layer1 = (AdhesionBatchLayer1)(byte)(8 + (byte)listitem.AdhesiveLayer); break;
            }
            // The index is advanced and saved before navigating, so the next page builds its list
            // for the following layer.
            _attribute.LayerIndex++;
            _attribute.Save();
            // Example: after the first pick LayerIndex is 1, so with Layer0Percent 60 the flow
            // goes on to a second layer. A first share of 100, or a second pick that brings the
            // index to 2, closes the modal dialog instead.
            if (_attribute.LayerIndex < 2 && _attribute.Layer0Percent < 100)
            {
                await CoreMethods.PushPageModel<AdhesionBatchReadingLayerTypePageModel, AdhesionBatchReadingAttributePageModelParameter>(_attribute);
            }
            else
            {
                await CoreMethods.PopModalNavigationService();
            }

        }, listitem => IsProcessingInput);

        /// <summary>
        /// The getter always returns null, so after the notification below the bound list reads
        /// back no selection. Any non-null value runs the command, and the null that comes back
        /// from that read is stopped by the Equals check.
        /// </summary>
        public ListItem SelectedItem
        {
            get { return null; }
            set
            {
                if (Equals(SelectedItem, value)) return;
                if (value != null)
                {
                    ItemSelectedCommand.Execute(value);
                }

                RaisePropertyChanged(() => SelectedItem);
            }
        }


        public override void Init(AdhesionBatchReadingAttributePageModelParameter parameter)
        {
            base.Init(parameter);
            // Kept for Activated and the command, which both dereference it without a null check.
            _attribute = parameter;
        }

        /// <summary>
        /// Options come from the batch's Layers value read as a byte, and each option appears once
        /// its threshold is passed. For example, a Layers byte of 3 yields AB, BC and Y. On the
        /// second layer (LayerIndex not 0), the option already stored as Layer0 is left out.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();
            List<ListItem> list = new List<ListItem>();
            AdhesionBatchLayers adhesionBatchLayers = _attribute.Reading.Batch.Layers;

            if ((byte)adhesionBatchLayers > 1)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.AdhesiveAB)
                    list.Add(new ListItem { Layers = adhesionBatchLayers, AdhesiveLayer = AdhesionBatchAdhesiveLayer.AB });
            }
            if ((byte)adhesionBatchLayers > 2)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.AdhesiveBC)
                    list.Add(new ListItem { Layers = adhesionBatchLayers, AdhesiveLayer = AdhesionBatchAdhesiveLayer.BC });
            }

            if ((byte)adhesionBatchLayers > 3)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.AdhesiveCD)
                    list.Add(new ListItem { Layers = adhesionBatchLayers, AdhesiveLayer = AdhesionBatchAdhesiveLayer.CD });
            }
            if ((byte)adhesionBatchLayers > 4)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.AdhesiveDE)
                    list.Add(new ListItem { Layers = adhesionBatchLayers, AdhesiveLayer = AdhesionBatchAdhesiveLayer.DE });
            }

            if ((byte)adhesionBatchLayers > 5)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.AdhesiveEF)
                    list.Add(new ListItem { Layers = adhesionBatchLayers, AdhesiveLayer = AdhesionBatchAdhesiveLayer.EF });
            }
            // Y is offered for any nonzero layer count, and it is added after the pair options
            // even though its threshold is the lowest. A Layers byte of 0 leaves the list empty.
            if ((byte)adhesionBatchLayers > 0)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.AdhesiveY)
                    list.Add(new ListItem { Layers = adhesionBatchLayers, AdhesiveLayer = AdhesionBatchAdhesiveLayer.Y });
            }

            // A new collection is assigned rather than the old one refilled, so the setter raises
            // a change notification for the binding.
            AdhesiveLayers = new ObservableCollection<ListItem>(list);
        }

        private ObservableCollection<ListItem> _adhesiveLayers = new ObservableCollection<ListItem>();

        /// <summary>
        /// Description passes both values to CodeAndNameAdhesiveLayer, so Layers must be set for
        /// the text to match the batch.
        /// </summary>
        public class ListItem
        {
            public AdhesionBatchAdhesiveLayer AdhesiveLayer { get; set; }
            public string Description => AdhesionBatchReading.CodeAndNameAdhesiveLayer(AdhesiveLayer, Layers);
            public AdhesionBatchLayers Layers { get; set; }
        }
    }


    /// <summary>
    /// Follows the same pattern as the adhesive page, offering cohesive layers A to F; the percent
    /// page pushes it after a share is chosen.
    /// </summary>
    public class AdhesionBatchReadingCohesiveLayersPageModel : FreshBasePageModel<AdhesionBatchReadingAttributePageModelParameter>
    {
        private AdhesionBatchReadingAttributePageModelParameter _attribute;

        public ObservableCollection<ListItem> CohesiveLayers
        {
            get { return _cohesiveLayers; }
            set
            {
                if (Equals(_cohesiveLayers, value)) return;
                _cohesiveLayers = value;
                RaisePropertyChanged(() => CohesiveLayers);
            }
        }

        /// <summary>
        /// The offset is the reverse of the adhesive page: layer 0 stores the cohesive value plus
        /// 8, so cohesive 1 becomes 9, while layer 1 takes the value unchanged.
        /// </summary>
        public IRelayCommand<ListItem> ItemSelectedCommand => AddAsyncCommand<ListItem>(async listitem =>
        {
            switch (_attribute.LayerIndex)
            {
                case 0:
                    _attribute.Layer0 = (AdhesionBatchLayer0)(byte)(8 + (byte)listitem.CohesiveLayer); break;
                case 1:
                    _attribute.Layer1 = (AdhesionBatchLayer1)(listitem.CohesiveLayer); break;
            }
            _attribute.LayerIndex++;
            _attribute.Save();
            // Uses the same continue-or-close rule as the adhesive page: another layer only while
            // the index is below 2 and the first share is under 100.
            if (_attribute.LayerIndex < 2 && _attribute.Layer0Percent < 100)
            {
                await CoreMethods.PushPageModel<AdhesionBatchReadingLayerTypePageModel, AdhesionBatchReadingAttributePageModelParameter>(_attribute);
            }
            else
            {
                await CoreMethods.PopModalNavigationService();
            }
        }, listitem => IsProcessingInput);

        /// <summary>
        /// Uses the same null-returning selection pattern as the adhesive page, so every non-null
        /// tap runs the command.
        /// </summary>
        public ListItem SelectedItem
        {
            get { return null; }
            set
            {
                if (Equals(SelectedItem, value)) return;
                if (value != null)
                {
                    ItemSelectedCommand.Execute(value);
                }

                RaisePropertyChanged(() => SelectedItem);
            }
        }


        public override void Init(AdhesionBatchReadingAttributePageModelParameter parameter)
        {
            base.Init(parameter);
            _attribute = parameter;
        }

        /// <summary>
        /// A Layers byte of N offers the first N of A to F, capped at six; for example, 4 gives A,
        /// B, C and D. On the second layer, the cohesive layer already stored as Layer0 is
        /// excluded, while an adhesive Layer0 matches none of these checks and excludes nothing.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();
            AdhesionBatchLayers adhesionBatchLayers = _attribute.Reading.Batch.Layers;
            List<ListItem> list = new List<ListItem>();

            if ((byte)adhesionBatchLayers > 0)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.CohesiveA)
                    list.Add(new ListItem { CohesiveLayer = AdhesionBatchCohesiveLayer.A });
            }
            if ((byte)adhesionBatchLayers > 1)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.CohesiveB)
                    list.Add(new ListItem { CohesiveLayer = AdhesionBatchCohesiveLayer.B });
            }
            if ((byte)adhesionBatchLayers > 2)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.CohesiveC)
                    list.Add(new ListItem { CohesiveLayer = AdhesionBatchCohesiveLayer.C });
            }
            if ((byte)adhesionBatchLayers > 3)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.CohesiveD)
                    list.Add(new ListItem { CohesiveLayer = AdhesionBatchCohesiveLayer.D });
            }
            if ((byte)adhesionBatchLayers > 4)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.CohesiveE)
                    list.Add(new ListItem { CohesiveLayer = AdhesionBatchCohesiveLayer.E });
            }
            if ((byte)adhesionBatchLayers > 5)
            {
                if (_attribute.LayerIndex == 0 || _attribute.Layer0 != AdhesionBatchLayer0.CohesiveF)
                    list.Add(new ListItem { CohesiveLayer = AdhesionBatchCohesiveLayer.F });
            }

            CohesiveLayers = new ObservableCollection<ListItem>(list);
        }

        private ObservableCollection<ListItem> _cohesiveLayers = new ObservableCollection<ListItem>();

        public class ListItem
        {
            public AdhesionBatchCohesiveLayer CohesiveLayer { get; set; }
            public string Description => AdhesionBatchReading.CodeAndNameForCohesiveLayer(CohesiveLayer);
        }
    }

    /// <summary>
    /// Offers share percentages in steps of 10 for the current layer, then always continues to the
    /// cohesive layers page.
    /// </summary>
    public class AdhesionBatchReadingCohesivePercentPageModel : FreshBasePageModel<AdhesionBatchReadingAttributePageModelParameter>
    {
        private AdhesionBatchReadingAttributePageModelParameter _attribute;

        public ObservableCollection<ListItem> CohesivePercents
        {
            get { return _cohesivePercents; }
            set
            {
                if (Equals(_cohesivePercents, value)) return;
                _cohesivePercents = value;
                RaisePropertyChanged(() => CohesivePercents);
            }
        }

        /// <summary>
        /// LayerIndex picks which share to set; any other index sets nothing but still navigates.
        /// </summary>
        public IRelayCommand<ListItem> ItemSelectedCommand => AddAsyncCommand<ListItem>(async listitem =>
        {
            switch (_attribute.LayerIndex)
            {
                case 0:
                    _attribute.Layer0Percent = listitem.Percent; break;
                case 1:
                    _attribute.Layer1Percent = listitem.Percent; break;
            }

            await CoreMethods.PushPageModel<AdhesionBatchReadingCohesiveLayersPageModel, AdhesionBatchReadingAttributePageModelParameter>(_attribute);

        }, listitem => IsProcessingInput);

        public ListItem SelectedItem
        {
            get { return null; }
            set
            {
                if (Equals(SelectedItem, value)) return;
                if (value != null)
                {
                    ItemSelectedCommand.Execute(value);
                }

                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public override void Init(AdhesionBatchReadingAttributePageModelParameter parameter)
        {
            base.Init(parameter);
            _attribute = parameter;
        }

        protected override async Task Activated()
        {
            await base.Activated();
            int cohesivePercent = 0;

            // On the first layer the full 100 is available; on the second, only what layer 0 left.
            if (_attribute.LayerIndex > 0)
            {
                cohesivePercent = _attribute.Layer0Percent;
            }
            // Example: Layer0Percent 30 gives (100 - 30) / 10 = 7 items, from 10% to 70%. Integer
            // division drops remainders, so 35 also leaves 6 items, and a first share of 100
            // leaves an empty list.
            int numberOfItems = (100 - cohesivePercent) / 10;

            List<ListItem> list = new List<ListItem>();
            for (int i = 1; i <= numberOfItems; i++)
            {
                list.Add(new ListItem { Percent = i * 10 });
            }
            CohesivePercents = new ObservableCollection<ListItem>(list);
        }

        private ObservableCollection<ListItem> _cohesivePercents = new ObservableCollection<ListItem>();

        public class ListItem
        {
            /// <summary>
            /// Shows the value with a percent sign, for example "40%".
            /// </summary>
            public string Description => $"{Percent}%";
            public int Percent { get; set; }
        }
    }
}
