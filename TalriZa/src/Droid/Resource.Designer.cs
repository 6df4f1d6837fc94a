#pragma warning disable 1591

namespace TalriZa.Droid {
	
	
	/// <summary>
	/// Class containing all references to resources in the
	/// project.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
