/*
 * Build codes of the 500 gauge; 0xffff marks an unknown build.
 */
using TalriZa.Model;
using Newtonsoft.Json;
using RtfDomParser;

namespace TalriZa.Services
{
    public enum Gauge500Builds
    {
        Unknown = 0xffff,
        Top =34405,
        Basic=34416
    }
}
