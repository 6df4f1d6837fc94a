/*
 * Build codes of the 510 gauge; 0xffff marks an unknown build.
 */
using TalriZa.Model;
using Google.Apis.Drive.v3.Data;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    public enum Gauge510Builds
    {
        Unknown = 0xffff,
        Standard = 26116,
        Top = 26117
    }
}
