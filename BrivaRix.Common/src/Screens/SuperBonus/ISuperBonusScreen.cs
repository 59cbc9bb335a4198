/*
 * Declares the super bonus screen. It raises parameterless click and ball-stop events, plus
 * CollectClicked carrying a bool. GoTo methods switch its states. Reels are set up from a
 * SuperBonusInfoResponse, a winning segment finishes the spin, and the ball stops normally or for
 * a respin. The purchase state takes a max win, a price, and whether and how many status points to
 * show.
 */
using BrivaRix.Common.Stages.Lobby.SuperBonus;

using Evtero;

using Slots.Common.Lobby.Model.Bonus;

using System;

namespace BrivaRix.Common.Screens.SuperBonus
{
    public interface ISuperBonusScreen : IScreen
    {
        event Action Canceled;

        event Action PlayClicked;

        event Action<bool> CollectClicked;

        event Action SpinAgainClicked;

        event Action NoThanksClicked;

        event Action SpinNowClicked;

        event Action CloseClicked;

        event Action BallStopped;

        bool BibIndicatorVisible { get; set; }

        void GoToSBRPurchaseState(double maxWin, double sbrPrice, bool statusPointsVisible, int statusPoints);

        void FinishWithSegment(SuperBonusWinInfo winInfo);

        void SetupReelSectors(SuperBonusInfoResponse superBonusInfoResponse);

        void Update(Evtero.GameTime time);

        void GoToOneMinuteDelayState();

        void GoToSpinAgainShowState();

        void GoToSBRecoveryState();

        void GoToSuperBonusSpinNowState();

        void StopBallNormal();

        void StopBallRespin();
    }
}
