/*
 * Parameter type for navigating to the main menu; carries no data.
 */
namespace TalriZa.PageModels
{
    public class MainMenuPageModelParameter
    {
        public MainMenuPageModelParameter() { }
    }
}
