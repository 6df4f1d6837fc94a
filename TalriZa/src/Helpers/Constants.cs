
/*
 * Shared constants: a logging switch that starts off, lower and upper limits for window bits, a
 * lower limit for lookahead bits, and the two tag bytes that mark a literal and a back-reference.
 */
namespace Talriza.Helpers
{
    static class Constants
    {
        public static bool EnableLogging = false;
        public const int MinWindowBits = 4;
        public const int MaxWindowBits = 15;
        public const int MinLookaheadBits = 3;

        public const byte LiteralMarker = 1;
        public const byte BackrefMarker = 0;
    }
}
