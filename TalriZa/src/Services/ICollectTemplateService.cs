/*
 * Lists collect and multi-collect items and builds the layout for a chosen collect or
 * multi-collect.
 */
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public interface ICollectTemplateService
    {
        CollectState GetCollectLayout(CollectIndexed collect);
        MultiCollect GetMultiCollectLayout(string indexedRelativePath);
        List<CollectIndexed> GetCollects();
        List<MultiCollectIndexed> GetMultiCollects();
    }
}
