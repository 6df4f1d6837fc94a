/*
 * Build variants of the 456 MK3 gauge, with Unknown first, and the packet kinds of its link, from
 * data and completion to acknowledgement, negative acknowledgement and Na.
 */
using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    public enum Gauge456MK3Builds
    {
        Unknown,        // Unknown build
        Basic456,       
        Standard456,
        Top456
    }

    public enum Gauge456MK3PacketType
    {
        Data,
        Complete,
        Ack,
        Nak,
        Na
    }
}
