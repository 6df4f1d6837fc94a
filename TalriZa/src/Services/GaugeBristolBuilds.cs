using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    /// <summary>
    /// Implicit values from Unknown at 0; inserting a member renumbers those after it.
    /// </summary>
    public enum GaugeBristolBuilds
    {
        Unknown,        // Unknown build
        Top,            // Top build
        Standard,       // Standard build
        Basic           // Basic build
    }
}
