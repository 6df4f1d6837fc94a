/*
 * Result and state enums for a decoder. Its poll, sink and finish results give negative values to
 * their Null and Unknown cases. Its states run from reading a tag bit through a literal or a
 * two-byte back-reference index and count to emitting the back-reference.
 */
namespace Talriza.Helpers
{
    enum DecoderPollResult
    {
        Empty,
        More,
        Null = -1,
        Unknown = -2
    }

    enum DecoderSinkResult
    {
        Ok,
        Full,
        Null = -1
    }

    enum DecoderFinishResult
    {
        Done,
        More,
        Null = -1
    }

    enum DecoderState
    {
        TagBit,
        YieldLiteral,
        BackrefIndexMSB,
        BackrefIndexLSB,
        BackrefCountMSB,
        BackrefCountLSB,
        YieldBackref
    }
}
