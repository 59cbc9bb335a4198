/*
 * Declares fetching in-app messages, choosing the marketing area from a message collection
 * (reporting a bool), and recording a shown message.
 */
namespace BrivaRix.Common.Managers.InApp
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Slots.Common.Lobby.Model.InApp;

    public interface IInAppManager
    {
        Task<IReadOnlyCollection<MessageItem>> GetInAppsAsync();

        MessageItem MarketingArea { get; }

        bool UpdateMarketingArea(IReadOnlyCollection<MessageItem> messages);
        
        void HandleInAppShow(MessageItem message);
    }
}
