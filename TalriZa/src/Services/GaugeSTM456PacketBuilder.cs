namespace TalriZa.Services
{
    /// <summary>
    /// Reply assembler of the STM456 family (framing in GaugeAsciiPacketBuilder). One builder is
    /// used for all packets of one slot's readings, so a reading split between packets is completed
    /// from PendingFields.
    /// </summary>
    public class GaugeSTM456PacketBuilder : GaugeAsciiPacketBuilder
    {
        public GaugeSTM456PacketBuilder()
        {
        }

        /// <summary>
        /// GaugeSTM456PacketType has the members of Gauge456MK3PacketType in the same order.
        /// </summary>
        public GaugeSTM456PacketType Type
        {
            get { return (GaugeSTM456PacketType)(int)Response.Type; }
        }
    }
}
