/*
 * Animates the free-spins wild whale icon during win playback and draws a static wild icon at
 * positions supplied beforehand. SetWildsPositions stores those positions. Start then draws one
 * static icon per stored position and clears the list, so only the first Start after each
 * SetWildsPositions call draws them. Stop removes all drawn icons. For any other icon index, Start
 * and Stop do nothing.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickWildActivator : IReelAnimationActivator
    {
        private readonly IconsSceneObject _wildsDesriptionScene;
        private List<Vector2D> _winPositions = new List<Vector2D>();
        private readonly SceneObject _wildStaticIcon;
        private readonly float _duration;
        public ReelEngine Engine { get; set; }

        public MobyDickWildActivator(ReelEngine reelEngine, IconsSceneObject wildsDesriptionScene)
        {
            _wildsDesriptionScene = wildsDesriptionScene;
            Engine = reelEngine;
            // The whale icon's default action duration is read once, here, and returned for every
            // whale request.
            _duration = reelEngine.IconModel.Icon(MobyDickConstants.FreeSpinsWildWhaleIcon).Actions[string.Empty].Duration;
            _wildStaticIcon = reelEngine.IconModel.Icon(MobyDickConstants.FreeSpinsWildStaticIcon, false);
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != MobyDickConstants.FreeSpinsWildWhaleIcon)
            {
                return;
            }
            // Positions are added without checking reelNumber or iconPosition; every stored
            // position gets a static icon.
            foreach (Vector2D vector2D in _winPositions)
            {
                _wildsDesriptionScene.DrawableIcons.Add(new IconsInfo
                                                            {
                                                            Icon = _wildStaticIcon,
                                                            Position = vector2D
                                                            });
            }
            _winPositions.Clear();
            var entity = Engine.GetStopedEntity(reelNumber, iconPosition);
            Engine.StartAnimation(entity, string.Empty);
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != MobyDickConstants.FreeSpinsWildWhaleIcon)
            {
                return;
            }
            var entity = Engine.GetStopedEntity(reelNumber, iconPosition);
            Engine.StopAnimation(entity, string.Empty);
            _wildsDesriptionScene.DrawableIcons.Clear();
            _winPositions.Clear();
        }

        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex == MobyDickConstants.FreeSpinsWildWhaleIcon)
            {
                return _duration;
            }
            SceneObject icon = Engine.IconModel.Icon(iconIndex, true, reelNumber);
            if (icon != null)
            {
                // Other icons report twice their default action duration, or 0 when the icon model
                // returns null for that reel.
                return icon.Actions[string.Empty].Duration*2;
            }
            return 0;
        }

        public void Deinitialize()
        {
        }

        public void SetWildsPositions(List<Vector2D> positions)
        {
            // Keeps the caller's list by reference, so the Clear in Start or Stop also empties
            // that list.
            _winPositions = positions;
        }
    }
}
