/*
 * Runs one betting round. It refreshes the screen, enables the game buttons, waits for the first
 * of five button presses and dispatches it. A colour choice posts an analytics event, then sends a
 * bet through the retry helper and stores the response. It then queues a DosTransitionState built
 * from that response and animates the drawn card. Cash-out collects and queues completion. Long
 * presses set a cheat flag before taking the same bet path. If the bet request is cancelled, the
 * state moves to DosCompleteState.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Network.ApiRequests;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages.DOS.Enums;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Lobby.Model.DOS;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosGameState : DosCollectableState
    {
        #region Consts

        private const string RED_CARD = "RED";
        private const string BLACK_CARD = "BLACK";

        #endregion

        #region Private fields

        /// <summary>
        /// Captured at the start of Handle; the private helpers read it, so they can only be used
        /// after Handle has set it.
        /// </summary>
        private IDosContext _dosContext;
        private int countBet;

        #endregion

        #region IDosState implementations

        public override async Task Handle(IDosContext dosContext)
        {
            _dosContext = dosContext;
            _dosContext.DosScreen.Update();
            _dosContext.DosScreen.EnableGameButtons(true);
            // The wait sits outside the try, so a cancellation while waiting for input is not
            // turned into DosCompleteState here.
            ButtonType buttonType = await WaitPressed();
            try
            {
                await ButtonAction(buttonType);
                // Buttons are disabled only after the chosen action finishes; a cancellation skips
                // this line.
                _dosContext.DosScreen.EnableGameButtons(false);
            }
            catch (OperationCanceledException)
            {
                // A cancelled bet request ends the round through completion instead of a
                // transition state.
                _dosContext.DosState = new DosCompleteState();
            }
        }

        #endregion

        #region Private methods

        private async Task ButtonAction(ButtonType buttonType)
        {
            // Cheat is reset on every press, so a flag from an earlier long press is not sent with
            // a normal bet.
            _dosContext.Cheat = ApiRequest.Cheat.NONE;
            switch (buttonType)
            {
                case ButtonType.BlackButton:
                    await OnBlackButtonPressed();
                    break;
                case ButtonType.RedButton:
                    await OnRedButtonPressed();
                    break;
                // Long presses reuse the normal colour handlers and differ only in the Cheat value
                // sent with the bet.
                case ButtonType.BlackButton_Long:
                    _dosContext.Cheat = ApiRequest.Cheat.DOS_REVERSE;
                    await OnBlackButtonPressed();
                    break;
                case ButtonType.RedButton_Long:
                    _dosContext.Cheat = ApiRequest.Cheat.DOS_ALWAYS;
                    await OnRedButtonPressed();
                    break;
                case ButtonType.CashOut:
                    await OnCashOutPressed();
                    break;
            }
        }

        /// <summary>
        /// Starts five waits and returns the button from whichever finishes first: the outer await
        /// yields the winning task, the inner await its ButtonType. The other waits are not
        /// cancelled here.
        /// </summary>
        public async Task<ButtonType> WaitPressed()
        {
            return
                await await
                    Task.WhenAny(new List<Task<ButtonType>>
                    {
                        _dosContext.DosScreen.WaitCashOutPressed(),
                        _dosContext.DosScreen.WaitBlackPressed(),
                        _dosContext.DosScreen.WaitRedPressed(),
                        _dosContext.DosScreen.WaitRedPressedLong(),
                        _dosContext.DosScreen.WaitBlackPressedLong()
                    });
        }

        private async Task OnCashOutPressed()
        {
            PostEventToAnalytic(BetAction.NoBet);
            await Collect(_dosContext);
            // Collect swallows cancellation, so completion is queued even if the collect request
            // was cancelled.
            _dosContext.DosState = new DosCompleteState();
        }

        private async Task OnBlackButtonPressed()
        {
            PostEventToAnalytic(BetAction.Black);
            await OnGameButtonPressed(BLACK_CARD);
        }

        private async Task OnRedButtonPressed()
        {
            PostEventToAnalytic(BetAction.Red);
            await OnGameButtonPressed(RED_CARD);
        }

        private async Task OnGameButtonPressed(string buttonColor)
        {
            DosBetResponse response = await SendBetRequest(buttonColor);
            _dosContext.UpdateData(response);
            // The next state is queued before the card animation, so the transition is already
            // decided from this response when the animation runs.
            _dosContext.DosState = new DosTransitionState(response);
            // ChosenCard is read after UpdateData has applied the bet response.
            await _dosContext.DosScreen.ShowCardAnimated(_dosContext.DosDataProvider.ChosenCard);
        }

        private async Task<DosBetResponse> SendBetRequest(string cardType)
        {
            return
                await
                    _dosContext.RequestFacade.CallAndRepeatWhileFails(
                        async () => await _dosContext.GameService.BetDOSGame(cardType, _dosContext.Cheat),
                        _dosContext.DosScreen, _dosContext.DosToken, showNetworkDialog: false);
        }

        private void PostEventToAnalytic(BetAction betAction)
        {
            IDosDataProvider dataProvider = _dosContext.DosDataProvider;
            // Rounds are reported one-based: CurrentRound 0 is sent as 1.
            EventStream.PostEvent(new DosUserBetActionEvent(dataProvider.Token, (int) betAction,
                dataProvider.CurrentRound + 1));
        }

        #endregion
    }
}
