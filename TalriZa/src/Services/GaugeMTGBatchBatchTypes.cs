/*
 * Kind of data a gauge batch holds: thickness or velocity readings.
 */
using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    public enum GaugeMTGBatchBatchTypes
    {
        Thickness,
        Velocity
    }
}
