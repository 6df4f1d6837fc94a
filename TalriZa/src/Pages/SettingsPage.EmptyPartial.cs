namespace TalriZa.Pages
{
    public partial class SettingsPage
    {
    }
}
