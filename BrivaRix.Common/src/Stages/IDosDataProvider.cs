/*
 * Read-only DOS round data: chosen card, current round and round count, token, lose option,
 * original win, history entries and per-round wins read by index, level-up info and TRS points.
 * The initializable form adds Initialize with stage params and a TRS controller, plus setters for
 * bet, collect and currency responses.
 */
using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Lobby.Model.Payments;

namespace BrivaRix.Common.Stages
{
    public interface IDosDataProvider
    {
        string ChosenCard { get; }

        int CurrentRound { get; }

        int RoundsCount { get; }

        string Token { get; }

        LoseOption LoseOption { get; }

        double OriginalWinAmount { get; }

        int HistoryCount { get; }

        string HistoryByIndex(int index);

        int HistoryCapacity { get; }

        double RoundWinByIndex(int index);

        DosLevelUpInfo DosLevelUpInfo { get; }

        int TrsPoints { get; }
    }
    public interface IDosDataProviderInitializeble : IDosDataProvider
    {
        void Initialize(DosStageParams stageParams, BrivaRix.Common.Managers.TotalRewardSocial.ITrsController trsController);

        void SetBetResponse(DosBetResponse betResponse);

        void SetCollectResponse(DOSCollectResponse dosLevelUpInfo);

        void SetCurrencyInfo(DosCurrencyInfo currencyInfo);
    }
}
