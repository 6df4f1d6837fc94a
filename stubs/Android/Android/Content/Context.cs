// Stand-in for Android's Context: what an activity is to the services it hands itself to.
namespace Android.Content
{
    public abstract class Context
    {
    }
}
