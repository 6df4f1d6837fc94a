// Stand-in for Android.Resource (android.R): the framework resources the code names, with Android's ids.
// Their files are this assembly's embedded Resources/.
namespace Android
{
    public sealed class Resource
    {
        private Resource()
        {
        }

        public static class Color
        {
            public const int HoloBlueDark = 17170451;
        }

        public static class Id
        {
            public const int Home = 16908332;
            public const int Text1 = 16908308;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }

        public static class String
        {
            public const int Cancel = 17039360;
        }
    }
}
