/*
 * Shows how far the player is from a contest's eligibility threshold: remaining points as text, an
 * animated progress bar and avatar, and the player's picture. The constructor merges the progress
 * and avatar animations into one ParallelAction with a duration of 1250, which is then advanced
 * only by hand. Each Update computes a target progress, and SetProgress steps the shared animation
 * toward it through a ProgressAction run on the scene's frame pulse. A run that reaches full
 * progress raises ThresholdPassed.
 */
using System;
using Slots.Common.Utils;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;

namespace BrivaRix.Common.Screens.Contests
{
    class ContestThresholdSubPanel : ContestSubPanel
    {
        private readonly SceneObject _sceneObject;
        private readonly TextSceneObject _pts;
        private readonly ActionActivator _progressActivator;
        private readonly AbstractIntervalAction _progressAnimation;
        private SceneObject _avatar;

        public override SceneObject SceneObject
        {
            get { return _sceneObject; }
        }

        /// <summary>
        /// The base runs first, so the scene is disposed before subscribers are dropped and the
        /// running progress step is stopped.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ThresholdPassed = null;
            _progressActivator.Stop();
        }

        public event Action ThresholdPassed = () => { };

        public ContestThresholdSubPanel(SceneBuilder sceneBuilder, IContentManager contentManager)
        {
            var sceneResource = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>("sceneThreshold.object");
            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), sceneResource);

            _pts = _sceneObject.FindById<TextSceneObject>((FastString) "PtsText");
            _avatar = _sceneObject.FindById<SceneObject>((FastString) "ForFoto");

            var animationId = FastString.Make("anim");
            var progressObject = _sceneObject.FindById<SceneObject>((FastString) "ProgressAnim");
            var avatarObject = _sceneObject.FindById<SceneObject>((FastString) "ForFotoAnim");

            progressObject.CollectParallelAction(animationId);
            _progressAnimation = new ParallelAction(new[]
            {
                progressObject.CollectParallelAction(animationId),
                avatarObject.CollectParallelAction(animationId),
            });
            _progressAnimation.Duration = 1250;
            _progressAnimation.Begin();

            _progressActivator = new ActionActivator(_sceneObject.FramePulse);
        }

        private void SetProgress(float progress)
        {
            // Remaining time is the target position minus what has already played, so the bar only
            // moves forward. With Duration 1250, progress 0.6 and 400 elapsed, time is 750 - 400 =
            // 350. A target at or behind the current position starts nothing.
            var time = _progressAnimation.Duration * progress - _progressAnimation.ElapsedTime;
            if (time > 0)
            {
                var animation = new ProgressAction(_progressAnimation, time);
                _progressActivator.Action = animation;
                animation.Done += () =>
                {
                    // Only a run whose target was full progress raises the event, through a copied
                    // handler that is checked for null.
                    if (progress >= 1)
                    {
                        var handler = ThresholdPassed;
                        if (handler != null) handler();
                    }
                };
                _progressActivator.Start();
            }
        }

        public override async void Update(ContestInfo info)
        {
            var points = info.Dto.userInfoDto != null ? info.Dto.userInfoDto.value : 0;
            // The points still needed, scaled by 0.01 and rounded up: a threshold of 10000 with
            // 2550 points gives ceil(74.5) = 75. Past the threshold the value turns negative, and
            // Math.Max shows it as 0.
            var pointsLeft = Math.Ceiling((info.Dto.clientContestInfoDto.eligibilityTh - points) * 0.01);

            _pts.Text = string.Format("{0} PTS", ((long)Math.Max(0, pointsLeft)).ToCommaSeparatedString());
            var progress = MathHelper.Clamp((float)(points / info.Dto.clientContestInfoDto.eligibilityTh), 0, 1);
            SetProgress(progress);

            try
            {
                // The holder is cleared before the await. The downloaded avatar is used only when
                // there is no user info or userSnId is non-empty; otherwise the built-in avatar at
                // saImageIndex, or 0, is assigned. Exceptions here are caught and ignored.
                BultinAvatarLoader.AssignSprite(_avatar, null);
                var avatar = await info.GetAvatar(_avatar.Model.Size);
                if (avatar != null && (info.Dto.userInfoDto == null || !string.IsNullOrEmpty(info.Dto.userInfoDto.userSnId)))
                {
                    avatar.Sprite.DimensionSource = Evtero.Graphics.DimensionSource.Explicit;
                    avatar.Model.Size = _avatar.Model.Size;
                    BultinAvatarLoader.AssignSprite(_avatar, avatar);
                }
                else
                {
                    BultinAvatarLoader.AssingBultinAvatar(_avatar, info.Dto.userInfoDto != null ? info.Dto.userInfoDto.saImageIndex : 0);
                }
            }
            catch (Exception){ }
        }

        private class ProgressAction : AbstractIntervalAction
        {
            private readonly AbstractIntervalAction _action;

            public ProgressAction(AbstractIntervalAction action, float time)
            {
                _action = action;
                Duration = time;    
            }

            protected override void Update(float elapsedtime, float lastupdatetime)
            {
                // The final frame is trimmed so the wrapped animation advances by exactly Duration
                // in total: with Duration 350, a 20 step that ends at 360 forwards only 10.
                if (elapsedtime > Duration) lastupdatetime -= elapsedtime - Duration;
                _action.Step(lastupdatetime);
            }
        }
    }
}
