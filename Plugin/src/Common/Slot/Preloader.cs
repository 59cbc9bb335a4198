/*
 * Loading screen scene object that shows a progress value from 0 to 100. Initialize builds the
 * loading scene once and picks either a ProgressBar or a plain object scaled along X as the
 * indicator. Progress sets the target, and UpdateSelf eases the shown value toward it every frame.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;

namespace Plugin.Common.Slot {
    public class Preloader: SceneObject {
        private readonly IContentManager _contentManager;

        private float _curValue;
        private float _prevValue;

        private SceneObject _preloaderSceneObject;
        private ProgressBar _preloaderProgress;

        public Preloader(Game game, IContentManager contentManager) : base(game, contentManager) {
            _contentManager = contentManager;
        }

        public override void Initialize() {
            if (!IsInitialized) {
                base.Initialize();
                var resource = _contentManager.Load<SceneResource>("loading/scene.object");
                var preloader = new SceneBuilder(Game, _contentManager).BuildSceneObject<SceneObject>("root", resource);
                AddChild(preloader);

                _preloaderProgress = preloader.FindById<ProgressBar>("progress");
                if (_preloaderProgress != null) {
                    _preloaderProgress.Numeric.SetValues(0, 0, 100);

                    // Centers horizontally only: a coordinate width of 1024 and a preloader width
                    // of 800 shift it right by 112.
                    var offset = (Utils.CoordinateSystem.Size.Width - preloader.Model.Size.Width) * 0.5f;
                    preloader.Model.Position = new Vector2D(preloader.Model.Position.X + offset,
                        preloader.Model.Position.Y);
                } else {
                    _preloaderSceneObject = preloader.FindById<SceneObject>("progress");
                    Utils.CenterScene(preloader, Game);
                }
            }
        }


        protected override void UpdateSelf(GameTime time) {
            base.UpdateSelf(time);

            // Moves by the remaining gap times the elapsed seconds, capped at the target. Going
            // from 20 toward 60 over 0.5 s gives 40, and a frame longer than 1 s lands exactly on
            // 60. A lower target is reached at once.
            _prevValue = Math.Min(_prevValue + (_curValue - _prevValue) * ((float) time.ElapsedTime.TotalSeconds), _curValue);

            if (_preloaderProgress != null) {
                _preloaderProgress.Numeric.Value = _prevValue;
            } else if (_preloaderSceneObject != null) {
                _preloaderSceneObject.Model.Scale = new Vector2D(_prevValue / 100, _preloaderSceneObject.Model.Scale.Y);
            }
        }

        public float Progress {
            set {
                // Easing restarts from the previous target, not from the value shown at that
                // moment.
                _prevValue = _curValue;
                _curValue = MathHelper.Clamp(value, 0, 100);
            }
        }
    }
}
