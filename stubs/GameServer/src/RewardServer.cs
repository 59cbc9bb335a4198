// A plain stand-in of the reward widget's server (TRS), which the game server stand-in serves under /trs/.
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;

namespace GameServer
{
    /// <summary>
    /// The reward widget's server (TRS): a player's record (GET /trs/...?user_id=&amp;session_id=, the
    /// session open on the game server), computed from their play: a status point for every ten
    /// experience points their bets have earned, the status those points reach and the points a
    /// level-up brings at their level, and the exchange rate: the status points a unit of money paid earns.
    /// A player who has not played yet has no record (404).
    /// </summary>
    public class RewardServer
    {
        private const long ExperiencePerStatusPoint = 10;
        private const int LevelUpPointsPerLevel = 10;
        private const int StatusPointsPerUnitPaid = 10;
        // The points each status starts at, from Bronze (statusId 1) up to Black Diamond.
        private static readonly long[] StatusThresholds = { 0, 100, 1000, 5000, 20000, 100000, 500000 };

        private readonly GameApi _gameApi;

        public RewardServer(GameApi gameApi)
        {
            _gameApi = gameApi;
        }

        public string Answer(NameValueCollection query, out int status)
        {
            long userId;
            var user = long.TryParse(query["user_id"], out userId) ? _gameApi.UserOfSession(query["session_id"], userId) : null;
            if (user == null || user.Experience == 0)
            {
                status = 404;
                return string.Empty;
            }
            var points = user.Experience / ExperiencePerStatusPoint;
            var statusId = StatusThresholds.Count(t => points >= t);
            status = 200;
            return JsonConvert.SerializeObject(new
            {
                status = new
                {
                    trAccountId = "TR" + user.Id.ToString("D8"),
                    statusId,
                    statusPoints = points,
                    statusPointsUntilStatusUp = statusId < StatusThresholds.Length ? StatusThresholds[statusId] - points : 0,
                    trEnabled = true
                },
                appRewards = new { levelUp = new { statusPoints = LevelUpPointsPerLevel * user.Level } },
                exchangeRate = new { statusPoints = StatusPointsPerUnitPaid }
            });
        }
    }
}
