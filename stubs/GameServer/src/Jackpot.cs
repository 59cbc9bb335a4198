// Game server stand-in (see Server): the server's progressive jackpot and its mini game.
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Events.Jackpot;

namespace GameServer
{
    /// <summary>
    /// The progressive jackpot over its machines: each pool starts at its seed and grows by its
    /// rate of every bet on them. Now and then (or on the app's Jackpot cheat) a spin earns a token
    /// for the jackpot mini game, whose one pick pays a multiple of that spin's bet or, rarely, a
    /// pool the bet was eligible for (which then starts again).
    /// </summary>
    public class Jackpot
    {
        private const long JackpotId = 1;
        private const string JackpotWin = "WIN_JACKPOT";
        private const string CoinsWin = "WIN_COINS";
        private const int TokenOdds = 30;
        // The codes JackpotController reads.
        private const long MiniGameNotFound = 36004;
        private const long MiniGameVersionConflict = 36006;
        // The pools as the app's JackpotPoolName knows them, lowest first.
        private static readonly string[] PoolNames = { "Minor", "Major", "Grand", "Super", "Ultimate" };
        private static readonly double[] PoolSeeds = { 10000, 100000, 1000000, 5000000, 20000000 };
        private static readonly double[] PoolRates = { 0.005, 0.003, 0.002, 0.001, 0.0005 };
        // One pick in this many wins each pool.
        private static readonly int[] PoolOdds = { 50, 500, 5000, 20000, 100000 };
        // Eligibility: each pool is open to a total bet of at least its step times the player's
        // level band (bands of LevelsPerScreen levels), one screen per band.
        private static readonly double[] PoolBetSteps = { 100, 200, 500, 1000, 2000 };
        private const int LevelsPerScreen = 10;
        private const int Screens = 10;
        private const string JackpotCheat = "Jackpot";
        // The bet multiples on offer (the app's WinType values).
        private static readonly int[] Multipliers = { 1, 2, 3, 5, 7, 10, 12, 15, 25 };

        private class MiniGame
        {
            public User User;
            public long TotalBet;
            public int Level;
            public JackpotMinigameDto Dto;
        }

        private readonly double[] _prizes = (double[])PoolSeeds.Clone();
        private readonly List<JackpotWinnerDto> _winners = new List<JackpotWinnerDto>();
        private readonly Dictionary<string, MiniGame> _tokens = new Dictionary<string, MiniGame>();
        private readonly Dictionary<string, MiniGame> _miniGames = new Dictionary<string, MiniGame>();
        private readonly List<int> _machineIds;

        public Jackpot(IEnumerable<int> machineIds)
        {
            _machineIds = machineIds.ToList();
        }

        /// <summary>
        /// Feeds the pools from a bet on one of the jackpot's machines; returns the mini game token
        /// the spin earned, or null.
        /// </summary>
        public string AddBet(Random random, User user, int machineId, long totalBet, string cheat)
        {
            if (!_machineIds.Contains(machineId))
            {
                return null;
            }
            for (var i = 0; i < _prizes.Length; i++)
            {
                _prizes[i] += totalBet * PoolRates[i];
            }
            if (random.Next(TokenOdds) != 0 && cheat != JackpotCheat)
            {
                return null;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = new MiniGame { User = user, TotalBet = totalBet, Level = user.Level };
            return token;
        }

        public JackpotCreateMinigameResponse CreateMiniGame(User user, string token)
        {
            MiniGame game;
            if (token == null || !_tokens.TryGetValue(token, out game) || game.User != user)
            {
                throw new ServerError(MiniGameNotFound, "no jackpot token " + token);
            }
            _tokens.Remove(token);
            var options = Multipliers.Select((m, i) => new JackpotMinigameOption { option_id = i + 1, type = CoinsWin, label = "x" + m, value = m, prize = m * game.TotalBet })
                .Concat(PoolNames.Select((name, i) => new JackpotMinigameOption { option_id = Multipliers.Length + i + 1, type = JackpotWin, label = name, value = i + 1 }))
                .ToList();
            game.Dto = new JackpotMinigameDto { version = 1, steps = new List<JackpotMinigameStep> { new JackpotMinigameStep { options = options } } };
            var id = Guid.NewGuid().ToString("N");
            _miniGames[id] = game;
            return new JackpotCreateMinigameResponse { mini_game_id = id, mini_game = game.Dto };
        }

        /// <summary>
        /// The pick: each pool by its odds, else one of the bet multiples.
        /// </summary>
        public JackpotPlayMinigameResponse Play(Random random, User user, string miniGameId, long version)
        {
            MiniGame game;
            if (miniGameId == null || !_miniGames.TryGetValue(miniGameId, out game) || game.User != user)
            {
                throw new ServerError(MiniGameNotFound, "no jackpot mini game " + miniGameId);
            }
            if (version != game.Dto.version)
            {
                throw new ServerError(MiniGameVersionConflict, "mini game version " + game.Dto.version + ", not " + version);
            }
            _miniGames.Remove(miniGameId);
            var options = game.Dto.steps[0].options;
            var pool = Enumerable.Range(0, PoolOdds.Length).Reverse()
                .FirstOrDefault(i => game.TotalBet >= EligibleBet(game.Level, i) && random.Next(PoolOdds[i]) == 0, -1);
            JackpotMinigameOption picked;
            double win;
            if (pool >= 0)
            {
                picked = options.First(o => o.type == JackpotWin && (int)o.value == pool + 1);
                win = Math.Floor(_prizes[pool]);
                _prizes[pool] = PoolSeeds[pool];
                _winners.Add(new JackpotWinnerDto { pool_id = pool + 1, prize = win });
            }
            else
            {
                var coins = options.Where(o => o.type == CoinsWin).ToList();
                picked = coins[random.Next(coins.Count)];
                win = picked.prize.Value;
            }
            user.Balance += (long)win;
            return new JackpotPlayMinigameResponse
            {
                win_amount = win,
                mini_game_result_type = picked.type,
                result = new List<long> { picked.option_id }
            };
        }

        private static double EligibleBet(int level, int pool)
        {
            return PoolBetSteps[pool] * (1 + Math.Min(Screens - 1, (level - 1) / LevelsPerScreen));
        }

        private static JackpotEligibilityScreenDto[] EligibilityScreens()
        {
            return Enumerable.Range(0, Screens).Select(i => new JackpotEligibilityScreenDto
            {
                from_level = 1 + i * LevelsPerScreen,
                to_level = i == Screens - 1 ? int.MaxValue : (i + 1) * LevelsPerScreen,
                bets = PoolNames.Select((name, pool) => EligibleBet(1 + i * LevelsPerScreen, pool)).ToArray()
            }).ToArray();
        }

        public JackpotsDto Jackpots()
        {
            return new JackpotsDto
            {
                jackpots = new[]
                {
                    new JackpotDto
                    {
                        jackpot_id = JackpotId,
                        pools = _prizes.Select((prize, i) => new JackpotPoolDto { pool_id = i + 1, status = "ACTIVE", prize = prize, rate = PoolRates[i] }).ToArray()
                    }
                },
                static_data = new JackpotStaticDataDto
                {
                    JackpotsInfo = new[]
                    {
                        new JackpotInfoDto
                        {
                            jackpot_id = JackpotId,
                            MachinesInfo = _machineIds.Select(id => new JackpotMachineInfoDto { machine_id = id, eligibility_screens = EligibilityScreens() }).ToArray(),
                            PoolsInfo = PoolNames.Select((name, i) => new JackpotPoolInfoDto { pool_id = i + 1, pool_name = name }).ToArray()
                        }
                    }
                },
                winners = _winners.ToArray()
            };
        }
    }
}
