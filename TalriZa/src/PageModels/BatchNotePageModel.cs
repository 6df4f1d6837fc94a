using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The note tab of a batch; the note is kept in the batch and saved with it.
    /// </summary>
    public class BatchNotePageModel : BatchPageModel<Batch>
    {
        public BatchNotePageModel(IModelService modelService) : base(modelService)
        {
        }

        public string Note
        {
            get => Batch.Note;
            set
            {
                if (string.Equals(Batch.Note, value))
                    return;

                Batch.Note = value ?? "";
                RaisePropertyChanged();
            }
        }
    }
}
