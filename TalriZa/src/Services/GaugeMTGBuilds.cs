/*
 * Build codes of the MTG, PTG, 204, 304 and 307 gauges, with 0xffff marking an unknown build.
 */
using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    public enum GaugeMTGBuilds
    {
        Unknown = 0xffff,
        MTG8 = 0x8605,
        MTG6 = 0x8604,
        MTG4 = 0x8603,
        MTG2 = 0x8602,

        PTG8 = 0x8625,
        PTG6 = 0x8624,

        E204 = 0x8635,
        E304 = 0x8645,
        E307 = 0x8655
    }
}
