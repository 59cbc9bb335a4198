// Game server stand-in (see Server): the server's running contests and their standings.
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Lobby.Model.Contests.Response;

namespace GameServer
{
    /// <summary>
    /// The running contest, on every machine: a player's score is what they win in it, a share of
    /// each bet fills its jackpot, and when its hour is over the best three share the jackpot and
    /// the next one starts. Times go in milliseconds, ranks from 0 (-1: not in it), as the app reads
    /// them; ended contests still answer their standings.
    /// </summary>
    public class Contest
    {
        private const string Name = "Hourly contest";
        private static readonly TimeSpan Duration = TimeSpan.FromHours(1);
        private static readonly double[] PrizeShares = { 0.5, 0.3, 0.2 };
        private const double JackpotRate = 0.01;
        private const double EligibilityThreshold = 1;
        private const int HighScoresShown = 10;
        private const int FromLevel = 1;
        private const int NotInIt = -1;

        private class Instance
        {
            public int Id;
            public DateTime End;
            public double Jackpot;
            public readonly Dictionary<User, double> Scores = new Dictionary<User, double>();
        }

        private readonly Dictionary<int, Instance> _instances = new Dictionary<int, Instance>();
        private readonly Dictionary<User, List<WinningHistoryItemDto>> _winnings = new Dictionary<User, List<WinningHistoryItemDto>>();
        private readonly List<int> _machineIds;
        private Instance _current;

        public Contest(IEnumerable<int> machineIds)
        {
            _machineIds = machineIds.ToList();
            StartNext();
        }

        public void AddSpin(User user, long totalBet, long win)
        {
            Update();
            _current.Jackpot += totalBet * JackpotRate;
            double score;
            _current.Scores.TryGetValue(user, out score);
            _current.Scores[user] = score + win;
        }

        /// <summary>
        /// The running contest, if it is open to the level.
        /// </summary>
        public List<ContestUserListDto> List(User user, int level)
        {
            Update();
            var list = new List<ContestUserListDto>();
            if (level < FromLevel)
            {
                return list;
            }
            var me = Ranked(_current).FirstOrDefault(u => u.userSnId == user.SnId);
            list.Add(new ContestUserListDto
            {
                contestListEntity = new ContestListEntity
                {
                    gameSubtypeId = _machineIds,
                    name = Name,
                    fromLevel = FromLevel,
                    toLevel = int.MaxValue,
                    jackpot = _current.Jackpot,
                    passedEligibilityThreshold = Passed(_current),
                    ttf = MillisecondsLeft(_current),
                    subContestId = _current.Id,
                    duration = (long)Duration.TotalMilliseconds
                },
                rank = me != null ? me.rank : NotInIt,
                prize = me != null ? Prize(_current, me.rank) : 0
            });
            return list;
        }

        /// <summary>
        /// The standings of the contest instance (running or ended) on the machine.
        /// </summary>
        public ContestInfoResponseDto Info(User user, int instanceId, long gameSubTypeId, int level)
        {
            Update();
            Instance contest;
            if (!_instances.TryGetValue(instanceId, out contest) || !_machineIds.Contains((int)gameSubTypeId) || level < FromLevel)
            {
                throw new ServerError(ServerError.BadRequest, "no contest " + instanceId + " on machine " + gameSubTypeId + " at level " + level);
            }
            var ranked = Ranked(contest);
            var me = ranked.FirstOrDefault(u => u.userSnId == user.SnId)
                ?? new UserInfoDto { userSnId = user.SnId, firstName = user.FirstName, rank = NotInIt };
            return new ContestInfoResponseDto
            {
                userInfoDto = me,
                clientContestInfoDto = new ClientContestInfoDto
                {
                    ttf = MillisecondsLeft(contest),
                    eligibilityTh = EligibilityThreshold,
                    name = Name,
                    passedEligibilityThreshold = Passed(contest),
                    subContestId = contest.Id,
                    jackpot = contest.Jackpot,
                    duration = (long)Duration.TotalMilliseconds
                },
                highScores = ranked.Take(HighScoresShown).ToList(),
                prizesDistribution = PrizeShares.Select((share, rank) => Prize(contest, rank)).ToList(),
                prevUsers = ranked.Where(u => me.rank != NotInIt && u.rank == me.rank - 1).ToList(),
                nextUsers = ranked.Where(u => me.rank != NotInIt && u.rank == me.rank + 1).ToList()
            };
        }

        public List<WinningHistoryItemDto> Winnings(User user)
        {
            Update();
            List<WinningHistoryItemDto> winnings;
            return _winnings.TryGetValue(user, out winnings) ? winnings : new List<WinningHistoryItemDto>();
        }

        private static double Prize(Instance contest, int rank)
        {
            return rank >= 0 && rank < PrizeShares.Length ? Math.Floor(contest.Jackpot * PrizeShares[rank]) : 0;
        }

        private static int Passed(Instance contest)
        {
            return contest.Scores.Count(s => s.Value >= EligibilityThreshold);
        }

        private static double MillisecondsLeft(Instance contest)
        {
            return Math.Max(0, (contest.End - DateTime.UtcNow).TotalMilliseconds);
        }

        /// <summary>
        /// The players who passed the eligibility threshold, best first, ranked from 0.
        /// </summary>
        private static List<UserInfoDto> Ranked(Instance contest)
        {
            var ranked = contest.Scores.Where(s => s.Value >= EligibilityThreshold).OrderByDescending(s => s.Value).ToList();
            var best = ranked.Count > 0 ? ranked[0].Value : 0;
            return ranked.Select((s, i) => new UserInfoDto
            {
                userSnId = s.Key.SnId,
                firstName = s.Key.FirstName,
                rank = i,
                value = s.Value,
                NormalizedValue = best > 0 ? s.Value / best : 0
            }).ToList();
        }

        /// <summary>
        /// Ends the contest once its time is over: the best scores are paid and recorded.
        /// </summary>
        private void Update()
        {
            if (DateTime.UtcNow < _current.End)
            {
                return;
            }
            foreach (var place in Ranked(_current).Take(PrizeShares.Length))
            {
                var user = _current.Scores.Keys.First(u => u.SnId == place.userSnId);
                var prize = (long)Prize(_current, place.rank);
                user.Balance += prize;
                if (!_winnings.ContainsKey(user))
                {
                    _winnings[user] = new List<WinningHistoryItemDto>();
                }
                _winnings[user].Add(new WinningHistoryItemDto
                {
                    amount = prize,
                    contestInstanceId = _current.Id,
                    contestEndTs = new DateTimeOffset(_current.End).ToUnixTimeMilliseconds(),
                    gameSubType = _machineIds,
                    rank = place.rank + 1
                });
            }
            StartNext();
        }

        private void StartNext()
        {
            _current = new Instance { Id = _instances.Count + 1, End = DateTime.UtcNow + Duration };
            _instances[_current.Id] = _current;
        }
    }
}
