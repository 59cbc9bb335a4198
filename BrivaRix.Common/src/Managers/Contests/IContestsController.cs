/*
 * Disposable contest controller: the caller drives it with GameTime updates and listens for two
 * events.
 */
namespace BrivaRix.Common.Managers.Contests
{
    using System;
    using Evtero;

    public interface IContestsController : IDisposable
    {
        event Action PlayNewContest;

        event Action<int> ShareWin;

        void Update(GameTime time);
    }
}
