/*
 * An empty parameter type and a guide popup page model whose only command closes the popup while
 * the page accepts input.
 */
using Galtadex.Mobile;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class BatchesGuidePageModelParameter
    {
    }

    public class BatchesGuidePageModel : FreshBasePageModel<BatchesGuidePageModelParameter>
	{
		public BatchesGuidePageModel()
		{
		}

		public IRelayCommand ClosePopup => AddAsyncCommand(async () =>
		{
			await CoreMethods.PopPopup();
		}, () => IsProcessingInput);
    }
}
