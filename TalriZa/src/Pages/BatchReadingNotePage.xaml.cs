/*
 * Code-behind for a XAML page derived from FreshBasePage, whose markup is compiled at build time.
 */
namespace TalriZa.Pages
{
    #region Using Directives

    using Galtadex.Mobile;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    #endregion

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchReadingNotePage : FreshBasePage
    {
        #region Public Constructors and Destructors

        public BatchReadingNotePage()
        {
            // Loads the controls declared in this page's XAML markup.
            this.InitializeComponent();
        }

        #endregion
    }
}
