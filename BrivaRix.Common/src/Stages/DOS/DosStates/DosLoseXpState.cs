/*
 * Handles a loss whose consolation is double XP, in the same order as the coins loss. It plays the
 * lose animations, shows the XP view and waits for Close or Start. It then logs the choice,
 * collects through the server and queues hiding of the XP panel.
 */
#region

using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages.DOS.Enums;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosLoseXpState : DosCollectableState
    {
        public override async Task Handle(IDosContext dosContext)
        {
            await dosContext.DosScreen.ShowLoseAnimations();
            await dosContext.DosScreen.ToLoseXPState();
            await WaitPressed(dosContext);
            await Collect(dosContext);
            dosContext.DosState = new DosHideState(HideState.HideXp);
        }

        private async Task WaitPressed(IDosContext dosContext)
        {
            ButtonType buttonType =
                await await Task.WhenAny(dosContext.DosScreen.WaitClosePressed(), dosContext.DosScreen.WaitStartPressed());
            UserAction userAction = UserAction.Close;
            if (buttonType != ButtonType.CloseButton)
            {
                userAction = UserAction.GetLoosingReward;
            }
            // Unlike the coins loss, the event passes 1 as the fourth argument and no coins
            // amount; Close and Start differ only in the user action value.
            EventStream.PostEvent(new DosUserBetActionResultEvent(dosContext.DosDataProvider.Token, (int) userAction,
                dosContext.DosDataProvider.CurrentRound + 1, 1, 0, 0));
        }
    }
}
