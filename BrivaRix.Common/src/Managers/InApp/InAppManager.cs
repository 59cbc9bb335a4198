/*
 * Chooses which lobby in-app messages to show and remembers which have been shown. GetInAppsAsync
 * reloads the ignore list from key-value storage, fetches messages and keeps only scheduled ones
 * that are neither shown since the last authentication change nor ignored, ordered by type
 * priority. HandleInAppShow records each shown message in memory and also writes offers to the
 * stored ignore list. Offers therefore stay hidden after Handle clears the in-memory list on an
 * authentication change, while other types can reappear. UpdateMarketingArea picks the first
 * site-builder message and reports whether the selection changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Common.Managers.InApp
{
    public class InAppManager : IInAppManager, IListener<AuthenticationStateChangedEvent>
    {
        private const string InAppIgnoreListKey = "InappIgnoreList";

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(InAppManager).Name);

        private readonly LobbyService _lobbyService;
        private readonly IKeyValueStorage _keyValueStorage;
        /// <summary>
        /// Ids shown since the last authentication state change; only held in memory.
        /// </summary>
        private readonly List<int> _alreadyDisplayedInApps = new List<int>();
        /// <summary>
        /// Replaced from storage on every GetInAppsAsync call, so it always reflects the last
        /// stored list before filtering.
        /// </summary>
        private List<int> _inAppIgnoreList = new List<int>();
        private MessageItem _marketingArea;

        public InAppManager(
            LobbyService lobbyService,
            IKeyValueStorage keyValueStorage)
        {
            _lobbyService = lobbyService;
            _keyValueStorage = keyValueStorage;
        }

        public virtual async Task<IReadOnlyCollection<MessageItem>> GetInAppsAsync()
        {
            // The fallback argument covers a missing key, and the ?? covers a stored null, so the
            // list is never null.
            _inAppIgnoreList = _keyValueStorage.Get<List<int>>(InAppIgnoreListKey, new List<int>()) ?? new List<int>();
            MessageResponse response = await _lobbyService.GetInAppMessagesAsync();
            // OrderBy is stable, so messages of equal type keep the response order; types missing
            // from the comparer's priority list get index -1 and sort ahead of OFFER.
            return new ReadOnlyCollection<MessageItem>(
                response.messages
                .Where(msg =>
                       msg.Status == MessageItem.MessageStatus.SCHEDULED &&
                       !_alreadyDisplayedInApps.Contains(msg.messageId) &&
                       !_inAppIgnoreList.Contains(msg.messageId))
                .OrderBy(msg => msg.Type, new MessageTypeComparer())
                .ToList());
        }

        public virtual bool UpdateMarketingArea(IReadOnlyCollection<MessageItem> messages)
        {
            try
            {
                // Kept so the result can report whether the selection changed.
                MessageItem previousItem = _marketingArea;
                _marketingArea = null;
                IEnumerable<MessageItem> marketingMessages = messages.Where(it => it.Type == MessageItem.MessageType.SITE_BUILDER);
                if (marketingMessages.Count() > 0)
                {
                    _marketingArea = marketingMessages.First();
                }

                // True when the selection appeared, disappeared or became a different item under
                // MessageItem's != (reference equality unless overloaded).
                return _marketingArea != previousItem;
            }
            catch (Exception ex)
            {
                Log.Error("Can't update marketing area", ex);
                // Outside dev mode the error is swallowed and reported as no change, though
                // _marketingArea may already have been cleared to null.
                if (DeveloperTools.Dev.Instance.IsDevMode)
                {
                    throw ex;
                }

                return false;
            }
        }

        public void HandleInAppShow(MessageItem message)
        {
            // Only offers are stored persistently; other types are hidden just until the in-memory
            // list is cleared.
            if (message.Type == MessageItem.MessageType.OFFER)
            {
                AddToInAppIgnoreList(message.messageId);
            }

            // Repeated shows add duplicate ids, which Contains tolerates.
            _alreadyDisplayedInApps.Add(message.messageId);
        }

        public MessageItem MarketingArea
        {
            get
            {
                return _marketingArea;
            }
        }

        private void AddToInAppIgnoreList(int messageId)
        {
            _inAppIgnoreList.Add(messageId);
            // The whole list is written back under the single key on every addition.
            _keyValueStorage.Put(InAppIgnoreListKey, _inAppIgnoreList);
        }

        void IListener<AuthenticationStateChangedEvent>.Handle(AuthenticationStateChangedEvent message)
        {
            _alreadyDisplayedInApps.Clear();
        }

        private class MessageTypeComparer : IComparer<MessageItem.MessageType>
        {
            /// <summary>
            /// Lower index means higher priority: OFFER first, SALES_TIME_CHANGE last.
            /// </summary>
            private readonly List<MessageItem.MessageType> _priorityList = new List<MessageItem.MessageType>() { MessageItem.MessageType.OFFER, MessageItem.MessageType.PB_PLANNER_CHANGE, MessageItem.MessageType.CUSTOM, MessageItem.MessageType.SALES_TIME_CHANGE };

            public int Compare(MessageItem.MessageType x, MessageItem.MessageType y)
            {
                // Example: OFFER (0) against CUSTOM (2) gives -1, so the offer sorts first.
                return _priorityList.IndexOf(x).CompareTo(_priorityList.IndexOf(y));
            }
        }
    }
}
