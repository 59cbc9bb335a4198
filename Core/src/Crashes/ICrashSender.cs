using System.Threading.Tasks;

namespace Core.Crashes
{
    /// <summary>
    /// Uploads the crashes a collector has stored.
    /// </summary>
    public interface ICrashSender
    {
        ICrashSender Configure(CrashCollector crashCollector);

        /// <summary>
        /// Sends the stored crashes; gives how many were sent.
        /// </summary>
        Task<int> Send();
    }
}
