/*
 * Decides whether to open the mystery gift sub-stage or to show a notification about the level at
 * which the gift unlocks. CheckLevel takes the unlock level from the session when either mystery
 * gift feature group is enabled. CheckForRunMysteryGift then runs the sub-stage if a MYSTERY_GIFT
 * bonus is pending or the player has reached that level. Otherwise it shows the notification at
 * most once per player level. The _show and _lastLevelToShow flags are static, so this state
 * carries over between instances.
 */
namespace BrivaRix.Common.Stages.MysteryGift
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using BrivaRix.Common.FeaturesChecker;
    using BrivaRix.Common.Screens.Popups.MysteryGift;
    using Evtero;
    using Slots.Common;
    using Slots.Common.Helpers;
    using Slots.Common.Lobby.Model.Bonus;

    public class MysteryGiftCallWrapper : IDisposable
    {
        /// <summary>
        /// A value of 0 means there is no level threshold. CheckLevel sets it, and a failed
        /// sub-stage resets it to 0.
        /// </summary>
        public int LevelMysteryBox { get; set; }

        /// <summary>
        /// Starts at 1, so a player who is first checked at level 1 gets no notification until
        /// their level changes.
        /// </summary>
        private static int _lastLevelToShow = 1;
        private static bool _show = true;

        private readonly CancellationToken _token;
        private readonly Action _completeStatge;
        private readonly IComponentManager _componentManager;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly IGameSession _gameSession;
        private MysteryBoxNotification _mysteryBoxNotification;
        private readonly IScreenFactory _screenFactory;
        private readonly StageBase _stage;
        private readonly IStageFactory _stageFactory;

        public MysteryGiftCallWrapper(
            IComponentManager componentManager,
            IGameSession gameSession,
            IScreenFactory screenFactory,
            IStageFactory stageFactory,
            StageBase stage,
            Action completeStatge,
            IFeaturesChecker featuresChecker,
            CancellationToken token)
        {
            _componentManager = componentManager;
            _gameSession = gameSession;
            _screenFactory = screenFactory;
            _stageFactory = stageFactory;
            _stage = stage;
            _completeStatge = completeStatge;
            this._featuresChecker = featuresChecker;
            _token = token;
        }

        ~MysteryGiftCallWrapper()
        {
            Dispose(false);
        }

        public async Task CheckForRunMysteryGift()
        {
            try
            {
                int bonusMysteryGiftId = GetBonusIdMysteryGift();

                // For example, with no bonus, LevelMysteryBox 10 and level 12, the sub-stage runs
                // with id 0. With the same values at level 7, a notification appears if 7 differs
                // from the last level shown.
                if (((bonusMysteryGiftId > 0) || (LevelMysteryBox > 0)) && _show)
                {
                    if ((bonusMysteryGiftId > 0) || (_gameSession.CurrentLevel >= LevelMysteryBox))
                    {
                        MysteryGiftSubStage item = _stageFactory.MysteryGiftSubStage();
                        item.Initiliaze(bonusMysteryGiftId);
                        // The flag is cleared before awaiting the sub-stage, so calls made in the
                        // meantime start nothing. Only a failed result sets it back to true.
                        _show = false;
                        MysterySubStageResult mysterySubStageResult = await _stage.ShowSubStage<StageParamsBase, MysterySubStageResult>(item, StageParamsBase.Empty);
                        if (!mysterySubStageResult.Succeed)
                        {
                            // When the sub-stage fails, the owner's completion callback runs, the
                            // threshold is cleared and the gift may be offered again.
                            _completeStatge();
                            LevelMysteryBox = 0;
                            _show = true;
                        }
                    }
                    else if ((_gameSession.CurrentLevel < LevelMysteryBox) && (_mysteryBoxNotification == null))
                    {
                        if (_lastLevelToShow != _gameSession.CurrentLevel)
                        {
                            _lastLevelToShow = _gameSession.CurrentLevel;
                            // The token can abort this wait. The resulting
                            // OperationCanceledException is swallowed by the outer catch.
                            _mysteryBoxNotification = await _screenFactory.MysteryBox().WithCancellation(_token);
                            _mysteryBoxNotification.Initiliaze(LevelMysteryBox);
                            // Closing the notification runs Dispose(bool), which removes it and
                            // clears the field so that a later level can show a new one.
                            _mysteryBoxNotification.Close += new Action<bool>(Dispose);
                            _componentManager.Add(_mysteryBoxNotification.SceneObject);
                            _mysteryBoxNotification.StartAnimation();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void CheckLevel()
        {
            if (_show)
            {
                if (_featuresChecker.IsEnabled(FeatureType.MysteryGiftGroupB) || _featuresChecker.IsEnabled(FeatureType.MysteryGiftGroupC))
                {
                    // The threshold only changes while _show is true, so it is not updated while a
                    // sub-stage is in progress.
                    LevelMysteryBox = Convert.ToInt32(_gameSession.MysteryGiftLevel);
                }
            }
        }

        /// <summary>
        /// A repeated call does nothing, because the notification field is cleared after the first
        /// one.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_mysteryBoxNotification != null)
            {
                _componentManager.Remove(_mysteryBoxNotification.SceneObject);
                _mysteryBoxNotification.Close -= new Action<bool>(Dispose);
                _mysteryBoxNotification.Dispose();
                _mysteryBoxNotification = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Returns the id of the first MYSTERY_GIFT bonus found. It returns 0 when the bonus info
        /// or its list is null, or when no such bonus exists.
        /// </summary>
        private int GetBonusIdMysteryGift()
        {
            if (_gameSession.UserBonusInfo == null || _gameSession.UserBonusInfo.userBonuses == null)
            {
                return 0;
            }

            foreach (Bonus bonus in _gameSession.UserBonusInfo.userBonuses)
            { 
                if (bonus.bonusType == "MYSTERY_GIFT")
                { 
                    return bonus.bonusId;
                }
            }

            return 0;
        }
    }
}
