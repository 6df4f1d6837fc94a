namespace TalriZa.Services
{
    /// <summary>
    /// Reply assembler of the 456MK3 (framing in GaugeAsciiPacketBuilder). One builder is used for
    /// all packets of one batch's readings, so a reading split between packets is completed from
    /// PendingFields.
    /// </summary>
    public class Gauge456MK3PacketBuilder : GaugeAsciiPacketBuilder
    {
        public Gauge456MK3PacketBuilder()
        {
        }

        public Gauge456MK3PacketType Type
        {
            get { return Response.Type; }
        }
    }
}
