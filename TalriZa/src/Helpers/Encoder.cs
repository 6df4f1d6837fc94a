/*
 * Result and state enums for an encoder. Its poll, sink and finish results give negative values to
 * their Null and Misuse cases. Its states run from filling input through searching and emitting
 * tag bits, literals and back-references to saving backlog, flushing bits and done.
 */
namespace Talriza.Helpers
{

    enum EncoderState
    {
        NotFull,
        Filled,
        Search,
        YieldTagBit,
        YieldLiteral,
        YieldBackrefIndex,
        YieldBackrefLength,
        SaveBacklog,
        FlushBits,
        Done
    }

    enum EncoderPollResult
    {
        Empty,
        More,
        Null = -1,
        Misuse = -2,
    }

    enum EncoderSinkResult
    {
        Ok,
        Null = -1,
        Misuse = -2
    }

    enum EncoderFinishResult
    {
        Done,
        More,
        Null = -1
    }
}
