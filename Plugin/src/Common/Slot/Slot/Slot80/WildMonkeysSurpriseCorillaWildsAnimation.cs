/*
 * Plays the gorilla feature: a full-screen video, and after a fixed delay a pass over the stopped
 * reels that turns each surprise icon into another icon. StartAnimation builds one action tree
 * that holds the spin button, shows the video and runs the delayed transforms in parallel, then
 * unloads the video scene. The returned task comes from StartActionAsync. Initialize must be
 * called first, because it sets the reel engine, icon model, drawable index and transform sound
 * that the transforms use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysSurpriseCorillaWildsAnimation : WildMonkeysAnimationBase
    {
        private const int SHOW_SUBSTITUTE_TIME_OFFSET = 100;
        private const int TRANSFORM_ICONS_DELAY = 4400;
        private const string FEATURE_SCENE_PATH = "slot/features/banana.object";
        private const string FEATURE_VIDEO_ID = "gorila_banana_video";
        private const string HI_TO_WILDS_ID = "hi_to_wilds";
        private ReelEngine _reelEngine;
        private IIconModel _iconModel;
        private BaseReelsGame _reelsGame;
        private Index _drawableIndex;
        private BaseSoundSceneObject _transformSound;

        public WildMonkeysSurpriseCorillaWildsAnimation(LoadContext context) : base(context)
        {
        }

        public void Initialize(BaseReelsGame reelsGame)
        {
            _reelsGame = reelsGame;
            _reelEngine = reelsGame.ReelEngine;
            _iconModel = _context.GameEnvironment.IconModel;
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _transformSound = _gameScene.BFSearch<SceneObject>(HI_TO_WILDS_ID)
                .FindByType<BaseSoundSceneObject>().First();
        }

        /// <summary>
        /// ViewReels is walked reel by reel and row by row. All icons' actions go into one
        /// ParallelAction, so every icon transforms at the same time.
        /// </summary>
        private AbstractIntervalAction GetTransformActions(SpinResponse response)
        {
            var actions = new List<AbstractIntervalAction>();
            
            for (var i = 0; i < response.ViewReels.Count; i++)
            {
                var reel = response.ViewReels[i];
                for (var j = 0; j < reel.Count; j++)
                {
                    var icon = reel[j];
                    // A surprise icon s restarts the transform sound and starts its own animation.
                    // Near the end of that animation it becomes icon s + 9, first as a substitute
                    // entity and then, SHOW_SUBSTITUTE_TIME_OFFSET later, by setting the entity's
                    // own drawable index. With an animation duration of 1000, the substitute
                    // appears at 900 and the entity changes at 1000.
                    if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(icon))
                    {
                        // These copies are needed because lambdas that captured i and j directly
                        // would read the values left when the loops end, not the values for this
                        // icon.
                        var reelIndex = i;
                        var lineIndex = j;
                        var iconEntity = _reelEngine.GetStopedEntity(reelIndex, lineIndex);
                        var animationDuration = _iconModel.Icon(icon, true).Actions[string.Empty].Duration;
                        
                        actions.Add(new FuncAction(() => _transformSound.Stop(), true));
                        actions.Add(new FuncAction(() => _transformSound.Play(), true));
                        actions.Add(new FuncAction(() => _reelEngine.StartAnimation(iconEntity), true));
                            actions.Add(new SequenceAction(new EmptyAction().WithDuration(animationDuration - SHOW_SUBSTITUTE_TIME_OFFSET),
                            new FuncAction(() => _reelsGame.ReelEngine.SubstituteEntity(reelIndex, lineIndex, icon, icon + 9), true),
                            new EmptyAction().WithDuration(SHOW_SUBSTITUTE_TIME_OFFSET),
                            new FuncAction(() => iconEntity.Set(_drawableIndex, icon + 9), true)));
                    }
                    else if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(icon + 8))
                    {
                        var iconEntity = _reelEngine.GetStopedEntity(i, j);

                        actions.Add(new FuncAction(() => _reelEngine.StartAnimation(iconEntity, "feature"), true));
                    }
                }
            }

            // Once every icon action has ended, substitute-marked entities are removed and all
            // animations stopped. The entities left behind already carry the new drawable index.
            return new SequenceAction(
                new ParallelAction(actions),
                new FuncAction(() => _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker), true), 
                new FuncAction(() => _reelEngine.StopAllAnimations(), true));
        }

        public Task StartAnimation(SpinResponse response)
        {
            var animation = new SequenceAction(
                new ParallelAction(
                    GetHoldSpinButtonAction(), 
                    ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                    new SequenceAction(
                        new EmptyAction().WithDuration(TRANSFORM_ICONS_DELAY), 
                        GetTransformActions(response))), 
                new FuncAction(UnLoadVideoScene, true)); 
            return StartActionAsync(_gameScene, animation);
        }
        
        protected override void CorrectVideoPosition(SceneObject videoScene)
        {
            // The video gets draw order 10 on iPad and 1 elsewhere, and is centered.
            videoScene.DrawOrder = Utils.IsIPad ? 10 : 1;
            Utils.CenterSceneFullPosition(videoScene);
        }
    }
}
