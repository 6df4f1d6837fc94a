/*
 * Shows and edits a batch's labels, with one LabelItem for each enabled project label slot,
 * matched by the project label's description. UpdateLabels runs on Init and after each statistics
 * update. It adds missing items and overwrites an existing item only when the stored batch label's
 * Modified counter differs from the item's, so otherwise an edited but unsaved value survives a
 * refresh. Deactivated writes changed values back into the batch label dictionary with a new
 * modified counter and adds new values of Combined labels to the project's options. It then passes
 * the dictionary to SetUpdatedLabels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class BatchLabelsPageModel : BatchPageModel<Model.Batch>
    {
        #region Constructors

        public BatchLabelsPageModel(IModelService modelService) : base(modelService)
        {
        }

        #endregion


        #region Internal Classes

        public class LabelItem : INotifyPropertyChanged
        {
            #region Fields

            /// <summary>
            /// Mirrors the stored batch label's Modified counter at the last sync, or is 0 when no
            /// stored label existed; UpdateLabels compares the two to decide whether to overwrite
            /// the item.
            /// </summary>
            private int                     _modified;
            private Model.ProjectBatchLabelType _type;
            private string                  _name;
            private ObservableCollection<string> _options;

            private string _value;

            #endregion


            #region Public Properties

            public int Modified
            {
                get { return this._modified; }
                set
                {
                    if (this._modified == value)
                        return;

                    this._modified = value;

                    this.OnPropertyChanged(nameof(Modified));
                }
            }

            public bool IsDropDownOnly
            {
                get { return this.LabelType == Model.ProjectBatchLabelType.DropDown; }
            }

            public Model.ProjectBatchLabelType LabelType
            {
                get { return this._type; }
                set
                {
                    if (this._type == value)
                        return;

                    this._type = value;

                    // IsDropDownOnly has no setter, so its change is raised here along with
                    // LabelType.
                    this.OnPropertyChanged(nameof(IsDropDownOnly));
                    this.OnPropertyChanged(nameof(LabelType));
                }
            }

            public string Name
            {
                get { return this._name; }
                set
                {
                    if (String.Equals(this._name, value, StringComparison.Ordinal))
                        return;

                    this._name = value;

                    this.OnPropertyChanged(nameof(Name));
                }
            }

            /// <summary>
            /// This is null when the project label has no options, as built by GetLabelOptions.
            /// </summary>
            public ObservableCollection<string> Options
            {
                get { return this._options; }
                set
                {
                    if (Equals(this._options, value))
                        return;

                    this._options = value;

                    this.OnPropertyChanged(nameof(Options));
                }
            }

            public string Value
            {
                get { return this._value; }
                set
                {
                    if (String.Equals(this._value, value, StringComparison.Ordinal))
                        return;

                    this._value = value;

                    this.OnPropertyChanged(nameof(Value));
                }
            }

            #endregion

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }

        #endregion

        #region Fields

        private ObservableCollection<LabelItem> _labels = new ObservableCollection<LabelItem>();

        #endregion


        #region Public Properties

        public ObservableCollection<LabelItem> Labels
        {
            get { return this._labels; }
            set
            {
                if (Equals(this._labels, value))
                    return;

                this._labels = value;

                this.RaisePropertyChanged(nameof(Labels));
            }
        }

        #endregion


        #region Public Override Functions

        public override void Init(BatchPageModelParameter parameter)
        {
            // Base initialization runs first so that Batch is available to UpdateLabels.
            base.Init(parameter);

            this.UpdateLabels();
        }

        protected override async Task Deactivated()
        {
            // Save labels
            var batchLabels = this.Batch.GetLabels(0);
            // Walks slots 0 to 4, the same range UpdateLabels uses, so each item it created is
            // visited here.
            for (var i = 0; i < 5; ++i)
			{
                var projectLabel = this.Batch.Project.GetBatchLabel(i);
                if (projectLabel != null && projectLabel.Enabled)
                {
                    Model.BatchLabel batchLabel = null;
                    if (!batchLabels.TryGetValue(projectLabel.Description, out batchLabel))
                        batchLabel = null;

                    // A missing stored label counts as an empty value. Example: with no stored
                    // label, an item still holding "" is skipped, while one holding "A" creates a
                    // new label.
                    var value = batchLabel == null ? "" : batchLabel.Value;

                    var labelItem = this.Labels.FirstOrDefault(x => x.Name == projectLabel.Description);
                    if (labelItem != null &&  value != labelItem.Value)
                    {
                        // Update existing batch labels
                        if(batchLabel == null)
                        {
                            // The new label takes the next modified counter and is added under the
                            // item's Name, which equals the description used for lookup.
                            batchLabel = new Model.BatchLabel(labelItem.Value, this.Batch.GetNextLabelModified());
                            batchLabels.Add(labelItem.Name, batchLabel);
                        }
                        else
                        {
                            // One counter value is given to both the stored label and the item, so
                            // the next UpdateLabels sees them as equal and leaves the item alone.
                            var modified= this.Batch.GetNextLabelModified();

                            batchLabel.Value    = labelItem.Value;
                            batchLabel.Modified = modified;
                            labelItem.Modified  = modified;
                        }

                        // For Combined labels, a value not yet in the project options is added to
                        // them, the slot is saved to the project, and the item's options are
                        // rebuilt. Example: options A and B with value C give options A, B, C and
                        // item options "", A, B, C.
                        if (batchLabel != null && projectLabel.LabelType == Model.ProjectBatchLabelType.Combined && !projectLabel.Options.Contains(batchLabel.Value))
                        {
                            projectLabel.Options.Add(batchLabel.Value);
                            this.Batch.Project.SetBatchLabel(i, projectLabel);
                            labelItem.Options = this.GetLabelOptions(projectLabel);
                        }
                    }
                }
            }

            // The whole dictionary is handed back, unchanged entries included.
            this.Batch.SetUpdatedLabels(batchLabels);

            // Base deactivation runs only after the labels are saved.
            await base.Deactivated();
        }

        protected override async Task OnStatsiticsUpdated()
        {
            // Base handling runs first, then the items are refreshed against the updated batch.
            await base.OnStatsiticsUpdated();

            this.UpdateLabels();
        }

        #endregion


        #region Private Functions

        /// <summary>
        /// Returns null when the project label has no options; otherwise returns a new collection
        /// with a leading empty entry followed by the options in order. Example: options A and B
        /// give "", A, B. Because each call builds a new instance, assigning the result always
        /// raises an Options change.
        /// </summary>
        private ObservableCollection<string> GetLabelOptions(Model.ProjectBatchLabel projectLabel)
        {
            ObservableCollection<string> options = null;

            if (projectLabel.Options.Count > 0)
            {
                options = new ObservableCollection<string>();

                options.Add("");

                foreach (var item in projectLabel.Options)
                {
                    options.Add(item);
                }
            }

            return options;
        }

        private void UpdateLabels()
        {
            // Get batch labels
            var batchLabels = this.Batch.GetLabels(0);

            // Update/Add label items for enabled project labels
            var projectLabelDescriptions = new List<string>();
            for (var i = 0; i < 5; ++i)
            {
                var projectLabel = this.Batch.Project.GetBatchLabel(i);
                if (projectLabel != null &&  projectLabel.Enabled)
                {
                    projectLabelDescriptions.Add(projectLabel.Description);

                    // Get the batch label if it exists
                    Model.BatchLabel batchLabel = null;
                    if (!batchLabels.TryGetValue(projectLabel.Description, out batchLabel))
                        batchLabel = null;

                    // Get the item in the list
                    var labelItem = this.Labels.FirstOrDefault(x => x.Name == projectLabel.Description);

                    // Example: an item with Modified 3 and a stored label with Modified 5 is
                    // overwritten from the stored label. If there is no stored label, an existing
                    // item is left untouched.
                    if (labelItem == null || (batchLabel != null && labelItem != null && batchLabel.Modified != labelItem.Modified))
                    {
                        // Create one if it doesn't exist
                        var item = labelItem == null ? new LabelItem() : labelItem;

                        // Update the label item
                        item.Name     = projectLabel.Description;
                        item.Value    = batchLabel == null ? "" : batchLabel.Value;
                        item.LabelType = projectLabel.LabelType;
                        item.Options  = this.GetLabelOptions(projectLabel);
                        // The value 0 marks an item with no stored label, matching the empty Value
                        // set above.
                        item.Modified = batchLabel == null ? 0 : batchLabel.Modified;

                        // Add new items
                        if(labelItem == null)
                            Labels.Add(item);
                    }
                }
            }
        }

        #endregion
    }
}
