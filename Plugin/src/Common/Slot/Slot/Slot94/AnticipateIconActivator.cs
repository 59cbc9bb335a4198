/*
 * Plays a named animation on the reel entity where one configured icon lands, and stops it again;
 * calls for any other icon index are ignored. Start first stops the position it last started, so
 * this activator animates at most one position at a time, and it keeps the new position in
 * _previousParameters until Stop clears it. AnimationDuration reads the length of the same named
 * action from the icon model.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class AnticipateIconActivator : IReelAnimationActivator
    {
        #region Private fields

        /// <summary>
        /// Only Start and Stop calls carrying this icon index have any effect.
        /// </summary>
        private readonly int _currentIconIndex;

        private readonly GameEnvironment _gameEnvironment;
        private readonly FastString _animationName;
        private readonly int _countRows;
        private IReelActivatorParameters _previousParameters;
        #endregion

        #region Constructors

        public AnticipateIconActivator(int currentIconIndex, GameEnvironment gameEnvironment, FastString animationName)
        {
            _currentIconIndex = currentIconIndex;
            _gameEnvironment = gameEnvironment;
            _animationName = animationName;
            // LineCount from the reel config sets how many passes Stop makes.
            _countRows = _gameEnvironment.ReelConfig.LineCount;
        }
        #endregion

        #region IReelAnimationActivator implementation

        public ReelEngine Engine { get; set; }
        public void Deinitialize()
        {
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != _currentIconIndex)
            {
                return;
            }
            var parameters = new ReelActivatorParameters(reelNumber, iconPosition, iconIndex, animationNumber);
            // The remembered parameters were stored with the matching icon index, so this Stop
            // call passes its filter and also resets _previousParameters to null.
            if (_previousParameters != null)
            {
                Stop(_previousParameters.ReelNumber, _previousParameters.IconPosition,
                    _previousParameters.IconIndex, _previousParameters.AnimationNumber);
            }
            var entity = _gameEnvironment.ReelEngine.EntityCache[parameters.ReelNumber, parameters.IconPosition];
            // An empty cache slot skips the animation, but the position is still remembered below,
            // so the next Start still issues a Stop for it.
            if (entity != null)
            {
                _gameEnvironment.ReelEngine.StartAnimation(entity, _animationName);
            }

            _previousParameters = parameters;
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != _currentIconIndex)
            {
                return;
            }
            for (var i = 0; i < _countRows; ++i)
            {
                var entity = _gameEnvironment.ReelEngine.EntityCache[reelNumber, iconPosition];
                if (entity != null)
                {
                    _gameEnvironment.ReelEngine.StopAnimation(entity, _animationName);
                }
            }

            _previousParameters = null;
        }

        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var icon = _gameEnvironment.IconModel.Icon(iconIndex, true, reelNumber);
            AbstractIntervalAction action;
            // Returns 0 when the icon is missing or has no action under the animation name; an
            // icon whose named action lasts 1.5 gives 1.5.
            return icon != null && icon.Actions.TryGetValue(_animationName, out action) ? action.Duration : 0f;
        }
        #endregion
    }
}
