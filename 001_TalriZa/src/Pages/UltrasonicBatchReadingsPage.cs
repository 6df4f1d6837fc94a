namespace TalriZa.Pages
{
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute ("D:\\Projects\\Software\\TalriZa-cross\\App\\source\\TalriZa\\TalriZa\\Pages\\Batch\\Ultrasonic\\UltrasonicBatchReadingsPage.xaml")]
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class UltrasonicBatchReadingsPage : global::Galtadex.Mobile.FreshBasePage
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Galtadex.Mobile.StringPairGrid StatisticsGrid;
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Galtadex.Mobile.MycoSafeListView ReadingsList;

		public UltrasonicBatchReadingsPage ()
		{
			global::System.Object obj = this.ReadingsList;
			InitializeComponent ();
		}

		/// <summary>
		/// On screens 320 units wide or narrower, the statistics text is shrunk so the summary
		/// still fits. The check runs on each appearance, but nothing here restores a larger size
		/// afterwards.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// The width of the app's main page is used, not this page's own width.
			if (global::Xamarin.Forms.Application.Current.MainPage.Width <= 320.0) {
				this.StatisticsGrid.FontSize = 12.0;
			}
		}
	}
}
