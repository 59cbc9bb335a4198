/*
 * Slot-specific overrides for three components. The slot game suppresses the win message during
 * free spins and for a particular surprise-bonus result. The spin listener ignores spin and
 * max-lines presses while the reels game is in its NextProcess state. The bonus component starts
 * the progressive mini-game with fixed bonus id and round values.
 */
using Evtero;
using Evtero.Actions;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin;

namespace Plugin.Common.Slot.Slot.Slot111
{
    class Slot111SlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame
    {
        public Slot111SlotGame(GameInfo gameInfo, Game game, T reelsGame, GameService gameService, GameSession gameSession, IRequestFacade requestFacade, Evtero.Content.IHierarchicContentManager commonContentManager, CommonComponentsBuilder componentsBuilder, IEventAggregator eventAggregator, params SlotComponent[] components)
            : base(gameInfo, game, reelsGame, gameService, gameSession, requestFacade, commonContentManager, componentsBuilder, eventAggregator, components)
        {
        }

        protected override void SendWinMessage(long count, double freeSpinsAmount)
        {
            var spinResult = ResponseWrapper.SpinResult;
            // All three conditions must hold: surpriseType 6, a positive random-event multiplier
            // and a positive win.
            var isMaxBonusFreeSpin = spinResult.surpriseType == 6 && spinResult.randomEventMultiplier > 0 && spinResult.winAmount > 0;
            if (!SlotStateListener.IsFreeSpins && !isMaxBonusFreeSpin)
                base.SendWinMessage(count, freeSpinsAmount);
        }
    }

    class Slot111SpinGameLogicComponentListener : SpinGameLogicComponentListener
    {
        public Slot111SpinGameLogicComponentListener(FooterComponent footerComponent)
            : base(footerComponent)
        {
        }

        public override void Handle(MaxLinesPressed message)
        {
            // Presses during NextProcess are dropped, not queued.
            if (!ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.NextProcess))
                base.Handle(message);
        }

        public override void Handle(SpinPressed message)
        {
            if (!ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.NextProcess))
                base.Handle(message);
        }
    }

    class Slot111StartBonusComponent : ProgressiveStartBonusComponent
    {
        protected override MiniGame.StartParams GetStartParams(bool isRestored)
        {
            // ProgressiveBonusId and StartRound are fixed; lines and bet come from the feature
            // manager at call time.
            return new MiniGame.StartParams
            {
                IsRestored = isRestored,
                ProgressiveBonusId = 1,
                StartRound = 0,
                LinesCount = _gameFeatureManager.LinesCount,
                Bet = _gameFeatureManager.Feature
            };
        }
    }
}
