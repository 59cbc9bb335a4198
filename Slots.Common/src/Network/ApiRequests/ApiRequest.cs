/*
 * Defines the JSON bodies posted to the game server: a Base with the session fields, subclasses
 * that add each call's own snake_case fields, and a Cheat enum of named cheats. Spin, BonusStep
 * and DonSpin extend Game, so each names the machine by its type and sub-type ids and may carry a
 * cheat.
 */
using Slots.Common.Plugin.Model;

namespace Slots.Common.Network.ApiRequests
{
    public static class ApiRequest
    {
        /// <summary>
        /// Named cheats; Game and DosBet carry their cheat as a plain string, not as this enum.
        /// </summary>
        public enum Cheat
        {
            None,
            NONE,
            NoCheat,
            No,
            Niet,
            Empty,
            CUSTOM,
            SLOT,
            SLOT1,
            SLOT2,
            SLOT3,
            SLOT4,
            SLOT5,
            DOS_REVERSE,
            DOS_ALWAYS,
            round1_loss,
            DOS,
            round,
            BonusGame,
            GiftBonusGame,
            FreeSpins,
            Feature,
            Jackpot,
            NormalWin,
            JacksonAllWildCards,
            JacksonWildNowhereToBeFound
        }

        // The request models the game server reads (RpcAddresses names which goes where).
        // RequestManager fills session_id and user_id of each before it is sent.

        public class Base
        {
            public string session_id { get; set; }
            public long user_id { get; set; }
        }

        /// <summary>
        /// Posted to both Login and Merge; at Login RequestManager leaves session_id and user_id
        /// unset, while at Merge guid names the anonymous account merged into the logged-in one.
        /// </summary>
        public class Login : Base
        {
            public string guid { get; set; }
            public int client_type_id { get; set; }
            public string client_version { get; set; }
            public Slots.Common.Authentication.Model.InstallationTrackingParametersRequestPart tracking { get; set; }
            public string sn_user_id { get; set; }
        }

        public class AuthProperties : Base
        {
            public string sn_user_id { get; set; }
            public int game_friends_count { get; set; }
        }

        /// <summary>
        /// token carries a restore code for RestoreAccount, an email for SendRestoreToken and a
        /// jackpot token for CreateJackpotMinigame.
        /// </summary>
        public class Token : Base
        {
            public string token { get; set; }
        }

        public class Notifications : Base
        {
            public bool enabled { get; set; }
            public string device_token { get; set; }
            public string supplier_token { get; set; }
        }

        /// <summary>
        /// name holds a bonus name, a bonus type, or the name of a PaymentType, RateAction or
        /// SharingEvent value, depending on the address.
        /// </summary>
        public class Named : Base
        {
            public string name { get; set; }
        }

        /// <summary>
        /// id is a room id for OpenRoom and a transaction id for CollectMgap.
        /// </summary>
        public class Id : Base
        {
            public long id { get; set; }
        }

        public class CollectBonus : Base
        {
            public long bonus_id { get; set; }
            public string bonus_type { get; set; }
        }

        public class DailyBonus : Base
        {
            public string name { get; set; }
            public int friends_count { get; set; }
        }

        /// <summary>
        /// Posted on its own by StartGame, CancelBonusRestore, DonStart and DonCollect.
        /// </summary>
        public class Game : Base
        {
            public int game_type_id { get; set; }
            public int game_sub_type_id { get; set; }
            public string cheat { get; set; }
        }

        public class Spin : Game
        {
            public int lines { get; set; }
            public int bet_id { get; set; }
            public int feature_value { get; set; }
            public MultiplierData multiplier { get; set; }
        }

        public class BonusStep : Game
        {
            public int selection { get; set; }
            public int lines { get; set; }
            public int bet_id { get; set; }
            public int coin_value { get; set; }
            /// <summary>
            /// Serialized as its number, not its name.
            /// </summary>
            public BonusAction action { get; set; }
        }

        public class DonSpin : Game
        {
            public int selection { get; set; }
            public bool colors { get; set; }
        }

        public class DosBet : Base
        {
            public string card_type { get; set; }
            public string cheat { get; set; }
        }

        public class CreateCoupon : Base
        {
            public int gift_type_id { get; set; }
            public bool promo { get; set; }
        }

        /// <summary>
        /// The coupon goes back as it came from get_coupons or a coupon reply; receivers is filled
        /// for SendCoupon.
        /// </summary>
        public class CouponAction : Base
        {
            public Slots.Common.Lobby.Model.Gifts.Coupon coupon { get; set; }
            public string[] receivers { get; set; }
        }

        /// <summary>
        /// An empty array asks GetHighScores for the leaderboard.
        /// </summary>
        public class UserIds : Base
        {
            public string[] user_sn_ids { get; set; }
        }

        public class Contest : Base
        {
            public long game_sub_type_id { get; set; }
            public int contest_instance_id { get; set; }
            public int level { get; set; }
        }

        /// <summary>
        /// Posted to PlayJackpotMinigame.
        /// </summary>
        public class Minigame : Base
        {
            public string mini_game_id { get; set; }
            public long version { get; set; }
        }
    }
}
