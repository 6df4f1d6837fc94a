namespace TalriZa.Services
{
    /// <summary>
    /// Gauge319MK3PacketResponsePacketType
    /// </summary>
    public enum Gauge319MK3PacketResponsePacketType
    {
        /// <summary>
        /// The data
        /// </summary>
        Data = 0x00,
        /// <summary>
        /// The complete
        /// </summary>
        Complete,
        /// <summary>
        /// The ack
        /// </summary>
        Ack,
        /// <summary>
        /// The nak
        /// </summary>
        Nak,
        /// <summary>
        /// The na
        /// </summary>
        Na
    }
}
