/*
 * Handles a loss whose consolation is coins. It plays the lose animations, switches the screen to
 * the coins view and waits for Close or Collect. It then logs the choice, collects through the
 * server and queues hiding of the coins panel. Both buttons lead to the same collect call; only
 * the analytics value differs.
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
    public class DosLoseCoinsState : DosCollectableState
    {
        public override async Task Handle(IDosContext dosContext)
        {
            await dosContext.DosScreen.ShowLoseAnimations();
            await dosContext.DosScreen.ToLoseCoinsState();
            await WaitPressed(dosContext);
            await Collect(dosContext);
            dosContext.DosState = new DosHideState(HideState.HideCoins);
        }

        private async Task WaitPressed(IDosContext dosContext)
        {
            ButtonType buttonType =
                await await Task.WhenAny(dosContext.DosScreen.WaitClosePressed(), dosContext.DosScreen.WaitCollectPressed());
            // Any button other than Close counts as taking the losing reward.
            UserAction userAction = UserAction.Close;
            if (buttonType != ButtonType.CloseButton)
            {
                userAction = UserAction.GetLoosingReward;
            }
            // The event reports the one-based round and the coins reward from LoseOption, with the
            // other two amounts set to 0.
            EventStream.PostEvent(new DosUserBetActionResultEvent(dosContext.DosDataProvider.Token, (int)userAction,
                dosContext.DosDataProvider.CurrentRound + 1, 0,
                dosContext.DosDataProvider.LoseOption.coinsReward, 0));
        }
    }
}
