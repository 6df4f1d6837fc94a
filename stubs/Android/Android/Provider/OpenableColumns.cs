// Stand-in for Android.Provider.OpenableColumns: the column of an openable content's name.
namespace Android.Provider
{
    public static class OpenableColumns
    {
        public const string DisplayName = "_display_name";
    }
}
