/*
 * Bundles what a contest screen shows for one contest: the response DTO, standalone flag, Facebook
 * reward bonus, and the rank, top-3, running and winning-history lists. The lists arrive as Lazy
 * wrappers, so each is built the first time its property is read, and the same instance is
 * returned after that. History is a lazily started task: loading begins on first access, and later
 * readers get the same task.
 */
namespace BrivaRix.Common.Screens.Contests.Data
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    
    using Evtero;
    using Evtero.Scene;

    using Slots.Common.Lobby.Model.Contests.Response;

    public class ContestInfo
    {
        private readonly Lazy<List<ContestRunningItemData>> _running;
        private readonly Lazy<List<ContestRankItemData>> _rank;
        private readonly Lazy<List<ContestTop3ItemData>> _top3;
        private readonly Lazy<Task<List<ContestWinningHistoryItemData>>> _history;
        private readonly Func<Size, Task<SpriteSceneObject>> _playerAvatarFunc;

        public ContestInfo(
            ContestInfoResponseDto dto,
            bool standAlone,
            long facebookRewardBonus,
            Lazy<List<ContestRankItemData>> rank,
            Lazy<List<ContestTop3ItemData>> top3,
            Lazy<List<ContestRunningItemData>> running,
            Lazy<Task<List<ContestWinningHistoryItemData>>> history,
            Func<Size, Task<SpriteSceneObject>> playerAvatarFunc
        )
        {
            Dto = dto;
            StandAlone = standAlone;
            FacebookRewardBonus = facebookRewardBonus;
            _rank = rank;
            _top3 = top3;
            _running = running;
            _history = history;
            _playerAvatarFunc = playerAvatarFunc;
        }

        public ContestInfoResponseDto Dto { get; private set; }

        public bool StandAlone { get; private set; }

        public long FacebookRewardBonus { get; private set; }

        public List<ContestRankItemData> Rank { get { return _rank.Value; } }

        public List<ContestTop3ItemData> Top3 { get { return _top3.Value; } }

        public List<ContestRunningItemData> Running { get { return _running.Value; } }

        public Task<List<ContestWinningHistoryItemData>> History { get { return _history.Value; } }

        /// <summary>
        /// Not cached: every call runs the avatar function again for the requested size.
        /// </summary>
        public Task<SpriteSceneObject> GetAvatar(Size size)
        {
            return _playerAvatarFunc(size);
        }
    }
}
