/*
 * Transition that makes the deeplink controller process deeplinks after any stage switch, unless
 * the new stage is NullStage or PreLobbyStage. It runs only in the main hook, after the new stage
 * is current.
 */
using BrivaRix.Common.Stages.PreLobby;
using BrivaRix.Common.Stages.Transitions.Manager;

namespace BrivaRix.Common.Stages.Transitions
{
    public class FromAnywhereToAnywhereExceptPrelobbyTransition : TransitionBase
    {
        private readonly DeeplinkController _deeplinkController;

        public FromAnywhereToAnywhereExceptPrelobbyTransition(DeeplinkController deeplinkController)
        {
            _deeplinkController = deeplinkController;
        }

        public override TransitionStageInfo StageFrom
        {
            get
            {
                return Anywhere();
            }
        }

        public override TransitionStageInfo StageTo
        {
            // Anywhere adds a wildcard that matches every type, but IsSuitable checks the ignore
            // list first. The two ignored types are therefore rejected despite the wildcard.
            get { return Anywhere().Ignore<NullStage>().Ignore<PreLobbyStage>(); }
        }

        public override void OnTransition(IStage fromStage, IStage toStage)
        {
            _deeplinkController.ProcessDeeplinks();
        }
    }
}
