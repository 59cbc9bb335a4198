/*
 * Shows a big-video scene over a block of reel cells, loading it on demand under a holder object
 * and disposing it when stopped. Only one video scene is held at a time. Start and
 * AnimationDuration load it if absent, and while it exists later calls reuse it whatever their
 * arguments. Start posts the play event to the scene's state machine; Stop posts the default event
 * and then removes and disposes the scene, and Deinitialize only unloads. The scene file is chosen
 * from the icon index and a packed animation number.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Evtero.Content;
using Evtero.SceneV2.Resource;
using Plugin.Common.Minigame;



namespace Plugin.Common.Slot.Slot
{
	class BigVideoActivator : IReelAnimationActivator {
        private const string PLAY_STATE = "play";
        private const string DEFAULT_STATE = "default";
        private const string BIG_VIDEO_PATH_PATTERN = "slot/icons/icon_{0}/{2}_{1}.object";

        private readonly LoadContext _context;
        private readonly SceneObject _bigVideoHolder;
        private readonly Vector2D _symbolSize;

        private SceneObject _videoScene;

        public ReelEngine Engine { get; set; }

        public BigVideoActivator(ReelEngine engine, LoadContext context, SceneObject bigVideoHolder) {
            _context = context;
            _bigVideoHolder = bigVideoHolder;
            _symbolSize = engine.InternalConfig.SymbolSize;
            Engine = engine;
        }

        private void LoadVideoScene(int reelNum, int iconPosition, int iconIndex, int animationNum) {
            // Does nothing when a scene is already loaded or there is no holder. It therefore
            // never stacks a second video, and the arguments of later calls are ignored until Stop
            // unloads.
            if (_videoScene != null || _bigVideoHolder == null) return;

            _videoScene = LoadScene(_context.ContentManager, _context.Game, GetScenePath(iconIndex, animationNum));
            if (_videoScene != null) {
                _bigVideoHolder.AddChild(_videoScene);
                CorrectVideoPosition(_videoScene, reelNum, iconPosition);
            }
        }

        /// <summary>
        /// Returns null when the resource cannot be loaded; otherwise builds the scene from its
        /// root node.
        /// </summary>
        public static SceneObject LoadScene(IContentManager contentManager, Game game, string sceneFile) {
            SceneResource resource = SceneHelper.LoadResource(contentManager, sceneFile);
            if (resource == null) {
                return null;
            }

            return SceneHelper.BuildScene(contentManager, game, resource, "root");
        }

        private void UnLoadVideoScene() {
            if (_bigVideoHolder != null) {
                _bigVideoHolder.RemoveChild(_videoScene, ComponentRemoveMode.Dispose);
            }
            _videoScene = null;
        }

        private void CorrectVideoPosition(SceneObject videoScene, int reelNum, int iconPosition) {
            // Offsets are whole symbol cells relative to the holder: with a 100x80 symbol size,
            // reel 2 and row 1 place the scene at (200, 80).
            Vector2D pos = new Vector2D(_symbolSize.X * reelNum, _symbolSize.Y * iconPosition);
            videoScene.Model.Position = pos;
        }

        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum) {
            LoadVideoScene(reelNum, iconPosition, iconIndex, animationNum);
            if (_videoScene != null) {
                _videoScene.StateMachine.PostEvent(new ParamEvent<FastString>(PLAY_STATE));
            }
        }

        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum) {
            if (_videoScene != null) {
                _videoScene.StateMachine.PostEvent(new ParamEvent<FastString>(DEFAULT_STATE));
            }
            UnLoadVideoScene();
        }

        /// <summary>
        /// Returns 0 when no scene loads, the play state is missing or it has no enter action;
        /// otherwise it returns the enter action's duration. It loads the scene as a side effect,
        /// which a later Start then reuses.
        /// </summary>
        public float AnimationDuration(int reelNum, int iconPosition, int iconIndex, int animationNum) {
            LoadVideoScene(reelNum, iconPosition, iconIndex, animationNum);
            if (_videoScene == null) {
                return 0;
            }

            State state = _videoScene.StateMachine.FindStateById<State>(PLAY_STATE);
            if (state == null || state.EnterAction == null) {
                return 0;
            }
            return state.EnterAction.Duration;
        }

        private string GetScenePath(int iconIndex, int animationNum) {
            // animationNum 23 gives symbolAnimNum 3 and symbolAnimType 2. With icon index 5 the
            // pattern yields slot/icons/icon_5/3_2.object, so the ones digit comes before the tens
            // digit in the file name.
            int symbolAnimNum = animationNum%10;
            int symbolAnimType = (animationNum - symbolAnimNum)/10;
            return string.Format(BIG_VIDEO_PATH_PATTERN, GetCorrectedIconIndex(iconIndex), symbolAnimType, symbolAnimNum);
        }

        /// <summary>
        /// Virtual hook so subclasses can map an icon id to a different folder index; the default
        /// uses the id unchanged.
        /// </summary>
        protected virtual int GetCorrectedIconIndex(int iconIndex) {
            return iconIndex;
        }

        public void Deinitialize() {
            UnLoadVideoScene();
        }
    }
}
