/*
 * Enums for the 456-family gauges: build variants, with Unknown first, packet kinds of the link,
 * kinds of live reading while scanning, and surface-profile standards.
 */
namespace TalriZa.Services
{
    public enum GaugeSTM456Builds
    {
        Unknown,
        Eco456,
        Basic456,
        Standard456,
        Top456,
        Basic224,
        Standard224,
        Top224,
        IPC456,
        Basic311,
        Top311,
        Basic415,
        Top415,
        TopIPC456,
        Top324
    }

    public enum GaugeSTM456PacketType
    {
        Data,
        Complete,
        Ack,
        Nak,
        Na
    }

    public enum GaugeSTM456ScanModeLiveReadingType
    {
        Normal,
        LiveScan,
        ScanMaximum,
        ScanMean,
        ScanMinimum,
        Probe
    }

    /// <summary>
    /// Custom members pair a count of 5 or 10 with highest, lowest or mean; the rest name
    /// standards.
    /// </summary>
    public enum GaugeSTM456SurfaceProfileStandards
    {
        Immediate,
        Custom5Highest,
        Custom5Lowest,
        Custom5Mean,
        Custom10Highest,
        Custom10Lowest,
        Custom10Mean,
        ASTMHighest,
        ASTMMean,
        AS38945,
        SANS5772
    }
}
