/*
 * Declares the contest state and its refresh paths. The contest list, settings and involved
 * contests are read as properties. The caller refreshes state through two paths: Update, which
 * takes a GameTime, and the awaited UpdateAsync. Events announce when results are being
 * calculated, when a contest finishes and when contests update.
 */
namespace BrivaRix.Common.Managers.Contests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Evtero;
    using Slots.Common.Lobby.Model.Contests;
    using Slots.Common.Lobby.Model.Contests.Response;
    using Slots.Common.Lobby.Model.Games;

    public interface IContestsManager
    {
        event Action<int> CalculatingContestResults;

        /// <summary>
        /// Hands listeners an int, the contest info and the winning history item together.
        /// </summary>
        event Action<int, ContestInfoResponseDto, WinningHistoryItemDto> ContestFinished;

        List<ContestUserListDto> Contests { get; }

        ContestsSettingsResponse ContestsSettings { get; }

        event Action ContestsUpdated;

        List<EnvolvedContest> EnvolvedContests { get; }

        /// <summary>
        /// The game subtype id is a long and the contest instance id an int; the caller supplies a
        /// cancellation token.
        /// </summary>
        Task<ContestInfoResponseDto> GetContestsInfoAsync(long gameSubTypeId, int contestInstanceId, CancellationToken cancellationToken);

        ContestUserListDto GetRunningContest(GameSubType gameInfo);

        Task<List<WinningHistoryItemDto>> GetWinHistoryAsync();

        bool HasAnyContest();

        bool IsEnabled { get; }

        bool IsEnvolved(int contestId);

        bool IsLimitedByLevel { get; }

        void Update(GameTime time);

        Task UpdateAsync();
    }
}
