/*
 * Build codes of the 480 gauge, with 0xffff standing for an unknown build.
 */
using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    public enum Gauge480Builds
    {
        Unknown = 0xffff,
        Basic6 = 0x7604,
        Top268 = 0x7605,
        Top26 = 0x7606,
        Top6 = 0x7607
    }
}
