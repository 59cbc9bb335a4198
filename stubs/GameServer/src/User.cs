// Game server stand-in (see Server): one player's record as the server keeps it.
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// One player as the stand-in keeps it: who they are, their session, coins, level and the
    /// state of their machines.
    /// </summary>
    public class User
    {
        public long Id;
        public string SnId;
        public string FirstName;
        public string LastName;
        public string SessionId;
        public long Balance;
        public int Level = 1;
        public long Experience;
        public bool NotificationsEnabled;
        public long NextDailyBonusTicks;
        public int DailyBonusCounter;
        public long NextSpecialBonusTicks;
        public int SpecialBonusesCollected;
        public int LastBonusId;
        public long DoubleXpEndTicks;

        /// <summary>
        /// Gift free spins from coupons, waiting for the next machine the player starts.
        /// </summary>
        public int GiftFreeSpins;

        /// <summary>
        /// Bonuses waiting to be collected (mystery gifts, the super bonus), besides the hourly
        /// SPECIAL_BONUS.
        /// </summary>
        public readonly List<Bonus> Bonuses = new List<Bonus>();

        /// <summary>
        /// The transactions of accepted purchases whose mini game after purchase is not collected yet.
        /// </summary>
        public readonly List<int> MgapTransactions = new List<int>();

        /// <summary>
        /// The last spin on each machine (by game sub type id), which start_game gives back.
        /// </summary>
        public readonly Dictionary<int, SpinResult> LastSpins = new Dictionary<int, SpinResult>();

        /// <summary>
        /// The in-app messages shown to the user, one of each action the app handles, seeded at
        /// sign-up: an offer's action data is the coin pack it sells (1-based), the marketing area's
        /// the id of the message it opens.
        /// </summary>
        public readonly List<MessageItem> Messages = new List<MessageItem>
        {
            new MessageItem { messageId = 1, Type = MessageItem.MessageType.OFFER, Action = MessageItem.MessageAction.OpenPaymentPage, actionData = "3", Formation = MessageItem.MessageFormation.TypeD, url = "inapp/offer.png" },
            new MessageItem { messageId = 2, Type = MessageItem.MessageType.MCAMarketing, Action = MessageItem.MessageAction.OpenPaymentPage, actionData = "1", url = "inapp/mca.png" },
            new MessageItem { messageId = 3, Type = MessageItem.MessageType.SITE_BUILDER, Action = MessageItem.MessageAction.SecondMessage, actionData = "1", url = "inapp/marketing.png" },
            new MessageItem { messageId = 4, Type = MessageItem.MessageType.CUSTOM, Action = MessageItem.MessageAction.OpenLink, ActionData = MessageItem.MessageActionData.OpenPaymentPage, actionData = "payment_page", url = "inapp/link.png" },
            new MessageItem { messageId = 5, Type = MessageItem.MessageType.CUSTOM, Action = MessageItem.MessageAction.GetEmailPermission, actionData = "newsletter", url = "inapp/email.png" },
            new MessageItem { messageId = 6, Type = MessageItem.MessageType.SALES_TIME_CHANGE, Action = MessageItem.MessageAction.Undefined, actionData = string.Empty, url = "inapp/sales.png" }
        };

        public string RateAction;
        public double DepositBox;

        /// <summary>
        /// The machine whose last win may still be gambled (double-or-nothing), and the open gamble.
        /// </summary>
        public int GambleMachineId;
        public DonGame Don;
        public DosGame Dos;

        /// <summary>
        /// The open bonus game, or null.
        /// </summary>
        public BonusGame Bonus;
    }
}
