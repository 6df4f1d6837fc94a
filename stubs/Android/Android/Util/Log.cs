// Stand-in for Android's system log (logcat): lines go to StandIn.Log, as "I/tag: message".
namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            StandIn.Log.WriteLine("I/" + tag + ": " + msg);
            return 0;
        }
    }
}
