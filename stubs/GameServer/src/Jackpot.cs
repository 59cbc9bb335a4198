using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Events.Jackpot;

namespace GameServer
{
    /// <summary>
    /// The progressive jackpot over every machine: each pool starts at its seed and grows by its
    /// rate of every bet. Now and then a spin earns a token for the jackpot mini game, whose one
    /// pick pays a multiple of that spin's bet or, rarely, a pool (which then starts again).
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
        private static readonly string[] PoolNames = { "MINI", "MAJOR", "GRAND" };
        private static readonly double[] PoolSeeds = { 10000, 100000, 1000000 };
        private static readonly double[] PoolRates = { 0.005, 0.003, 0.002 };
        // One pick in this many wins each pool.
        private static readonly int[] PoolOdds = { 50, 500, 5000 };
        // The bet multiples on offer (the app's WinType values).
        private static readonly int[] Multipliers = { 1, 2, 3, 5, 7, 10, 12, 15, 25 };

        private class MiniGame
        {
            public User User;
            public long TotalBet;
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
        /// Feeds the pools; returns the mini game token the spin earned, or null.
        /// </summary>
        public string AddBet(Random random, User user, long totalBet)
        {
            for (var i = 0; i < _prizes.Length; i++)
            {
                _prizes[i] += totalBet * PoolRates[i];
            }
            if (random.Next(TokenOdds) != 0)
            {
                return null;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = new MiniGame { User = user, TotalBet = totalBet };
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
            var pool = Enumerable.Range(0, PoolOdds.Length).Reverse().FirstOrDefault(i => random.Next(PoolOdds[i]) == 0, -1);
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
                            MachinesInfo = _machineIds.Select(id => new JackpotMachineInfoDto { machine_id = id }).ToArray(),
                            PoolsInfo = PoolNames.Select((name, i) => new JackpotPoolInfoDto { pool_id = i + 1, pool_name = name }).ToArray()
                        }
                    }
                },
                winners = _winners.ToArray()
            };
        }
    }
}
