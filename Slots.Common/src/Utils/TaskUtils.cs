using System.Threading.Tasks;

namespace Slots.Common.Utils
{
    public static class TaskUtils
    {
        /// <summary>
        /// A task that has already completed.
        /// </summary>
        public static Task CompletedTask
        {
            get { return Task.CompletedTask; }
        }
    }
}
