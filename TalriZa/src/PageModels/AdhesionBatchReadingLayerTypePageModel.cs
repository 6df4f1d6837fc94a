/*
 * Lists every AdhesionLayerType value and acts on the one tapped, passing along one shared
 * attribute parameter. None saves that parameter and closes the modal stack, while Adhesive and
 * Cohesive push their percent page with the same instance. Init stores the parameter, Activated
 * rebuilds the list each time the page appears, and Closed lowers the parameter's LayerIndex by
 * one. SelectedItem always reads as null, so a tap runs the command and no row stays selected.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TalriZa.PageModels
{
    /// <summary>
    /// View model for the LayerTypes Adhesion Batch Reading Attribute page
    /// </summary>
    public class AdhesionBatchReadingLayerTypePageModel : FreshBasePageModel<AdhesionBatchReadingAttributePageModelParameter>
    {
        /// <summary>
        /// Wraps one enum value and takes its display text from
        /// AdhesionBatchReading.NameForAdhesionLayerType.
        /// </summary>
        public class ListItem
        {
            public AdhesionLayerType LayerType { get; set; }

            public string Description
            {
                get
                {
                    return AdhesionBatchReading.NameForAdhesionLayerType(LayerType);
                }
            }
        }

        /// <summary>
        /// The same instance is saved on None and handed to the percent pages, and its LayerIndex
        /// is changed when this page closes.
        /// </summary>
        AdhesionBatchReadingAttributePageModelParameter _attribute;

        private ObservableCollection<ListItem> _layerTypes = new ObservableCollection<ListItem>();
        public ObservableCollection<ListItem> LayerTypes
        {
            get => _layerTypes;
            set
            {
                // Assigning the same collection again neither replaces it nor notifies.
                if (object.Equals(_layerTypes, value))
                    return;
                _layerTypes = value;
                RaisePropertyChanged(nameof(LayerTypes));
            }
        }

        public IRelayCommand<ListItem> ItemSelectedCommand
        {
            get
            {
                return AddAsyncCommand<ListItem>(
                    execute: async (listitem) =>
                    {
                        // Values other than these three fall through the switch and nothing
                        // happens.
                        switch (listitem.LayerType)
                        {
                            case AdhesionLayerType.None:
                                _attribute.Save();
                                await CoreMethods.PopModalNavigationService();
                                break;
                            case AdhesionLayerType.Adhesive:
                                await CoreMethods.PushPageModel<AdhesionBatchReadingAdhesivePercentPageModel, AdhesionBatchReadingAttributePageModelParameter>(_attribute, false, true);
                                break;
                            case AdhesionLayerType.Cohesive:
                                await CoreMethods.PushPageModel<AdhesionBatchReadingCohesivePercentPageModel, AdhesionBatchReadingAttributePageModelParameter>(_attribute, false, true);
                                break;
                        }
                    },
                    canExecute: (listitem) =>
                    {
                        // The command can run only while IsProcessingInput is true.
                        return IsProcessingInput;
                    },
                    name: "ItemSelectedCommand"
                );
            }
        }

        public ListItem SelectedItem
        {
            get
            {
                // do not select by default
                return null;
            }
            set
            {
                // Because the getter always returns null, this returns only for a null value, so
                // tapping the same item twice runs the command twice.
                if (object.Equals(SelectedItem, value))
                    return;
                if (value != null)
                    ItemSelectedCommand.Execute(value);
                // Notifies even though the getter still returns null, so the bound view rereads an
                // empty selection.
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Called on creation with page parameter.
        /// </summary>
        /// <param name="parameter"></param>
        public override void Init(AdhesionBatchReadingAttributePageModelParameter parameter)
        {
            base.Init(parameter);

            _attribute = parameter;
        }

        /// <summary>
        /// Called after the page is navigated to
        /// </summary>
        protected async override Task Activated()
        {
            await base.Activated();

            var list = new System.Collections.Generic.List<ListItem>();
            // Enum.GetValues returns values sorted by their underlying numbers, so the rows follow
            // the enum's numeric order.
            foreach (AdhesionLayerType layerType in System.Enum.GetValues(typeof(AdhesionLayerType)))
            {
                list.Add(
                    new ListItem()
                    {
                        LayerType = layerType,
                    }
                );
            }
            // Replacing the whole collection through the setter raises one property change rather
            // than one event per row.
            LayerTypes = new ObservableCollection<ListItem>(list);
        }

        /// <summary>
        /// Called when the page is navigated from
        /// </summary>
        protected override Task Closed()
        {
            // Each close lowers LayerIndex on the shared parameter by one, for example from 2 to
            // 1, before the base close runs.
            _attribute.LayerIndex--;
            return base.Closed();
        }
    }
}
