/*
 * Holds one shared static Color, parsed once from a hex string.
 */
using Xamarin.Forms;

namespace TalriZa.Helpers
{
	public static class ColorHelper
	{
		public static Color GaltadexOrange = Color.FromHex("#F37824");
	}
}
