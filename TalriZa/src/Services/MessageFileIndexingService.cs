/*
 * Adds message details to indexed message files and opens a message details page for them. Both
 * paths turn the indexed path into a project and a project-relative path through the model
 * service. GetDetails then loads that message and records its name and the date of its newest
 * header.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class MessageFileIndexingService : BaseFileIndexingService<MessageIndexed>
    {
        IModelService _modelService;

        public MessageFileIndexingService(IIndexingService indexingService, IModelService modelService) : base(indexingService)
        {
            _modelService = modelService;
        }

        public override BaseIndexed GetDetails(String indexedRelativePath)
        {
            var indexed = base.GetDetails(indexedRelativePath) as MessageIndexed;
            _modelService.GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out Project project, out string relativePath);

            var message = _modelService.GetMessage(project, relativePath);
            var headers = message.GetHeaders(0);

            indexed.Name = message.Name;
            // LastMessage is the latest Date among the headers. Without the count check, Max would
            // throw on an empty collection, so an empty collection clears LastMessage to null
            // instead.
            if (headers.Count > 0)
            {
                indexed.LastMessage = headers.Max(x => x.Value.Date);
            }
            else
            {
                indexed.LastMessage = null;
            }

            return indexed;
        }

        public override async Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath)
        {
            _modelService.GetProjectAndRelativeBatchPathFromIndexedBatchFilePath(indexedRelativePath, out Project project, out string relativePath);
            // The parameter splits the relative path into its folder and its file name without
            // extension, so "Notes/Log.dat" gives "Notes" and "Log".
            var p = new FreshNavigationContainer<MessageDetailsPageModel, MessageDetailsPageModelParameter>(FreshIOC.Container.Resolve<MessageDetailsPageModel>(), ColorHelper.GaltadexOrange, new MessageDetailsPageModelParameter(project, Path.GetDirectoryName(relativePath), Path.GetFileNameWithoutExtension(relativePath)), "MessageDetails");
            await coreMethods.PushNewNavigationServiceModal(p);
        }
    }
}
