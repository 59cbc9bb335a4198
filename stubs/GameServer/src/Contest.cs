using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Lobby.Model.Contests.Response;

namespace GameServer
{
    /// <summary>
    /// The running contest, on every machine: a player's score is what they win in it, a share of
    /// each bet fills its jackpot, and when its hour is over the best three share the jackpot and
    /// the next one starts.
    /// </summary>
    public class Contest
    {
        private const string Name = "Hourly contest";
        private static readonly TimeSpan Duration = TimeSpan.FromHours(1);
        private static readonly double[] PrizeShares = { 0.5, 0.3, 0.2 };
        private const double JackpotRate = 0.01;
        private const double EligibilityThreshold = 1;
        private const int HighScoresShown = 10;

        private readonly Dictionary<User, double> _scores = new Dictionary<User, double>();
        private readonly Dictionary<User, List<WinningHistoryItemDto>> _winnings = new Dictionary<User, List<WinningHistoryItemDto>>();
        private readonly List<int> _machineIds;
        private int _instanceId;
        private DateTime _end;
        private double _jackpot;

        public Contest(IEnumerable<int> machineIds)
        {
            _machineIds = machineIds.ToList();
            StartNext();
        }

        public void AddSpin(User user, long totalBet, long win)
        {
            Update();
            _jackpot += totalBet * JackpotRate;
            double score;
            _scores.TryGetValue(user, out score);
            _scores[user] = score + win;
        }

        public List<ContestUserListDto> List(User user)
        {
            Update();
            var me = Ranked().FirstOrDefault(u => u.userSnId == user.SnId);
            return new List<ContestUserListDto>
            {
                new ContestUserListDto
                {
                    contestListEntity = new ContestListEntity
                    {
                        gameSubtypeId = _machineIds,
                        name = Name,
                        fromLevel = 1,
                        toLevel = int.MaxValue,
                        jackpot = _jackpot,
                        passedEligibilityThreshold = _scores.Count(s => s.Value >= EligibilityThreshold),
                        ttf = SecondsLeft(),
                        subContestId = _instanceId,
                        duration = (long)Duration.TotalSeconds
                    },
                    rank = me != null ? me.rank : 0,
                    prize = me != null ? Prize(me.rank - 1) : 0
                }
            };
        }

        public ContestInfoResponseDto Info(User user)
        {
            Update();
            var ranked = Ranked();
            var me = ranked.FirstOrDefault(u => u.userSnId == user.SnId)
                ?? new UserInfoDto { userSnId = user.SnId, firstName = user.FirstName, rank = ranked.Count + 1 };
            return new ContestInfoResponseDto
            {
                userInfoDto = me,
                clientContestInfoDto = new ClientContestInfoDto
                {
                    ttf = SecondsLeft(),
                    eligibilityTh = EligibilityThreshold,
                    name = Name,
                    passedEligibilityThreshold = _scores.Count(s => s.Value >= EligibilityThreshold),
                    subContestId = _instanceId,
                    jackpot = _jackpot,
                    duration = (long)Duration.TotalSeconds
                },
                highScores = ranked.Take(HighScoresShown).ToList(),
                prizesDistribution = PrizeShares.Select((share, rank) => Prize(rank)).ToList(),
                prevUsers = ranked.Where(u => u.rank == me.rank - 1).ToList(),
                nextUsers = ranked.Where(u => u.rank == me.rank + 1).ToList()
            };
        }

        public List<WinningHistoryItemDto> Winnings(User user)
        {
            Update();
            List<WinningHistoryItemDto> winnings;
            return _winnings.TryGetValue(user, out winnings) ? winnings : new List<WinningHistoryItemDto>();
        }

        private double Prize(int rank)
        {
            return rank >= 0 && rank < PrizeShares.Length ? Math.Floor(_jackpot * PrizeShares[rank]) : 0;
        }

        private double SecondsLeft()
        {
            return Math.Max(0, (_end - DateTime.UtcNow).TotalSeconds);
        }

        private List<UserInfoDto> Ranked()
        {
            var ranked = _scores.OrderByDescending(s => s.Value).ToList();
            var best = ranked.Count > 0 ? ranked[0].Value : 0;
            return ranked.Select((s, i) => new UserInfoDto
            {
                userSnId = s.Key.SnId,
                firstName = s.Key.FirstName,
                rank = i + 1,
                value = s.Value,
                NormalizedValue = best > 0 ? s.Value / best : 0
            }).ToList();
        }

        /// <summary>
        /// Ends the contest once its time is over: the best scores are paid and recorded.
        /// </summary>
        private void Update()
        {
            if (DateTime.UtcNow < _end)
            {
                return;
            }
            var ranked = _scores.Where(s => s.Value >= EligibilityThreshold).OrderByDescending(s => s.Value).Take(PrizeShares.Length).ToList();
            for (var rank = 0; rank < ranked.Count; rank++)
            {
                var user = ranked[rank].Key;
                var prize = (long)Prize(rank);
                user.Balance += prize;
                if (!_winnings.ContainsKey(user))
                {
                    _winnings[user] = new List<WinningHistoryItemDto>();
                }
                _winnings[user].Add(new WinningHistoryItemDto
                {
                    amount = prize,
                    contestInstanceId = _instanceId,
                    contestEndTs = new DateTimeOffset(_end).ToUnixTimeMilliseconds(),
                    gameSubType = _machineIds,
                    rank = rank + 1
                });
            }
            StartNext();
        }

        private void StartNext()
        {
            _instanceId++;
            _scores.Clear();
            _jackpot = 0;
            _end = DateTime.UtcNow + Duration;
        }
    }
}
