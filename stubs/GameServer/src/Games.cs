// Game server stand-in (see Server): the machines and bets the server offers.
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;

namespace GameServer
{
    /// <summary>
    /// The machines the server offers (game type 1, "Slots"): the ids that the app's PluginFactory
    /// and SlotGameFactory register, and the bets a player may place.
    /// </summary>
    public class Games
    {
        public const int SlotsGameTypeId = 1;

        // Plugin.Common.PluginFactory (VideoSlot family).
        private static readonly int[] PluginSlotIds =
        {
            1, 2, 3, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26,
            27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 39, 40, 41, 42, 43, 48, 56
        };

        // Plugin.Common.Slot.SlotGameFactory (GraphicsSlotGame family).
        private static readonly int[] SlotGameIds =
        {
            4, 38, 45, 49, 50, 51, 52, 53, 54, 55, 57, 58, 59, 60, 61, 62, 63, 65, 66, 67, 68, 69, 70,
            71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93,
            94, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111
        };

        // The machines whose bonus game the app holds (PluginFactory's mini games): only these open one.
        private static readonly HashSet<int> BonusGameIds = new HashSet<int>
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 22, 23, 24, 25, 26, 27, 28,
            30, 31, 32, 33, 34, 35, 36, 39, 40, 41, 43, 45, 48, 50, 51, 52, 53, 54, 55, 56, 58, 60, 63, 65, 68, 69,
            75, 76, 80, 81, 83, 85, 86, 91, 92, 97, 100, 101, 102, 103, 104, 105, 106, 107
        };

        // The app versions every machine runs on.
        private const string MinAppVersion = "1.0";
        private const string MaxAppVersion = "99.0";

        // Bet values and the level each is open from; ids are 1-based.
        private static readonly long[] BetValues = { 10, 20, 50, 100, 200, 500, 1000, 2000 };
        private static readonly int[] BetLevels = { 1, 1, 1, 2, 3, 5, 8, 10 };

        // A machine opens at a higher level every few machines.
        private const int MachinesPerLevel = 6;

        private readonly Dictionary<int, Machine> _machines = new Dictionary<int, Machine>();

        public Games()
        {
            foreach (var id in PluginSlotIds.Concat(SlotGameIds).OrderBy(id => id))
            {
                _machines[id] = new Machine(id, BonusGameIds.Contains(id));
            }
        }

        public IEnumerable<int> MachineIds
        {
            get { return _machines.Keys; }
        }

        /// <summary>
        /// The machines past the free ones carry the jackpot (so the free ones open without its
        /// eligibility screen).
        /// </summary>
        public IEnumerable<int> JackpotMachineIds
        {
            get { return GamesInfo().games[0].subGames.Where(g => g.roomType != RoomType.Free).Select(g => g.gameSubTypeId); }
        }

        public Machine Find(int gameTypeId, int gameSubTypeId)
        {
            Machine machine;
            return gameTypeId == SlotsGameTypeId && _machines.TryGetValue(gameSubTypeId, out machine) ? machine : null;
        }

        public Bet[] Bets()
        {
            return BetValues.Select((value, i) => new Bet { id = i + 1, levelId = BetLevels[i], value = value }).ToArray();
        }

        public Bet FindBet(int id)
        {
            return Bets().FirstOrDefault(b => b.id == id);
        }

        /// <summary>
        /// A room for each room type the machines have, holding its machines, named as the app's
        /// RoomName has them.
        /// </summary>
        public List<Room> Rooms()
        {
            return GamesInfo().games[0].subGames.GroupBy(g => g.roomType).Select(room => new Room
            {
                id = RoomId(room.Key),
                name = (room.Key == RoomType.Free ? RoomName.Lobby : room.Key == RoomType.Golden ? RoomName.GoldenRoom : RoomName.Games).ToString(),
                typeId = room.Key,
                configuration = room.Select(g => new RoomConfiguration { subGameId = g.gameSubTypeId, level = g.levelTypeId }).ToList()
            }).ToList();
        }

        private static int RoomId(RoomType type)
        {
            return (int)type + 1;
        }

        /// <summary>
        /// The first machines are free, the last ones make the golden room, the rest the games room;
        /// any machine above the first level may be unlocked by paying.
        /// </summary>
        public GetGamesInfoResponse GamesInfo()
        {
            var subGames = _machines.Keys.Select((id, i) => new GameSubType
            {
                gameSubTypeId = id,
                gameTypeId = SlotsGameTypeId,
                levelTypeId = 1 + i / MachinesPerLevel,
                roomType = i < MachinesPerLevel ? RoomType.Free : i >= _machines.Count - MachinesPerLevel ? RoomType.Golden : RoomType.Standard,
                minAppVersion = MinAppVersion,
                maxAppVersion = MaxAppVersion,
                readyForUnlockByMoney = i >= MachinesPerLevel,
                IsFreeSpinEnabled = true
            }).ToList();
            subGames.ForEach(g => g.roomId = RoomId(g.roomType));
            return new GetGamesInfoResponse
            {
                games = new List<GameType> { new GameType { id = SlotsGameTypeId, name = "Slots", subGames = subGames } }
            };
        }
    }
}
