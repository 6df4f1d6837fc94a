// Stand-in for Android.OS.IParcelable: what an intent can carry as an extra besides plain values (an
// intent, an address).
namespace Android.OS
{
    public interface IParcelable
    {
    }
}
