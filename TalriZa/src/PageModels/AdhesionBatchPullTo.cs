/*
 * Two-choice enum: Limit is 0, Max is 1, numbered implicitly.
 */
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Services;
using SQLitePCL.pretty;

namespace TalriZa.PageModels
{
    public enum AdhesionBatchPullTo
    {
        Limit,
        Max
    }
}
