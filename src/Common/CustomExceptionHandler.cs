using System.Threading;

namespace Common
{
    /// <summary>
    /// Shows to the administrator the errors that reach the snap-in's event handlers.
    /// </summary>
    public class CustomExceptionHandler
    {
        public static void OnThreadException(object sender, ThreadExceptionEventArgs t)
        {
            Util.Show(t.Exception);
        }
    }
}
