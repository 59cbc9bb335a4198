/*
 * Plays the silly-monkey wilds feature during free spins: each stopped transform icon on screen
 * plays its animation and is turned into icon 99, reel by reel, alongside a feature video.
 * Initialize must run before StartAnimation to fetch the reel engine, icon model, drawable
 * component index and transform sound. When the response has no transform icons, StartAnimation
 * returns a completed task and shows no video.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Evtero.SceneV2;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot80
{
    using Plugin.Common.Slot.ReelEngineExtentions;

    internal class WildMonkeysSillyMonkeySpinsAnimation : WildMonkeysAnimationBase
    {
        private const string FEATURE_SCENE_PATH = "slot/features/random.object";
        private const string FEATURE_VIDEO_ID = "gorila_wilds_video";
        private const string LOW_TO_WILDS_ID = "low_to_wilds";
        private const int SHOW_SUBSTITUTE_TIME_OFFSET = 100;

        /// <summary>
        /// Start delay in ms per reel index. Reel 4 starts after 1060 ms and reel 0 after 3900 ms,
        /// so the transforms sweep right to left. A response with more than five reels would index
        /// past this array.
        /// </summary>
        private static readonly int[] REEL_ANIMATION_DELAY = new[] { 3900, 3400, 2600, 2000, 1060 };

        private readonly WildMonkeysFreeSpinsBgSoundComponent _freeSpinsBgSoundComponent;
        private BaseReelsGame _reelsGame;

        private ReelEngine _reelEngine;
        private IIconModel _iconModel;
        private Index _drawableIndex;
        private BaseSoundSceneObject _transformSound;
        
        public WildMonkeysSillyMonkeySpinsAnimation(LoadContext context, WildMonkeysFreeSpinsBgSoundComponent freeSpinsBgSoundComponent)
            : base(context)
        {
            _freeSpinsBgSoundComponent = freeSpinsBgSoundComponent;
        }

        public void Initialize(BaseReelsGame reelsGame)
        {
            _reelsGame = reelsGame;

            _reelEngine = reelsGame.ReelEngine;
            _iconModel = _context.GameEnvironment.IconModel;
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // First throws if the "low_to_wilds" object has no sound child.
            _transformSound = _gameScene.BFSearch<SceneObject>(new FastString(LOW_TO_WILDS_ID)).FindByType<BaseSoundSceneObject>().First();
        }

        private AbstractIntervalAction GetTransformActions(SpinResponse response)
        {
            var reelTransforms = new List<AbstractIntervalAction>();
            // Walks the reels from last to first, though each reel's own delay decides when it
            // plays.
            for (int reelIndex = response.ViewReels.Count - 1; reelIndex >= 0; reelIndex--)
            {
                var transformActions = new List<AbstractIntervalAction>();

                for (int lineIndex = 0; lineIndex < response.ViewReels[reelIndex].Count; lineIndex++)
                {
                    int currentIconId = response.ViewReels[reelIndex][lineIndex];
                    if (WildMonkeysConstants.TRANSFORM_TO_WILD_ICONS_INDEXES.Contains(currentIconId))
                    {
                        // Loop variables are copied so each queued lambda keeps its own cell
                        // rather than the loop's final values.
                        int currentReelIndex = reelIndex;
                        int currentLineIndex = lineIndex;
                        Entity iconEntity = _reelEngine.GetStopedEntity(currentReelIndex, currentLineIndex);

                        // Asks for the animated icon with the default reel 0, so the duration
                        // comes from copy 0 of that icon's transform objects.
                        float animDuration = _iconModel.Icon(currentIconId, true)
                                                        .Actions[FastString.Empty].Duration;

                        // Stopping and then playing restarts the transform sound for each icon.
                        transformActions.Add(new FuncAction(() => _transformSound.Stop()));
                        transformActions.Add(new FuncAction(() => _transformSound.Play()));
                        transformActions.Add(new FuncAction(() => _reelEngine.StartAnimation(iconEntity, FastString.Empty)));
                        // For an animation of 1000 ms, the cell is substituted with icon 99 at 900
                        // ms and the entity's drawable is set to 99 at 1000 ms, so the swap is in
                        // place before the animation ends.
                        transformActions.Add(new SequenceAction(
                                new EmptyAction().WithDuration(animDuration - SHOW_SUBSTITUTE_TIME_OFFSET),
                                new FuncAction(() => _reelsGame.ReelEngine.SubstituteEntity(currentReelIndex, currentLineIndex, currentIconId, 99)),
                                new EmptyAction().WithDuration(SHOW_SUBSTITUTE_TIME_OFFSET),
                                new FuncAction(() => iconEntity.Set(_drawableIndex, 99))));
                    }
                }

                // Reels without transform icons add no timeline.
                if (transformActions.Any())
                {
                    reelTransforms.Add(new SequenceAction(
                        new EmptyAction().WithDuration(REEL_ANIMATION_DELAY[reelIndex]),
                        new ParallelAction(transformActions)));
                }
            }

            if (reelTransforms.Any())
            {
                // Copied so the lambdas use this response's mode.
                int freeSpinModeId = response.freeSpinModeId;
                // The background sound is lowered for the transform. It is restored once the
                // longest reel timeline finishes and the substitute entities are removed and all
                // animations stopped.
                return new SequenceAction(
                    new FuncAction(() => _freeSpinsBgSoundComponent.LowSound(freeSpinModeId)),
                    GetHoldSpinButtonAction(),
                    new ParallelAction(reelTransforms),
                    new FuncAction(() => _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker)),
                    new FuncAction(() => _reelEngine.StopAllAnimations()),
                    new FuncAction(() => _freeSpinsBgSoundComponent.PlayFreeSpinsBgSound(freeSpinModeId)));
            }

            return null;
        }

        public Task StartAnimation(SpinResponse response)
        {
            AbstractIntervalAction transformActions = GetTransformActions(response);

            return transformActions == null ? Task.FromResult(Unit.Nothing) : StartActionAsync(_gameScene,
                new ParallelAction(
                    ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                    transformActions));
        }
    }
}
