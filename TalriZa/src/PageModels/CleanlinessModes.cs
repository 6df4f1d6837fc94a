using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Services;
using SQLitePCL.pretty;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// CleanlinessModes
    /// </summary>
    public enum CleanlinessModes
    {
        /// <summary>
        /// The normal
        /// </summary>
        Normal,
        /// <summary>
        /// The bresle
        /// </summary>
        Bresle,
    }
}
