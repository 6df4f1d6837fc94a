// Stand-in for Java.Lang.Throwable and Exception: Java exceptions are .NET exceptions, as in
// Xamarin.Android.
namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            Android.StandIn.Log.WriteLine("W/System.err: " + this);
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }
}
