/*
 * Transition from PluginStage to LobbyStage that refreshes the lobby for a return visit and then
 * raises ReturnToLobbyFromSlots. SlotStage is not listed as a source, so a switch from a slot
 * stage to the lobby does not match it.
 */
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Plugin;
using BrivaRix.Common.Stages.Transitions.Manager;

namespace BrivaRix.Common.Stages.Transitions
{
    public class FromSlotsToLobbyTransition : TransitionBase
    {
        private readonly ApplicationEventsAggregator _applicationEventsAggregator;

        public FromSlotsToLobbyTransition(ApplicationEventsAggregator applicationEventsAggregator)
        {
            _applicationEventsAggregator = applicationEventsAggregator;
        }

        public override TransitionStageInfo StageFrom
        {
            get { return Stage<PluginStage>(); }
        }

        public override TransitionStageInfo StageTo
        {
            get { return Stage<LobbyStage>(); }
        }

        /// <summary>
        /// Being async void, this returns to StageManager at the first await. The favourite-games
        /// popup and the event run later, and exceptions thrown after that await do not reach
        /// HandleGoToStage's try block.
        /// </summary>
        public override async void OnTransition(IStage fromStage, IStage toStage)
        {
            // The cast relies on StageTo matching only LobbyStage.
            var lobbyStage = ((LobbyStage)toStage);
            lobbyStage.ReloadInApps();
            lobbyStage.SetIsBackToLobby();
            await lobbyStage.ShowTrsPopups();
            lobbyStage.ShowKeepFavoriteGamesPopup();

            _applicationEventsAggregator.RaiseEvent(ApplicationEventType.ReturnToLobbyFromSlots);
        }
    }
}
