/*
 * Sharing service: both send calls return a bool rather than a task, and successful shares raise
 * ShareSucceeded.
 */
namespace BrivaRix.Common.Managers.SocialSharing
{
    using System;

    public interface ISocialSharingService
    {
        event Action<SharingBase> ShareSucceeded;

        bool SendSharingsAsync(Screens.IViewContext viewContext);

        bool TryShare(SharingBase sharing, Screens.IViewContext viewContext);
    }
}
