using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    /// <summary>
    /// Implicit values: Unknown is 0 and Top is 1, unlike builds that use 0xffff.
    /// </summary>
    public enum Gauge460Builds
    {
        Unknown,        // Unknown build
        Top             // Top build
    }
}
