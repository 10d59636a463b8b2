// Stand-in for the maker's ClrLib library (not served anywhere): only what the Mail plug-in calls.
namespace ClrLib.Logging.Intf
{
    /// <summary>
    /// A logger that writes one line a call at the level named by the method.
    /// </summary>
    public interface LoggerInterface
    {
        bool IsDebugEnabled();
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}
