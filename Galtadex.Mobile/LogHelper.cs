namespace Galtadex.Mobile
{
    public interface ILogService
    {
        void Log(string logmessage);
    }

    /// <summary>
    /// Writes to the log service registered in FreshIOC, and to the debug output when there is none.
    /// </summary>
    public static class LogHelper
    {
        public static void Log(string message)
        {
            ILogService logService = null;
            try
            {
                logService = FreshIOC.Container.Resolve<ILogService>();
            }
            catch (System.InvalidOperationException)
            {
            }
            if (logService != null)
            {
                logService.Log(message);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(message);
            }
        }
    }
}
